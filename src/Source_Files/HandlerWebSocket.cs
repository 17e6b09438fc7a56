using MelsaNix.DataService.Interfaces;
using MelsaNix.DataService.Repository;
using MelsaNix.Models;
using Microsoft.AspNetCore.SignalR;

namespace MelsaNix.Source_Files
{
    /// <summary>
    /// Pushes an event to one client's SignalR connection, as it stands: nothing is stored.
    /// </summary>
    public static class HandlerWebSocket
    {
        /// <summary>
        /// Each Events field is copied to the Message field of the same name, so a field added to
        /// both must be added here too. An unknown connection id receives nothing, and the send
        /// does not fail.
        /// </summary>
        public static Task NotifyToClient(IHubContext<NotifyHub, INotifyHub> hubContext, IUtilitiesRepository utilitiesRepository, Events events, string connectionId)
        {
            return hubContext.Clients.Client(connectionId).BroadcastMessage(new Message
            {
                information = events.information,
                system_id = events.system_id,
                event_id = events.event_id,
                system_name = events.system_name,
                group_name = events.group_name,
                profile_name = events.profile_name,
                session_id = events.session_id,
                user_id = events.user_id,
                action_type = events.action_type,
                is_success = events.is_success,
                json_response = events.json_response,
                is_completed = events.is_completed,
                is_viewed = events.is_viewed,
                date_created = events.date_created,
                date_modified = events.date_modified,
            });
        }
    }
}
