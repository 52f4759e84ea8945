/*
 * Builds the extended-XML part of a mail search. AddJoinXML makes a subselect over
 * MailTaskParameters that exposes PK and the extended data as XML under the column "X", then joins
 * it to the outer query. Before the join, AddFieldConstaints adds the subselect's filtering terms.
 * Is/IsNot searches with a null value test the XQuery value through AddIsNullTerms, and all other
 * searches exclude empty XML with per-server length or empty-string checks. InternalAddFinalTerms
 * checks the search field and creates the outer AND/OR filter blocks once per args.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Terms.XML;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;

using static SelroLia.DOCs.DatabaseObjects.SystemTables;

namespace SelroLia.DOCs.Server.Mail
{
	internal abstract class BaseReaderExtFieldFilter : BaseReaderFieldFilter
	{
		#region Блоки

		/// <summary>
		/// Labels of the two outer WHERE blocks that InternalAddFinalTerms creates for XQuery
		/// terms.
		/// </summary>
		public const string XML_AndFilter = "XML AND-filter";
		public const string XML_ORFilter = "XML OR-filter";

		#endregion

		#region Поля

		/// <summary>
		/// Alias of the XML column in the subselect; code reading the joined subselect refers to
		/// the column by this name.
		/// </summary>
		protected const string XmlFieldName = "X";

		/// <summary>
		/// A row passes on SQL Server only if DataLength differs from this value. On Oracle,
		/// TextBlobLength must be greater than OracleEmptyXmlLength.
		/// </summary>
		protected const int SqlServerEmptyXmlLength = 5;
		protected const int OracleEmptyXmlLength = 1;

		#endregion

		#region Методы

		/// <summary>
		/// Добавляет join subselect
		/// </summary>
		public static Join AddJoinXML(ReaderFieldFilterArgs args, JoinType type = JoinType.LeftOuter)
		{
			// MailTaskParameters is the table that holds the extended XML; the subselect is aliased "mtp" and
			// joined back to "m" by PK.
			var xmlTable = MailTaskParameters;

			if (args == null)
				throw new ArgumentNullException(nameof(args));
			if (!args.IsExtendedData)
				throw new ArgumentException($"args.{nameof(args.IsExtendedData)} = false");
			if (args.Query == null)
				throw new ArgumentNullException("args.Query");
			// The throw expression checks Database and captures it in one step; this must happen
			// before SystemFunctions and Naming are read.
			var database = args.Database ?? throw new ArgumentNullException("args.Database");

			var sysFunc = database.SystemFunctions;
			var xmlField = database.Naming.GetFieldName("ExtendedData");

			var subSelect = SelectQueryBuilder.Create(xmlTable, "mtp", database);

			subSelect.AddField("PK");

			// Non-XML columns need a server-specific conversion, while a native XML column only
			// needs its empty strings cast.
			if (!args.IsXmlDataType)
				subSelect.AddValueField(ConvertColumnToXml(database.DatabaseServer, xmlField), XmlFieldName);
			else // Если это уже XML, то всего лишь приводим тип
				subSelect.AddValueField(sysFunc.CastEmptyStringToXml(xmlField), XmlFieldName);

			// The constraints go into the subselect's WHERE, so rows are filtered before the join
			// rather than in the outer query.
			AddFieldConstaints(args, subSelect, "mtp", xmlField, "ExtendedType");

			// A unique alias derived from "mtp" lets AddJoinXML be called more than once on the
			// same query without alias clashes.
			var sub = args.Query.AddJoinQuery(subSelect, args.Query.GenerateUniqueAlias("mtp"), type);
			sub.On.AddTermEquals(sub.Alias, "PK", "m", "PK");

			return sub;
		}
		protected override void InternalAddFinalTerms(ReaderFieldFilterArgs args)
		{
			if (args == null)
				throw new ArgumentNullException("args");
			if (!args.IsExtendedData)
				throw new ArgumentException($"args.{nameof(args.IsExtendedData)} = false");

			if (!(args.SearchTerm.First is ExtendedMailSearchField fieldExt))
				throw new ArgumentException("args.SearchTerm.First is not ExtendedMailSearchField");

			// Both the element path and the field type are needed to build an XQuery term, and the
			// exception message shows both values.
			if (string.IsNullOrEmpty(fieldExt.XQuery_ElementPath) || string.IsNullOrEmpty(fieldExt.XQuery_FieldType))
				throw new ArgumentException($"XQuery_ElementPath = {fieldExt.XQuery_ElementPath}XQuery_FieldType = {fieldExt.XQuery_FieldType}");

			// Это какой то терм XQuery для фильтрации
			if (args.FilterANDBlock == null)
				(args.FilterANDBlock, args.FilterORBlock) = (args.Query.Where.AddBlock(LogicalOperatorType.And, XML_AndFilter), args.Query.Where.AddBlock(LogicalOperatorType.Or, XML_ORFilter));
		}

		private static void AddFieldConstaints(ReaderFieldFilterArgs args, SelectQueryBuilder subSelect, string xmlTableAlias, string xmlField, string xmlFieldType)
		{
			if (!(args.SearchTerm.First is ExtendedMailSearchField fieldExt))
				throw new ArgumentException("args.SearchTerm.First is not ExtendedMailSearchField");

			var db = args.Database;
			var sysFunc = db.SystemFunctions;

			// Only a null value with Is or IsNot counts as a presence search. A null value with
			// any other operation falls through to the length constraints.
			var isFindIsNull = args.Value == null && args.SearchTerm.Operation == OperationType.Is;
			var isFindIsNotNull = args.Value == null && args.SearchTerm.Operation == OperationType.IsNot;

			var fieldXml = sysFunc.CastEmptyStringToXml(subSelect.Field(xmlTableAlias, xmlField));
			var fieldXmlType = subSelect.Field(xmlTableAlias, xmlFieldType);

			var emptyString = db.ValuesManager.NullValueString;

			// For Is-null the block is OR: the row matches if the XML is null, the XQuery value
			// equals '', or the value is null. Otherwise the block is AND: XML and type are not
			// null, the value is not '', and it is not null.
			var groupTerms = subSelect.Where.AddBlock(isFindIsNull ? LogicalOperatorType.Or : LogicalOperatorType.And);
			if (isFindIsNull)
				groupTerms.AddTerm(fieldXml, OperationType.Is, emptyString);
			else
			{
				groupTerms.AddTerm(fieldXml, OperationType.IsNot, emptyString);
				groupTerms.AddTerm(fieldXmlType, OperationType.IsNot, emptyString);
			}

			if (isFindIsNull | isFindIsNotNull)
				AddIsNullTerms(fieldExt, subSelect, groupTerms, xmlField, isFindIsNull);
			else
				AddFieldLengthConstaints(subSelect, fieldXml, fieldXmlType);
		}
		private static void AddIsNullTerms(ExtendedMailSearchField fieldExt, SelectQueryBuilder subSelect, TermBlock block, string xmlField, bool isNull)
		{
			var database = subSelect.Database;
			var serverType = database.DatabaseServer;
			var valuesMgr = database.ValuesManager;
			var sysFunc = database.SystemFunctions;
			var naming = database.Naming;

			var query = block.Query;

			var nullValueString = valuesMgr.NullValueString;
			var emptyString = query.Escape(valuesMgr.BasicEmptyStringValue);

			var tableAlias = subSelect.TableAlias ?? subSelect.TableName;

			string tableName;
			string field;

			// Oracle gets no table name and a fully qualified field wrapped in the XML cast. Other
			// servers get the table alias plus the name returned by GetTableNameOnly.
			if (serverType != DatabaseServerType.Oracle)
			{
				tableName = tableAlias;
				field = naming.GetTableNameOnly(xmlField);
			}
			else
			{
				tableName = string.Empty;
				field = sysFunc.CastEmptyStringToXml(naming.GetFieldName(tableAlias, xmlField));
			}

			var xmlValue = XMLTermFactory.GetXmlValue(serverType, tableName, field,
				fieldExt.XQuery_FieldType, fieldExt.XQuery_ElementPath, fieldExt.XQuery_AttributeName);

			OperationType termOp, extraOp;
			if (!isNull)
			{
				termOp = OperationType.NotEqual;
				extraOp = OperationType.IsNot;
			}
			else
			{
				termOp = OperationType.Equal;
				extraOp = OperationType.Is;
			}

			// Wrapping the XQuery value with IsNull replaces a null with the escaped empty string
			// before the Equal/NotEqual comparison.
			var xmlFieldValue = sysFunc.IsNull(xmlValue, (string) emptyString);
			block.AddTerm(xmlFieldValue, termOp, emptyString);
			block.AddTerm(xmlFieldValue, extraOp, nullValueString);
		}
		private static void AddFieldLengthConstaints(SelectQueryBuilder subSelect, string xmlFieldFullName, string xmlFieldTypeFullName)
		{
			var database = subSelect.Database;
			var serverType = database.DatabaseServer;
			var valuesMgr = database.ValuesManager;
			var sysFunc = database.SystemFunctions;

			// Each server has its own test for empty XML, and any server not listed throws.
			switch (serverType)
			{
				case DatabaseServerType.SqlServer:

					// Both the XML column and the type column must pass the check, so a row with
					// either one empty is excluded.
					subSelect
					   .WithTerm(sysFunc.DataLength(xmlFieldFullName), OperationType.NotEqual, SqlServerEmptyXmlLength)
					   .WithTerm(sysFunc.DataLength(xmlFieldTypeFullName), OperationType.NotEqual, SqlServerEmptyXmlLength);

					break;

				case DatabaseServerType.PostgreSql:

					// PostgreSQL compares the columns directly with the escaped empty string
					// instead of measuring their length.
					var emptyString = subSelect.Escape(valuesMgr.BasicEmptyStringValue);

					subSelect
						.WithTerm(xmlFieldFullName, OperationType.NotEqual, emptyString)
						.WithTerm(xmlFieldTypeFullName, OperationType.NotEqual, emptyString);

					break;

				case DatabaseServerType.Oracle:
					subSelect
						.WithTerm(sysFunc.TextBlobLength(xmlFieldFullName), OperationType.GreaterThan, OracleEmptyXmlLength)
						.WithTerm(sysFunc.TextBlobLength(xmlFieldTypeFullName), OperationType.GreaterThan, OracleEmptyXmlLength);

					break;

				default:
					throw new ArgumentException($"{nameof(serverType)} = {serverType}");
			}
		}

		#endregion
	}
}
