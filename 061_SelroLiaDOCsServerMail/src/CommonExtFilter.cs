/*
 * Handles extended (XML) mail search fields in general, except seven fields named in IsSuitable,
 * which are left to other filters. AddFilterTerms first lets InternalAddFinalTerms check the term
 * and create the shared AND/OR blocks. It then joins the XML subselect through AddJoinXML and adds
 * one XQuery condition on the joined X column to the AND block.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms.XML;
using System;
using System.Collections;

namespace SelroLia.DOCs.Server.Mail
{
	internal class CommonExtFilter : BaseReaderExtFieldFilter
	{
		#region Поля

		/// <summary>
		/// Shared instance; the class holds no instance fields, so all data travels in the args.
		/// </summary>
		public static CommonExtFilter Instance = new CommonExtFilter();

		#endregion

		#region Методы

		/// <summary>
		/// A field qualifies when args is non-null and extended and the field differs from every
		/// listed name under ObjectsCompareHelper.CompareTo.
		/// </summary>
		public override bool IsSuitable(object field, ReaderFieldFilterArgs args)
		{
			return args != null &&
			       args.IsExtendedData &&
			       ObjectsCompareHelper.CompareTo("ProcessMailTask.Fields.Process", field) != 0 &&
			       ObjectsCompareHelper.CompareTo("ProcessMailTask.Fields.ProcessStatus", field) != 0 &&
			       ObjectsCompareHelper.CompareTo("MailResolution.Fields.UncheckComment", field) != 0 &&
			       ObjectsCompareHelper.CompareTo("MailResolution.Fields.Responsible", field) != 0 &&
			       ObjectsCompareHelper.CompareTo("ProjectManagementMailTask.Fields.Responsible", field) != 0 &&
			       ObjectsCompareHelper.CompareTo("ProjectManagementMailTask.Fields.ProjectElement", field) != 0 &&
			       ObjectsCompareHelper.CompareTo("ProjectManagementMailTask.Fields.CopyTo", field) != 0;
		}
		public override bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			// Runs before the checks below, so a null args fails inside InternalAddFinalTerms;
			// this call is what sets the FilterANDBlock and FilterORBlock checked next.
			InternalAddFinalTerms(args);

			if (args == null)
				throw new ArgumentNullException("args");
			if (!args.IsExtendedData)
				throw new ArgumentException($"args.{nameof(args.IsExtendedData)} = false");
			if (args.FilterANDBlock == null)
				throw new ArgumentNullException("args.FilterANDBlock");
			if (args.FilterORBlock == null)
				throw new ArgumentNullException("args.FilterORBlock");

			if (!(args.SearchTerm.First is ExtendedMailSearchField fieldExt))
				throw new ArgumentException("args.SearchTerm.First as ExtendedMailSearchField");

			if (string.IsNullOrEmpty(fieldExt.XQuery_ElementPath) || string.IsNullOrEmpty(fieldExt.XQuery_FieldType))
				throw new ArgumentException($"XQuery_ElementPath = {fieldExt.XQuery_ElementPath}XQuery_FieldType = {fieldExt.XQuery_FieldType}");

			var paramType = args.Database.ValuesManager.GetValueParameterTypeID(args.Value);
			// A collection such as a list of values takes the membership path; a single value,
			// including a string, which is not an ICollection, is compared directly.
			var value = args.Value as ICollection;

			var sub = AddJoinXML(args);

			if (value == null)
			{
				XMLTermFactory.AddXmlTermCompareValue(args.FilterANDBlock, args.IsXmlDataType, sub.Alias, XmlFieldName,
					fieldExt.XQuery_FieldType, fieldExt.XQuery_ElementPath, fieldExt.XQuery_AttributeName,
					args.SearchTerm.Operation, args.Value, paramType);
			}
			else
			{
				XMLTermFactory.AddXmlTermValueInCollection(args.FilterANDBlock, args.IsXmlDataType, sub.Alias, XmlFieldName,
					fieldExt.XQuery_FieldType, fieldExt.XQuery_ElementPath, fieldExt.XQuery_AttributeName,
					args.SearchTerm.Operation, value, paramType);
			}

			return true;
		}

		#endregion
	}
}
