using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelroLia.DOCs.Common.Encryption
{
	/// <summary>
	/// AES-256-CBC of UTF-8 text with a key taken from a password (its SHA-256 hash). The output is
	/// the random 16-byte IV followed by the cipher text.
	/// </summary>
	public static class AesOldHelper
	{
		private const int IvLength = 16;

		public static byte[] EncryptBytes(string text, string password)
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));

			using (var aes = Create(password))
			{
				aes.GenerateIV();
				using (var stream = new MemoryStream())
				{
					stream.Write(aes.IV, 0, IvLength);
					using (var crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] bytes = Encoding.UTF8.GetBytes(text);
						crypto.Write(bytes, 0, bytes.Length);
					}
					return stream.ToArray();
				}
			}
		}

		/// <summary>
		/// The text, or null when the bytes are missing, too short or not encrypted with this
		/// password.
		/// </summary>
		public static string DecryptBytes(byte[] bytes, string password)
		{
			if (bytes == null || bytes.Length <= IvLength)
				return null;

			try
			{
				using (var aes = Create(password))
				{
					var iv = new byte[IvLength];
					Buffer.BlockCopy(bytes, 0, iv, 0, IvLength);
					aes.IV = iv;
					using (var decryptor = aes.CreateDecryptor())
					{
						byte[] plain = decryptor.TransformFinalBlock(bytes, IvLength, bytes.Length - IvLength);
						return Encoding.UTF8.GetString(plain);
					}
				}
			}
			catch (CryptographicException)
			{
				return null;
			}
		}

		private static Aes Create(string password)
		{
			if (password == null)
				throw new ArgumentNullException(nameof(password));

			var aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			using (var sha = SHA256.Create())
				aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(password));
			return aes;
		}
	}
}
