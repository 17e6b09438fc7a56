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
        /// "YES" when the user's account is active and signed in.
        /// </summary>
        public string ISVALIDUSER { get; set; }
        /// <summary>
        /// The user's name, encrypted with the active token key.
        /// </summary>
        public string USER_ID { get; set; }
        public bool AccessGranted { get; set; }
        public bool IsRoot { get; set; }
        /// <summary>
        /// "failed" when the system's connection failed; null when it works.
        /// </summary>
        public string? connectionstate { get; set; }
      
    }
}
