/*
 * Extension methods that add one value-list term per call to the Where clause of any
 * WhereResultQuery and return the same query, so calls can be chained and terms are appended in
 * call order. Each overload first resolves a column name in one of two ways. Single-name overloads
 * pass the field through Database.Naming.GetName and then prefix the query's own alias when the
 * query is a TableDMLQuery with a non-null Alias. Alias-plus-field overloads hand both parts to
 * Naming.GetNameWithAlias. DateTime and Guid overloads take an IReadOnlyList and flag their term
 * Not; the other types take an IReadOnlyCollection and leave Not unset.
 */
namespace SelroLia.DOCs.SqlMapper.Databases
{
	#region Using Directives

	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	using SelroLia.DOCs.SqlMapper.Queries;

	#endregion

	public static partial class WhereResultQueryFluentApi
	{
		/// <summary>
		/// Builds a negated DateTime term from a caller-supplied alias and field. The query's own
		/// Alias is never consulted here, so the caller's alias decides the prefix even on a
		/// TableDMLQuery. DateTime has only this alias form and the enum form below; there is no
		/// single-name DateTime overload in this set.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(this TQuery query, string /*?*/tableAlias, string fieldName, IReadOnlyList<System.DateTime> values)
			where TQuery : WhereResultQuery
		{
			var term = new InTermDateTime(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			// Not is set after construction but before AddTerm, so the term is already negated
			// when it enters the Where clause. The values list is forwarded as given: this method
			// does not copy it or check it for null or empty.
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

		/// <summary>
		/// Same flow as the string version, but both enum arguments go straight into the
		/// enum-accepting GetNameWithAlias overload; no string conversion happens in this method.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyList<System.DateTime> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			var term = new InTermDateTime(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}
		/// <summary>
		/// Resolution takes two steps: GetName converts the field, then the static
		/// Namings.Naming.GetRawNameWithAlias joins the converted name to the query alias. For
		/// example, with a TableDMLQuery whose Alias is "t" and field "Id", the raw join receives
		/// "t" and GetName("Id").
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyList<System.Guid> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			// The prefix is added only when both conditions hold. A WhereResultQuery that is not a
			// TableDMLQuery, or one whose Alias is null, keeps the bare converted name.
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				fieldName = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);
			}
			// The term gets the query itself along with the resolved name, then is negated and
			// appended like the DateTime terms.
			var term = new InTermGuid(query, fieldName, values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

		/// <summary>
		/// The resolved name goes into a separate string local because the enum-typed fieldName
		/// parameter cannot be reassigned to a string.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyList<System.Guid> values)
			where TQuery : WhereResultQuery
			where TEnum : System.Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				name = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, name);
			}
			var term = new InTermGuid(query, name, values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

		/// <summary>
		/// With an explicit alias, the query's own Alias is ignored; the TableDMLQuery check
		/// appears only in the single-name overloads.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyList<System.Guid> values)
			where TQuery : WhereResultQuery
		{
			var term = new InTermGuid(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

		/// <summary>
		/// Enum counterpart of the explicit-alias Guid overload; only the GetNameWithAlias overload
		/// chosen differs.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyList<System.Guid> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			var term = new InTermGuid(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}
		/// <summary>
		/// From here on, each value type gets four overloads: string field, enum field, string
		/// alias plus field, and enum alias plus field. None of them sets Not, and each builds the
		/// type-specific ReadOnlyCollectionInTerm class instead of the InTerm classes used above.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<bool> values)
			where TQuery : WhereResultQuery
		{
			// fieldName is overwritten with the converted name, so every later step in this method
			// sees the converted form, not the caller's text.
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				fieldName = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);
			}
			// The term is built and appended in one expression; because it is never held in a
			// local, nothing can change it before it joins the Where clause.
			query.Where.AddTerm(new ReadOnlyCollectionInTermBool(query, fieldName, values));
			return query;
		}

		/// <summary>
		/// Same alias rule as the string overload: GetName on the enum, then the raw alias join
		/// only for a TableDMLQuery with a non-null Alias.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<bool> values)
			where TQuery : WhereResultQuery
			where TEnum : System.Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				name = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, name);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermBool(query, name, values));
			return query;
		}

		/// <summary>
		/// Bool values with an explicit alias; the alias and field are resolved together by
		/// GetNameWithAlias, and the query's Alias plays no part.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<bool> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermBool(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Both enum arguments are resolved in a single GetNameWithAlias call; the bool collection
		/// is passed through unchanged.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyCollection<bool> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermBool(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}
		/// <summary>
		/// Byte overload. Name resolution is identical to the bool version; only the term class,
		/// ReadOnlyCollectionInTermByte, differs.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<byte> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				fieldName = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);
			}
			// Because AddTerm appends, calling this twice for the same field adds two separate
			// terms rather than merging the collections.
			query.Where.AddTerm(new ReadOnlyCollectionInTermByte(query, fieldName, values));
			return query;
		}

		/// <summary>
		/// Enum field for byte values; the converted name lives in the local name, and the alias
		/// prefix follows the TableDMLQuery rule.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<byte> values)
			where TQuery : WhereResultQuery
			where TEnum : System.Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				name = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, name);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermByte(query, name, values));
			return query;
		}

		/// <summary>
		/// Explicit alias for byte values; the TableDMLQuery alias check is skipped entirely.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<byte> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermByte(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Enum alias and enum field for byte values, resolved together and wrapped in
		/// ReadOnlyCollectionInTermByte.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyCollection<byte> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermByte(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}
		/// <summary>
		/// Short overload, following the same GetName-then-optional-alias path as the other
		/// single-name overloads.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<short> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				fieldName = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermShort(query, fieldName, values));
			return query;
		}

		/// <summary>
		/// Enum field for short values; resolution matches the byte and bool enum overloads.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<short> values)
			where TQuery : WhereResultQuery
			where TEnum : System.Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				name = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, name);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermShort(query, name, values));
			return query;
		}

		/// <summary>
		/// Explicit alias for short values; the caller's alias always wins over any query alias.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<short> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermShort(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Enum pair for short values; only the term type distinguishes it from its neighbours.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyCollection<short> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermShort(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}
		/// <summary>
		/// Int overload. Overload resolution picks this one for IReadOnlyCollection&lt;int&gt;; the
		/// collection is not converted to any other numeric type.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<int> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				fieldName = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermInt(query, fieldName, values));
			return query;
		}

		/// <summary>
		/// Enum field for int values; the converted name is prefixed with the alias only when the
		/// query is an aliased TableDMLQuery.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<int> values)
			where TQuery : WhereResultQuery
			where TEnum : System.Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				name = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, name);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermInt(query, name, values));
			return query;
		}

		/// <summary>
		/// Explicit alias for int values, resolved through GetNameWithAlias.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<int> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermInt(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Enum alias and enum field for int values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyCollection<int> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermInt(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}
		/// <summary>
		/// Long overload with the same two-step name resolution.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<long> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				fieldName = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermLong(query, fieldName, values));
			return query;
		}

		/// <summary>
		/// Enum field for long values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<long> values)
			where TQuery : WhereResultQuery
			where TEnum : System.Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				name = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, name);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermLong(query, name, values));
			return query;
		}

		/// <summary>
		/// Explicit alias for long values; the query's Alias is not read.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<long> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermLong(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Enum pair for long values, wrapped in ReadOnlyCollectionInTermLong.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyCollection<long> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermLong(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}
		/// <summary>
		/// Float overload; the values reach ReadOnlyCollectionInTermFloat exactly as passed.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<float> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				fieldName = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermFloat(query, fieldName, values));
			return query;
		}

		/// <summary>
		/// Enum field for float values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<float> values)
			where TQuery : WhereResultQuery
			where TEnum : System.Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				name = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, name);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermFloat(query, name, values));
			return query;
		}

		/// <summary>
		/// Explicit alias for float values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<float> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermFloat(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Enum pair for float values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyCollection<float> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermFloat(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}
		/// <summary>
		/// Double overload; it is separate from the float one, so a collection of float must use
		/// the float overload and is not widened here.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<double> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				fieldName = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermDouble(query, fieldName, values));
			return query;
		}

		/// <summary>
		/// Enum field for double values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<double> values)
			where TQuery : WhereResultQuery
			where TEnum : System.Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				name = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, name);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermDouble(query, name, values));
			return query;
		}

		/// <summary>
		/// Explicit alias for double values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<double> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermDouble(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Enum pair for double values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyCollection<double> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermDouble(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}
		/// <summary>
		/// Decimal overload with the same GetName and optional alias-prefix path.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<decimal> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				fieldName = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermDecimal(query, fieldName, values));
			return query;
		}

		/// <summary>
		/// Enum field for decimal values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<decimal> values)
			where TQuery : WhereResultQuery
			where TEnum : System.Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				name = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, name);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermDecimal(query, name, values));
			return query;
		}

		/// <summary>
		/// Explicit alias for decimal values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<decimal> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermDecimal(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Enum pair for decimal values.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyCollection<decimal> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermDecimal(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}
		/// <summary>
		/// String values overload. Only the field name passes through GetName; the string values
		/// themselves go to ReadOnlyCollectionInTermString untouched.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string fieldName, IReadOnlyCollection<string> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				fieldName = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, fieldName);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermString(query, fieldName, values));
			return query;
		}

		/// <summary>
		/// Enum field for string values; the converted name gets the TableDMLQuery alias when one
		/// is set.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(this TQuery query, TEnum fieldName, IReadOnlyCollection<string> values)
			where TQuery : WhereResultQuery
			where TEnum : System.Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if (query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null)
			{
				name = Namings.Naming.GetRawNameWithAlias(tableDMLQuery.Alias, name);
			}
			query.Where.AddTerm(new ReadOnlyCollectionInTermString(query, name, values));
			return query;
		}

		/// <summary>
		/// Explicit alias for string values; as with every alias-plus-field overload, both parts go
		/// to GetNameWithAlias and the query's own Alias is not read.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<string> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermString(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Enum pair for string values, the last overload in the set; like all the others, it
		/// returns the same query instance so further terms can be chained.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(this TQuery query, TEnum1 /*?*/tableAlias, TEnum2 fieldName, IReadOnlyCollection<string> values)
			where TQuery : WhereResultQuery
			where TEnum1 : System.Enum
			where TEnum2 : System.Enum
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermString(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}
	}
}
