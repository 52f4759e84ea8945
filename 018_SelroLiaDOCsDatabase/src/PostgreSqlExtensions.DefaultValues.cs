/*
 * Tests in a fixed order on a lowercased copy of the default, and the first match wins. GUID
 * generators and date functions are tested first, for any column type, and are replaced by the
 * gateway's SystemFunctions expressions. After that come integer, boolean and GUID column rules,
 * then N'...' string constants, then the text returned unchanged.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
	public static partial class PostgreSqlExtensions
	{
		/// <summary>
		/// Переводит значение по умолчанию столбца SQL Server (например "(getdate())", "((0))",
		/// "(N'text')", "(newid())") в выражение PostgreSQL, как <see cref="ConvertFromOracleDefaultValue"/>
		/// для Oracle. Нераспознанное значение возвращается как есть.
		/// </summary>
		public static string ConvertFromSqlServerDefaultValue(DatabaseGateway postgreSqlDatabase, ParameterTypeId type, string defaultValue)
		{
			// An empty default is returned before the gateway is checked, so a null gateway is
			// only rejected when there is a value to convert.
			if (string.IsNullOrEmpty(defaultValue))
			{
				return defaultValue;
			}
			if (postgreSqlDatabase == null)
			{
				throw new ArgumentNullException("postgreSqlDatabase");
			}

			var systemFunctions = postgreSqlDatabase.SystemFunctions;

			var origenal = defaultValue;
			// Matching uses the lowercase copy; extracted text comes from origenal, so the case of
			// string constants is kept.
			defaultValue = defaultValue.ToLowerInvariant();

			if (defaultValue.Contains("newid()") || defaultValue.Contains("newsequentialid()"))
			{
				return systemFunctions.NewGuid();
			}
			if (defaultValue.Contains("getdate()") || defaultValue.Contains("getutcdate()") || defaultValue.Contains("sysdatetime()")
				|| defaultValue.Contains("current_timestamp") || defaultValue.Contains("f_getdatetimeoffset"))
			{
				return systemFunctions.Now();
			}

			var isNumber = type == ParameterTypeId.Int
						 || type == ParameterTypeId.TinyInt
						 || type == ParameterTypeId.BigInt
						 || type == ParameterTypeId.SmallInt
				;
			if (isNumber)
			{
				// ('5') / (N'5') - число в кавычках; ((42)) - число в скобках
				if (defaultValue.Contains("(n'") || defaultValue.Contains("('"))
				{
					return origenal.ExtractFrom("'", "'");
				}

				// Spaces, quotes and brackets are trimmed from both ends: "((42))" gives 42 and
				// "((-1))" gives -1; text that does not parse falls through to the later steps.
				if (Int64.TryParse(defaultValue.Trim(' ', '\'', '(', ')'), out var result))
				{
					return result.ToString();
				}
			}

			// Any '1' counts as true, so "((1))" gives "(true)"; "((0))" and every other boolean
			// default give "(false)".
			if (type == ParameterTypeId.Boolean)
			{
				// ((1)) / ('true') - true, прочее - false
				if (defaultValue.Contains('1') || defaultValue.IndexOf("true", StringComparison.OrdinalIgnoreCase) > -1)
				{
					return "(true)";
				}
				return "(false)";
			}

			// Only a default holding Guid.Empty's text is converted, with a uuid cast; other GUID
			// constants go on to the string and pass-through steps.
			if (type == ParameterTypeId.UniqueIdentifier)
			{
				if (defaultValue.Contains(Guid.Empty.ToString(), StringComparison.CurrentCulture))
				{
					return "'" + origenal.ExtractFrom("'", "'") + "'::uuid";
				}
			}

			// строковая константа SQL Server (N'...') - строка PostgreSQL ('...')
			var trimmed = origenal.Trim(' ', '(', ')');
			// "(N'abc')" trims to "N'abc'" and loses its N, giving "'abc'"; a plain "('abc')" does
			// not match and is returned unchanged.
			if (trimmed.StartsWith("N'", StringComparison.OrdinalIgnoreCase) && trimmed.EndsWith("'", StringComparison.Ordinal) && trimmed.Length >= 3)
			{
				return trimmed.Substring(1);
			}

			return origenal;
		}
	}
}
