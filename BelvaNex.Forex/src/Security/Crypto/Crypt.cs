/*
 * Encrypts and decrypts strings with one AES key and IV, exchanging ciphertext as base64. A key is
 * loaded either from a file whose first line is the base64 key and whose second line is the base64
 * IV, or from byte arrays; Aes.Create supplies the remaining settings. Every call builds a fresh
 * encryptor or decryptor from the same key and IV under the mutex, which also guards loading.
 */
using BelvaNex.Forex.Security.Crypto;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BelvaNex.Forex.Security.Crypto
{
	public class Crypt : ICrypt, IDisposable
	{
		private Aes aes;
		private readonly object mutex = new object();

		public Crypt()
		{
			aes = null;
		}

		public void LoadKey(string keyPath)
		{
			if (keyPath == null) throw new ArgumentNullException(nameof(keyPath));

            var file = new FileInfo(keyPath);
            if (!file.Exists) throw new IOException(keyPath + " file does not exist");

			lock(mutex)
			{
				// The file overload loads only once; the byte-array overload has no such check and
				// replaces the current Aes.
				if(aes != null) {
					throw new InvalidOperationException("Object has been already initialized with a crypt key");
				}

				byte[] key, iv;
				using(var stream = file.OpenRead()) {
					using(var reader = new StreamReader(stream)) {
						var keySerialized = reader.ReadLine();
						// A missing line gives null, and FromBase64String then throws.
						var ivSerialized = reader.ReadLine();
						key = System.Convert.FromBase64String(keySerialized);
						iv = System.Convert.FromBase64String(ivSerialized);
					}
				}

				aes = Aes.Create();
				aes.IV = iv;
				// Key and IV must have valid AES sizes, or these setters throw.
				aes.Key = key ?? throw new InvalidOperationException();
			}
		}

		public void LoadKey(byte[] key, byte[] iv)
		{
			if (key == null) throw new ArgumentNullException(nameof(key));
			if (iv == null) throw new ArgumentNullException(nameof(iv));

			lock(mutex)
			{
				aes = Aes.Create();
				aes.IV = iv;
				aes.Key = key;
			}
		}

		public string DecryptBase64(string base64, Encoding encoding)
		{
			if (base64 == null) throw new ArgumentNullException(nameof(base64));

			if (aes == null) throw new InvalidOperationException("Aes has not been loaded");

			lock(mutex) {
				var data = System.Convert.FromBase64String(base64);
				var decryptedData = aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
				return encoding.GetString(decryptedData);
			}
		}

		public string EncryptToBase64(string data, Encoding encoding)
		{
			if (data == null) throw new ArgumentNullException(nameof(data));

			if (aes == null) throw new InvalidOperationException("Aes has not been loaded");

			lock(mutex) {
				var dataBuffer = encoding.GetBytes(data);
				var encryptedData = aes.CreateEncryptor().TransformFinalBlock(dataBuffer, 0, dataBuffer.Length);
				return System.Convert.ToBase64String(encryptedData);
			}
		}

		public void Dispose()
		{
			aes?.Dispose();
		}
	}
}
