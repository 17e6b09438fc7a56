namespace MelsaNix.Models
{
    public class ValidCredential
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public int Authentication_id { get; set; }
        public bool IsSelfsigned { get; set; }
        public string SystemType { get; set; }
        /// <summary>
        /// "failed" when the system's connection failed; null when it works.
        /// </summary>
        public string? connectionstate { get; set; }
      
    }
}
