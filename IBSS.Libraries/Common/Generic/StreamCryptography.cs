using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace IBSS.Libraries.Common.Generic
{
    /// <summary>
    /// One symmetric scheme for a stream sent between the Web API and the Web Client: AES-256 (CBC,
    /// PKCS7) with the SHA-256 of the key text as key and a random IV written before the cipher text.
    /// </summary>
    public static class StreamCryptography
    {
        private const int IvLength = 16;

        /// <summary>
        /// The stream's content (from where it stands) encrypted with the key, as a new stream at its start.
        /// </summary>
        public static Stream Encrypt(this Stream plain, string key)
        {
            using (var aes = Create(key))
            using (var encryptor = aes.CreateEncryptor())
            {
                byte[] content = ReadAll(plain);
                var cipher = new MemoryStream();
                cipher.Write(aes.IV, 0, aes.IV.Length);
                byte[] encrypted = encryptor.TransformFinalBlock(content, 0, content.Length);
                cipher.Write(encrypted, 0, encrypted.Length);
                cipher.Position = 0;
                return cipher;
            }
        }

        /// <summary>
        /// The content of a stream that Encrypt made with the same key, as a new stream at its start;
        /// the stream needn't be seekable. Another key or a damaged stream throws CryptographicException.
        /// </summary>
        public static Stream Decrypt(this Stream cipher, string key)
        {
            byte[] content = ReadAll(cipher);
            if (content.Length < IvLength)
                throw new CryptographicException("The stream is too short to be encrypted");

            using (var aes = Create(key))
            {
                aes.IV = content.Take(IvLength).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                    return new MemoryStream(decryptor.TransformFinalBlock(content, IvLength, content.Length - IvLength));
            }
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var content = new MemoryStream())
            {
                stream.CopyTo(content);
                return content.ToArray();
            }
        }

        private static Aes Create(string key)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var sha = SHA256.Create())
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            return aes;
        }
    }
}
