using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IDiscoverRepository
    {
        /// <summary>
        /// Opens an event of an activity on the system, recorded under the session's number.
        /// </summary>
        Task<EventsResult> Insert_ADMP_Events(string systemName, string eventName, string description, string username, string sessionId);

        /// <summary>
        /// Closes the event with the message; it succeeded when status is "Success".
        /// </summary>
        Task Update_ADMP_Events(string message, string status, string details, Events events);

        /// <summary>
        /// Records a fault of the system in the activity log.
        /// </summary>
        Task Insert_ADMP_Faults(string systemName, string faultName, string message, string username);
    }
}
