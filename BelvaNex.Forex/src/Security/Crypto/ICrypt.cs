using System;
using System.Security.Cryptography;
using System.Text;

namespace BelvaNex.Forex.Security.Crypto
{
    /// <summary>
    /// Implementers are disposable, so loaded key material can be released with Dispose.
    /// </summary>
    public interface ICrypt : IDisposable
    {
        /// <summary>
        /// Loads key from specified path.
        /// </summary>
        /// <param name="keyPath"></param>
        void LoadKey(String keyPath);

        /// <summary>
        /// Loads key and IV from byte arrays
        /// </summary>
        /// <param name="key"></param>
        void LoadKey(Byte[] key, Byte[] iv);

        /// <summary>
        /// Decrypts base64 encoded string to it's unencrypted form
        /// </summary>
        /// <param name="base64"></param>
        /// <param name="encoding"></param>
        String DecryptBase64(String base64, Encoding encoding);

        /// <summary>
        /// Encrypts a string and returns it's base64 encoded value
        /// </summary>
        /// <param name="data"></param>
        /// <param name="encoding"></param>
        String EncryptToBase64(String data, Encoding encoding);
    }
}
