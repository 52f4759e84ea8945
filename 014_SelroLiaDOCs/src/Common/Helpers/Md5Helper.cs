using SelroLia.DOCs.Common.Encryption;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// MD5 hash of a password in the form the users reference stores it (32 lower-case hex digits),
	/// the same hash that MD5HashString compares on log-in.
	/// </summary>
	public static class Md5Helper
	{
		public static string GetMD5Hash(string value)
		{
			return MD5HashString.Encrypt(value);
		}
	}
}
