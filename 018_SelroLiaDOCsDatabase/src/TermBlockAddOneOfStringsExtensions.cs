/*
 * Adds a "value is one of" condition on a string field that compares without regard to case. On
 * Oracle, CLOB fields and string fields with Length -1 are first cast to string. If the server
 * reports case-insensitive strings, the field and values are passed as they are. Otherwise the
 * field is wrapped in the server's Lower and every value is lower-cased, so both sides match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database
{
	public static class TermBlockAddOneOfStringsExtensions
	{
		public static OneOfTerm AddOneOfStrings(this TermBlock termBlock, ParameterInfo parameterInfo, IEnumerable<string> values)
		{
			string fieldName = termBlock.DecryptFieldName(termBlock.Query.Field(parameterInfo), parameterInfo);

			SystemFunctions functions = termBlock.DatabaseGateway.SystemFunctions;
			DatabaseNaming naming = termBlock.DatabaseGateway.Naming;

			bool isCastingToStringNeeded = termBlock.DatabaseServerType == Common.DatabaseServerType.Oracle
				&& (parameterInfo.IsClob() || ParameterTypeInfo.IsString(parameterInfo.ParameterType) && parameterInfo.Length == -1);

			string fieldNameForQuery = isCastingToStringNeeded ? functions.CastToString(naming.GetFieldName(fieldName)) : fieldName;

			if (termBlock.DatabaseGateway.Features.IsSupported_CaseInsensitiveStrings)
			{
				return termBlock.AddOneOfTerm(fieldNameForQuery, values, parameterInfo.ParameterType);
			}

			// Without a cast, the decrypted field reference is replaced by the naming service's
			// field name before Lower wraps it.
			if (!isCastingToStringNeeded)
			{
				fieldNameForQuery = naming.GetFieldName(fieldName);
			}

			fieldNameForQuery = functions.Lower(fieldNameForQuery);

			// ToLower uses the current culture, and a null value throws here.
			List<string> lowerValues = values.Select(strValue => strValue.ToLower()).ToList();
			return termBlock.AddOneOfTerm(fieldNameForQuery, lowerValues, parameterInfo.ParameterType);
		}
	}
}
