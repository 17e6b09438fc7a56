/*
 * Holds a salt, challenge and iteration count, all kept as strings.
 */
namespace MelsaNix.Models
{
    public class CryptoInfo
    {
        public string salt { get; set; }
        public string challenge { get; set; }
        public string iterations { get; set; }
    }

}
