/*
 * Adds value-set terms (InTerm objects) to a query's Where part through chained extension methods.
 * Each overload resolves the column name through the query's database naming and may prefix a
 * table alias. It then builds a typed term from the supplied values, marks it negated for the
 * WithNot variants, appends it to query.Where and returns the same query. One family takes
 * IReadOnlyList and the other IReadOnlyCollection, and each family has its own CreateTerm. Each
 * CreateTerm chooses a concrete term class from a fixed set of eleven element types and throws
 * NotSupportedException for anything else.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// The query type is generic (TQuery constrained to WhereResultQuery), so each method returns
	/// the caller's concrete query type and further type-specific calls can follow in the same
	/// chain.
	/// </summary>
	public static class GenericWhereResultQueryFluentApi
	{
	#region IReadOnlyList

		/// <summary>
		/// The field name is converted by the database naming first. For a TableDMLQuery with a
		/// non-null Alias, the already-converted name is then joined to that alias by
		/// Naming.GetRawNameWithAlias. Other queries, or a null Alias, keep the bare converted
		/// name.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, T>(this TQuery query, string fieldName, IReadOnlyList<T> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			// The alias is only applied when the runtime query is a TableDMLQuery. Other
			// WhereResultQuery types never get an alias in these single-name overloads.
			if(query is TableDMLQuery tableQuery && tableQuery.Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias(tableQuery.Alias, fieldName);
			}
			// Because values has the static type IReadOnlyList<T>, overload resolution sends it to
			// the list version of CreateTerm, which builds an InTerm* class rather than a
			// ReadOnlyCollectionInTerm* class.
			query.Where.AddTerm(CreateTerm(query, fieldName, values));
			return query;
		}

		/// <summary>
		/// Same path as the string overload, except the enum value is turned into a name by the
		/// naming's enum GetName overload.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum, T>(this TQuery query, TEnum fieldName, IReadOnlyList<T> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if(query is TableDMLQuery tableQuery && tableQuery.Alias != null)
			{
				name = Naming.GetRawNameWithAlias(tableQuery.Alias, name);
			}
			query.Where.AddTerm(CreateTerm(query, name, values));
			return query;
		}

		/// <summary>
		/// Here the caller gives the alias explicitly, and GetNameWithAlias resolves both parts
		/// together. The query's own Alias is not consulted, even for a TableDMLQuery.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, T>(this TQuery query, string tableAlias, string fieldName, IReadOnlyList<T> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(CreateTerm(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2, T>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<T> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(CreateTerm(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Negated form of the matching WithValuesFieldTerm. The term is built exactly the same way
		/// and only its Not flag differs.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, T>(this TQuery query, string fieldName, IReadOnlyList<T> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if(query is TableDMLQuery tableQuery && tableQuery.Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias(tableQuery.Alias, fieldName);
			}
			InTerm term = CreateTerm(query, fieldName, values);
			// Not is set before AddTerm, so the Where part never holds the term in its non-negated
			// state.
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum, T>(this TQuery query, TEnum fieldName, IReadOnlyList<T> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if(query is TableDMLQuery tableQuery && tableQuery.Alias != null)
			{
				name = Naming.GetRawNameWithAlias(tableQuery.Alias, name);
			}
			InTerm term = CreateTerm(query, name, values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

		public static TQuery WithNotValuesFieldTerm<TQuery, T>(this TQuery query, string tableAlias, string fieldName, IReadOnlyList<T> values)
			where TQuery : WhereResultQuery
		{
			InTerm term = CreateTerm(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2, T>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<T> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			InTerm term = CreateTerm(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

	#endregion

	#region IReadOnlyCollection

		/// <summary>
		/// An argument whose static type implements IReadOnlyList&lt;T&gt; (for example
		/// List&lt;T&gt;) binds to the list overloads above, because IReadOnlyList&lt;T&gt; derives
		/// from IReadOnlyCollection&lt;T&gt; and is the better conversion. This family receives
		/// sets and other collections without indexing, such as a HashSet&lt;T&gt;.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, T>(this TQuery query, string fieldName, IReadOnlyCollection<T> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if(query is TableDMLQuery tableQuery && tableQuery.Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias(tableQuery.Alias, fieldName);
			}
			// This call resolves to the collection version of CreateTerm, which yields
			// ReadOnlyCollectionInTerm* classes.
			query.Where.AddTerm(CreateTerm(query, fieldName, values));
			return query;
		}

		public static TQuery WithValuesFieldTerm<TQuery, TEnum, T>(this TQuery query, TEnum fieldName, IReadOnlyCollection<T> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if(query is TableDMLQuery tableQuery && tableQuery.Alias != null)
			{
				name = Naming.GetRawNameWithAlias(tableQuery.Alias, name);
			}
			query.Where.AddTerm(CreateTerm(query, name, values));
			return query;
		}

		/// <summary>
		/// Explicit-alias form for collections. As in the list family, the query's Alias property
		/// is ignored here.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, T>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<T> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(CreateTerm(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2, T>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyCollection<T> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(CreateTerm(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));
			return query;
		}

		/// <summary>
		/// Negated collection form. It resolves the name like the non-negated overload, then sets
		/// Not before adding the term.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, T>(this TQuery query, string fieldName, IReadOnlyCollection<T> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);
			if(query is TableDMLQuery tableQuery && tableQuery.Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias(tableQuery.Alias, fieldName);
			}
			InTerm term = CreateTerm(query, fieldName, values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum, T>(this TQuery query, TEnum fieldName, IReadOnlyCollection<T> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName(fieldName);
			if(query is TableDMLQuery tableQuery && tableQuery.Alias != null)
			{
				name = Naming.GetRawNameWithAlias(tableQuery.Alias, name);
			}
			InTerm term = CreateTerm(query, name, values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

		public static TQuery WithNotValuesFieldTerm<TQuery, T>(this TQuery query, string tableAlias, string fieldName, IReadOnlyCollection<T> values)
			where TQuery : WhereResultQuery
		{
			InTerm term = CreateTerm(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

		/// <summary>
		/// Enum alias and enum field, negated, for collections. Both enums go straight to
		/// GetNameWithAlias.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2, T>(this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyCollection<T> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			InTerm term = CreateTerm(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			term.Not = true;
			query.Where.AddTerm(term);
			return query;
		}

	#endregion

		/// <summary>
		/// Dispatches on T at run time through type tests, checked in a fixed order. For example,
		/// with T = int the bool, byte and short tests fail and the fourth test returns an
		/// InTermInt. Nullable elements such as int? match none of the tests, because
		/// IReadOnlyList&lt;int?&gt; is not IReadOnlyList&lt;int&gt;. A null values argument fails
		/// every `is` test and so ends in the NotSupportedException below, not an argument-null
		/// error.
		/// </summary>
		private static InTerm CreateTerm<T>(Query owner, string name, IReadOnlyList<T> values)
		{
			// The cast after each test cannot fail, because the preceding `is` check has already
			// confirmed the runtime type.
			if(values is IReadOnlyList<bool>)
				return new InTermBool(owner, name, (IReadOnlyList<bool>)values);
			if(values is IReadOnlyList<byte>)
				return new InTermByte(owner, name, (IReadOnlyList<byte>)values);
			if(values is IReadOnlyList<short>)
				return new InTermShort(owner, name, (IReadOnlyList<short>)values);
			if(values is IReadOnlyList<int>)
				return new InTermInt(owner, name, (IReadOnlyList<int>)values);
			if(values is IReadOnlyList<long>)
				return new InTermLong(owner, name, (IReadOnlyList<long>)values);
			if(values is IReadOnlyList<float>)
				return new InTermFloat(owner, name, (IReadOnlyList<float>)values);
			if(values is IReadOnlyList<double>)
				return new InTermDouble(owner, name, (IReadOnlyList<double>)values);
			if(values is IReadOnlyList<decimal>)
				return new InTermDecimal(owner, name, (IReadOnlyList<decimal>)values);
			if(values is IReadOnlyList<string>)
				return new InTermString(owner, name, (IReadOnlyList<string>)values);
			if(values is IReadOnlyList<DateTime>)
				return new InTermDateTime(owner, name, (IReadOnlyList<DateTime>)values);
			if(values is IReadOnlyList<Guid>)
				return new InTermGuid(owner, name, (IReadOnlyList<Guid>)values);
			// The message is the full type name of T, for example System.Char for a list of char.
			throw new NotSupportedException(typeof(T).FullName);
		}

		/// <summary>
		/// Mirrors the list dispatch for IReadOnlyCollection&lt;T&gt;, with the same eleven
		/// supported element types in the same order, but builds ReadOnlyCollectionInTerm* classes.
		/// These take the collection as given, without requiring index access.
		/// </summary>
		private static InTerm CreateTerm<T>(Query owner, string name, IReadOnlyCollection<T> values)
		{
			if(values is IReadOnlyCollection<bool>)
				return new ReadOnlyCollectionInTermBool(owner, name, (IReadOnlyCollection<bool>)values);
			if(values is IReadOnlyCollection<byte>)
				return new ReadOnlyCollectionInTermByte(owner, name, (IReadOnlyCollection<byte>)values);
			if(values is IReadOnlyCollection<short>)
				return new ReadOnlyCollectionInTermShort(owner, name, (IReadOnlyCollection<short>)values);
			if(values is IReadOnlyCollection<int>)
				return new ReadOnlyCollectionInTermInt(owner, name, (IReadOnlyCollection<int>)values);
			if(values is IReadOnlyCollection<long>)
				return new ReadOnlyCollectionInTermLong(owner, name, (IReadOnlyCollection<long>)values);
			if(values is IReadOnlyCollection<float>)
				return new ReadOnlyCollectionInTermFloat(owner, name, (IReadOnlyCollection<float>)values);
			if(values is IReadOnlyCollection<double>)
				return new ReadOnlyCollectionInTermDouble(owner, name, (IReadOnlyCollection<double>)values);
			if(values is IReadOnlyCollection<decimal>)
				return new ReadOnlyCollectionInTermDecimal(owner, name, (IReadOnlyCollection<decimal>)values);
			if(values is IReadOnlyCollection<string>)
				return new ReadOnlyCollectionInTermString(owner, name, (IReadOnlyCollection<string>)values);
			if(values is IReadOnlyCollection<DateTime>)
				return new ReadOnlyCollectionInTermDateTime(owner, name, (IReadOnlyCollection<DateTime>)values);
			if(values is IReadOnlyCollection<Guid>)
				return new ReadOnlyCollectionInTermGuid(owner, name, (IReadOnlyCollection<Guid>)values);
			// Reached for an unsupported element type or a null collection, with the same message
			// format as the list version.
			throw new NotSupportedException(typeof(T).FullName);
		}
	}
}
