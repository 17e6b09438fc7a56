/*
 * JWT options: a secret key string, an expiry in minutes, and an issuer.
 */
namespace MelsaNix.Models
{
    public class JwtOptions
    {
        public string SecretKey { get; set; }
        public int ExpiryMinutes { get; set; }
        public string Issuer { get; set; }
    }
}
