/*
 * Shared base for mail reader field filters. Subclasses decide applicability in IsSuitable and add
 * SQL in AddFilterTerms, usually after InternalAddFinalTerms has turned the search term into a
 * WHERE condition on the first operand. The static GetItemID and GetItemIDs helpers run small
 * lookups on a given table to turn names or ids into Guids or id/Guid pairs, returning a
 * placeholder entry when a list lookup matches nothing. ConvertColumnToXml gives the per-server
 * expression that makes a text column usable as XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Server.Mail
{
	// та, что базовая для большинства остальных фильтров здесь. Общие методы для работы с терминами. 
	// Здесь происходит добавление терминов в саму сборку запроса для работы с базой данных, и проверка, подходит ли атрибут под объект 
	// такие есть по типу is suitable, add filter terms и внутри них склейка полей
	internal abstract class BaseReaderFieldFilter : IReaderFieldFilter
	{
		#region Поля

		/// <summary>
		/// Alias used by every lookup subselect except the objectId overload of GetItemID, which
		/// aliases the table by its own name.
		/// </summary>
		private const string _tableAliasForGetItemId = "TableAliasForGetItemId";

		#endregion

		#region Методы

		/// <summary>
		/// Перекрываемые методы
		/// </summary>
		public abstract bool IsSuitable(object field, ReaderFieldFilterArgs args);
		public abstract bool AddFilterTerms(ReaderFieldFilterArgs args);

		/// <summary>
		/// Выполняет окончательное формирование сборки запроса с данными на основании типа данных фильтруемого поля и условия фильтра
		/// </summary>
		protected virtual void InternalAddFinalTerms(ReaderFieldFilterArgs args)
		{
			if (args == null)
				throw new ArgumentNullException(nameof(args));
			if (args.FirstOperand == null)
				throw new ArgumentNullException(nameof(args.FirstOperand));

			// Computed before the DateTime branch clears Alias. The alias is passed as table name
			// only when WithAlias is false; when WithAlias is true an empty table name is passed.
			var excludeTableName = !args.FirstOperand.WithAlias;

			// For these two fields a null check becomes a comparison with 0: Is null turns into
			// Equal 0, and IsNot null into NotEqual 0.
			if (args.Field.Value == MailTask.FieldNames.Controller || args.Field.Value == MailTask.FieldNames.OnBehalf)
			{
				if (args.Value == null && args.SearchTerm.Operation.OneOf(OperationType.Is, OperationType.IsNot))
				{
					args.SearchTerm.Operation = args.SearchTerm.Operation == OperationType.Is
						? OperationType.Equal
						: OperationType.NotEqual;
					args.Value = 0;
				}
			}

			// Contains on a date needs text: the field is wrapped in a string cast, its alias is
			// cleared, and both parameter types become NVarChar so the value is escaped as text.
			if (args.FirstOperand.ParameterType == ParameterTypeId.DateTime && args.SearchTerm.Operation.OneOf(OperationType.Contains, OperationType.NotContain))
			{
				args.FirstOperand.Alias = string.Empty;
				args.FirstOperand.Field = args.Query.SysFunc
				                                   .CastDateTimeToString(args.FirstOperand.Field);
				args.FirstOperand.ParameterType = ParameterTypeId.NVarChar;
				args.ParameterType = ParameterTypeId.NVarChar;
			}

			// Between and NotBetween cast Value to IEnumerable and go through AddOneOfTerm; a
			// value that is not enumerable throws InvalidCastException. NotBetween sets Not on the
			// returned term.
			if (args.SearchTerm.Operation == OperationType.Between)
			{
				args.TermBlock.AddOneOfTerm(excludeTableName ? args.FirstOperand.Alias : string.Empty, args.FirstOperand.Field,
					(IEnumerable) args.Value, args.FirstOperand.ParameterType);
			}
			else if (args.SearchTerm.Operation == OperationType.NotBetween)
			{
				args.TermBlock.AddOneOfTerm(excludeTableName ? args.FirstOperand.Alias : string.Empty, args.FirstOperand.Field,
					(IEnumerable) args.Value, args.FirstOperand.ParameterType).Not = true;
			}
			else
			{
				// Every other operation maps to the database's operator for the operand type, with
				// the value escaped for that type.
				args.TermBlock.AddTerm(excludeTableName ? args.FirstOperand.Alias : string.Empty, args.FirstOperand.Field,
					args.Database.GetOperation(args.SearchTerm.Operation, args.FirstOperand.ParameterType), 
					args.Query.Escape(args.Value, args.FirstOperand.ParameterType));
			}
		}

		/// <summary>
		/// Returns id/Guid pairs whose name contains the mask. A mask with no % at either end is
		/// wrapped, so 'inv' becomes '%inv%', while 'inv%' is used as given. An empty mask returns
		/// an empty list, and a mask that matches nothing returns one (0, Guid.Empty) entry.
		/// </summary>
		protected static List<ID_Guid> GetItemID(ReaderFieldFilterArgs args, string mask, string tableName, string nameField)
		{
			if (string.IsNullOrEmpty(mask))
			{
				return new List<ID_Guid>();
			}

			var subSelect = SelectQueryBuilder.Create(tableName, _tableAliasForGetItemId, args.Database, false, false)
				.AddField(_tableAliasForGetItemId, SystemFields.Id)
				.AddField(_tableAliasForGetItemId, SystemFields.Guid);

			var groupTerms = subSelect.Where.AddBlock(LogicalOperatorType.Or);
			if (!mask.StartsWith('%') && !mask.EndsWith('%'))
			{
				mask = "%" + mask + "%";
			}

			groupTerms.AddTerm(_tableAliasForGetItemId, nameField, OperationType.Contains, subSelect.Escape(mask));

			// The column names match the ID_Guid property names.
			var tmpItem = subSelect.ExecuteTypedList<ID_Guid>(new List<string>(2) {"s_ObjectID", "s_Guid"});
			if (tmpItem.Count == 0)
			{
				tmpItem.Add(new ID_Guid(0, Guid.Empty));
			}

			return tmpItem;
		}

		/// <summary>
		/// Resolves names or ids to Guids, and only the first element decides the mode. If it is an
		/// int, all items are matched exactly against Id as Int. Otherwise like false matches
		/// nameField exactly as NVarChar, and like true turns each non-blank name into a Contains
		/// term in an OR block, wrapped in % as in GetItemID. Null or empty input gives an empty
		/// list; no match gives a single Guid.Empty.
		/// </summary>
		protected static List<Guid> GetItemIDs(ReaderFieldFilterArgs args, ICollection names, string tableName, string nameField, bool like = true)
		{
			if (names == null || names.Count == 0)
			{
				return new List<Guid>();
			}

			var subSelect = SelectQueryBuilder.Create(tableName, _tableAliasForGetItemId, args.Database, false, false)
				.AddField(SystemFields.Guid);

			var subSubTermIdIsInt = false;
			// The loop always stops after the first element; it only inspects that element's type.
			foreach (var item in names)
			{
				if (!(item is int))
				{
					break;
				}

				subSubTermIdIsInt = true;
				break;
			}

			if (!like || subSubTermIdIsInt)
			{

				subSelect.Where.AddOneOfTerm(_tableAliasForGetItemId, subSubTermIdIsInt ? SystemFields.Id.EnumToString() : nameField, 
					names, subSubTermIdIsInt ? ParameterTypeId.Int : ParameterTypeId.NVarChar);
			}
			else
			{
				var groupTerms = subSelect.Where.AddBlock(LogicalOperatorType.Or);

				foreach (var inputName in names)
				{
					var name = ValuesHelper.GetStringValue(inputName, string.Empty);
					if(string.IsNullOrWhiteSpace(name))
						continue;

					if (!name.StartsWith('%') && !name.EndsWith('%'))
					{
						name = "%" + name + "%";
					}

					groupTerms.AddTerm(_tableAliasForGetItemId, nameField, OperationType.Contains, subSelect.Escape(name));
				}
			}

			var tmpId = subSelect.ExecuteList<Guid>();
			if (tmpId.Count == 0)
			{
				tmpId.Add(Guid.Empty);
			}

			return tmpId;
		}

		/// <summary>
		/// Returns the Guid of the first row whose given system field equals objectId.
		/// </summary>
		protected static Guid GetItemID(ReaderFieldFilterArgs args, int objectId, string tableName, SystemFields fieldName)
		{
			var subSelect = SelectQueryBuilder.Create(tableName, tableName, args.Database, false, false)
				.SetTop(1)
				.AddField(SystemFields.Guid)
				.WithTerm(tableName, fieldName, OperationType.Equal, objectId);

			return subSelect.ExecuteScalar<Guid>();
		}
		/// <summary>
		/// With like false, the column cast to string must equal the name. With like true, a blank
		/// caption returns Guid.Empty without querying, and a caption with no % at either end goes
		/// through PrepareOperandForLike before the Contains term.
		/// </summary>
		protected static Guid GetItemID(ReaderFieldFilterArgs args, object name, string tableName, string nameField, bool like = true)
		{
			var db = args.Database;
			var sysFunc = db.SystemFunctions;

			var subSelect = SelectQueryBuilder.Create(tableName, _tableAliasForGetItemId, db, false, false)
				.SetTop(1)
				.AddField(_tableAliasForGetItemId, SystemFields.Guid);

			var field = sysFunc.CastToString(subSelect.Field(_tableAliasForGetItemId, nameField));
			if (!like)
			{
				subSelect.WithTerm(field, OperationType.Equal, subSelect.Escape(name, ParameterTypeId.NVarChar));
			}
			else
			{
				var caption = ValuesHelper.GetStringValue(name, string.Empty);
				if (string.IsNullOrWhiteSpace(caption))
					return Guid.Empty;

				if (!caption.StartsWith('%') && !caption.EndsWith('%'))
				{
					caption = sysFunc.PrepareOperandForLike(caption, false, true, true);
				}

				subSelect.WithTerm(field, OperationType.Contains, subSelect.Escape(caption));
			}

			return subSelect.ExecuteScalar<Guid>();
		}
		/// <summary>
		/// Looks up the Guid of the row with the given Id, limited to one row.
		/// </summary>
		protected static Guid GetItemID(ReaderFieldFilterArgs args, int itemID, string tableName)
		{
			var subSelect = SelectQueryBuilder.Create(tableName, _tableAliasForGetItemId, args.Database, false, false)
				.SetTop(1)
				.AddField(_tableAliasForGetItemId, SystemFields.Guid)
				.WithTerm(_tableAliasForGetItemId, SystemFields.Id, OperationType.Equal, itemID);

			return subSelect.ExecuteScalar<Guid>();
		}
		/// <summary>
		/// For a column expression c, SqlServer gets CONVERT(XML, c), Oracle gets XMLType(c) and
		/// PostgreSql gets c unchanged; any other server throws ArgumentException.
		/// </summary>
		internal static string ConvertColumnToXml(DatabaseServerType serverType, string xmlField)
			=> serverType switch
			{
				DatabaseServerType.SqlServer => "CONVERT(XML, " + xmlField + ")",
				DatabaseServerType.Oracle => "XMLType(" + xmlField + ")",
				DatabaseServerType.PostgreSql => xmlField,
				_ => throw new ArgumentException($"{nameof(serverType)} = {serverType}")
			};
		#endregion
	}
}
