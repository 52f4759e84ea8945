/*
 * Holds the string keys for full-text search settings, covering credentials, server address and
 * basic authentication options; each key's text equals its member name.
 */
namespace SelroLia.DOCs.Common.FullTextSearch
{
	public static class FullTextSearchSettingsConstants
	{
		public const string UserName = "UserName";
		public const string Password = "Password";
		public const string ServerAddress = "ServerAddress";
		public const string BasicAuthenticationEnabled = "BasicAuthenticationEnabled";
		public const string BasicAuthenticationCredentials = "BasicAuthenticationCredentials";
	}
}
