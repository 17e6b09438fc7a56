/*
 * Exposes a SignalR hub method returning the caller's current connection id.
 */
using MelsaNix.DataService.Interfaces;
using Microsoft.AspNetCore.SignalR;

namespace MelsaNix.DataService.Repository
{
    public partial class NotifyHub :Hub<INotifyHub>
    {

        public string GetConnectionId() => Context.ConnectionId;
    }
}
