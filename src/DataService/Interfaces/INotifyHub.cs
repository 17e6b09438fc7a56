/*
 * Declares broadcasting a single Message as an awaitable Task.
 */
using MelsaNix.Models;

namespace MelsaNix.DataService.Interfaces
{
    public partial interface INotifyHub
    {
        Task BroadcastMessage(Message message);
    }
}
