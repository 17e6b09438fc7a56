using MelsaNix.DataAccess.Tables;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IUtilitiesRepository
    {
        /// <summary>
        /// The stored name of the system target_id when systemName is its DNS name or address;
        /// otherwise error says why not.
        /// </summary>
        Task<(string? error, string systemName)> GetSystemName(string systemName, int target_id, string username);

        /// <summary>
        /// The data that the agent reads on the machine for a request document, asked by the
        /// machine's DNS name where it is stored; it takes the place of Global.SubData_Place_Holder.
        /// </summary>
        Task<string> RestGet_API_for_data_UsingMachinename(string request, string systemName, string username, tblsystems? machine);
    }
}
