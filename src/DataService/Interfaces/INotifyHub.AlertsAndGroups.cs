using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface INotifyHub
    {
        /// <summary>
        /// The alert filters of a system and the caller's subscriptions, for the connection that
        /// asked.
        /// </summary>
        Task NotifyExistingAlerts(string connection_id, Alertfilter alertfilter);

        Task ReceiveMessage(string group_name, string payload_token, bool is_success, int code, string message, string details);
    }
}
