namespace SqlServerObfuscators
{
	/// <summary>
	/// The obfuscator's SQL Server assembly: the masking functions of Helpers.Randomizers, which the
	/// obfuscator installs into a SQL Server database to mask there (DdoSettings.SqlServerObfuscators
	/// names this assembly's file).
	/// </summary>
	public static class SqlServerObfuscators
	{
	}
}
