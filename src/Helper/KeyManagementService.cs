using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace MelsaNix.Helper
{
    /// <summary>
    /// Holds one AES key and IV per client id, made on the client's first use and kept for the
    /// life of the process.
    /// </summary>
    public static class KeyManagementService
    {
        private static readonly ConcurrentDictionary<string, ClientKeyIV> _keys = new ConcurrentDictionary<string, ClientKeyIV>();

        public static ClientKeyIV? GetKeyAndIV(string clientId)
        {
            if (string.IsNullOrEmpty(clientId))
            {
                return null;
            }
            return _keys.GetOrAdd(clientId, _ =>
            {
                using var aes = Aes.Create();
                return new ClientKeyIV(Convert.ToBase64String(aes.Key), Convert.ToBase64String(aes.IV));
            });
        }
    }

    public record ClientKeyIV(string Key, string IV);
}
