/*
 * Generates a 2048-bit RSA key pair per client id and stores both keys as Base64 text, the public
 * key in SubjectPublicKeyInfo form and the private key in PKCS#8 form. The store is static, so
 * every instance shares it. GenerateKeys must run before the getters, which return null for
 * unknown ids.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace MelsaNix.Helper
{
    public class KeyStorage
    {
        private static readonly Dictionary<string, (string PublicKey, string PrivateKey)> _keyStore = new Dictionary<string, (string PublicKey, string PrivateKey)>();

        private Dictionary<string, Tuple<string, string>> myDictionary = new Dictionary<string, Tuple<string, string>>();

        /// <summary>
        /// Generates an RSA key pair and stores it in a dictionary with the client id as key.
        /// </summary>
        /// <param name="clientId"></param>
        public void GenerateKeys(string clientId)
        {
            using (var rsa = RSA.Create(2048))
            {
                var publicKey = Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo());
                var privateKey = Convert.ToBase64String(rsa.ExportPkcs8PrivateKey());
                // Calling this again for the same id overwrites the earlier pair.
                _keyStore[clientId] = (publicKey, privateKey);
            }
        }

        public string GetPublicKey(string clientId)
        {
            return _keyStore.TryGetValue(clientId, out var keys) ? keys.PublicKey : null;
        }

        public string GetPrivateKey(string clientId)
        {
            return _keyStore.TryGetValue(clientId, out var keys) ? keys.PrivateKey : null;
        }
    }
}
