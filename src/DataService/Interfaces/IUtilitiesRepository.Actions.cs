using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface IUtilitiesRepository
    {
        /// <summary>
        /// Whether an action can reach the system: status "LockedUser" when the user's account is
        /// not active, "NoResponse" when the system does not answer the agent (message says why),
        /// else "Connected".
        /// </summary>
        Task<ValidCredential> CheckConnection(string username, string session_id, string group_name, int target_id, string systemName, string connection_id);

        /// <summary>
        /// Sends the named redirection request (method) for an instance to the system at
        /// deviceAddress with its credentials, and an image URL where one is redirected; status
        /// "Success" when the system did it.
        /// </summary>
        Task<CommandError> ProcessRequest(string method, string deviceAddress, string username, string amtUserName, string amtPassword, int instance, int target_id, string systemName, string URL = "");

        /// <summary>
        /// Stores the event as a finished notification for each system: its description with the
        /// user filled in, successful as Sendsuccess says.
        /// </summary>
        Task SaveNotifications_System(Events events, string systemName, string session_id, string username, string source, bool Sendsuccess, bool Sendinfo, bool SenderrorinBulk, bool SendSuccessinBulk, bool Sendinfoinbulk, int[] targetIds);

        /// <summary>
        /// Stores a failed notification for the system.
        /// </summary>
        void SaveNotifications_Error(string eventId, string? eventName, string description, string systemName, string severity, string session_id, string username, string source, bool Sendsuccess, bool Senderror, bool Senderrorinbulk, bool Sendinfoinbulk, bool Sendsuccessinbulk);

        Task EventsSave(Events events);

        /// <summary>
        /// Whether the user's session is open: the account is active and signed in.
        /// </summary>
        Task<bool> CheckSessionId(string username, string session_id, string? user_group);

        /// <summary>
        /// The number a session's activity is recorded under: the id of the signed-in user, "0" when
        /// the user has no open session.
        /// </summary>
        Task<string> Get_TPRNO_AccordingSession(string username, string session_id, string databaseChoice);
    }
}
