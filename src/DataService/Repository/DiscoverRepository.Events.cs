using MelsaNix.Models;
using MelsaNix.Source_Files;

namespace MelsaNix.DataService.Repository
{
    public partial class DiscoverRepository
    {
        public async Task<EventsResult> Insert_ADMP_Events(string systemName, string eventName, string description, string username, string sessionId)
        {
            // system_id comes from a name-only lookup (target 0), so an unknown system name stores
            // 0. The event name fills both profile_name and action_type.
            var events = new Events
            {
                system_id = await dBSelector.GetSystemID(0, systemName), system_name = systemName, group_name = "", profile_name = eventName, action_type = eventName,
                information = description, session_id = sessionId, user_id = username, date_created = DateTime.Now,
            };
            // The same Events object is returned so Update_ADMP_Events can complete it later.
            // Addevents gets true here and false there.
            await utilitiesRepository.Addevents(events, true);
            return new EventsResult { EventResult = events };
        }

        public async Task Update_ADMP_Events(string message, string status, string details, Events events)
        {
            events.information = message;
            // Only the exact text "Success" counts as success. Any other status, including other
            // casing, is stored as a failure.
            events.is_success = status == "Success";
            events.is_completed = true;
            events.json_response = details;
            await utilitiesRepository.Addevents(events, false);
        }

        public async Task Insert_ADMP_Faults(string systemName, string faultName, string message, string username)
        {
            // Faults are written to the logs at Error severity, not to the events.
            await utilitiesRepository.AddLogs(LogSeverity.Error, Global.logsource, faultName, message, systemName, username);
        }
    }
}
