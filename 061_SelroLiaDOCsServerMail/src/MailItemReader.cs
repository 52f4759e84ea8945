/*
 * Builds and runs the paged SQL queries that load mail items of one type, and attaches extra data
 * to the loaded items. A derived reader supplies Settings and ItemType. BuildSelectQuery turns
 * them into the main query: paging, item id, attached-object subquery, ordering and a nested
 * filter tree. AddFilterQuery walks the search terms, normalises each operand, and hands each term
 * to every matching reader field filter in the static Filters list. After the main read,
 * ReadCopyTo, ReadCategories and ReadExtendedData each run their own query on a cloned gateway and
 * merge the rows into the items by item id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.Server.Mail.Cache;

namespace SelroLia.DOCs.Server.Mail
{
	public abstract class MailItemReader<TItem> : PageReader<List<TItem>>
		where TItem : MailItem
	{
		#region Загрузка фильтров

		/// <summary>
		/// Returns every registered filter that accepts this field and these arguments, in list
		/// order. FindAll gives an empty list rather than null when none match.
		/// </summary>
		public static List<IReaderFieldFilter> GetFieldFilters(object field, ReaderFieldFilterArgs args)
		{
			return Filters.FindAll(f => f.IsSuitable(field, args));
		}

		#endregion

		#region Адаптация SQL запросов

		/// <summary>
		/// Table aliases shared by the queries below: the mail item table, the attachment table and
		/// the attached-object table in the attachment subquery.
		/// </summary>
		protected static readonly string alias_m = "m";
		protected static readonly string alias_a = "a";
		protected static readonly string alias_o = "o";
		public static readonly string table_xml_value = "xml_value";
		public static readonly string alias_xml_value = "process";
		public static readonly string field_ExtendedData = "ExtendedData";
		public static readonly string field_ExtendedType = "ExtendedType";

		#region Важные фильтры

		/// <summary>
		/// Because the class is generic, each closed MailItemReader&lt;TItem&gt; type holds its own
		/// list, filled with the same singleton instances. AddFilterTerm offers each term to every
		/// filter here whose IsSuitable returns true.
		/// </summary>
		public static readonly List<IReaderFieldFilter> Filters = new List<IReaderFieldFilter>()
		{
			CommonMailItemFilter.Instance,
			CommonExtFilter.Instance,
			ProcessMailTask_Process.Instance,
			ProcessMailTask_Procedure.Instance,
			ProcessStatusFilter.Instance,
			ResponsibleFilter.Instance,
			ProjectManagementCopyToFilter.Instance,
			ProjectManagementElementFilter.Instance,
		};

		#endregion

		protected MailItemReader(DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
		}

		protected MailItemReader(SelroLia.DOCs.DatabaseObjects.Gateways.Gateway gateway)
			: base(gateway)
		{
		}

		#endregion

		/// <summary>
		/// Presizes the result list to the page size the base reader asks for.
		/// </summary>
		protected override List<TItem> CreateCollection(int size)
		{
			return new List<TItem>(size);
		}

		/// <summary>
		/// Supplied by the derived reader. Count, Offset, ItemId, Object, Filter and UserId drive
		/// the main query and the current-user lookup.
		/// </summary>
		protected abstract MailItemReaderSettings Settings { get; }

		/// <summary>
		/// Every query built here is limited to this type: the main select directly, and the
		/// category join through the item-category ItemType column.
		/// </summary>
		protected abstract MailItemType ItemType { get; }

		protected override SelectQueryBuilder BuildSelectQuery()
		{
			// A zero or negative Count or Offset leaves paging off, and a non-positive ItemId
			// means no single-item restriction.
			var query = SelectQueryBuilder.Create(SystemTables.MailItems, alias_m, Database);

			if (Settings.Count > 0)
				query.Top = Settings.Count;

			if (Settings.Offset > 0)
				query.Offset = Settings.Offset;

			if (Settings.ItemId > 0)
				query.Where.AddTerm(alias_m, MailItems.PK, TermOperators.Equal, Settings.ItemId);

			// The type restriction is always added, so a reader never returns items of another
			// type.
			query.Where.AddTerm(alias_m, MailItems.Type, TermOperators.Equal, (int)ItemType);

			// When an attached object is set, only items whose primary key appears in the
			// attachment subquery are kept.
			if (Settings.Object != null)
				query.Where.AddOneOfTerm(alias_m, MailItems.PK, BuildAttachmentFilterSelect());

			// Newest sent date first. The primary key breaks ties, so items sharing a SentDate
			// keep a stable order across Top/Offset pages.
			query.AddOrder(alias_m, MailItems.SentDate, SortOrder.Descending);
			query.AddOrder(alias_m, MailItems.PK, SortOrder.Descending);

			// The filter tree goes into a nested block of the WHERE clause, so its operator does
			// not mix with the terms added above.
			if (Settings.Filter != null)
				AddFilterQuery(query, Settings.Filter.Terms, query.Where);

			if (Database.DatabaseServer == DatabaseServerType.SqlServer)
				query.Hints = SqlDatabaseGateway.HintNoLock;

			return query;
		}

		#region Фильтры

		/// <summary>
		/// Adds one block to parentBlock that uses the group's dynamic operator, then fills it term
		/// by term. Nested groups recurse into the new block. Subquery items are skipped. Any term
		/// whose first operand is not a MailSearchField throws. A term that no filter can add
		/// raises NotImplementedException.
		/// </summary>
		protected void AddFilterQuery(SelectQueryBuilder query, TermGroup terms, TermBlock parentBlock)
		{
			var block = parentBlock.AddBlock(terms.DynamicOperator);
			foreach (var item in terms.Items)
			{
				if (item.IsGroup)
				{
					AddFilterQuery(query, (TermGroup)item, block);
					continue;
				}

				if (item.IsSubquery)
					continue;

				// Groups and subqueries were handled above, so whatever reaches this point is
				// treated as a plain search term.
				var term = (SearchTerm)item;

				if (!(term.First is MailSearchField))
					throw new NotImplementedException();

				var strValue = String.Empty;
				var isListValues = false;

				var parameterType = ParameterTypeId.NVarChar;
				var listOperands = term.Second as ValueListOperand;
				// InList and NotInList always need a value list, and Like or NotLike take the list
				// branch only when a list was given. An InList term without a ValueListOperand
				// throws NotSupportedException.
				if (term.Operation == OperationType.InList || term.Operation == OperationType.NotInList
					|| ((term.Operation == OperationType.Like || term.Operation == OperationType.NotLike) && listOperands != null))
				{
					if (listOperands == null)
						throw new NotSupportedException();

					isListValues = true;
				}

				if (!isListValues)
				{
					// Single-value terms need a ValueOperand. A null value becomes an empty string
					// for the LIKE pattern helpers below.
					if (!(term.Second is ValueOperand operandValue))
						throw new NotImplementedException();

					strValue = operandValue.Value?.GetString() ?? string.Empty;

					switch (term.Operation)
					{
					// A null compared with Equal or NotEqual is rewritten to Is or IsNot, so the
					// filters emit a null test rather than an equality with null.
					case OperationType.Equal when operandValue.Value == null:
						term.Operation = OperationType.Is;
						break;
					case OperationType.NotEqual when operandValue.Value == null:
						term.Operation = OperationType.IsNot;
						break;
					case OperationType.Like:        // %%[<val...>]%
					case OperationType.NotLike:     // %%[<val...>]%
						// The operand value is replaced in place with the prepared pattern, so the
						// filters see the wrapped string and not the user's raw text.
						operandValue.Value = (DynamicData)SysFunc.PrepareOperandForLike(strValue, left: false, right: true, end: true);
						parameterType = ParameterTypeId.NVarChar;
						break;
					case OperationType.Is:
					case OperationType.IsNot:
						parameterType = ParameterTypeId.NVarChar;
						break;
					case OperationType.StartsWith:     // <val...>%
						operandValue.Value = (DynamicData)SysFunc.PrepareOperandForLike(strValue, left: false, right: false, end: true);
						parameterType = ParameterTypeId.NVarChar;
						break;
					case OperationType.EndsWith:       // %[<val...>]
						operandValue.Value = (DynamicData)SysFunc.PrepareOperandForLike(strValue, left: false, right: true, end: false);
						parameterType = ParameterTypeId.NVarChar;
						break;
					case OperationType.Is:
					case OperationType.IsNot:
						operandValue.Value = null;
						break;
					default:
						break;
					}
				}

				// Each term is added to the block created for its group, never to parentBlock
				// directly.
				if (!AddFilterTerm(block, term, parameterType, query))
				{
					throw new NotImplementedException("Не удается сформировать фильтр");
				}
			}
		}

		/// <summary>
		/// Builds the argument bag for the filters and lets every suitable filter add its terms.
		/// The result is true if at least one filter added something. When no filter is suitable it
		/// returns true, and the block gets nothing for this term.
		/// </summary>
		protected bool AddFilterTerm(TermBlock termBlock, SearchTerm searchTerm, ParameterTypeId parameterType, SelectQueryBuilder query)
		{
			bool result;
			var field = searchTerm.First as MailSearchField;
			if (field == null)
				return false;

			// A non-null result means the field is one of the five fixed mail item columns.
			// Otherwise the field may be extended data.
			var operandField = GetFilterOperandField(field.Value);

			var value = GetFilterTermValue(searchTerm.Second);

			var args = new ReaderFieldFilterArgs()
			{
				UserID = GetCurrentUserId(),
				Database = Database,
				Query = query,
				SearchTerm = searchTerm,
				ParameterType = parameterType,
				TermBlock = termBlock,
				Field = field,
				Value = value,
				FirstOperand = operandField
			};

			// The extended flags are set only for fields without a fixed column, and only when the
			// field is an ExtendedMailSearchField marked as extended.
			if (operandField == null)
			{
				var extendedField = searchTerm.First as ExtendedMailSearchField;
				args.IsExtendedData = field.IsExtended && extendedField != null;
				args.IsXmlDataType = field.IsExtended && extendedField != null && extendedField.IsXmlDataType;
			}

			var filters = GetFieldFilters(field.Value, args);
			if (!filters.IsNullOrEmpty())
			{
				result = false;
				// The bitwise OR does not short-circuit, so every suitable filter runs even after
				// one has already returned true.
				filters.ForEach(f => result |= f.AddFilterTerms(args));

				return result;
			}

			return true;
		}

		/// <summary>
		/// A single value or a value list is unwrapped through GetWrappedValue. Any other operand
		/// kind, or a null value, gives null.
		/// </summary>
		protected virtual object GetFilterTermValue(Operand value)
		{
			if (value.IsValue)
				return ((ValueOperand)value).Value?.GetWrappedValue();

			if (value.IsValueList)
				return ((ValueListOperand)value).Values?.GetWrappedValue();

			return null;
		}

		/// <summary>
		/// Maps the known mail item field names to a column, its table alias from MailCache and a
		/// parameter type. For example, SentDate maps to the SentDate column as DateTime. Any other
		/// name returns null.
		/// </summary>
		private OperandField GetFilterOperandField(string operand)
		{
			if (operand == MailItem.FieldNames.Guid)
			{
				return new OperandField(Field(MailCache.Aliases[SystemTables.MailItems], MailItems.Guid), MailCache.Aliases[SystemTables.MailItems], ParameterTypeId.Guid);
			}

			if (operand == MailItem.FieldNames.GlobalId)
			{
				return new OperandField(Field(MailCache.Aliases[SystemTables.MailItems], MailItems.PK), MailCache.Aliases[SystemTables.MailItems], ParameterTypeId.Int);
			}

			if (operand == MailItem.FieldNames.SentDate)
			{
				return new OperandField(Field(MailCache.Aliases[SystemTables.MailItems], MailItems.SentDate), MailCache.Aliases[SystemTables.MailItems], ParameterTypeId.DateTime);
			}

			if (operand == MailItem.FieldNames.Subject)
			{
				return new OperandField(Field(MailCache.Aliases[SystemTables.MailItems], MailItems.Subject), MailCache.Aliases[SystemTables.MailItems], ParameterTypeId.NVarChar);
			}

			if (operand == MailItem.FieldNames.HasAttachments)
			{
				return new OperandField(Field(MailCache.Aliases[SystemTables.MailItems], MailItems.HasAttachments), MailCache.Aliases[SystemTables.MailItems], ParameterTypeId.Int);
			}

			return null;
		}

		#endregion

		#region Чтение CopyTo

		/// <summary>
		/// Derived readers can point the copy-to and category joins at another table. The flag and
		/// user-column branches below compare against this name.
		/// </summary>
		protected virtual string TableName_CopyToJoinMTU => SystemTables.MailTaskUsers.ToString();

		/// <summary>
		/// Selects one row per copy-to user for each item id: item PK, user id aliased as UserID,
		/// and user name. It returns null for a null or empty id set.
		/// </summary>
		protected virtual SelectQueryBuilder BuildCopyToSelect(ICollection<int> m_ids, DatabaseGateway database)
		{
			if (m_ids == null || m_ids.Count == 0)
				return null;

			string tableMailItems_Alias = "joinCopyTo";
			string tableMTU_Alias = "mtu_to";

			// поля
			var query = SelectQueryBuilder.Create(SystemTables.MailItems, alias_m, database)
				.AddField(alias_m, MailItems.PK)
				.AddField(tableMailItems_Alias, SystemFields.SystemId, "UserID")
				.AddField(tableMailItems_Alias, Users.Name);

			// объединения
			var joinMTU = query.AddJoin(TableName_CopyToJoinMTU, tableMTU_Alias, JoinType.LeftOuter).JoinWithNoLock();
			// The left outer join keeps items without recipient rows. Those rows carry null user
			// columns.
			joinMTU.On.AddTerm(tableMTU_Alias, MailTaskUsers.ItemID, TermOperators.Equal, alias_m, MailItems.PK);

			// The flag condition is added only when the joined table is MailTaskUsers, since it
			// reads that table's RecipientSelectionKind column.
			if (TableName_CopyToJoinMTU == SystemTables.MailTaskUsers.ToString())
			{
				string flagField = query.Field(tableMTU_Alias, MailTaskUsers.RecipientSelectionKind);
				var flag = query.Escape(2);
				joinMTU.On.AddTerm(query.SysFunc.GetFlag(flagField, (string)flag), TermOperators.Equal, flag);
			}

			var joinUsers = query.AddJoin("Users", tableMailItems_Alias).JoinWithNoLock();
			joinUsers.On.AddTerm(tableMailItems_Alias, SystemFields.SystemId, TermOperators.Equal, tableMTU_Alias, MailTaskUsers.UserID);
			joinUsers.On.AddTerm(tableMTU_Alias, MailTaskUsers.ItemID, TermOperators.Equal, alias_m, MailItems.PK);       // and mtu_to.MailMessageId=m.Id
			// Only Users rows whose Kind equals 1 are joined.
			joinUsers.On.AddTerm(tableMailItems_Alias, SystemFields.Kind, TermOperators.Equal, query.Escape(1));

			if (TableName_CopyToJoinMTU == SystemTables.MailTaskUsers.ToString())
			{
				string flagField = query.Field(tableMTU_Alias, MailTaskUsers.RecipientSelectionKind);
				var flag = query.Escape(2);
				joinUsers.On.AddTerm(query.SysFunc.GetFlag(flagField, (string)flag), TermOperators.Equal, flag);
			}

			// условия
			query.Where.AddOneOfTerm(alias_m, MailItems.PK, m_ids);		//where m.ID in (ids)

			// Rows come back ordered by item PK, so each item's addresses are grouped together.
			query.AddOrder(alias_m, MailItems.PK);

			return query;
		}

		#endregion

		#region Чтение пользовательских категорий

		/// <summary>
		/// Selects the categories linked to each item for the current user: item PK aliased m_PK,
		/// plus the category PK, Guid, UserID, Name and Color. It returns null for a null or empty
		/// id set.
		/// </summary>
		protected virtual SelectQueryBuilder BuildCategoriesSelect(ICollection<int> m_ids, DatabaseGateway database)
		{
			if (m_ids == null || m_ids.Count == 0)
				return null;

			// Читаем категории писем/задач

			string tableJoin_ItemCategories = "joinItemCategories";
			string tableJoin_Categories = "joinCategories";
			string tableMTU_Alias = "mtu_to";

			// поля
			var query = SelectQueryBuilder.Create(SystemTables.MailItems, alias_m, database).SetQueryName("DB3C71D6-E73E-48D8-8FE9-82D6AC95B683")
				.AddField(alias_m, MailItems.PK, "m_PK")
				.AddField(tableJoin_Categories, MailCategories.PK)
				.AddField(tableJoin_Categories, MailCategories.Guid)
				.AddField(tableJoin_Categories, MailCategories.UserID)
				.AddField(tableJoin_Categories, MailCategories.Name)
				.AddField(tableJoin_Categories, MailCategories.Color);

			// объединения
			query.AddJoin(TableName_CopyToJoinMTU, tableMTU_Alias, JoinType.LeftOuter).JoinWithNoLock().On.AddTerm(tableMTU_Alias, MailTaskUsers.ItemID, TermOperators.Equal, alias_m, MailItems.PK);

			// Item-category rows are matched on the joined table's key and on this reader's
			// ItemType, so categories of other item types are excluded.
			query.AddJoin(SystemTables.MailItemCategories, tableJoin_ItemCategories).On
						.AddTerm(tableJoin_ItemCategories, MailItemCategories.Guid, TermOperators.Equal, tableMTU_Alias, MailItems.PK)
						.AddTerm(tableJoin_ItemCategories, MailItemCategories.ItemType, TermOperators.Equal, query.Escape((int)ItemType));
			query.AddJoin(SystemTables.MailCategories, tableJoin_Categories).On
						.AddTerm(tableJoin_Categories, MailCategories.PK, TermOperators.Equal, tableJoin_ItemCategories, MailItemCategories.CategoryGuid);

			// The user restriction is placed on a different column depending on which table
			// TableName_CopyToJoinMTU names.
			if (TableName_CopyToJoinMTU == SystemTables.MailTaskUsers.ToString())
			{
				query.Where.AddTerm(tableMTU_Alias, MailTaskUsers.UserID, TermOperators.Equal, query.Escape(GetCurrentUserId()));  // and mtu_to.UserId = {ид тек пользователя}
			}
			else
			{
				query.Where.AddTerm(tableMTU_Alias, MailMessageUserParams.UserID, TermOperators.Equal, query.Escape(GetCurrentUserId()));  // and mtu_to.UserId = {ид тек пользователя}
			}

			query.Where.AddOneOfTerm(alias_m, MailItems.PK, m_ids);
			query.AddOrder(alias_m, MailItems.PK);

			return query;
		}

		#endregion

		#region Чтение вложений

		/// <summary>
		/// Returns item ids whose attachment type is 1 and whose attached object matches
		/// Settings.Object's ReferenceId and ObjectId. It reads Settings.Object without a null
		/// check, so BuildSelectQuery calls it only when Object is set.
		/// </summary>
		protected SelectQueryBuilder BuildAttachmentFilterSelect()
		{
			var query = SelectQueryBuilder.Create(SystemTables.MailAttachments, alias_a, Database);
			query.AddField(alias_a, MailAttachments.ItemID);

			query.AddJoin(SystemTables.MailAttachedObjects, alias_o).On
				.AddTerm(alias_o, MailAttachedObjects.PK, TermOperators.Equal, alias_a, MailAttachments.AttachmentID);

			query.Where.AddTerm(alias_a, MailAttachments.AttachmentType, TermOperators.Equal, 1);
			query.Where.AddTerm(alias_o, MailAttachedObjects.GroupID, TermOperators.Equal, Settings.Object.ReferenceId);
			query.Where.AddTerm(alias_o, MailAttachedObjects.ObjectID, TermOperators.Equal, Settings.Object.ObjectId);

			return query;
		}

		#endregion

		/// <summary>
		/// Adds a To address for each copy-to row whose PK matches a loaded item. Rows for ids not
		/// in items are ignored.
		/// </summary>
		protected virtual void ReadCopyTo(List<IMailItemAddresses> items, ICollection<int> m_ids)
		{
			if (items == null || items.Count == 0 || m_ids == null || m_ids.Count == 0)
				return;

			// The indexer overwrites on a duplicate key, so with duplicate ids the last item in
			// the list receives the addresses.
			Dictionary<int, IMailItemAddresses> tasks = new Dictionary<int, IMailItemAddresses>(items.Count);
			items.ForEach(t =>
			{
				tasks[t.Key.Id] = t;
			});

			// The query runs on a cloned gateway inside its own named session. Both are disposed
			// when the block ends.
			using (var copyToDatabase = Database.Clone())
			using (new DatabaseSession(copyToDatabase, $"ReadCopyTo ({DateTime.UtcNow}, {Environment.CurrentManagedThreadId}"))
			{
				var query = BuildCopyToSelect(m_ids, copyToDatabase);
				if (query != null)
				{
					query.ExecuteTypedList<SqlMailAddress>(new[] { "PK", "UserId", "Name" }, false)
						.ForEach(item =>
						{
							if (tasks.TryGetValue(item.PK, out var att))
							{
								// The address collection is created only when the first address
								// arrives, so items without recipients keep a null collection.
								if (att.Addresses == null)
									att.Addresses = new MailAddressCollection();
								att.Addresses.Add(new MailAddress()
								{
									Name = item.Name,
									Type = MessageAddressType.To,
									UserId = item.UserId
								});
							}
						});
				}
			}
		}

		/// <summary>
		/// Adds each category row to the item whose id equals the row's m_PK. Items without rows
		/// keep their existing Categories.
		/// </summary>
		protected virtual void ReadCategories(List<IMailItemCategories> items, ICollection<int> m_ids)
		{
			if (items == null || items.Count == 0 || m_ids == null || m_ids.Count == 0)
				return;

			// TryAdd keeps the first item for a duplicate id, unlike the overwrite in ReadCopyTo.
			Dictionary<int, IMailItemCategories> tasks = new Dictionary<int, IMailItemCategories>();
			foreach (var item in items)
				tasks.TryAdd(item.Key.Id, item);

			using (var categoriesDatabase = Database.Clone())
			using (DatabaseSession session = new DatabaseSession(categoriesDatabase, $"ReadCategories ({DateTime.UtcNow}, thread#{Environment.CurrentManagedThreadId})"))
			{
				var query = BuildCategoriesSelect(m_ids, categoriesDatabase);
				if (query == null)
					return;

				// These names must match the column aliases in BuildCategoriesSelect, where the
				// item key was aliased m_PK.
				var resFields = new[] { "m_PK", "PK", "Guid", "UserId", "Name", "Color" };
				query.ExecuteTypedList<SqlMailCategory>(resFields, false)
				.ForEach(item =>
				{
					if (tasks.TryGetValue(item.m_PK, out var att))
					{
						if (att.Categories == null)
							att.Categories = new MailCategoryCollection();
						MailCategory category = new MailCategory() { Key = new GuidKey(item.PK, item.Guid), UserId = item.UserId, Name = item.Name, Color = item.Color };
						att.Categories.Add(category);
					}
				});
			}
		}

		#region Чтение расширенных данных

		/// <summary>
		/// Loads the extended data text for the given tasks in one query and sets it on each
		/// matching task. Tasks with no qualifying row keep their current ExtendedData.
		/// </summary>
		protected void ReadExtendedData(List<MailTask> mailItems)
		{
			// Distinct keeps repeated tasks from repeating ids in the IN list. Every task sharing
			// an id still receives the value in the loop below.
			var ids = mailItems.Select(item => item.Key.Id).Distinct().ToList();
			var data = new Dictionary<int, string>(ids.Count);

			using (var copyToDatabase = Database.Clone())
			using (new DatabaseSession(copyToDatabase, $"ReadCategories"))
			{
				var query = SelectQueryBuilder.Create(SystemTables.MailTaskParameters, "mtp", copyToDatabase);
				query.AddField("mtp", MailTaskParameters.PK);
				query.AddField("mtp", MailTaskParameters.ExtendedData);

				query.Where.AddOneOfTerm("mtp", MailTaskParameters.PK, ids);

				AddXmlNotNull(query, "mtp", MailTaskParameters.ExtendedData.EnumToString());

				using (var reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						// Ordinals follow the AddField order: column 0 is the PK and column 1 is
						// ExtendedData.
						int messageId = reader.GetInt32(0);
						string xml = reader.GetString(1);
						data.Add(messageId, xml);
					}
				}
			}

			foreach (var item in mailItems)
			{
				if (data.TryGetValue(item.Key.Id, out var xml))
				{
					item.ExtendedData = xml;
				}
			}
		}

		/// <summary>
		/// Excludes rows whose XML column is null, and also rows whose value counts as empty on the
		/// current server, tested in a server-specific way. Any server other than SQL Server,
		/// Oracle or PostgreSQL throws ArgumentException.
		/// </summary>
		private static void AddXmlNotNull(SelectQueryBuilder selectQuery, string xmlTableAlias, string xmlField)
		{
			var db = selectQuery.Database;
			var serverType = db.DatabaseServer;
			var term = selectQuery.Field(xmlTableAlias, xmlField);
			selectQuery.WhenIsNotNull(term);
			switch (serverType)
			{
			case DatabaseServerType.SqlServer:
				selectQuery.Where.AddTerm("DATALENGTH(" + term + ")", OperationType.NotEqual, 5);
				break;
			case DatabaseServerType.Oracle:
				selectQuery.Where.AddTerm(term, OperationType.NotEqual, selectQuery.Escape(db.ValuesManager.BasicEmptyStringValue));
				break;
			case DatabaseServerType.PostgreSql:
				selectQuery.Where.AddTerm(db.SystemFunctions.TextBlobLength(term), OperationType.GreaterThan, 1);
				break;
			default:
				throw new ArgumentException($"serverType = {serverType}");
			}
		}
		#endregion

		/// <summary>
		/// A positive Settings.UserId overrides the session's user. Zero or a negative value falls
		/// back to the base reader's UserId.
		/// </summary>
		protected int GetCurrentUserId()
		{
			if (Settings.UserId <= 0) {
				return UserId;
			} else {
				return Settings.UserId;
			}
		}
	}
}
