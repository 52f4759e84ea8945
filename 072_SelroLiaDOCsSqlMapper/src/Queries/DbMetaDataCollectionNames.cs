namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Names of the DbConnection.GetSchema collections the schema reader asks for; the common
	/// ones of System.Data.Common.DbMetaDataCollectionNames do not cover tables and columns.
	/// </summary>
	internal static class DbMetaDataCollectionNames
	{
		public const string Tables = "Tables";

		public const string Columns = "Columns";
	}
}
