/*
 * Holds the name prefixes that name normalization treats as system prefixes, the ordered list that
 * FindSystemPrefix scans, and the one rule for replacing a stripped prefix.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Database.Extensions
{
	public static class SystemPrefixesConsts
	{
		public static class Prefixes
		{
			public const string Pk = "PK_";
			public const string Fk = "FK_";
			public const string Sq = "SQ_";
			public const string Sqi = "SQI_";
			public const string Df2 = "DF__";
			public const string Df = "DF_";
			public const string Sqs = "SQS_";
			public const string Uk = "UK_";
			public const string Bi = "BI_";
			public const string Bii = "BII_";
			public const string Bu = "BU_";
			public const string Bd = "BD_";
			public const string Ai = "AI_";
			public const string Au = "AU_";
			public const string Aa = "AA_";
			public const string Cl = "CL_";
			public const string Ci = "CI_";
			public const string Cx = "CX_";
			public const string Ix = "IX_";
			public const string Ixd = "IXD_";
			public const string Idx = "IDX_";
			public const string s_ = "s_";
		}

		internal static string GetSystemPrefixReplacer( string systemPrefix )
		{
			// Only s_ has a replacement, so s_Orders becomes c_Orders. The empty result for any
			// other prefix makes NormalizeUniqueName keep stripping further prefixes.
			return systemPrefix == Prefixes.s_ ? "c_" : string.Empty;
		}

		/// <summary>
		/// FindSystemPrefix returns the first entry that matches. DF__ comes before DF_, so
		/// DF__Name loses DF__ as a whole rather than only DF_.
		/// </summary>
		public static readonly IEnumerable<string> PrefixesList = new[]
		{
			// Порядок следования важен, т.к. при нормализации идет проверка пока мы не достигнем последней буквы префикса!
			Prefixes.Pk, Prefixes.Fk, Prefixes.Sq, Prefixes.Sqi, Prefixes.Df2, Prefixes.Df,
			Prefixes.Sqs, Prefixes.Uk, Prefixes.Bi, Prefixes.Bii, Prefixes.Bu, Prefixes.Bd,
			Prefixes.Ai, Prefixes.Au, Prefixes.Aa, Prefixes.Cl, Prefixes.Ci, Prefixes.Cx,
			Prefixes.Ix, Prefixes.Ixd, Prefixes.Idx, Prefixes.s_
		};
	}
}
