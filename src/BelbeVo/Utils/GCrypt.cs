using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace BelbeVo.Utils
{
	/// <summary>
	/// Symmetric encryption of the settings kept in the registry: AES keyed from a
	/// passphrase and a salt, text in and Base64 text out.
	/// </summary>
	public class GCrypt
	{
		private byte[] key;
		private byte[] iv;

		public GCrypt(string passphrase, string salt)
		{
			// The derivation needs at least eight bytes of salt: hash the salt string.
			byte[] saltBytes = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(salt));
			Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(passphrase, saltBytes, 1000);
			key = derive.GetBytes(32);
			iv = derive.GetBytes(16);
		}

		/// <summary>
		/// Encrypts the text; null gives null.
		/// </summary>
		public string Encrypt(string text)
		{
			if (text == null)
			{
				return null;
			}
			byte[] plain = Encoding.UTF8.GetBytes(text);
			using (Rijndael aes = Rijndael.Create())
			{
				ICryptoTransform enc = aes.CreateEncryptor(key, iv);
				return Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
			}
		}

		/// <summary>
		/// Decrypts what Encrypt gave; null, or a value that does not decrypt, gives null.
		/// </summary>
		public string Decrypt(string text)
		{
			if (text == null)
			{
				return null;
			}
			try
			{
				byte[] cipher = Convert.FromBase64String(text);
				using (Rijndael aes = Rijndael.Create())
				{
					ICryptoTransform dec = aes.CreateDecryptor(key, iv);
					return Encoding.UTF8.GetString(dec.TransformFinalBlock(cipher, 0, cipher.Length));
				}
			}
			catch (FormatException)
			{
				return null;
			}
			catch (CryptographicException)
			{
				return null;
			}
		}
	}
}
