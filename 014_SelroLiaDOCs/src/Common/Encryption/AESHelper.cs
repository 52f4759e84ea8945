using System;

namespace SelroLia.DOCs.Common.Encryption
{
	/// <summary>
	/// AES encryption of text with a password, as Base64 text: the AesOldHelper bytes (random IV
	/// followed by the AES-256-CBC cipher text) written as Base64.
	/// </summary>
	public static class AESHelper
	{
		public static string Encrypt(string text, string password)
		{
			return Convert.ToBase64String(AesOldHelper.EncryptBytes(text, password));
		}

		/// <summary>
		/// The text, or null when the input is not Base64 or not encrypted with this password.
		/// </summary>
		public static string Decrypt(string encryptedText, string password)
		{
			if (string.IsNullOrEmpty(encryptedText))
				return null;

			byte[] bytes;
			try
			{
				bytes = Convert.FromBase64String(encryptedText);
			}
			catch (FormatException)
			{
				return null;
			}

			return AesOldHelper.DecryptBytes(bytes, password);
		}
	}
}
