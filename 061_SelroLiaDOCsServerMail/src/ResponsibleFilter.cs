/*
 * Filters mail resolutions and project-management tasks by responsible user in extended-data
 * searches. AddFilterTerms first replaces args.Value with user guids looked up in Users. It then
 * leaves every search except Is with a null or empty value to the base filter. That remaining case
 * left-joins the XML data and adds an inverted block of three XML comparisons to the OR filter
 * block.
 */
using System;
using System.Collections;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Terms.XML;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.Server.Mail
{
	internal class ResponsibleFilter : CommonExtFilter
	{
        #region Fields

        public static ResponsibleFilter Instance = new ResponsibleFilter();

        #endregion

        #region Methods

        public override bool IsSuitable(object field, ReaderFieldFilterArgs args)
        {
            // Null args or non-extended data give false; either of the two responsible field keys
            // is accepted.
            return (args?.IsExtendedData ?? false) &&
                   (ObjectsCompareHelper.CompareTo("MailResolution.Fields.Responsible", field) == 0 ||
                   ObjectsCompareHelper.CompareTo("ProjectManagementMailTask.Fields.Responsible", field) == 0);
        }
        
        public override bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException("args");
			}

			if (args.SearchTerm == null)
			{
				throw new ArgumentNullException("args.SearchTerm");
			}

			ExtendedMailSearchField fieldExt = args.SearchTerm.First as ExtendedMailSearchField;
			if (fieldExt == null)
			{
				throw new ArgumentException("args.SearchTerm.First is not ExtendedMailSearchField");
			}

			GetUsersGuids(args);

			// This is computed after the lookup, so a single value that resolved to Guid.Empty,
			// and is now null, counts as an empty request.
			bool requestNullOrEmptyGuid = args.Value == null || args.Value == DBNull.Value
													  || string.IsNullOrEmpty(
														  ValuesHelper.Convert<string>(args.Value, null));

			if (args.SearchTerm.Operation != OperationType.Is || !requestNullOrEmptyGuid)
			{
				return base.AddFilterTerms(args);
			}

			InternalAddFinalTerms(args);
			
			// A left join keeps mail items that have no XML row, which the empty-value test needs.
			Join joinXml = AddJoinXML(args, JoinType.LeftOuter);
			ParameterTypeId valueParameterTypeId = args.Database.ValuesManager.GetValueParameterTypeID(args.Value);

			TermBlock filterBlock = args.SearchTerm.Operation == OperationType.IsNot
										? args.FilterANDBlock.AddBlockInversed(string.Empty)
										: args.FilterORBlock.AddBlockInversed(string.Empty);

			// The inverted block holds comparisons with the escaped value, an empty string and
			// Guid.Empty's text; the last two use Equal here because the operation is Is.
			filterBlock.AddXmlTermCompareValue(joinXml.Alias, "X",
							   fieldExt.XQuery_FieldType, fieldExt.XQuery_ElementPath, fieldExt.XQuery_AttributeName,
							   args.Database.GetOperation(args.SearchTerm.Operation, ParameterTypeId.NVarChar), (string)args.Query.Escape(args.Value, valueParameterTypeId));

			string operationForEmpty = Data.Search.OperationTypeExtensions.GetOperation(args.SearchTerm.Operation == OperationType.IsNot ? OperationType.NotEqual : OperationType.Equal);
			filterBlock.AddXmlTermCompareValue(joinXml.Alias, "X", fieldExt.XQuery_FieldType, fieldExt.XQuery_ElementPath, fieldExt.XQuery_AttributeName, operationForEmpty, (string)args.Query.Escape(string.Empty));

			filterBlock.AddXmlTermCompareValue(joinXml.Alias, "X", fieldExt.XQuery_FieldType, fieldExt.XQuery_ElementPath, fieldExt.XQuery_AttributeName, operationForEmpty,
				(string)args.Query.Escape(Guid.Empty.ToString()));

			return true;
		}

		/// <summary>
		/// Collections are resolved by FullName, ints by Id and other values by FullName; a single
		/// lookup giving Guid.Empty leaves args.Value null.
		/// </summary>
		private static void GetUsersGuids(ReaderFieldFilterArgs args)
		{
			if (args.Value is ICollection enm)
			{
				args.Value = ResponsibleFilter.GetItemIDs(args, enm, "Users", "FullName", true);
			}
			else
			{
				args.Value = args.Value is int id ? ResponsibleFilter.GetItemID(args, id, "Users", SystemFields.Id) : (object)ResponsibleFilter.GetItemID(args, args.Value, "Users", "FullName", false);

				if (Guid.Empty.Equals(args.Value))
				{
					args.Value = null;
				}
			}
		}

		#endregion
	}
}
