namespace MelsaNix.DataService.Interfaces
{
    public partial interface INotifyHub
    {
        /// <summary>
        /// What an action on a system does now, for the user ({message}).
        /// </summary>
        Task broadcastMessage(string username, object message);
    }
}
