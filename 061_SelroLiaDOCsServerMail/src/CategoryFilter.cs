/*
 * Turns a search on the mail item category field into SQL conditions over the item-to-category
 * link table. IsSuitable accepts only that one field. AddFilterTerms builds a subquery that
 * returns link-row MailItemUserID values, then requires the outer row's MailTaskUsers key to be
 * among them. The search operation decides the shape of the inner query: every listed id, exactly
 * one id, a match on part of the category name, or a plain comparison. The single static instance
 * shares no state between callers, because the class declares no fields.
 */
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
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Server.Mail.Cache;

namespace SelroLia.DOCs.Server.Mail
{
	#region Категории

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

			// Outer subquery: it selects MailItemUserID from the link table under the cached
			// alias. Each branch below narrows it before it is attached to the caller's term block
			// at the end.
			SelectQueryBuilder subQuery = SelectQueryBuilder.Create(SystemTables.MailItemCategories, MailCache.Aliases[SystemTables.MailItemCategories], args.Database);
			subQuery.AddField(MailItemCategories.MailItemUserID);

			if ((args.SearchTerm.Operation == OperationType.IsOneOf) || (args.SearchTerm.Operation == OperationType.IsNotOneOf))
			{
				List<int> categoriesIds = new List<int>();
				// A null or non-enumerable value leaves the id list empty. Each element is
				// converted with 0 as the fallback.
				if (args.Value != null && args.Value is IEnumerable)
				{
					foreach (object obj in (IEnumerable)args.Value)
					{
						categoriesIds.Add(ValuesHelper.Convert(obj, 0));
					}
				}

				SelectQueryBuilder innerQuery = SelectQueryBuilder.Create(SystemTables.MailItemCategories, args.Database);
				innerQuery.AddField(MailItemCategories.MailItemUserID);

				innerQuery.Where.AddOneOfTerm(innerQuery.Field(MailItemCategories.CategoryID), categoriesIds, false, false, true);
				innerQuery.AddGroup(MailItemCategories.MailItemUserID);
				// Keeps only item-users whose matching link rows number at least as many as the
				// requested ids, meaning they carry every listed category. Example: with ids
				// {3,7}, an item with categories 3, 7 and 9 has two matching rows, and 2 >= 2, so
				// it passes. An item with only 3 has one row and fails. A duplicated id in the
				// list raises the required count.
				innerQuery.Having.AddTerm(innerQuery.SysFunc.Count("*"), ">=", innerQuery.Escape(categoriesIds.Count));

				// For IsNotOneOf, Not flips the membership test, so items holding every listed
				// category are excluded instead.
				subQuery.Where.AddOneOfTerm(MailCache.Aliases[SystemTables.MailTaskUsers], MailTaskUsers.PK, innerQuery).Not = args.SearchTerm.Operation == OperationType.IsNotOneOf;
			}
			else if ((args.SearchTerm.Operation == OperationType.Equal) || (args.SearchTerm.Operation == OperationType.NotEqual))
			{
				SelectQueryBuilder innerQuery = SelectQueryBuilder.Create(SystemTables.MailItemCategories, args.Database);
				innerQuery.AddField(MailItemCategories.MailItemUserID);

				innerQuery.AddGroup(MailItemCategories.MailItemUserID);
				innerQuery.Having.AddTerm(
					innerQuery.SysFunc.Min(args.Database.Naming.GetFieldName(MailItemCategories.CategoryID)), 
					"=", 
					ValuesToEscapedConverter.Escape(innerQuery, args.Value, true));
				// Together the two HAVING terms demand exactly one category whose id equals the
				// value. Example: categories {5} match value 5, while {5,8} fail because COUNT is
				// 2.
				innerQuery.Having.AddTerm(innerQuery.SysFunc.Count(args.Database.Naming.GetFieldName(MailItemCategories.CategoryID)), "=", innerQuery.Escape(1));

				subQuery.Where.AddOneOfTerm(MailCache.Aliases[SystemTables.MailTaskUsers], MailTaskUsers.PK, innerQuery).Not = args.SearchTerm.Operation == OperationType.NotEqual;
			}
			else if ((args.SearchTerm.Operation == OperationType.Contains) || (args.SearchTerm.Operation == OperationType.NotContain))
			{
				List<string> values = new List<string>();
				if (args.Value != null && args.Value is IEnumerable)
				{
					foreach (object obj in (IEnumerable)args.Value)
					{
						values.Add(ValuesHelper.Convert<string>(obj, null));
					}
				}

				SelectQueryBuilder innerQuery = SelectQueryBuilder.Create(SystemTables.MailItemCategories, "mic", args.Database);
				innerQuery.AddField(MailItemCategories.MailItemUserID);
				Join join = innerQuery.AddJoin(SystemTables.MailCategories, "mc", JoinType.Inner, false);
				join.On.AddTerm(innerQuery.Field<MailItemCategories>("mic", MailItemCategories.CategoryID), "=", innerQuery.Field<MailCategories>("mc", MailCategories.PK));
				// The name tests go into an OR block inside the join condition, so a link row
				// survives when its category name contains any one of the given strings.
				TermBlock subBlock = join.On.AddBlock(LogicalOperatorType.Or, "", "");
				
				foreach (string value in values)
				{
					// Each value is wrapped as %value% so LIKE matches it anywhere in the name.
					subBlock.AddTerm(innerQuery.Field<MailCategories>("mc", MailCategories.Name), "LIKE", innerQuery.Escape(string.Format("%{0}%", value)));
				}

				subQuery.Where.AddOneOfTerm(MailCache.Aliases[SystemTables.MailTaskUsers], MailTaskUsers.PK, innerQuery).Not = args.SearchTerm.Operation == OperationType.NotContain;
			}
			else
			{
				// Any other operation compares CategoryID directly, using the database's operation
				// for integers.
				subQuery.Where.AddTerm(MailCache.Aliases[SystemTables.MailItemCategories], 
					MailItemCategories.CategoryID, 
					args.Database.GetOperation(args.SearchTerm.Operation, ParameterTypeId.Int, null),
					args.Query.Escape(args.Value, args.ParameterType));
			}

			// The outer row qualifies only when its MailTaskUsers key appears among the subquery's
			// MailItemUserID values.
			args.TermBlock.AddOneOfTerm(MailCache.Aliases[SystemTables.MailTaskUsers], MailTaskUsers.PK, subQuery);

			return true;
		}
	}
	#endregion

}
