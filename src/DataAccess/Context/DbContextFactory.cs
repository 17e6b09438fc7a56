using Microsoft.EntityFrameworkCore;
namespace MelsaNix.DataAccess.Context
{
    public class DbContextFactory
    {
        public static Dictionary<string,string> Connectionstring { get; set; }
        public static void SetConnectionString(Dictionary<string,string> connstr)
        {
            Connectionstring = connstr;
        }
        public AMPWebApiContext Create(string connid)
        {
            if (!string.IsNullOrEmpty(connid))
            {
                string connstr= Connectionstring[connid];
                var builder = new DbContextOptionsBuilder<AMPWebApiContext>();
                builder.UseNpgsql(connstr);
                return new AMPWebApiContext(builder.Options);
            }
            else
            {
                throw new ArgumentNullException("ConnetionId");
            }
        }

    }
}
