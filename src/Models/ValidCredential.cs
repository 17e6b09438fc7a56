namespace MelsaNix.Models
{
    public class ValidCredential
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public int Authentication_id { get; set; }
        public bool IsSelfsigned { get; set; }
        public string SystemType { get; set; }
      
    }
}
