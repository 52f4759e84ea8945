/*
 * Builds search terms for mail item fields held as plain columns: guid, global id, sent date,
 * subject and the attachments flag. AddFilterTerms works from the operand already in
 * args.FirstOperand and adjusts it for the value type and operation. It then emits one of three
 * term shapes: a list membership test, a typed comparison, or a string comparison that follows the
 * database's case handling.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Server.Mail.Cache;

namespace SelroLia.DOCs.Server.Mail
{
	#region Обычные фильтры для писем (MailItem)

	internal class CommonMailItemFilter
		: IReaderFieldFilter
	{
		public static CommonMailItemFilter Instance = new CommonMailItemFilter();

		/// <inheritdoc/>
		public bool IsSuitable(object field, ReaderFieldFilterArgs args)
		{
			return ObjectsCompareHelper.CompareTo(MailItem.FieldNames.Guid, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailItem.FieldNames.GlobalId, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailItem.FieldNames.SentDate, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailItem.FieldNames.Subject, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailItem.FieldNames.HasAttachments, field) == 0;
		}

		/// <inheritdoc/>
		public bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			if (args == null)
				throw new ArgumentNullException(nameof(args));

			if (string.Equals(args.Field.Value, MailItem.FieldNames.HasAttachments))
            {
				// The attachments flag becomes a numeric test against 0. A missing value counts as
				// false; true becomes GreaterThan 0 and false becomes Equal 0. bool.Parse throws
				// FormatException on any text other than true or false.
				if (args.Value == null)
					args.Value = "false";

				bool hasAttachments = bool.Parse(args.Value.ToString());

				if (hasAttachments)
					args.SearchTerm.Operation = OperationType.GreaterThan;
				else
					args.SearchTerm.Operation = OperationType.Equal;

				args.Value = (int)0;
            }

			OperandField operand = args.FirstOperand;
			SelectQueryBuilder query = args.Query;
			SearchTerm term = args.SearchTerm;
			SystemFunctions func = query.SysFunc;
			OperationType operation = term.Operation;

			// Text-style operations on a DateTime column need a string. The column is cast to
			// text, its alias is cleared because the field is now an expression, and the type
			// switches to NVarChar. The Like-to-EndsWith range test relies on those operations
			// being adjacent in the enum.
			if (operand.ParameterType == ParameterTypeId.DateTime && ((operation >= OperationType.Like && operation <= OperationType.EndsWith) || operation == OperationType.EqualNotNull || operation == OperationType.NotEqualNotNull))
			{
				operand.Alias = string.Empty;
				operand.Field = func.CastDateTimeToString(operand.Field);
				operand.ParameterType = ParameterTypeId.NVarChar;
				args.ParameterType = ParameterTypeId.NVarChar;
			}
			args.ParameterType = operand.ParameterType;

			DatabaseGateway database = args.Database;
			TermBlock termBlock = args.TermBlock;
			// Only IsNotOneOf sets this flag, so the next test catches both list operations.
			bool not = (operation == OperationType.IsNotOneOf);
			ParameterTypeId parameterType = args.ParameterType;
			string field = operand.Field;
			string tableAlias = operand.WithAlias ? string.Empty : operand.Alias;
			object valueObject = args.Value;
		   
            if ((operation == OperationType.IsOneOf) || (not == true))
            {
				// The value is cast to IEnumerable. A non-null value that is not enumerable throws
				// InvalidCastException here.
				termBlock.AddOneOfTerm(tableAlias, field, (System.Collections.IEnumerable)valueObject, parameterType).Not = not;
				return true;
			}

            // Non-string types get a plain comparison against the escaped value of that type.
            if (!ParameterTypeInfo.IsString(parameterType))
            {
                termBlock.AddTerm(tableAlias, field, operation, query.Escape(valueObject, parameterType));
                return true;
            }

			// Set only for Contains and NotContain when the database lacks case-insensitive string
			// support. It is passed to GetOperation to choose the database operation.
			bool propagateNotToCaseInsensitiveness = ((operation == OperationType.Contains) || (operation == OperationType.NotContain)) && (!database.Features.IsSupported_CaseInsensitiveStrings);
            string dbOperation = database.GetOperation(operation, parameterType, propagateNotToCaseInsensitiveness);
			EscapedValue value = query.Escape(valueObject, parameterType);
			termBlock.AddStringComparison(tableAlias, field, dbOperation, (string)value, true);
			return true;
		}
	}
	#endregion

}
