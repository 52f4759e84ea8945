/*
 * Turns one search term on a log field into an SQL condition inside a TermBlock. A filter claims a
 * field through IsSuitable when the name is in _fields, which subclasses fill in their private
 * constructors. AddFilterTerms then adjusts the operand, adding casts for text masks and Oracle
 * comparisons. It escapes the value by operation and type, and appends the term to args.TermBlock.
 * CommonFilterQuery calls it once per matching filter, after it has already added % wildcards and
 * null handling to the term.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	internal class CommonDataLogFilter : IReaderFieldFilter
	{
		/// <summary>
		/// This base instance never adds field names, so its IsSuitable returns false for every
		/// field and it contributes no terms.
		/// </summary>
		public static readonly CommonDataLogFilter Instance = new CommonDataLogFilter();

		protected readonly List<string> _fields = new List<string>(43);

		public virtual Boolean IsSuitable(String fieldName, ReaderFieldFilterArgs args)
		{
			return _fields.Contains(fieldName);
		}

		public virtual Boolean AddFilterTerms(ReaderFieldFilterArgs args)
		{
			if (args == null)
				throw new ArgumentNullException("args");

			// This replaces the type passed in by the caller, so the operand's own type drives the
			// casts and escaping below.
			args.ParameterType = args.FirstOperand.ParameterType;

			// For Text, NText, Html and DateTimeWithOffset fields searched by Like or mask, the
			// field is wrapped in CastDateTimeToString, its alias is cleared and its type becomes
			// NVarChar, so the pattern is compared against text.
			if ((args.FirstOperand.ParameterType == ParameterTypeId.Text || args.FirstOperand.ParameterType == ParameterTypeId.NText || args.FirstOperand.ParameterType == ParameterTypeId.Html || args.FirstOperand.ParameterType == ParameterTypeId.DateTimeWithOffset) &&
				(args.SearchTerm.Operation == OperationType.Like || args.SearchTerm.Operation == OperationType.NotLike || args.SearchTerm.Operation == OperationType.MatchMask || args.SearchTerm.Operation == OperationType.NotMatchMask))
			{
				args.FirstOperand.Alias = String.Empty;
				args.FirstOperand.Field = args.Query.SysFunc.CastDateTimeToString(args.FirstOperand.Field);
				args.FirstOperand.ParameterType = ParameterTypeId.NVarChar;
				args.ParameterType = ParameterTypeId.NVarChar;
			}

			// On Oracle, NVarChar fields compared by list or ordering operators are wrapped in
			// CastToString before the term is added.
			if (args.ParameterType == ParameterTypeId.NVarChar && args.Database.DatabaseServer == DatabaseServerType.Oracle &&
				(args.SearchTerm.Operation == OperationType.IsOneOf || args.SearchTerm.Operation == OperationType.IsNotOneOf ||
				args.SearchTerm.Operation == OperationType.GreaterThanOrEqual || args.SearchTerm.Operation == OperationType.GreaterThan ||
				args.SearchTerm.Operation == OperationType.LessThanOrEqual || args.SearchTerm.Operation == OperationType.LessThan))
			{
				args.FirstOperand.Field = args.Query.SysFunc.CastToString(args.FirstOperand.Field);
			}

			// The operand's alias is passed only when WithAlias is false; otherwise every branch
			// below passes an empty alias.
			var isAliasExists = !args.FirstOperand.WithAlias;

			switch (args.SearchTerm.Operation)
			{
				case OperationType.IsOneOf:
					args.TermBlock.AddOneOfTerm(isAliasExists ? args.FirstOperand.Alias : String.Empty, args.FirstOperand.Field, (IEnumerable)args.Value, args.ParameterType);
					break;

				case OperationType.IsNotOneOf:
					args.TermBlock.AddOneOfTerm(isAliasExists ? args.FirstOperand.Alias : String.Empty, args.FirstOperand.Field, (IEnumerable)args.Value, args.ParameterType).Not = true;
					break;

				case OperationType.Contains:
				case OperationType.NotContain:
				case OperationType.StartsWith:
				case OperationType.EndsWith:
					// The field is cast to string and the value goes through EscapeString. When
					// the term comes from CommonFilterQuery, the value already holds its
					// wildcards, for example %abc% for Contains "abc".
					args.TermBlock.AddTerm(
						isAliasExists ? args.FirstOperand.Alias : String.Empty,
						args.Database.SystemFunctions.CastToString(args.FirstOperand.Field),
						args.Database.GetOperation(args.SearchTerm.Operation, args.ParameterType),
						ValuesToEscapedConverter.EscapeString(args.Query, args.Value.ToString()));
					break;

				case OperationType.MatchMask:
				case OperationType.NotMatchMask:
					// Only Oracle prepares mask patterns here with PrepareMatchMaskPattern and
					// TryAddMaskOperation; other servers fall through to the default branch.
					if (args.Database.DatabaseServer == DatabaseServerType.Oracle)
					{
						// в Oracle строки будут экранированы в ParameterManager#GetRequestText
						var pattern = args.Value.ToString();
						if (pattern != null)
							pattern = CommonSqlExtensions.PrepareMatchMaskPattern(pattern, false);

						CommonQueriesBuilder.TryAddMaskOperation(
							args.TermBlock,
							args.FirstOperand.Field,
							args.SearchTerm.Operation,
							pattern,
							args.FirstOperand.ParameterType,
							true,
							true);
						break;
					}
					goto default;

				default:
					// DateTimeWithOffset values are escaped in invariant culture, and all others
					// by Query.Escape with the final parameter type; GetOperation maps the
					// operation to the server's operator.
					var value = args.ParameterType == ParameterTypeId.DateTimeWithOffset
						? args.Query.EscapeDateTimeWithOffsetInvariantCulture(args.Value, true)
						: args.Query.Escape(args.Value, args.ParameterType);

					args.TermBlock.AddTerm(
						isAliasExists ? args.FirstOperand.Alias : String.Empty,
						args.FirstOperand.Field,
						args.Database.GetOperation(args.SearchTerm.Operation, args.ParameterType),
						value);
					break;
			}


			// The method returns true for every operation, so in CommonFilterQuery a term fails
			// only when no filter claimed its field.
			return true;
		}
	}
}
