/*
 * Filters tasks by completion percentage, where the percentage column checked depends on the task
 * user's status. AddFilterTerms first turns the search value into a list of ints. It then builds
 * an AND block holding an OR of two status-specific blocks, plus an extra negated block unless the
 * values include 0 or 100. One status group is tested against the percentage in
 * MailTaskParameters, the other against the percentage in MailTaskUsers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Server.Mail.Cache;

namespace SelroLia.DOCs.Server.Mail
{
	#region Процент выполнения

	internal class PercentFilter
		: IReaderFieldFilter
	{
		public static PercentFilter Instance = new PercentFilter();

		/// <inheritdoc/>
		public bool IsSuitable(object field, ReaderFieldFilterArgs args)
		{
			return ObjectsCompareHelper.CompareTo(MailTask.FieldNames.PercentComplete, field) == 0;
		}

		/// <inheritdoc/>
		public bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			if (args == null)
				throw new ArgumentNullException(nameof(args));

			string mailTasksTableAlias = MailCache.Aliases[SystemTables.MailItems];
			string mailTaskUsersTableAlias = MailCache.Aliases[SystemTables.MailTaskUsers];
			string mailTaskParametersTableAlias = MailCache.Aliases[SystemTables.MailTaskParameters];

			// Вариант, когда обычные операции проверки на значение процента варить не желательно. 
			// Мы заменим запрос на запрос, инвариантный для всех случаев.
			List<int> values = new List<int>();
			if (args.SearchTerm.Operation == OperationType.IsOneOf || args.SearchTerm.Operation == OperationType.IsNotOneOf)
			{
				// For list operations, a value that is not an ICollection leaves the list empty.
				// Each element is converted with 0 as the fallback.
				ICollection collection = args.Value as ICollection;
				if (collection != null)
				{
					foreach (object obj in collection)
					{
						int value = ValuesHelper.Convert(obj, 0);
						values.Add(value);
					}
				}
			}
			else
			{
				// A single value is converted once and written back to args.Value, so the escaping
				// below works on an int.
				values.Add(ValuesHelper.Convert(args.Value, 0));
				args.Value = values[0];
			}

			// Block layout: block1 joins block2 and block5 with AND, and block2 joins block3 and
			// block4 with OR. A row must therefore pass one of the two status-specific tests.
			TermBlock block1 = args.TermBlock.AddBlock(LogicalOperatorType.And, "", "");
            TermBlock block2 = block1.AddBlock(LogicalOperatorType.Or, "", "");
            TermBlock block3 = block2.AddBlockInversed("");
            TermBlock block4 = block2.AddBlockInversed("");
            TermBlock block5 = block1.AddBlock(LogicalOperatorType.And, "", "");
			
            // block3 covers the first status set and block4 the second. Each then receives a
            // percentage condition on a different table.
            block3.AddOneOfTerm(mailTaskUsersTableAlias, MailTaskUsers.Status, new List<int>(new int[] { 1, 3, 5, 4, 7 }));
            block4.AddOneOfTerm(mailTaskUsersTableAlias, MailTaskUsers.Status, new List<int>(new int[] { 2, 6 }));

			if (args.SearchTerm.Operation == OperationType.IsOneOf || args.SearchTerm.Operation == OperationType.IsNotOneOf)
			{
				// For IsNotOneOf, Not is set on both list tests, so both branches exclude the
				// listed percentages.
				block3.AddOneOfTerm(mailTaskParametersTableAlias, MailTaskParameters.PercentComplete.ToString(), (IEnumerable)values, ParameterTypeId.Int).Not = (args.SearchTerm.Operation == OperationType.IsNotOneOf);
                block4.AddOneOfTerm(mailTaskUsersTableAlias, MailTaskUsers.PercentComplete.ToString(), (IEnumerable)values, ParameterTypeId.Int).Not = (args.SearchTerm.Operation == OperationType.IsNotOneOf);
            }
			else
			{
				// Other operations apply the database's integer operation, with the converted
				// value, to the percentage column of each table.
				block3.AddTerm(mailTaskParametersTableAlias, MailTaskParameters.PercentComplete, args.Database.GetOperation(args.SearchTerm.Operation, ParameterTypeId.Int, null), args.Query.Escape(args.Value, ParameterTypeId.Int));
                block4.AddTerm(mailTaskUsersTableAlias, MailTaskUsers.PercentComplete, args.Database.GetOperation(args.SearchTerm.Operation, ParameterTypeId.Int, null), args.Query.Escape(args.Value, ParameterTypeId.Int));
            }

            // The extra block is skipped whenever 0 or 100 is among the values. Example: Equal 50
            // gives {50}, so the block is added, while IsOneOf {0,50} skips it.
            if (!(values.Contains(0) || values.Contains(100)))
            {
                string fieldName = args.Query.Field<MailTaskUsers>(mailTaskUsersTableAlias, MailTaskUsers.Status);
                var escapedValue = args.Query.Escape(3);
                
                // GetFlag tests the Status column against the value 3, and the result must equal
                // 3.
                block5.AddTerm(block5.Query.SysFunc.GetFlag(fieldName, (string)escapedValue), "=", escapedValue);
                block5.AddTerm(mailTaskUsersTableAlias, MailTaskUsers.PercentComplete, "<", args.Query.Escape(100));
                block5.AddTerm(mailTaskParametersTableAlias, MailTaskParameters.PercentComplete, "<", args.Query.Escape(100));
                block5.AddOneOfTerm(mailTaskUsersTableAlias, MailTaskUsers.PercentComplete.ToString(), (IEnumerable)values, ParameterTypeId.Int).Not = true;
                // With Not on the block, rows that match all four conditions are removed: flag
                // set, both percentages under 100, and user percentage outside the list.
                block5.Not = true;
            }

			return true;
		}
	}
	#endregion

}
