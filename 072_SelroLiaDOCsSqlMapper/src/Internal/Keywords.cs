/*
 * String constants for connection-string keys, OLE DB provider names and provider identifiers used
 * across the database code.
 */
namespace SelroLia.DOCs.SqlMapper.Internal
{
	internal static class Keywords
	{
		public const string Provider = "Provider";
		/// <summary>
		/// Contains a space, matching the usual connection-string key form.
		/// </summary>
		public const string DataSource = "Data Source";
		public const string ServerName = "ServerName";
		public const string UserName = "UserName";
		public const string SchemaName = "SchemaName";
		public const string SchemeName = "SchemeName";
		public const string DatabaseName = "DatabaseName";
		public const string DatabasePassword = "DatabasePassword";

		public const string JetProvider = "Microsoft.Jet.OLEDB.4.0";
		public const string AceProvider = "Microsoft.ACE.OLEDB.12.0";
		public const string FoxProProvider = "vfpoledb";
		public const string UserId = "User ID";
		public const string Password = "Password";

		public const string ExtendedProperties = "Extended Properties";

		/// <summary>
		/// Lower-case identifiers for the providers, including the two OLE DB provider names also
		/// listed above in mixed case.
		/// </summary>
		public const string SqlServer = "sqlserver";
		public const string PostgreSql = "postgresql";
		public const string Oracle = "oracle";
		public const string SQLite = "sqlite";
		public const string Jet = "microsoft.jet.oledb.4.0";
		public const string Ace = "microsoft.ace.oledb.12.0";

		public const string ResultTableName = "RESULT";
	}
}
