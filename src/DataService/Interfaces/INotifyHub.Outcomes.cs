namespace MelsaNix.DataService.Interfaces
{
    public partial interface INotifyHub
    {
        /// <summary>
        /// The outcome of an action ({method, user_id, system_name, message, event_id}).
        /// </summary>
        Task GetMessage(object message);
    }
}
