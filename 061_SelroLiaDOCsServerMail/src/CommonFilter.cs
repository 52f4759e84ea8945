/*
 * Maps ten mail item and mail task field names onto concrete columns, so the base filter can build
 * the comparison. IsSuitable accepts exactly those ten names. AddFilterTerms sets
 * args.FirstOperand to a column, a table alias and a parameter type, then hands off to the
 * inherited InternalAddFinalTerms, which produces the terms from that operand. Read date, received
 * date and owner come from MailTaskUsers; the other seven come from MailTaskParameters. The static
 * instance holds no state.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Server.Mail.Cache;

namespace SelroLia.DOCs.Server.Mail
{
	#region Обычные фильтры

	internal class CommonFilter
		: BaseReaderFieldFilter
	{
		public static CommonFilter Instance = new CommonFilter();

		/// <inheritdoc/>
		public override bool IsSuitable(object field, ReaderFieldFilterArgs args)
		{
			// This list must match the branches in AddFilterTerms. A name accepted here that has
			// no branch there reaches the base method with FirstOperand unchanged.
			return ObjectsCompareHelper.CompareTo(MailItem.FieldNames.ReadDate, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailItem.FieldNames.ReceivedDate, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailItem.FieldNames.Owner, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailItem.FieldNames.From, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailTask.FieldNames.CheckDate, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailTask.FieldNames.EndDate, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailTask.FieldNames.OnBehalf, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailTask.FieldNames.StartDate, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailTask.FieldNames.Priority, field) == 0 ||
			       ObjectsCompareHelper.CompareTo(MailTask.FieldNames.Controller, field) == 0;
		}

		/// <inheritdoc/>
		public override bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			if (args == null)
				throw new ArgumentNullException(nameof(args));

			// Each branch pairs a column with its type: dates become DateTime operands, while ids
			// and priority become Int. That type decides how the value is escaped and compared
			// later.
			if (args.Field.Value == MailItem.FieldNames.ReadDate)
				args.FirstOperand = new OperandField(args.Query.Field<MailTaskUsers>(MailTaskUsers.ReadDate), MailCache.Aliases[SystemTables.MailTaskUsers], ParameterTypeId.DateTime);
			else if (args.Field.Value == MailItem.FieldNames.ReceivedDate)
				args.FirstOperand = new OperandField(args.Query.Field<MailTaskUsers>(MailTaskUsers.ReceivedDate), MailCache.Aliases[SystemTables.MailTaskUsers], ParameterTypeId.DateTime);
			else if (args.Field.Value == MailItem.FieldNames.Owner)
				args.FirstOperand = new OperandField(args.Query.Field<MailTaskUsers>(MailTaskUsers.UserID), MailCache.Aliases[SystemTables.MailTaskUsers], ParameterTypeId.Int);
			else if (args.Field.Value == MailItem.FieldNames.From)
				args.FirstOperand = new OperandField(args.Query.Field<MailTaskParameters>(MailTaskParameters.SenderID), MailCache.Aliases[SystemTables.MailTaskParameters], ParameterTypeId.Int);
			else if (args.Field.Value == MailTask.FieldNames.CheckDate)
				args.FirstOperand = new OperandField(args.Query.Field<MailTaskParameters>(MailTaskParameters.CheckDate), MailCache.Aliases[SystemTables.MailTaskParameters], ParameterTypeId.DateTime);
			else if (args.Field.Value == MailTask.FieldNames.EndDate)
				args.FirstOperand = new OperandField(args.Query.Field<MailTaskParameters>(MailTaskParameters.EndDate), MailCache.Aliases[SystemTables.MailTaskParameters], ParameterTypeId.DateTime);
			else if (args.Field.Value == MailTask.FieldNames.OnBehalf)
				args.FirstOperand = new OperandField(args.Query.Field<MailTaskParameters>(MailTaskParameters.OnBehalfID), MailCache.Aliases[SystemTables.MailTaskParameters], ParameterTypeId.Int);
			else if (args.Field.Value == MailTask.FieldNames.StartDate)
				args.FirstOperand = new OperandField(args.Query.Field<MailTaskParameters>(MailTaskParameters.StartDate), MailCache.Aliases[SystemTables.MailTaskParameters], ParameterTypeId.DateTime);
			else if (args.Field.Value == MailTask.FieldNames.Priority)
				args.FirstOperand = new OperandField(args.Query.Field<MailTaskParameters>(MailTaskParameters.Priority), MailCache.Aliases[SystemTables.MailTaskParameters], ParameterTypeId.Int);
			else if (args.Field.Value == MailTask.FieldNames.Controller)
				args.FirstOperand = new OperandField(args.Query.Field<MailTaskParameters>(MailTaskParameters.ControllerID), MailCache.Aliases[SystemTables.MailTaskParameters], ParameterTypeId.Int);

			// Must run after FirstOperand is set, since the base method builds the final term from
			// it.
			InternalAddFinalTerms(args);

			return true;
		}
	}
	#endregion

}
