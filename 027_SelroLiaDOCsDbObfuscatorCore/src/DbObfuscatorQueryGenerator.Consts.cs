using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DbObfuscatorCore
{
	public static class Consts
	{
		/// <summary>
		/// Only these database servers are supported.
		/// </summary>
		public static readonly List<DatabaseServerType> SupportedPlatforms = new List<DatabaseServerType>
		{
			DatabaseServerType.SqlServer,
			DatabaseServerType.Oracle,
			DatabaseServerType.PostgreSql
		};

		/// <summary>
		/// All five text-like types map to this one routine through this constant.
		/// </summary>
		public const string ObfuscateStringFunc = "ObfuscateString";

		public static readonly HashSet<ParameterTypeId> SupportedParameterTypes = new HashSet<ParameterTypeId>
		{
		  ParameterTypeId.Integer,
		  ParameterTypeId.Long,
		  ParameterTypeId.Date,
		  ParameterTypeId.Time,
		  ParameterTypeId.DateTime,
		  ParameterTypeId.Decimal,
		  ParameterTypeId.Currency,
		  ParameterTypeId.Double,
		  ParameterTypeId.Weight,

		  ParameterTypeId.Char,
		  ParameterTypeId.String,
		  ParameterTypeId.Formatted,
		  ParameterTypeId.Text,
		  ParameterTypeId.Inscription
		};

		public static readonly Dictionary<ParameterTypeId, string> ObfuscateFunctions = new Dictionary<ParameterTypeId, string>{
		  { ParameterTypeId.Integer, "ObfuscateInt" },
		  { ParameterTypeId.Long, "ObfuscateLong" },
		  { ParameterTypeId.Date, "ObfuscateDateTime" },
		  { ParameterTypeId.Time, "ObfuscateDateTime" },
		  { ParameterTypeId.DateTime, "ObfuscateDateTime" },
		  { ParameterTypeId.Decimal, "ObfuscateDecimal" },
		  { ParameterTypeId.Currency, "ObfuscateLong" },
		  { ParameterTypeId.Double, "ObfuscateDouble" },
		  { ParameterTypeId.Weight, "ObfuscateDouble" },

		  { ParameterTypeId.Char, ObfuscateStringFunc },
		  { ParameterTypeId.String, ObfuscateStringFunc },
		  { ParameterTypeId.Formatted, ObfuscateStringFunc },
		  { ParameterTypeId.Text, ObfuscateStringFunc },
		  { ParameterTypeId.Inscription, ObfuscateStringFunc }
		};

		/// <summary>
		/// Date and time types listed here cannot be scrambled into unique values, so a field that
		/// must stay unique cannot use these types.
		/// </summary>
		public static readonly HashSet<ParameterTypeId> NotSupportedUniqueObfuscation = new HashSet<ParameterTypeId>
		{
		  ParameterTypeId.DateTime,
		  ParameterTypeId.Date,
		  ParameterTypeId.Time
		};
	}
}
