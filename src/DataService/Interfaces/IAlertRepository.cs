/*
 * Declares the alert-filter contract for one target system: reading a filter collection,
 * rebuilding it from JSON passed in as text, and subscribing or unsubscribing lists of filters.
 * Each call carries the caller's identity and the client IP address.
 */
using MelsaNix.Models;
using System.Net;

namespace MelsaNix.DataService.Interfaces
{
    public interface IAlertRepository
    {
        public Task<Alertfilter?> GetFiltercollection(string systemName, int target_id, IPAddress remoteIpAddress, string username, string session_id, string group_name, string connection_id);
        public Task<Alertfilter?> filtercollectionfromDB(string system_name, int system_id, string json_response, string json_response2, string user_id, IPAddress ipaddress);
        /// <summary>
        /// Takes two filter lists and returns a nullable list of CommandError values for the caller
        /// to inspect.
        /// </summary>
        public Task<List<CommandError>?> SubscribeFiltercollection(string systemName, int target_Id, List<Filtercollection> filtercollection, List<Filtercollection> filtercollection2, IPAddress ipaddress, string username, string session_id, string group_name, string connection_id);
        public Task<List<CommandError>?> UnsubscribeFiltercollection(string systemName, int target_Id, List<Filtercollection> filtercollection, IPAddress ipaddress, string username, string session_id, string group_name);
    }
}
