/*
 * Filters mail items by the status of the process that an extended XML field points to. IsSuitable
 * accepts only extended-data requests for the ProcessStatus field. AddFilterTerms then builds the
 * joins from mail item to task parameters, then to the XML data, then to the processes table. It
 * compares that table's status column with the search value. The name of the processes table is
 * read from the parameter groups table on first use and kept in static fields that all requests
 * share.
 */
using System;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Terms.XML;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Server.Mail.Cache;

namespace SelroLia.DOCs.Server.Mail
{
	internal class ProcessStatusFilter
		: CommonExtFilter
    {
		#region Поля

		public static ProcessStatusFilter Instance =
			new ProcessStatusFilter();

		/// <summary>
		/// Zero means the processes group has not been loaded yet; LoadProcessesGroupParameters
		/// checks it before querying.
		/// </summary>
		public static volatile int ProcessesGroupID;
		/// <summary>
		/// Stays empty until a parameter group row is found, so the processes join depends on
		/// LoadProcessesGroupParameters having run first.
		/// </summary>
		public static string ProcessesTableName = String.Empty;

        #endregion Поля

		#region Методы

		public override bool IsSuitable(object field, ReaderFieldFilterArgs args)
		{
			return args != null && args.IsExtendedData
				 && ObjectsCompareHelper.CompareTo("ProcessMailTask.Fields.ProcessStatus", field) == 0;
		}

		public override bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			InternalAddFinalTerms(args);

			if (args == null)
			{
				throw new ArgumentNullException("args");
			}
			
			SearchTerm searchTerm = args.SearchTerm;

			var field = searchTerm.First as ExtendedMailSearchField;
			if (field == null)
			{
				throw new ArgumentException("args.SearchTerm.First is not ExtendedMailSearchField");
			}

			var database = args.Database;
			var query = args.Query;

			// Must run before the processes join below, because that join takes its table name
			// from ProcessesTableName.
			LoadProcessesGroupParameters(database);

			// "MailTask"."ProcessTask"
			string MailTaskTableAlias = MailCache.Aliases[SystemTables.MailItems];
			Join joinMailTask = query.AddJoin(SystemTables.MailTaskParameters, "%%AutoAlias%%", JoinType.Inner, false);
			// Ties each task-parameter row to the current mail item through its ItemRef.
			joinMailTask.On.AddTerm(joinMailTask.Alias, MailTaskParameters.Parameter, "=", MailTaskTableAlias, MailItems.ItemRef);

			Join joinXML = AddJoinXML(args, JoinType.Inner);

			// Связываем с основной таблицей
			Join joinProcesses = query.AddJoin(ProcessesTableName, "%%AutoAlias%%", JoinType.Inner, false).JoinWithNoLock();

			// The process Guid is cast to a string so it can be compared with the text value read
			// from the XML element.
			string itemID = query.Field(joinProcesses.Alias, SystemFields.Guid);
			itemID = query.SysFunc.CastToString(itemID);

			XMLTermFactory.AddXmlTermCompareValue(
				joinProcesses.On, joinXML.Alias,
				"X", field.XQuery_FieldType, field.XQuery_ElementPath, field.XQuery_AttributeName, "=",
				itemID);

			// The comparison operand is the status column on the processes join, typed as NVarChar
			// for escaping and operation lookup.
			OperandField firstOperand = new OperandField(query.Field(joinProcesses.Alias, MailTaskParameters.ProcessStatus), joinProcesses.Alias, ParameterTypeId.NVarChar);

			args.FirstOperand = firstOperand;

			switch (searchTerm.Operation)
			{
				case OperationType.IsOneOf:
					args.TermBlock.AddOneOfTerm(String.Empty, firstOperand.Field, (System.Collections.IEnumerable)args.Value, firstOperand.ParameterType);
					break;

				case OperationType.IsNotOneOf:
					// The same one-of term is built as for IsOneOf and then negated, so the two
					// cases differ only in the Not flag.
					args.TermBlock.AddOneOfTerm(String.Empty, firstOperand.Field, (System.Collections.IEnumerable)args.Value, firstOperand.ParameterType).Not = true;
					break;

				default:
					// Every other operation is mapped to SQL by the database gateway, and the
					// value is escaped as NVarChar.
					args.TermBlock.AddTerm(String.Empty, firstOperand.Field, args.Database.GetOperation(searchTerm.Operation, firstOperand.ParameterType), query.Escape(args.Value, firstOperand.ParameterType));
					break;
			}

			return true;
		}

		private static void LoadProcessesGroupParameters(DatabaseGateway databaseGateway)
		{
			// Once a nonzero ID is cached, no query runs. If no matching group row exists, the ID
			// stays zero and the lookup repeats on the next call.
			if (ProcessesGroupID != 0)
			{
				return;
			}

			var query = SelectQueryBuilder.Create(SystemTables.ParameterGroups, "PG", databaseGateway);
			query.AddField("PG", ParameterGroups.PK);
			query.AddField("PG", ParameterGroups.TableName);
			query.Where.AddTerm("PG", ParameterGroups.Caption, "=", query.Escape(SystemParameterGroups.Processes));

			using (DbDataReader reader = query.ExecuteReader())
			{
				// Only the first row is used: column 0 is the group key and column 1 is its table
				// name.
				if (reader.Read())
				{
					ProcessesGroupID = reader.GetInt32(0);
					ProcessesTableName = reader.GetString(1);
				}
			}
		}
		#endregion Методы
	}
}
