/*
 * Base for filters bound to one extended field named by FieldName; it also matches the
 * UncheckComment field. Equal or NotEqual against a null or empty value becomes a test that treats
 * an empty element and a missing one alike. All other cases go to CommonExtFilter.AddFilterTerms,
 * which adds the ordinary XQuery comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Terms.XML;

namespace SelroLia.DOCs.Server.Mail
{
	internal abstract class ProcessMailTask_ObjectLink : CommonExtFilter
	{
		#region Свойства

		protected internal virtual string FieldName => string.Empty;

		#endregion

		#region Методы

		public override bool IsSuitable(object field, ReaderFieldFilterArgs args)
		{
			// && binds tighter than ||, so a field equal to UncheckComment matches even when args
			// is null or not extended.
			return args != null &&
			       args.IsExtendedData &&
			       ObjectsCompareHelper.CompareTo(FieldName, field) == 0 ||
			       ObjectsCompareHelper.CompareTo("MailResolution.Fields.UncheckComment", field) == 0;
		}
		public override bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			// The base AddFilterTerms repeats InternalAddFinalTerms; by then the blocks already
			// exist and are not recreated.
			InternalAddFinalTerms(args);

			if (args == null)
				throw new ArgumentNullException("args");

			var fieldExt = args.SearchTerm.First as ExtendedMailSearchField;
			if (fieldExt == null)
				throw new ArgumentException("args.SearchTerm.First is not ExtendedMailSearchField");

			var paramType = args.Database.ValuesManager.GetValueParameterTypeID(args.Value);

			if (args.Value is ICollection)
			{
				return base.AddFilterTerms(args);
			}

			var value = ValuesHelper.Convert<string>(args.Value);
			var opList = new List<OperationType>() { OperationType.Equal, OperationType.NotEqual };
			// Only Equal or NotEqual with a null or empty value stay here; NotEqual 'x' or
			// Contains '' go to the base.
			if (!string.IsNullOrEmpty(value) || opList.Contains(args.SearchTerm.Operation) == false)
			{
				return base.AddFilterTerms(args);
			}

			var sub = AddJoinXML(args);

			var isOracleDatabase = (args.Database.DatabaseServer == DatabaseServerType.Oracle);
			// Equal uses an OR group (element empty or null), NotEqual an AND group (neither empty
			// nor null).
			var group = args.FilterANDBlock.AddBlock(args.SearchTerm.Operation == OperationType.NotEqual
				? LogicalOperatorType.And
				: LogicalOperatorType.Or);

			// Oracle gets only the null test below; other servers also compare the element with an
			// empty string.
			if (!isOracleDatabase)
				XMLTermFactory.AddXmlTermCompareValue(group, false, sub.Alias, XmlFieldName,
													fieldExt.XQuery_FieldType, fieldExt.XQuery_ElementPath,
													fieldExt.XQuery_AttributeName, args.SearchTerm.Operation, string.Empty, paramType);

			var tmpOperation = args.SearchTerm.Operation == OperationType.NotEqual ? "IS NOT" : "IS";
			XMLTermFactory.AddXmlTermCompareValue(group, sub.Alias, XmlFieldName,
				fieldExt.XQuery_FieldType, fieldExt.XQuery_ElementPath,
				fieldExt.XQuery_AttributeName, tmpOperation, args.Database.ValuesManager.NullValueString);

			return true;
		}

		#endregion
	}
}
