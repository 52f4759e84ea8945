/*
 * Adds SQL terms that filter mail tasks on the Status field by one user id or a list of ids.
 * IsSuitable picks this filter when the field equals MailTask.FieldNames.Status. AddFilterTerms
 * then normalises args.Value and appends one AND block to args.TermBlock. That block combines an
 * OR of two flag-based groups with a negated group that holds an EXISTS subquery. The method adds
 * no joins, so the caller's query must already expose the mail-items, task-users and
 * task-parameters aliases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Server.Mail.Cache;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Server.Mail
{
	class StatusFilter : IReaderFieldFilter
	{
		public static StatusFilter Instance = new StatusFilter();

		public bool IsSuitable(object field, ReaderFieldFilterArgs args)
		{
			return ObjectsCompareHelper.CompareTo(MailTask.FieldNames.Status, field) == 0;
		}

		public bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			if(args == null)
				throw new ArgumentNullException(nameof(args));

			var mailItemsTableName = MailCache.Aliases[SystemTables.MailItems];
			var mailTaskUsersTableName = MailCache.Aliases[SystemTables.MailTaskUsers];
			// A second alias for the same table, so the EXISTS subquery can compare another
			// task-user row of the same item with the outer row.
			var mailTaskUsersWithUsersTableName = MailCache.Aliases[SystemTables.MailTaskUsers] + "_2";
			var mailTaskParameterTableName = MailCache.Aliases[SystemTables.MailTaskParameters];

			var recipientIds = new List<int>();
			// For list operations, each collection item is converted to int with 0 as the
			// fallback, and a Value that is not an ICollection leaves recipientIds empty. Any
			// other operation replaces args.Value itself with one int, which the caller sees
			// afterwards.
			if (args.SearchTerm.Operation == OperationType.IsOneOf || args.SearchTerm.Operation == OperationType.NoneOf)
			{
				var collection = args.Value as ICollection;
				if (collection != null)
				{
					foreach (var item in collection)
					{
						recipientIds.Add(ValuesHelper.Convert<int>(item, 0));
					}
				}
			}
			else
			{
				args.Value = ValuesHelper.Convert<int>(args.Value, 0);
			}

			// The resulting shape is (status1 OR status2) AND NOT(status3), nested inside the
			// caller's term block.
			var rootTerms = args.TermBlock.AddBlock(LogicalOperatorType.And);

			var taskUserTermBlock = rootTerms.AddBlock(LogicalOperatorType.Or);

			var status1Terms = taskUserTermBlock.AddBlockInversed("");
			var status2Terms = taskUserTermBlock.AddBlockInversed("");
			var status3Terms = rootTerms.AddBlock(LogicalOperatorType.And);
			status3Terms.Not = true;

			var flag3FieldName = args.Query.Field(mailTaskUsersTableName, MailTaskUsers.Flags);
			var flag3EscapedValue = args.Query.Escape(3);

			// Это - общая часть для "Не исполняется" и "Исполняется"
			status3Terms.AddTerm(status3Terms.Query.SysFunc.GetFlag(flag3FieldName, flag3EscapedValue), "=", flag3EscapedValue);
			// В статусе "На доработке" пользователь совсем несчастлив и нету его уже на сервере. Не нужен он нам здесь.
			status3Terms.AddOneOfTerm(mailTaskUsersTableName, MailTaskUsers.RevisionTaskSatus, new List<int> {100}).Not = true;

			// Если фильтруем по конкретному пользователю 
			if (args.SearchTerm.Operation == OperationType.IsOneOf || args.SearchTerm.Operation == OperationType.NoneOf)
			{
				// Because status3 is negated, Not is set for IsOneOf and cleared for NoneOf.
				// IsOneOf {5, 9} becomes "user id not in (5, 9)" inside the NOT, so rows of users
				// 5 and 9 are not excluded.
				status3Terms.AddOneOfTerm(mailTaskUsersTableName, MailTaskUsers.UserID.ToString(), 
					recipientIds, ParameterTypeId.Int).Not = !(args.SearchTerm.Operation == OperationType.NoneOf);
			}
			else
			{
				// Equal and NotEqual are swapped for the same reason, while any other operation
				// passes through unchanged.
				var loperation = args.SearchTerm.Operation;

				if(loperation == OperationType.Equal)
					loperation = OperationType.NotEqual;
				else if(loperation == OperationType.NotEqual)
					loperation = OperationType.Equal;

				status3Terms.AddTerm(mailTaskUsersTableName, MailTaskUsers.UserID, args.Database.GetOperation(loperation, ParameterTypeId.Int), args.Query.Escape(args.Value, ParameterTypeId.Int));
			}
			// Matches when another task-user row of the same mail item has a Value different from
			// the outer row's Value.
			var innerQuery = SelectQueryBuilder.Create(SystemTables.MailTaskUsers, mailTaskUsersWithUsersTableName, args.Database).SetQueryName("302E1845-10CF-4A78-B296-B77959C9AFCF").First();
			innerQuery.AddField(MailTaskUsers.ItemID);
			innerQuery.Where.AddTerm(mailTaskUsersWithUsersTableName, MailTaskUsers.ItemID, "=", mailItemsTableName, MailItems.PK);
			innerQuery.Where.AddTerm(mailTaskUsersWithUsersTableName, MailTaskUsers.Value, "<>", mailTaskUsersTableName, MailTaskUsers.Value);
			status3Terms.AddTerm("EXISTS", "", $"({innerQuery})");

			// Все исполнители
			status1Terms.AddOneOfTerm(mailTaskUsersTableName, MailTaskUsers.Flags, new List<int> {1, 3, 5, 4, 7});
			status2Terms.AddOneOfTerm(mailTaskUsersTableName, MailTaskUsers.Flags, new List<int> {2, 6});

			if (args.SearchTerm.Operation == OperationType.IsOneOf || args.SearchTerm.Operation == OperationType.NoneOf)
			{
				// Outside the negation these terms are direct, and Not is set only for NoneOf.
				// status1 matches the ids against the task-parameters TaskId column, while status2
				// matches them against the task-users UserID column.
				status1Terms.AddOneOfTerm(mailTaskParameterTableName, MailTaskParameters.TaskId.ToString(), recipientIds, ParameterTypeId.Int).Not = args.SearchTerm.Operation == OperationType.NoneOf;
				status2Terms.AddOneOfTerm(mailTaskUsersTableName, MailTaskUsers.UserID.ToString(), recipientIds, ParameterTypeId.Int).Not = args.SearchTerm.Operation == OperationType.NoneOf;
			}
			else
			{
				status1Terms.AddTerm(mailTaskParameterTableName, MailTaskParameters.TaskId, args.Database.GetOperation(args.SearchTerm.Operation, ParameterTypeId.Int), args.Query.Escape(args.Value, ParameterTypeId.Int));
				status2Terms.AddTerm(mailTaskUsersTableName, MailTaskUsers.UserID, args.Database.GetOperation(args.SearchTerm.Operation, ParameterTypeId.Int), args.Query.Escape(args.Value, ParameterTypeId.Int));
			}

			return true;
		}
	}
}
