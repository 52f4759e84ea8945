using System.Collections.Generic;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Extensions
{
	public static class DbSystemObjectConsts
	{
		/// <summary>
		/// Maximum identifier lengths per engine. Oracle uses 30 here, and the 128 limit is kept
		/// separate under Oracle12CR2.
		/// </summary>
		public static class NameMaxLength
		{
			public const int SqlServer = 128;
			public const int PostgreSql = 63;
			public const int Oracle = 30;

			/// <summary>
			/// Для Oracle 12c R2 и выше (возможно только для обычных таблиц, inline ограничились 30 символами,
			/// описание https://docs.oracle.com/en/database/oracle/oracle-database/18/newft/new-features.html#GUID-A7E71512-1A19-4FF7-8166-532E24799FBD)
			/// </summary>
			public const int Oracle12CR2 = 128;
		}

		/// <summary>
		/// Lookup keyed by server type. It only covers the three engines and is fixed to the
		/// 30-character Oracle limit, whatever the version.
		/// </summary>
		public static readonly IReadOnlyDictionary<DatabaseServerType, int> NameMaxLengths = new Dictionary<DatabaseServerType, int>
		{
			{ DatabaseServerType.SqlServer, NameMaxLength.SqlServer },
			{ DatabaseServerType.PostgreSql, NameMaxLength.PostgreSql },
			{ DatabaseServerType.Oracle, NameMaxLength.Oracle }
		};

		/// <summary>
		/// Спец символы [()-.\/
		/// </summary>
		public static readonly Regex RxSpecSymbols = new Regex( $@"[\[\]'""`+\-.,() \\/]", RegexOptions.Compiled );
	}
}
