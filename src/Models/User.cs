namespace MelsaNix.Models
{
    /// <summary>
    /// A portal user as the redirection actions check it (portal_users); users are not deleted
    /// there but made inactive, and none signs in from the mobile client.
    /// </summary>
    public class User
    {
        public string UserName { get; set; } = default!;
        public bool IsActive { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsAndroidUser { get; set; }
    }
}
