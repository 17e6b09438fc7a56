namespace MelsaNix.Models
{
    /// <summary>
    /// A portal user as the user list shows it, with its role.
    /// </summary>
    public class Userinformation
    {
        public int user_id { get; set; }
        public string? usertype { get; set; }
        public string? username { get; set; }
        public string? email { get; set; }
        public bool is_active { get; set; }
        public string? created_by { get; set; }
        public string? text { get; set; }
        public int role_id { get; set; }
    }
}
