using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DbObfuscatorCore
{
	public static class Consts
	{
		public static readonly List<DatabaseServerType> SupportedPlatforms = new List<DatabaseServerType>
		{
			DatabaseServerType.SqlServer,
			DatabaseServerType.Oracle,
			DatabaseServerType.PostgreSql
		};

		/// <summary>
		/// Reused below as the mapped value for all five text types, so they resolve to one
		/// function.
		/// </summary>
		public const string ObfuscateStringFunc = "ObfuscateString";

		public static readonly HashSet<ParameterTypeId> SupportedParameterTypes = new HashSet<ParameterTypeId>
		{
		  ParameterTypeId.Int,
		  ParameterTypeId.BigInt,
		  ParameterTypeId.Date,
		  ParameterTypeId.Time,
		  ParameterTypeId.DateTime,
		  ParameterTypeId.Decimal,
		  ParameterTypeId.Money,
		  ParameterTypeId.Double,
		  ParameterTypeId.Float,

		  ParameterTypeId.Char,
		  ParameterTypeId.NVarChar,
		  ParameterTypeId.Rtf,
		  ParameterTypeId.Text,
		  ParameterTypeId.VarChar
		};

		public static readonly Dictionary<ParameterTypeId, string> ObfuscateFunctions = new Dictionary<ParameterTypeId, string>{
		  { ParameterTypeId.Int, "ObfuscateInt" },
		  { ParameterTypeId.BigInt, "ObfuscateLong" },
		  { ParameterTypeId.Date, "ObfuscateDateTime" },
		  { ParameterTypeId.Time, "ObfuscateDateTime" },
		  { ParameterTypeId.DateTime, "ObfuscateDateTime" },
		  { ParameterTypeId.Decimal, "ObfuscateDecimal" },
		  { ParameterTypeId.Money, "ObfuscateLong" },
		  { ParameterTypeId.Double, "ObfuscateDouble" },
		  { ParameterTypeId.Float, "ObfuscateDouble" },

		  { ParameterTypeId.Char, ObfuscateStringFunc },
		  { ParameterTypeId.NVarChar, ObfuscateStringFunc },
		  { ParameterTypeId.Rtf, ObfuscateStringFunc },
		  { ParameterTypeId.Text, ObfuscateStringFunc },
		  { ParameterTypeId.VarChar, ObfuscateStringFunc }
		};

		public static readonly HashSet<ParameterTypeId> NotSupportedUniqueObfuscation = new HashSet<ParameterTypeId>
		{
		  ParameterTypeId.DateTime,
		  ParameterTypeId.Date,
		  ParameterTypeId.Time
		};
	}
}
