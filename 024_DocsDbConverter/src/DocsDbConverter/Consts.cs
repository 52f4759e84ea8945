namespace DocsDbConverter
{
	using System.Collections.Generic;

	using SelroLia.DOCs.Common;

	/// <summary> Консты </summary>
	static class Consts
	{
		/// <summary>
		/// Поддерживаемые платформы - исходная база
		/// </summary>
		internal static List<DatabaseServerType> SupportedFromPlatforms = new List<DatabaseServerType>
		{
			DatabaseServerType.SqlServer,
			DatabaseServerType.PostgreSql,
			DatabaseServerType.Oracle
		};

		/// <summary>
		/// Поддерживаемые платформы - база-приёмник
		/// </summary>
		internal static List<DatabaseServerType> SupportedToPlatforms = new List<DatabaseServerType>
		{
			DatabaseServerType.SqlServer,
			DatabaseServerType.PostgreSql,
			DatabaseServerType.Oracle
		};
	}
}
