/*
 * Wraps request data as a SecureString in SecureData.
 */
using System.Security;

namespace MelsaNix.Models
{
    public class SecureRequestModel
    {
        public SecureString SecureData { get; set; }
    }

}
