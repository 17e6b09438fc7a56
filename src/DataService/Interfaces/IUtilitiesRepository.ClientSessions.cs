namespace MelsaNix.DataService.Interfaces
{
    public partial interface IUtilitiesRepository
    {
        /// <summary>
        /// Records the resource a client session shows for a system; "refresh" when the session
        /// already showed that resource for that system.
        /// </summary>
        Task<string> updateClientResources(string session_id, string resource, string ip);

        /// <summary>
        /// Whether the session is recorded as signed in from that address.
        /// </summary>
        bool IsAlreadyAuthenticated(string ip, string session_id);
    }
}
