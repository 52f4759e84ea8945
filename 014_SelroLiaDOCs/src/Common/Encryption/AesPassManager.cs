namespace SelroLia.DOCs.Common.Encryption
{
	/// <summary>
	/// Passwords kept in the tools' settings files: a password may be written there encrypted
	/// (AESHelper text under the product's settings key) or as plain text.
	/// </summary>
	public static class AesPassManager
	{
		private const string SettingsKey = "SelroLia.DOCs.Settings";

		/// <summary>
		/// The decrypted password, or null when the value is empty or no encrypted text (a plain
		/// password), which callers keep as it is; shouldReencrypt then tells that the value is
		/// stored unencrypted.
		/// </summary>
		public static string DecryptPassword(string password, bool throwOnError, out bool shouldReencrypt)
		{
			shouldReencrypt = false;
			if (string.IsNullOrEmpty(password))
				return null;

			string decrypted = AESHelper.Decrypt(password, SettingsKey);
			if (decrypted == null)
			{
				if (throwOnError)
					throw new System.Security.Cryptography.CryptographicException("The password is not encrypted with the settings key");
				shouldReencrypt = true;
			}

			return decrypted;
		}
	}
}
