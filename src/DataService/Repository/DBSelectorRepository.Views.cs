using MelsaNix.DataAccess.Tables;
using MelsaNix.Models;
using MelsaNix.Source_Files;

namespace MelsaNix.DataService.Repository
{
    public partial class DBSelectorRepository
    {
        /// <summary>
        /// The left joins keep systems that have no credential or no authentication row;
        /// AmtUserName and AmtPassword are then null. DeviceAddress prefers the DNS name and falls
        /// back to the IPv4 address.
        /// </summary>
        public IQueryable<tblsystems> tblsystems =>
            from s in Query<tblsystems>(Global.SelectedDatabase)
            join c in Query<tblSystemCredentials>(Global.SelectedDatabase) on s.system_id equals c.system_id into credentials
            from c in credentials.DefaultIfEmpty()
            join a in Query<tblDashAuthentication>(Global.SelectedDatabase) on c.authentication_id equals a.authentication_id into accounts
            from a in accounts.DefaultIfEmpty()
            select new tblsystems { Id = s.system_id, DeviceAddress = s.dnsname ?? s.ip4address, AmtUserName = a.username, AmtPassword = a.password };

        /// <summary>
        /// Lists every portal user. IsDeleted and IsAndroidUser are always false here.
        /// </summary>
        public IQueryable<User> tblusers =>
            Query<tbleportalusers>(Global.SelectedDatabase).Select(u => new User { UserName = u.username!, IsActive = u.is_active, IsDeleted = false, IsAndroidUser = false });
    }
}
