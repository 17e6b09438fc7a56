namespace MelsaNix.DataService.Repository
{
    public partial class NotifyHub
    {
        /// <summary>
        /// Adds the caller's connection to a group, so that it gets what is sent to that group.
        /// </summary>
        public Task JoinGroup(string group_name) => Groups.AddToGroupAsync(Context.ConnectionId, group_name);
    }
}
