/*
 * Filters project-management mail items by the users listed in the CopyTo element of their XML
 * data. PrepareValue first turns the search value into user Guids held as strings. AddFilterTerms
 * then reads each CopyTo entry as a Guid and compares it with those ids. Only equality and one-of
 * operations are supported; any other operation returns false without adding a term. On non-Oracle
 * servers the XML entries are expanded through a cross apply, while on Oracle the generated apply
 * SQL is itself used as the compared expression.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Terms.XML;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Server.Mail
{
	internal class ProjectManagementCopyToFilter
		: CommonExtFilter
    {
		#region Поля

		public static ProjectManagementCopyToFilter Instance =
			new ProjectManagementCopyToFilter();

		#endregion Поля

		#region Методы

		public override bool IsSuitable(
			object field, ReaderFieldFilterArgs args)
		{
			return args?.IsExtendedData == true 
				&& ObjectsCompareHelper.CompareTo(
					"ProjectManagementMailTask.Fields.CopyTo", field) == 0;
		}

		public override bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}

			SearchTerm searchTerm = args.SearchTerm
				?? throw new ArgumentNullException("SearchTerm");

			var field = searchTerm.First as ExtendedMailSearchField
				?? throw new ArgumentException(
					$"SearchTerm." +
					$"{searchTerm.First} is not " +
					$"{nameof(ExtendedMailSearchField)}");

			// The cross apply yields one row per CopyTo entry, so Distinct keeps a mail item that
			// matches several users from appearing more than once.
			var query = args.Query.Distinct(true);
			var databaseGateway = args.Database;
			var function = databaseGateway.SystemFunctions;
			var type = databaseGateway.DatabaseServer;
			OperationType operationType = searchTerm.Operation;

			// Both calls run before the operation check, so args.Value is already rewritten even
			// when false is returned.
			InternalAddFinalTerms(args);
			PrepareValue(args);
			if (searchTerm.Operation != OperationType.IsOneOf
				&& searchTerm.Operation != OperationType.IsNotOneOf	
				&& searchTerm.Operation != OperationType.Equal
				&& searchTerm.Operation != OperationType.NotEqual)
			{
				return false;
			}

			Join joinXml = AddJoinXML(args, JoinType.Inner);
			object value = args.Value;
			string xmlAlias = joinXml.Alias;
			string xmlTableAlias = $"CopyTo_{xmlAlias}";
			string apply = XMLTermFactory.GetCrossApplySql(
				type, xmlTableAlias, xmlAlias, "X",
				field.XQuery_ElementPath);
			string aliasInTableAlias = $"T{xmlAlias}";
			string guidValue;

			if (type != DatabaseServerType.Oracle)
			{
				// With xmlAlias "X1" this gives "TX1(CopyTo_X1)", a table alias with its column
				// name.
				aliasInTableAlias = $"{aliasInTableAlias}({xmlTableAlias})";
				query.AddCrossApply(apply, aliasInTableAlias);
				guidValue = XMLTermFactory.QueryXmlValue(type, xmlTableAlias);
				guidValue = function.CastToGuid(guidValue);
			}
			else
			{
				guidValue = apply;
			}

			TermBlock mainTermBlock = args.FilterANDBlock.AddBlockInversed("");
			if (operationType == OperationType.IsOneOf
				|| operationType == OperationType.IsNotOneOf)
			{
				// PrepareValue produces a List<string> for collection input, so any other type
				// here means the value did not pass through it.
				if (!(value is List<string> list))
				{
					throw new InvalidOperationException();
				}
				var guidList = new List<Guid>(list.Count);
				foreach (string item in list)
				{
					// Entries that fail to parse as Guids are dropped silently, so an all-invalid
					// list gives an empty one-of term.
					if (Guid.TryParse(item, out Guid id))
					{
						guidList.Add(id);
					}
				}
				mainTermBlock.AddOneOfTerm(guidValue, guidList, SelroLia.DOCs.Data.ParameterTypeId.UniqueIdentifier,
					operationType == OperationType.IsNotOneOf, true);
			}
			else
			{
				// A single id string from PrepareValue is escaped as text and then cast to a Guid
				// on the database side.
				string value2 = function
					.CastToGuid((string)query.Escape(value, SelroLia.DOCs.Data.ParameterTypeId.NVarChar));
				mainTermBlock.AddTerm(guidValue, operationType, value2);
			}

			return true;
		}

		private static void PrepareValue(ReaderFieldFilterArgs args)
		{
			object value = args.Value;
			if (value is System.Collections.ICollection == false)
			{
				// An integer is treated as a user's numeric ID; any other value is looked up by
				// FullName.
				if (value is int itemId)
				{
					value = GetItemID(args, itemId,
						"Users", SystemFields.ID);
				}
				else
				{
					value = GetItemID(args, value,
						"Users", "FullName", false);
				}

				Guid emptyId = Guid.Empty;
				// A lookup that yields Guid.Empty becomes null; any other result is stored as its
				// string form.
				value = emptyId.Equals(value)
					? null: value.ToString();
			}
			else
			{
				var list = GetItemIDs(
					args, (System.Collections.ICollection)value,
					"Users", "FullName", true)
					.ConvertAll(x => x.ToString());
				value = list;
			}
			args.Value = value;
		}
		#endregion Методы
	}
}
