using Microsoft.AspNetCore.Cors.Infrastructure;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace MelsaNix.Helper
{
    public class AesEncryptionService
    {
        /// <summary>
        /// Used only by the instance helpers below; their UTF-8 bytes become the AES key and IV.
        /// </summary>
        private string EncryptKey = "YOUR_AES_KEY_16B";
        private string EncryptIV = "YOUR_AES_IV_16B_";

        /// <summary>
        /// Output is Base64 of IV (16 bytes), ciphertext, then a 32-byte HMAC. Example: 5 ASCII
        /// characters pad to 16 bytes, giving 16 + 16 + 32 = 64 bytes, or 88 Base64 characters.
        /// </summary>
        public static string EncryptString(string clientId,string plainText)
        {
            // An unknown client id throws before anything is encrypted.
            var clientKeyIV = KeyManagementService.GetKeyAndIV(clientId);
            if (clientKeyIV == null)
            {
                throw new Exception("Invalid Client Id");
            }

            // The decoded key must be 16, 24 or 32 bytes, or assigning it to Aes throws.
            byte[] key = Convert.FromBase64String(clientKeyIV.Key);
            using (Aes aesAlg = Aes.Create())
            {
                // A fresh IV for every message, sent ahead of the ciphertext, and an HMAC-SHA256
                // of both after it.
                aesAlg.Key = key;
                aesAlg.GenerateIV();
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    // Written straight to the memory stream, so the IV stays readable ahead of the
                    // encrypted bytes.
                    msEncrypt.Write(aesAlg.IV);
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                    }
                    // Taken after the writer and CryptoStream are disposed, since only then is the
                    // final padded block written; ToArray still works on the closed MemoryStream.
                    byte[] message = msEncrypt.ToArray();
                    // The MAC covers IV and ciphertext both.
                    return Convert.ToBase64String(message.Concat(HMACSHA256.HashData(MacKey(key), message)).ToArray());
                }
            }
        }

        public static string DecryptString(string clientId, string cipherText)
        {
            var clientKeyIV = KeyManagementService.GetKeyAndIV(clientId);
            if (clientKeyIV == null)
            {
                throw new Exception("Invalid Client Id");
            }

            byte[] key = Convert.FromBase64String(clientKeyIV.Key);

            byte[] buffer = Convert.FromBase64String(cipherText);
            // Splits off the trailing 32-byte tag; input shorter than 32 bytes throws here.
            byte[] message = buffer[..^32];
            // Checked before any decryption, so altered input never reaches the padding check;
            // FixedTimeEquals takes the same time however many bytes match.
            if (!CryptographicOperations.FixedTimeEquals(HMACSHA256.HashData(MacKey(key), message), buffer[^32..]))
            {
                throw new CryptographicException("The message was altered");
            }
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = message[..16];

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                // Ciphertext starts after the 16-byte IV.
                using (var msDecrypt = new MemoryStream(message, 16, message.Length - 16))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (var srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted text from the stream
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The HMAC key of a client, derived from its AES key.
        /// </summary>
        private static byte[] MacKey(byte[] key) => HMACSHA256.HashData(key, Encoding.UTF8.GetBytes("mac"));

        /// <summary>
        /// Writes pass through AES and then Base64 before reaching responseStream; the caller must
        /// dispose the returned stream to flush the final block.
        /// </summary>
        private CryptoStream EncryptStream(Stream responseStream)
        {
            Aes aes = GetEncryptionAlgorithm(); // Get the Aes encryption algorithm with the key and IV used for encryption

            ToBase64Transform toBase64Transform = new ToBase64Transform(); // Create a Base64 transform for encoding
            CryptoStream csEncryptBase64 = new CryptoStream(responseStream, toBase64Transform, CryptoStreamMode.Write); // Create a CryptoStream for Base64 encoding

            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV); // Create an encryptor using the key and IV as the transformation type
            CryptoStream csEncrypt = new CryptoStream(csEncryptBase64, encryptor, CryptoStreamMode.Write); // Create a CryptoStream for AES encryption with Base64 encoding

            return csEncrypt; // Return the CryptoStream for encrypted data
        }


        private static byte[] Encrypt(string plainText)
        {
            byte[] encrypted;
            // Create an encryptor to perform the stream transform.
            using (AesManaged aesAlg = new AesManaged())
            {
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }

                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            return encrypted;
        }

        /// <summary>
        /// The reverse chain: Base64 is decoded, whitespace ignored, then decrypted.
        /// </summary>
        private Stream DecryptStream(Stream cipherStream)
        {
            Aes aes = GetEncryptionAlgorithm(); // Get the Aes encryption algorithm with the key and IV used for decryption

            // Create a Base64 transform and a CryptoStream for Base64 decoding
            FromBase64Transform fromBase64Transform = new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces);
            CryptoStream csDecryptBase64 = new CryptoStream(cipherStream, fromBase64Transform, CryptoStreamMode.Read);

            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV); // Create a decryptor using the key and IV as the transformation type
            CryptoStream csDecrypt = new CryptoStream(csDecryptBase64, decryptor, CryptoStreamMode.Read); // Create a CryptoStream for AES decryption with Base64 decoding

            return csDecrypt; // Return the CryptoStream for decrypted data
        }

        /// <summary>
        /// Expects plain Base64 ciphertext with no IV prefix or MAC, unlike the static overload.
        /// </summary>
        private string DecryptString(string cipherText)
        {
            // Create AES instance with the same key and IV used for encryption
            Aes aes = GetEncryptionAlgorithm(); // Get the Aes encryption algorithm with the key and IV used for decryption

            // Convert the encrypted string back into bytes
            byte[] encryptedBytes = Convert.FromBase64String(cipherText);

            // Create a memory stream with the encrypted bytes
            MemoryStream memoryStream = new MemoryStream(encryptedBytes);

            // Create a decryptor using the key and IV as the transformation type
            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            // Create a CryptoStream for decryption
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Read the decrypted bytes from the CryptoStream
            StreamReader streamReader = new StreamReader(cryptoStream);
            string decryptedString = streamReader.ReadToEnd();

            return decryptedString;
        }

        /// <summary>
        /// The IV must be 16 bytes and the key 16, 24 or 32, or the setters throw.
        /// </summary>
        private Aes GetEncryptionAlgorithm()
        {
            Aes aes = Aes.Create(); // Create an instance of the Aes encryption algorithm
            byte[] key = Encoding.UTF8.GetBytes(EncryptKey); // Get the encryption key as bytes
            byte[] iv = Encoding.UTF8.GetBytes(EncryptIV); // Get the encryption IV as bytes

            aes.Key = key; // Set the encryption key in the Aes algorithm
            aes.IV = iv; // Set the encryption IV in the Aes algorithm

            return aes; // Return the Aes encryption algorithm with the key and IV set
        }
    }
}
