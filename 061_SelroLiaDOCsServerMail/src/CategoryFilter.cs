using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Server.Mail.Cache;

namespace SelroLia.DOCs.Server.Mail
{
	#region Категории

	/// <summary>
	/// Filters mail items by category through a subquery over item-category rows, matched back to
	/// mail task users by their id.
	/// </summary>
	internal class CategoryFilter
		: IReaderFieldFilter
	{
		public static CategoryFilter Instance = new CategoryFilter();

		/// <inheritdoc/>
		public bool IsSuitable(object field, ReaderFieldFilterArgs args)
		{
			return ObjectsCompareHelper.CompareTo(MailItem.FieldNames.Category, field) == 0;
		}

		/// <inheritdoc/>
		public bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			if (args == null)
				throw new ArgumentNullException(nameof(args));

			SelectQueryBuilder subQuery = SelectQueryBuilder.Create(SystemTables.MailItemCategories, MailCache.Aliases[SystemTables.MailItemCategories], args.Database);
			subQuery.AddField(MailItemCategories.MailTaskUserId);

			// OneOf/NotOneOf means "has all listed categories": the inner query keeps users whose
			// count of matching category rows is at least the number of listed ids. A value that
			// is not enumerable gives an empty list.
			if ((args.SearchTerm.Operation == OperationType.OneOf) || (args.SearchTerm.Operation == OperationType.NotOneOf))
			{
				List<int> categoriesIds = new List<int>();
				if (args.Value != null && args.Value is IEnumerable)
				{
					foreach (object obj in (IEnumerable)args.Value)
					{
						// Elements that fail to convert become 0.
						categoriesIds.Add(ValuesHelper.Convert(obj, 0));
					}
				}

				SelectQueryBuilder innerQuery = SelectQueryBuilder.Create(SystemTables.MailItemCategories, args.Database);
				innerQuery.AddField(MailItemCategories.MailTaskUserId);

				innerQuery.Where.AddOneOfTerm(innerQuery.Field(MailItemCategories.MailCategoryId), categoriesIds, false, false, true);
				innerQuery.AddGroup(MailItemCategories.MailTaskUserId);
				// With ids 3 and 7, a user needs at least 2 matching rows; an empty list needs 0,
				// so any user with a category row passes.
				innerQuery.Having.AddTerm(innerQuery.SysFunc.Count("*"), ">=", innerQuery.Escape(categoriesIds.Count));

				// Negation is applied to the membership test, so NotOneOf keeps users lacking at
				// least one listed category.
				subQuery.Where.AddOneOfTerm(MailCache.Aliases[SystemTables.MailTaskUsers], MailTaskUsers.MailTaskUserId, innerQuery).Not = args.SearchTerm.Operation == OperationType.NotOneOf;
			}
			else if ((args.SearchTerm.Operation == OperationType.Equal) || (args.SearchTerm.Operation == OperationType.NotEqual))
			{
				SelectQueryBuilder innerQuery = SelectQueryBuilder.Create(SystemTables.MailItemCategories, args.Database);
				innerQuery.AddField(MailItemCategories.MailTaskUserId);

				// Equal means exactly one category row and it is the given one: MIN equals the
				// value and COUNT equals 1.
				innerQuery.AddGroup(MailItemCategories.MailTaskUserId);
				innerQuery.Having.AddTerm(
					innerQuery.SysFunc.Min(args.Database.Naming.GetFieldName(MailItemCategories.MailCategoryId)), 
					"=", 
					ValuesToEscapedConverter.Escape(innerQuery, args.Value, true));
				innerQuery.Having.AddTerm(innerQuery.SysFunc.Count(args.Database.Naming.GetFieldName(MailItemCategories.MailCategoryId)), "=", innerQuery.Escape(1));

				subQuery.Where.AddOneOfTerm(MailCache.Aliases[SystemTables.MailTaskUsers], MailTaskUsers.MailTaskUserId, innerQuery).Not = args.SearchTerm.Operation == OperationType.NotEqual;
			}
			else if ((args.SearchTerm.Operation == OperationType.Contains) || (args.SearchTerm.Operation == OperationType.NotContains))
			{
				List<string> values = new List<string>();
				if (args.Value != null && args.Value is IEnumerable)
				{
					foreach (object obj in (IEnumerable)args.Value)
					{
						values.Add(ValuesHelper.Convert<string>(obj, null));
					}
				}

				// Contains matches when any category name contains any of the given strings; the
				// name conditions are an OR block in the join condition.
				SelectQueryBuilder innerQuery = SelectQueryBuilder.Create(SystemTables.MailItemCategories, "mic", args.Database);
				innerQuery.AddField(MailItemCategories.MailTaskUserId);
				Join join = innerQuery.AddJoin(SystemTables.MailCategories, "mc", JoinType.InnerJoin, false);
				join.On.AddTerm(innerQuery.Field<MailItemCategories>("mic", MailItemCategories.MailCategoryId), "=", innerQuery.Field<MailCategories>("mc", MailCategories.MailCategoryId));
				TermBlock subBlock = join.On.AddBlock(LogicalOperatorType.Or, "", "");
				
				foreach (string value in values)
				{
					// The text is wrapped in % on both sides, so each value matches anywhere in
					// the name.
					subBlock.AddTerm(innerQuery.Field<MailCategories>("mc", MailCategories.Name), "LIKE", innerQuery.Escape(string.Format("%{0}%", value)));
				}

				subQuery.Where.AddOneOfTerm(MailCache.Aliases[SystemTables.MailTaskUsers], MailTaskUsers.MailTaskUserId, innerQuery).Not = args.SearchTerm.Operation == OperationType.NotContains;
			}
			else
			{
				subQuery.Where.AddTerm(MailCache.Aliases[SystemTables.MailItemCategories], 
					MailItemCategories.MailCategoryId, 
					args.Database.GetOperation(args.SearchTerm.Operation, ParameterTypeId.Integer, null),
					args.Query.Escape(args.Value, args.ParameterType));
			}

			// Every branch ends in the same outer filter: the user id must be among those from the
			// subquery.
			args.TermBlock.AddOneOfTerm(MailCache.Aliases[SystemTables.MailTaskUsers], MailTaskUsers.MailTaskUserId, subQuery);

			return true;
		}
	}
	#endregion

}
