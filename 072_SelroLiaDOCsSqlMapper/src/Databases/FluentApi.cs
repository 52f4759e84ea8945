/*
 * Provides chainable extension methods for building select, union and multi-update queries. Most
 * of them map table, field and alias names through the query's Database.Naming, pass the results
 * to a Core method on the query, and return that same query so further calls can follow. Names can
 * be given as strings or as enum members, and GetName<TEnum> resolves the enum form. A null alias
 * stays null instead of being mapped. Raw-field and MAX helpers pass SQL text through unmapped,
 * and the union helpers wrap two queries in a new UnionQuery.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.SqlMapper.Queries;


namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Adds columns to a select query's field list. Each method returns the query it was given,
	/// typed as TQuery, so a chain keeps the caller's concrete query type.
	/// </summary>
	public static class SelectQueryFieldFluentApi
	{
		/// <summary>
		/// Adds a column with no table prefix. The alias is mapped only when present: a null alias
		/// reaches AddFieldCore as null, while "total" goes through Naming.GetName the same way the
		/// field name does.
		/// </summary>
		public static TQuery AddField<TQuery>(this TQuery query
			, string fieldName, string alias = null)
			where TQuery : SelectQuery
		{
			query.AddFieldCore(null, query.Database.Naming.GetName(fieldName)
				, alias == null ? null : query.Database.Naming.GetName(alias));
			return query;
		}

		/// <summary>
		/// Same as the string overload, but GetName&lt;TEnum&gt; turns an enum member into the
		/// column name; the alias is still a plain string.
		/// </summary>
		public static TQuery AddField<TQuery, TEnum>(this TQuery query
			, TEnum fieldName, string alias = null)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			query.AddFieldCore(null, query.Database.Naming.GetName<TEnum>(fieldName)
				, alias == null ? null : query.Database.Naming.GetName(alias));
			return query;
		}


		/// <summary>
		/// Qualifies the column with a table name. The table, the field and any non-null alias are
		/// each mapped separately through the same naming object.
		/// </summary>
		public static TQuery AddTableField<TQuery>(this TQuery query
			, string tableName, string fieldName, string alias = null)
			where TQuery : SelectQuery
		{
			query.AddFieldCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName(fieldName)
				, alias == null ? null : query.Database.Naming.GetName(alias));
			return query;
		}

		/// <summary>
		/// The table stays a string while the column is an enum member; mapping otherwise matches
		/// the string overload.
		/// </summary>
		public static TQuery AddTableField<TQuery, TEnum>(this TQuery query
			, string tableName, TEnum fieldName, string alias = null)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			query.AddFieldCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName<TEnum>(fieldName)
				, alias == null ? null : query.Database.Naming.GetName(alias));
			return query;
		}


		/// <summary>
		/// Adds each name as an unqualified, unaliased column, in array order. An empty array adds
		/// nothing and returns the query unchanged, while an explicit null array makes the foreach
		/// throw NullReferenceException.
		/// </summary>
		public static TQuery AddFields<TQuery>(this TQuery query, params string[] fieldNames)
			where TQuery : SelectQuery
		{
			foreach (var fieldName in fieldNames)
			{
				query.AddFieldCore(null, query.Database.Naming.GetName(fieldName), null);
			}
			return query;
		}

		/// <summary>
		/// Enumerable form of the params overload. The sequence is walked once, so a lazy sequence
		/// is evaluated here, at call time.
		/// </summary>
		public static TQuery AddFields<TQuery>(this TQuery query, IEnumerable<string> fieldNames)
			where TQuery : SelectQuery
		{
			foreach (var fieldName in fieldNames)
			{
				query.AddFieldCore(null, query.Database.Naming.GetName(fieldName), null);
			}
			return query;
		}

		/// <summary>
		/// Enum-member version. No aliases can be given, so each column is added with a null alias.
		/// </summary>
		public static TQuery AddFields<TQuery, TEnum>(this TQuery query, params TEnum[] fieldNames)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			foreach (var fieldName in fieldNames)
			{
				query.AddFieldCore(null, query.Database.Naming.GetName<TEnum>(fieldName), null);
			}
			return query;
		}

		public static TQuery AddFields<TQuery, TEnum>(this TQuery query, IEnumerable<TEnum> fieldNames)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			foreach (var fieldName in fieldNames)
			{
				query.AddFieldCore(null, query.Database.Naming.GetName<TEnum>(fieldName), null);
			}
			return query;
		}


		/// <summary>
		/// The table name is mapped once before the loop, and that mapped value is reused for every
		/// column, so GetName runs for the table only once per call.
		/// </summary>
		public static TQuery AddTableFields<TQuery>(this TQuery query, string tableName, params string[] fieldNames)
			where TQuery : SelectQuery
		{
			tableName = query.Database.Naming.GetName(tableName);
			foreach (var fieldName in fieldNames)
			{
				query.AddFieldCore(tableName, query.Database.Naming.GetName(fieldName), null);
			}
			return query;
		}

		public static TQuery AddTableFields<TQuery, TEnum>(this TQuery query, string tableName, params TEnum[] fieldNames)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			tableName = query.Database.Naming.GetName(tableName);
			foreach (var fieldName in fieldNames)
			{
				query.AddFieldCore(tableName, query.Database.Naming.GetName<TEnum>(fieldName), null);
			}
			return query;
		}


		/// <summary>
		/// Available only on SelectQuery&lt;TResult&gt;: adds the column and then registers
		/// readField through AddReadAction, in that order. T is the value type the callback
		/// accepts, and the return type is SelectQuery&lt;TResult&gt; rather than the caller's
		/// subclass.
		/// </summary>
		public static SelectQuery<TResult> AddField<TResult, T>(this SelectQuery<TResult> query
			, string fieldName, Action<TResult, T> readField)
		{
			query.AddFieldCore(null, query.Database.Naming.GetName(fieldName), null);
			query.AddReadAction(readField);
			return query;
		}

		public static SelectQuery<TResult> AddField<TResult, T, TEnum>(this SelectQuery<TResult> query
			, TEnum fieldName, Action<TResult, T> readField)
			where TEnum : Enum
		{
			query.AddFieldCore(null, query.Database.Naming.GetName<TEnum>(fieldName), null);
			query.AddReadAction(readField);
			return query;
		}


		public static SelectQuery<TResult> AddTableField<TResult, T>(this SelectQuery<TResult> query
			, string tableName, string fieldName, Action<TResult, T> readField)
		{
			query.AddFieldCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName(fieldName), null);
			query.AddReadAction(readField);
			return query;
		}

		public static SelectQuery<TResult> AddTableField<TResult, T, TEnum>(this SelectQuery<TResult> query
			, string tableName, TEnum fieldName, Action<TResult, T> readField)
			where TEnum : Enum
		{
			query.AddFieldCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName<TEnum>(fieldName), null);
			query.AddReadAction(readField);
			return query;
		}


		/// <summary>
		/// Takes an alias together with a callback. A null alias is allowed and is passed on
		/// unmapped.
		/// </summary>
		public static SelectQuery<TResult> AddField<TResult, T>(this SelectQuery<TResult> query
			, string fieldName, string alias, Action<TResult, T> readField)
		{
			query.AddFieldCore(null, query.Database.Naming.GetName(fieldName)
				, alias == null ? null : query.Database.Naming.GetName(alias));
			query.AddReadAction(readField);
			return query;
		}

		public static SelectQuery<TResult> AddField<TResult, T, TEnum>(this SelectQuery<TResult> query
			, TEnum fieldName, string alias, Action<TResult, T> readField)
			where TEnum : Enum
		{
			query.AddFieldCore(null, query.Database.Naming.GetName<TEnum>(fieldName)
				, alias == null ? null : query.Database.Naming.GetName(alias));
			query.AddReadAction(readField);
			return query;
		}


		/// <summary>
		/// Combines a table prefix, an alias and a read callback; the field is added before the
		/// callback is registered, as in the other typed overloads.
		/// </summary>
		public static SelectQuery<TResult> AddTableField<TResult, T>(this SelectQuery<TResult> query
			, string tableName, string fieldName, string alias, Action<TResult, T> readField)
		{
			query.AddFieldCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName(fieldName)
				, alias == null ? null : query.Database.Naming.GetName(alias));
			query.AddReadAction(readField);
			return query;
		}

		public static SelectQuery<TResult> AddTableField<TResult, T, TEnum>(this SelectQuery<TResult> query
			, string tableName, TEnum fieldName, string alias, Action<TResult, T> readField)
			where TEnum : Enum
		{
			query.AddFieldCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName<TEnum>(fieldName)
				, alias == null ? null : query.Database.Naming.GetName(alias));
			query.AddReadAction(readField);
			return query;
		}
	}


	/// <summary>
	/// Sets query-wide options and adds joins, ordering and grouping. Each method changes the query
	/// in place and returns it.
	/// </summary>
	public static class SelectQueryFluentApi
	{
		/// <summary>
		/// Passing false clears a flag set by an earlier call, because the value is assigned rather
		/// than toggled.
		/// </summary>
		public static TQuery Distinct<TQuery>(this TQuery query, bool isDistinct = true)
			where TQuery : SelectQuery
		{
			query.Distinct = isDistinct;
			return query;
		}


		/// <summary>
		/// Equivalent to Take(1): sets Top to 1, replacing any earlier Take.
		/// </summary>
		public static TQuery TakeFirst<TQuery>(this TQuery query)
			where TQuery : SelectQuery
		{
			query.Top = 1;
			return query;
		}

		/// <summary>
		/// Assigns fetchRows to Top with no range check, so zero or negative values reach the query
		/// unchanged; a later call overwrites an earlier one.
		/// </summary>
		public static TQuery Take<TQuery>(this TQuery query, int fetchRows)
			where TQuery : SelectQuery
		{
			query.Top = fetchRows;
			return query;
		}

		/// <summary>
		/// Stores the row count in Offset, which takes a long while Top takes an int.
		/// </summary>
		public static TQuery Skip<TQuery>(this TQuery query, long skipRows)
			where TQuery : SelectQuery
		{
			query.Offset = skipRows;
			return query;
		}


		/// <summary>
		/// CountOnly and CheckExistence are stored in the same Mode property, so whichever setter
		/// runs last wins.
		/// </summary>
		public static TQuery SetCountOnlyMode<TQuery>(this TQuery query)
			where TQuery : SelectQuery
		{
			query.Mode = SelectMode.CountOnly;
			return query;
		}

		public static TQuery SetCheckExistenceMode<TQuery>(this TQuery query)
			where TQuery : SelectQuery
		{
			query.Mode = SelectMode.CheckExistence;
			return query;
		}


		/// <summary>
		/// Sets the query this one selects from. Any SelectQuery subtype can be nested, and a null
		/// argument is stored as is.
		/// </summary>
		public static TQuery SetFromSelect<TQuery, TFromQuery>(this TQuery query, TFromQuery fromSelect)
			where TQuery : SelectQuery
			where TFromQuery : SelectQuery
		{
			query.FromSelect = fromSelect;
			return query;
		}



		/// <summary>
		/// Adds an inner join to the mapped table with no alias. AddJoinCore returns the Join it
		/// created, and the optional callback receives that Join to add its terms; without a
		/// callback, no terms are added here.
		/// </summary>
		public static TQuery Join<TQuery>(this TQuery query, string tableName, Action<Join> join = null)
			where TQuery : SelectQuery
		{
			var j = query.AddJoinCore(query.Database.Naming.GetName(tableName), null, JoinType.Inner);
			join?.Invoke(j);
			return query;
		}

		public static TQuery Join<TQuery, TEnum>(this TQuery query, TEnum tableName, Action<Join> join = null)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			var j = query.AddJoinCore(query.Database.Naming.GetName<TEnum>(tableName), null, JoinType.Inner);
			join?.Invoke(j);
			return query;
		}

		/// <summary>
		/// Takes an explicit join type in place of the default Inner.
		/// </summary>
		public static TQuery Join<TQuery>(this TQuery query, string tableName, JoinType type, Action<Join> join = null)
			where TQuery : SelectQuery
		{
			var j = query.AddJoinCore(query.Database.Naming.GetName(tableName), null, type);
			join?.Invoke(j);
			return query;
		}

		public static TQuery Join<TQuery, TEnum>(this TQuery query, TEnum tableName, JoinType type, Action<Join> join = null)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			var j = query.AddJoinCore(query.Database.Naming.GetName<TEnum>(tableName), null, type);
			join?.Invoke(j);
			return query;
		}

		/// <summary>
		/// The alias is passed through GetName unconditionally here, unlike the field methods,
		/// which skip mapping for a null alias.
		/// </summary>
		public static TQuery Join<TQuery>(this TQuery query, string tableName, string alias, Action<Join> join = null)
			where TQuery : SelectQuery
		{
			var j = query.AddJoinCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName(alias), JoinType.Inner);
			join?.Invoke(j);
			return query;
		}

		public static TQuery Join<TQuery, TEnum>(this TQuery query, TEnum tableName, string alias, Action<Join> join = null)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			var j = query.AddJoinCore(query.Database.Naming.GetName<TEnum>(tableName), query.Database.Naming.GetName(alias), JoinType.Inner);
			join?.Invoke(j);
			return query;
		}

		public static TQuery Join<TQuery>(this TQuery query, string tableName, string alias, JoinType type, Action<Join> join = null)
			where TQuery : SelectQuery
		{
			var j = query.AddJoinCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName(alias), type);
			join?.Invoke(j);
			return query;
		}

		public static TQuery Join<TQuery, TEnum>(this TQuery query, TEnum tableName, string alias, JoinType type, Action<Join> join = null)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			var j = query.AddJoinCore(query.Database.Naming.GetName<TEnum>(tableName), query.Database.Naming.GetName(alias), type);
			join?.Invoke(j);
			return query;
		}

		/// <summary>
		/// Joins against a constant set of values. A null values argument throws
		/// ArgumentNullException before anything is added. The join uses values.TableName as given,
		/// not mapped through Naming, and SelectValues is set before the callback runs, so the
		/// callback already sees it. In this overload the join type comes last and defaults to
		/// Inner.
		/// </summary>
		public static TQuery Join<TQuery>(this TQuery query, ConstSelectQuery values, Action<Join> join = null, JoinType type = JoinType.Inner)
			where TQuery : SelectQuery
		{
			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}

			var j = query.AddJoinCore(values.TableName, null, type);
			j.SelectValues = values;

			join?.Invoke(j);
			return query;
		}

		/// <summary>
		/// Builds the join terms from column names that both sides share: for ["id", "code"] it
		/// adds WithTerm("id", Equal, "id") and WithTerm("code", Equal, "code"). A null list gives
		/// a join with no terms, and the names are not mapped through Naming.
		/// </summary>
		public static TQuery Join<TQuery>(this TQuery query, ConstSelectQuery values, IEnumerable<string> onColumnNames, JoinType type = JoinType.Inner)
			where TQuery : SelectQuery
		{
			return query.Join(values, join =>
			{
				if (onColumnNames == null)
				{
					return;
				}

				foreach (var onColumnName in onColumnNames)
				{
					join.WithTerm(onColumnName, Oper.Equal, onColumnName);
				}
			}, type);
		}


		/// <summary>
		/// Appends an ORDER BY entry; sortOrder defaults to Ascending.
		/// </summary>
		public static TQuery OrderBy<TQuery>(this TQuery query, string fieldName, SortOrder sortOrder = SortOrder.Ascending)
			where TQuery : SelectQuery
		{
			query.AddOrderByCore(null, query.Database.Naming.GetName(fieldName), sortOrder);
			return query;
		}

		public static TQuery OrderBy<TQuery, TEnum>(this TQuery query, TEnum fieldName, SortOrder sortOrder = SortOrder.Ascending)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			query.AddOrderByCore(null, query.Database.Naming.GetName<TEnum>(fieldName), sortOrder);
			return query;
		}

		public static TQuery OrderBy<TQuery>(this TQuery query, string tableName, string fieldName, SortOrder sortOrder = SortOrder.Ascending)
			where TQuery : SelectQuery
		{
			query.AddOrderByCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName(fieldName), sortOrder);
			return query;
		}

		public static TQuery OrderBy<TQuery, TEnum>(this TQuery query, string tableName, TEnum fieldName, SortOrder sortOrder = SortOrder.Ascending)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			query.AddOrderByCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName<TEnum>(fieldName), sortOrder);
			return query;
		}

		/// <summary>
		/// Inserts the entry at a given position in the ORDER BY list instead of appending it, so
		/// OrderByAtIndex(0, "name") puts name ahead of entries added earlier; InsertOrderByCore
		/// handles the index bounds.
		/// </summary>
		public static TQuery OrderByAtIndex<TQuery>(this TQuery query, int index, string fieldName, SortOrder sortOrder = SortOrder.Ascending)
			where TQuery : SelectQuery
		{
			query.InsertOrderByCore(index, null, query.Database.Naming.GetName(fieldName), sortOrder);
			return query;
		}

		public static TQuery OrderByAtIndex<TQuery, TEnum>(this TQuery query, int index, TEnum fieldName, SortOrder sortOrder = SortOrder.Ascending)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			query.InsertOrderByCore(index, null, query.Database.Naming.GetName<TEnum>(fieldName), sortOrder);
			return query;
		}

		public static TQuery OrderByAtIndex<TQuery>(this TQuery query, int index, string tableName, string fieldName, SortOrder sortOrder = SortOrder.Ascending)
			where TQuery : SelectQuery
		{
			query.InsertOrderByCore(index, query.Database.Naming.GetName(tableName), query.Database.Naming.GetName(fieldName), sortOrder);
			return query;
		}

		public static TQuery OrderByAtIndex<TQuery, TEnum>(this TQuery query, int index, string tableName, TEnum fieldName, SortOrder sortOrder = SortOrder.Ascending)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			query.InsertOrderByCore(index, query.Database.Naming.GetName(tableName), query.Database.Naming.GetName<TEnum>(fieldName), sortOrder);
			return query;
		}


		/// <summary>
		/// Adds a GROUP BY column, with or without a mapped table name.
		/// </summary>
		public static TQuery GroupBy<TQuery>(this TQuery query, string fieldName)
			where TQuery : SelectQuery
		{
			query.AddGroupByCore(null, query.Database.Naming.GetName(fieldName));
			return query;
		}

		public static TQuery GroupBy<TQuery, TEnum>(this TQuery query, TEnum fieldName)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			query.AddGroupByCore(null, query.Database.Naming.GetName<TEnum>(fieldName));
			return query;
		}

		public static TQuery GroupBy<TQuery>(this TQuery query, string tableName, string fieldName)
			where TQuery : SelectQuery
		{
			query.AddGroupByCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName(fieldName));
			return query;
		}

		public static TQuery GroupBy<TQuery, TEnum>(this TQuery query, string tableName, TEnum fieldName)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			query.AddGroupByCore(query.Database.Naming.GetName(tableName), query.Database.Naming.GetName<TEnum>(fieldName));
			return query;
		}
	}


	/// <summary>
	/// Adds MAX aggregate columns, using Database.Functions.Max to produce the SQL text for the
	/// query's database.
	/// </summary>
	public static class SelectQueryFuncFieldFluentApi
	{
		/// <summary>
		/// A missing, empty or "*" field name gives the raw field "*" with no MAX wrapper. Any
		/// other name is mapped and then wrapped, so "price" becomes Max(GetName("price")).
		/// </summary>
		public static TQuery AddMaxField<TQuery>(this TQuery query
			, string fieldName = null, string alias = null)
			where TQuery : SelectQuery
		{
			var rawField = string.IsNullOrEmpty(fieldName) || fieldName == "*"
				? "*" : query.Database.Functions.Max(query.Database.Naming.GetName(fieldName));

			// Resolves to the AddRawField extension below, which maps the alias, so the alias is
			// not mapped at this point.
			query.AddRawField(rawField, alias);

			return query;
		}

		/// <summary>
		/// Enum members are always wrapped in Max; this overload has no "*" case.
		/// </summary>
		public static TQuery AddMaxField<TQuery, TEnum>(this TQuery query
			, TEnum fieldName, string alias = null)
			where TQuery : SelectQuery
			where TEnum : Enum
		{
			var rawField = query.Database.Functions.Max(query.Database.Naming.GetName<TEnum>(fieldName));

			query.AddRawField(rawField, alias);

			return query;
		}


		/// <summary>
		/// Like AddMaxField, but the text goes to Max without name mapping, so an expression can be
		/// aggregated. Null, empty or "*" still give a plain "*".
		/// </summary>
		public static TQuery AddRawMaxField<TQuery>(this TQuery query
			, string rawField = null, string alias = null)
			where TQuery : SelectQuery
		{
			rawField = string.IsNullOrEmpty(rawField) || rawField == "*"
				? "*" : query.Database.Functions.Max(rawField);

			query.AddRawField(rawField, alias);

			return query;
		}
	}


	/// <summary>
	/// Adds columns whose text is used as written rather than mapped; aliases are still mapped.
	/// </summary>
	public static class SelectQueryRawFieldFluentApi
	{
		/// <summary>
		/// rawField goes to AddRawFieldCore unchanged; only a non-null alias passes through
		/// GetName.
		/// </summary>
		public static TQuery AddRawField<TQuery>(this TQuery query
			, string rawField, string alias = null)
			where TQuery : SelectQuery
		{
			query.AddRawFieldCore(rawField
				, alias == null ? null : query.Database.Naming.GetName(alias));
			return query;
		}

		/// <summary>
		/// Uses AddFieldCore rather than AddRawFieldCore, passing the mapped table together with
		/// the unmapped raw text in the field position.
		/// </summary>
		public static TQuery AddTableRawField<TQuery>(this TQuery query
			, string tableName, string rawField, string alias = null)
			where TQuery : SelectQuery
		{
			query.AddFieldCore(query.Database.Naming.GetName(tableName), rawField
				, alias == null ? null : query.Database.Naming.GetName(alias));
			return query;
		}


		/// <summary>
		/// Adds a raw field plus a read callback. These overloads take no alias, so null is passed.
		/// </summary>
		public static SelectQuery<TResult> AddRawField<TResult, T>(this SelectQuery<TResult> query
			, string rawField, Action<TResult, T> readField)
		{
			query.AddRawFieldCore(rawField, null);
			query.AddReadAction(readField);
			return query;
		}

		public static SelectQuery<TResult> AddTableRawField<TResult, T>(this SelectQuery<TResult> query
			, string tableName, string rawField, Action<TResult, T> readField)
		{
			query.AddFieldCore(query.Database.Naming.GetName(tableName), rawField, null);
			query.AddReadAction(readField);
			return query;
		}
	}


	/// <summary>
	/// Converts a SortOrder into SQL keyword text.
	/// </summary>
	public static class SortOrderExtensions
	{
		public static string GetText(this SortOrder sortOrder)
		{
			// Only Descending yields "DESC"; every other value, including an undefined enum value,
			// yields "ASC".
			return sortOrder == SortOrder.Descending ? "DESC" : "ASC";
		}
	}


	/// <summary>
	/// Combines two union-capable queries into a new UnionQuery. Unlike the other helpers, these
	/// return a new object instead of the left query.
	/// </summary>
	public static class UnionQueryFluentApi
	{
		public static UnionQuery Union<TLeftQuery, TRightQuery>(this TLeftQuery leftQuery, TRightQuery rightQuery)
			where TLeftQuery : Query, ISupportUnionQuery
			where TRightQuery : Query, ISupportUnionQuery
		{
			// All is not set here; UnionAll is the overload that sets it.
			return new UnionQuery(leftQuery, rightQuery);
		}


		/// <summary>
		/// Same as Union, but sets All to true on the new UnionQuery.
		/// </summary>
		public static UnionQuery UnionAll<TLeftQuery, TRightQuery>(this TLeftQuery leftQuery, TRightQuery rightQuery)
			where TLeftQuery : Query, ISupportUnionQuery
			where TRightQuery : Query, ISupportUnionQuery
		{
			return new UnionQuery(leftQuery, rightQuery)
			{
				All = true
			};
		}
	}


	/// <summary>
	/// Maps field names for a MultiUpdateQuery's on-field list and its pairs of replaced and data
	/// fields.
	/// </summary>
	public static class MultiUpdateQueryFluentApi
	{
		/// <summary>
		/// Maps the field through Naming and adds it with AddOnFieldCore.
		/// </summary>
		public static TQuery OnField<TQuery>(this TQuery query, string fieldName)
			where TQuery : MultiUpdateQuery
		{
			query.AddOnFieldCore(query.Database.Naming.GetName(fieldName));
			return query;
		}

		public static TQuery OnField<TQuery, TEnum>(this TQuery query, TEnum fieldName)
			where TQuery : MultiUpdateQuery
			where TEnum : Enum
		{
			query.AddOnFieldCore(query.Database.Naming.GetName<TEnum>(fieldName));
			return query;
		}

		/// <summary>
		/// Pairs a field with a data field and passes both to AddReplaceFieldCore after mapping.
		/// The four overloads cover every string and enum combination of the two names.
		/// </summary>
		public static TQuery ReplaceDataField<TQuery>(this TQuery query, string fieldName, string dataFieldName)
			where TQuery : MultiUpdateQuery
		{
			query.AddReplaceFieldCore(query.Database.Naming.GetName(fieldName), query.Database.Naming.GetName(dataFieldName));
			return query;
		}

		public static TQuery ReplaceDataField<TQuery, TEnum>(this TQuery query, TEnum fieldName, string dataFieldName)
			where TQuery : MultiUpdateQuery
			where TEnum : Enum
		{
			query.AddReplaceFieldCore(query.Database.Naming.GetName<TEnum>(fieldName), query.Database.Naming.GetName(dataFieldName));
			return query;
		}

		public static TQuery ReplaceDataField<TQuery, TEnum>(this TQuery query, string fieldName, TEnum dataFieldName)
			where TQuery : MultiUpdateQuery
			where TEnum : Enum
		{
			query.AddReplaceFieldCore(query.Database.Naming.GetName(fieldName), query.Database.Naming.GetName<TEnum>(dataFieldName));
			return query;
		}

		public static TQuery ReplaceDataField<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 fieldName, TEnum2 dataFieldName)
			where TQuery : MultiUpdateQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.AddReplaceFieldCore(query.Database.Naming.GetName<TEnum1>(fieldName), query.Database.Naming.GetName<TEnum2>(dataFieldName));
			return query;
		}
	}
}
