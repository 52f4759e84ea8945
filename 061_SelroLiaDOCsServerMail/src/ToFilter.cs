/*
 * Adds SQL terms that filter mail items by recipient. It matches the Value column of task-user
 * rows whose Flags carry the Recipient type. AddFilterTerms makes sure a left outer join to a
 * "_to" alias exists and rewrites LikeFirstFrom/LikeFirstTo into list operations. It then handles
 * Equal/NotEqual, Is/IsNot and IsOneOf/NoneOf with direct terms or with IN subqueries on the item
 * key. It returns false for unsupported operations or a blank Like value. AddTaskUserTypeTerm
 * builds the recipient-flag test used by both the join and the subqueries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Server.Mail.Cache;

namespace SelroLia.DOCs.Server.Mail
{
	class ToFilter : IReaderFieldFilter
	{
		public static ToFilter Instance = new ToFilter();

		public bool IsSuitable(object field, ReaderFieldFilterArgs args)
		{
			return ObjectsCompareHelper.CompareTo(MailItem.FieldNames.To, field) == 0;
		}

		public bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			if(args == null)
				throw new ArgumentNullException(nameof(args));

			if(args.Query == null)
				throw new ArgumentNullException(nameof(args.Query));

			var mailItemsTableName = MailCache.Aliases[SystemTables.MailItems];
			var mailTaskUsersTableName = MailCache.Aliases[SystemTables.MailTaskUsers];
			var mailTaskUsersWithUsersTableName = MailCache.Aliases[SystemTables.MailTaskUsers] + "_to";

			// Проверяю, нету ли уже связи с таблицей TaskUsers
			var join = args.Query.GetJoinByAlias(mailTaskUsersWithUsersTableName);

			// The join is added once per query. A later call finds it by alias and reuses it, so
			// repeated To filters don't join the table twice.
			if(join == null)
			{
				join = args.Query.AddJoin(SystemTables.MailTaskUsers, mailTaskUsersWithUsersTableName, JoinType.LeftOuter, false);

				join.On.AddTerm(mailTaskUsersWithUsersTableName, MailTaskUsers.ItemID, "=", mailItemsTableName, MailItems.PK);

				AddTaskUserTypeTerm(join.On, TaskUserType.Recipient, mailTaskUsersWithUsersTableName);
			}

			// The left join yields one row per recipient, so without Distinct an item with three
			// recipients would be returned three times.
			args.Query.Distinct = true;

			if(args.SearchTerm.Operation == OperationType.LikeFirstFrom || args.SearchTerm.Operation == OperationType.LikeFirstTo)
			{
				var value = args.Value.Convert<string>(null);

				if(string.IsNullOrWhiteSpace(value))
					return false;

				// The id is read from the text between % delimiters, and an unparsable or missing
				// id gives 0. That 0 becomes int.MaxValue - 1, so the list never holds 0.
				int userId = value.ExtractFrom("%", "%").GetInt32Value(0);

				if(userId == 0)
				{
					userId = int.MaxValue - 1;
				}

				// Value and Operation are rewritten in place, with LikeFirstFrom becoming IsOneOf
				// and LikeFirstTo becoming NoneOf. The list branch below then handles them, and
				// the caller sees the changed search term.
				args.Value = new List<int> {userId};
				args.SearchTerm.Operation = args.SearchTerm.Operation == OperationType.LikeFirstFrom ? OperationType.IsOneOf : OperationType.NoneOf;
			}

			if(args.SearchTerm.Operation == OperationType.Equal || args.SearchTerm.Operation == OperationType.NotEqual)
			{
				var innerQuery = SelectQueryBuilder.Create(SystemTables.MailTaskUsers, mailTaskUsersTableName, args.Database).SetQueryName("286EE65D-3D90-46C3-A79D-086CA4AB8730");
				innerQuery.AddField(MailTaskUsers.ItemID);
				innerQuery.Where.AddTerm(mailTaskUsersTableName, MailTaskUsers.ItemID, "=", mailItemsTableName, MailItems.PK);
				// Учёт адресата
				AddTaskUserTypeTerm(innerQuery.Where, TaskUserType.Recipient, mailTaskUsersTableName);

				// Группирую
				innerQuery.AddGroup(mailTaskUsersTableName, MailTaskUsers.ItemID);
				// Фильтрую элементы, в которых только один адресат и это значение value
				innerQuery.Having.AddTerm(innerQuery.SysFunc.Min(args.Database.Naming.GetFieldName(MailTaskUsers.Value)), "=", ValuesToEscapedConverter.Escape(innerQuery, args.Value, true));
				// Together with the MIN term, this keeps only items whose sole recipient is the
				// value. An item sent to users 5 and 7 has a count of 2, so Equal 5 rejects it and
				// NotEqual 5 accepts it.
				innerQuery.Having.AddTerm(innerQuery.SysFunc.Count(args.Database.Naming.GetFieldName(MailTaskUsers.Value)), "=", innerQuery.Escape(1));

				// Сообщения, входящие в это множество - подходят под фильтр Equal, но не подходят под фильтр NotEqual
				args.TermBlock.AddOneOfTerm(mailItemsTableName, MailTaskUsers.PK, innerQuery).Not = args.SearchTerm.Operation == OperationType.NotEqual;
				
				return true;
			}

			// Is/IsNot test the joined "_to" row directly. For Is, the item's UserID must also be
			// null.
			if(args.SearchTerm.Operation == OperationType.Is || args.SearchTerm.Operation == OperationType.IsNot)
			{
				// По умолчанию значение имени пользователя равно '', поэтому ищем по нему
				args.TermBlock.AddTerm(mailTaskUsersWithUsersTableName, MailTaskUsers.Value, args.Database.GetOperation(args.SearchTerm.Operation, ParameterTypeId.Int), args.Database.Escape(args.Value));

				// Проверка на null, для пользователей
				if(args.SearchTerm.Operation == OperationType.Is)
					args.TermBlock.AddTerm(mailItemsTableName, MailItems.UserID, OperationType.Is, args.Database.ValuesManager.NullValueString);

				return true;
			}
			
			if(args.SearchTerm.Operation == OperationType.IsOneOf || args.SearchTerm.Operation == OperationType.NoneOf)
			{
				var values = new List<int>();
				var collection = args.Value as ICollection;

				if(collection != null)
				{
					foreach(var item in collection)
					{
						// Convert.ToInt32 throws on items it can't convert, so one bad list item
						// aborts the filter.
						values.Add(Convert.ToInt32(item));
					}
				}

				if(values.Count == 0)
					// Иначе в одном случае может вернуть пустой список при поиске к каждому
					values.Add(int.MaxValue - 1);
				
				// This subquery has no alias, so the recipient-flag test below is built with a
				// null table name.
				var innerQuery = SelectQueryBuilder.Create(SystemTables.MailTaskUsers, args.Database).SetQueryName("F8B1A61B-D75A-43B1-B86D-0F539A0A34BF");
				innerQuery.AddField(MailTaskUsers.ItemID);
				innerQuery.Where.AddOneOfTerm(innerQuery.Field(MailTaskUsers.Value), values, false, false, true);

				// Учёт адресата
				AddTaskUserTypeTerm(innerQuery.Where, TaskUserType.Recipient);

				args.TermBlock.AddOneOfTerm(mailItemsTableName, MailTaskUsers.PK, innerQuery).Not = args.SearchTerm.Operation == OperationType.NoneOf;

				return true;
			}

			// Any other operation adds no term, but the join and Distinct set above stay on the
			// query.
			return false;
		}

		/// <summary>
		/// Adds "flag of Flags for the type = the type's int value" to the block. A null block, or
		/// a block without a query, adds nothing and raises no error.
		/// </summary>
		internal static void AddTaskUserTypeTerm(TermBlock terms, TaskUserType taskUserType, string tableWithFieldType = null)
		{
			var query = terms?.Query;

			if(query == null)
				return;

			var fieldNameAndTableName = query.Field(tableWithFieldType, MailTaskUsers.Flags);
			var escapedFlag = query.Escape((int)taskUserType);

			terms.AddTerm(query.SysFunc.GetFlag(fieldNameAndTableName, escapedFlag), OperationType.Equal, escapedFlag);
		}
	}
}
