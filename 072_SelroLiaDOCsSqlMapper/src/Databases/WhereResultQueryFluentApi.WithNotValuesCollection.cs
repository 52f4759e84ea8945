/*
 * Adds IN-style collection terms to a query's Where part, one overload per element type (DateTime,
 * Guid, bool, byte, short, int, long, float, double, decimal), with a companion that sets the
 * term's Not flag for every type except DateTime and Guid. Each method resolves a column name,
 * builds a typed ReadOnlyCollectionInTerm object from the query, the name and the values, and
 * hands it to query.Where.AddTerm. Names come from one of two paths. Single-name overloads convert
 * the name through the database's Naming and prefix the query's own Alias when the query is a
 * TableDMLQuery. Two-name overloads take an explicit alias and use Naming.GetNameWithAlias. Every
 * method returns the same query so calls can be chained.
 */
namespace SelroLia.DOCs.SqlMapper.Databases
{
	using System;
	using System.Collections.Generic;

	using SelroLia.DOCs.SqlMapper.Namings;
	using SelroLia.DOCs.SqlMapper.Queries;

	public static partial class WhereResultQueryFluentApi
	{
		#region With

		#region WithValuesFieldTerm<TQuery>

		#region DateTime

		/// <summary>
		/// Matches the string field against a DateTime collection. The column name is converted
		/// first and only then prefixed with the query's alias, so the alias part never passes
		/// through GetName. If the query is a TableDMLQuery with Alias "t" and the field is
		/// "Created", the name is GetRawNameWithAlias("t", GetName("Created")). If the query is not
		/// a TableDMLQuery, or its Alias is null, the converted name is used unprefixed.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			IReadOnlyCollection<DateTime> values)
			where TQuery : WhereResultQuery
		{
			// The parameter is overwritten here, so the original name is not available later in
			// the method; only the converted form reaches the term.
			fieldName = query.Database.Naming.GetName(fieldName);

			// The is test guards the as cast, so Alias is never read through a null reference. A
			// non-null but empty alias still passes this check and is prefixed.
			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				// The static Naming helper joins the alias with the already converted name; the
				// instance naming is not asked to convert the alias.
				fieldName = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, fieldName);
			}

			// The values collection is passed on as given, with no null or empty check here. What
			// an empty collection produces is decided by the term class.
			query.Where.AddTerm(new ReadOnlyCollectionInTermDateTime(query, fieldName, values));

			// The same instance is returned, typed as TQuery, so a chain keeps the caller's
			// concrete query type rather than falling back to WhereResultQuery.
			return query;
		}

		#endregion

		#region Enum1

		/// <summary>
		/// Enum-keyed variant of the DateTime overload. The enum value itself is handed to
		/// Naming.GetName, so the column name comes from the naming component rather than a string
		/// built by the caller. The Enum constraint rejects non-enum arguments at compile time.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			IReadOnlyCollection<DateTime> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			// A new local is used because the enum-typed parameter cannot hold the resolved string
			// name.
			var name = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				name = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, name);
			}

			// The aliasing logic is identical to the string overload, so both paths produce the
			// same prefixed form for the same column.
			query.Where.AddTerm(new ReadOnlyCollectionInTermDateTime(query, name, values));

			return query;
		}

		#endregion

		#endregion

		#region WithValuesFieldTerm<TQuery, TEnum1>

		#region DateTime, String

		/// <summary>
		/// The caller names the table alias directly, and the query's own Alias is not consulted,
		/// even when the query is a TableDMLQuery. This allows filtering on a column of another
		/// aliased table, such as a joined one.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			IReadOnlyCollection<DateTime> values)
			where TQuery : WhereResultQuery
		{
			// Both the alias and the field go through the instance Naming.GetNameWithAlias in a
			// single call, unlike the single-name path, which converts only the field and then
			// uses the static raw join.
			query.Where.AddTerm(new ReadOnlyCollectionInTermDateTime(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));

			return query;
		}

		#endregion

		#region DateTime, Enum1, Enum2
		
		/// <summary>
		/// Enum form of the explicit-alias DateTime overload. Both enums are resolved by the
		/// database's naming component, so two separate enum types can be used for table aliases
		/// and column names.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			IReadOnlyCollection<DateTime> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			// The query's own Alias is ignored here as well; only the supplied alias enum decides
			// the prefix.
			query.Where.AddTerm(new ReadOnlyCollectionInTermDateTime(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));

			return query;
		}

		#endregion

		#endregion

		#region WithValuesFieldTerm<TQuery>

		#region Guid
		
		/// <summary>
		/// Guid counterpart of the string DateTime overload, using the same resolve-then-prefix
		/// order. Only the term class differs, so any change to the naming rules has to be repeated
		/// in each type's overload to keep them consistent.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			IReadOnlyCollection<Guid> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, fieldName);
			}

			// The Guid term gets the converted and possibly prefixed name, not the raw fieldName
			// the caller passed.
			query.Where.AddTerm(new ReadOnlyCollectionInTermGuid(query, fieldName, values));

			return query;
		}

		#endregion

		#region Enum1

		/// <summary>
		/// Enum-keyed Guid filter; the enum is turned into a column name by the database's naming
		/// component before any alias is applied.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			IReadOnlyCollection<Guid> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var name = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				name = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, name);
			}

			query.Where.AddTerm(new ReadOnlyCollectionInTermGuid(query, name, values));

			return query;
		}

		#endregion

		#endregion

		#region WithValuesFieldTerm<TQuery, TEnum1>

		#region Guid, String

		/// <summary>
		/// Explicit-alias Guid filter; the query's own alias is bypassed, and the caller's alias
		/// and field are converted together.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			IReadOnlyCollection<Guid> values)
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermGuid(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));

			return query;
		}

		#endregion

		#region Guid, Enum1, Enum2

		/// <summary>
		/// Enum pair version of the explicit-alias Guid filter. It adds a plain, non-negated term,
		/// like the other Guid and DateTime methods.
		/// </summary>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			IReadOnlyCollection<Guid> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm(new ReadOnlyCollectionInTermGuid(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values));

			return query;
		}

		#endregion

		#endregion

		#endregion

		#region Without

		#region WithNotValuesFieldTerm<TQuery>

		#region Bool

		/// <summary>
		/// First of the negated overloads. It follows the same naming steps as the positive ones,
		/// but sets Not on the term before it is added. No positive bool overload is defined
		/// alongside it here.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			IReadOnlyCollection<bool> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, fieldName);
			}

			// The term is kept in a local instead of being built inline in the AddTerm call,
			// because its Not property has to be set after construction.
			var valueTerm = new ReadOnlyCollectionInTermBool(query, fieldName, values);
			// Not is set on the instance before it is passed to Where.AddTerm. This flag is the
			// only difference from a plain collection term built with the same name and values.
			valueTerm.Not = true;

			// Because the term is added after Not is set, Where receives a term that is already
			// negated.
			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Enum1

		/// <summary>
		/// Enum-keyed negated bool filter; name resolution and alias prefixing match the string
		/// version exactly.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			IReadOnlyCollection<bool> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var name = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				name = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, name);
			}

			var valueTerm = new ReadOnlyCollectionInTermBool(query, name, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery, TEnum1>

		#region Bool, String

		/// <summary>
		/// Negated bool filter with an explicit alias; the query's Alias property plays no part in
		/// the name.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			IReadOnlyCollection<bool> values)
			where TQuery : WhereResultQuery
		{
			// The name is converted through GetNameWithAlias inside the constructor call, so no
			// intermediate name variable is needed.
			var valueTerm = new ReadOnlyCollectionInTermBool(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Bool, Enum1, Enum2
		
		/// <summary>
		/// Enum alias and enum field version of the negated bool filter; the alias and field are
		/// converted together by GetNameWithAlias.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			IReadOnlyCollection<bool> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			var valueTerm = new ReadOnlyCollectionInTermBool(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery>

		#region Byte
		
		/// <summary>
		/// Negated byte filter. A TableDMLQuery without an alias yields the bare converted name,
		/// while any other WhereResultQuery never gets a prefix from this method.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			IReadOnlyCollection<byte> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, fieldName);
			}

			var valueTerm = new ReadOnlyCollectionInTermByte(query, fieldName, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Enum1

		/// <summary>
		/// Enum-keyed negated byte filter, mirroring the string overload step for step.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			IReadOnlyCollection<byte> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var name = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				name = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, name);
			}

			var valueTerm = new ReadOnlyCollectionInTermByte(query, name, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery, TEnum1>

		#region Byte, String

		/// <summary>
		/// Negated byte filter with a caller-chosen alias. Use this overload when the column
		/// belongs to a table other than the query's own aliased one.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			IReadOnlyCollection<byte> values)
			where TQuery : WhereResultQuery
		{
			var valueTerm = new ReadOnlyCollectionInTermByte(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Byte, Enum1, Enum2
		
		/// <summary>
		/// Enum pair form of the negated byte filter; only the term class and element type separate
		/// it from the other enum pair overloads.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			IReadOnlyCollection<byte> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			var valueTerm = new ReadOnlyCollectionInTermByte(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery>

		#region Short
		
		/// <summary>
		/// Negated short filter on a single field name, with the alias prefixed only after GetName
		/// has run.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			IReadOnlyCollection<short> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, fieldName);
			}

			var valueTerm = new ReadOnlyCollectionInTermShort(query, fieldName, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Enum1

		/// <summary>
		/// Enum-keyed negated short filter; the values are passed unchanged to
		/// ReadOnlyCollectionInTermShort.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			IReadOnlyCollection<short> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var name = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				name = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, name);
			}

			var valueTerm = new ReadOnlyCollectionInTermShort(query, name, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery, TEnum1>

		#region Short, String

		/// <summary>
		/// Negated short filter with an explicit alias; it bypasses the TableDMLQuery alias check
		/// entirely.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			IReadOnlyCollection<short> values)
			where TQuery : WhereResultQuery
		{
			var valueTerm = new ReadOnlyCollectionInTermShort(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Short, Enum1, Enum2
		
		/// <summary>
		/// Enum pair negated short filter; it returns the same query so further terms can be
		/// chained.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			IReadOnlyCollection<short> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			var valueTerm = new ReadOnlyCollectionInTermShort(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery>

		#region Int
		
		/// <summary>
		/// Negated int filter using the resolve-then-prefix path. Calling it twice adds two
		/// separate terms, because each call constructs a fresh term object.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			IReadOnlyCollection<int> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, fieldName);
			}

			var valueTerm = new ReadOnlyCollectionInTermInt(query, fieldName, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Enum1

		/// <summary>
		/// Enum-keyed negated int filter; the enum is resolved by the database's naming component,
		/// as in every enum overload here.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			IReadOnlyCollection<int> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var name = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				name = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, name);
			}

			var valueTerm = new ReadOnlyCollectionInTermInt(query, name, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery, TEnum1>

		#region Int, String

		/// <summary>
		/// Negated int filter where the caller provides the table alias as a string.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			IReadOnlyCollection<int> values)
			where TQuery : WhereResultQuery
		{
			var valueTerm = new ReadOnlyCollectionInTermInt(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Int, Enum1, Enum2
		
		/// <summary>
		/// Enum pair negated int filter; both enums are resolved by the database's naming component
		/// in one call.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			IReadOnlyCollection<int> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			var valueTerm = new ReadOnlyCollectionInTermInt(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery>

		#region Long
		
		/// <summary>
		/// Negated long filter on a single field, with the query's alias applied when it is a
		/// TableDMLQuery with a non-null Alias.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			IReadOnlyCollection<long> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, fieldName);
			}

			var valueTerm = new ReadOnlyCollectionInTermLong(query, fieldName, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Enum1

		/// <summary>
		/// Enum-keyed negated long filter, structured like the other enum single-field overloads.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			IReadOnlyCollection<long> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var name = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				name = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, name);
			}

			var valueTerm = new ReadOnlyCollectionInTermLong(query, name, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery, TEnum1>

		#region Long, String

		/// <summary>
		/// Negated long filter with an explicit string alias.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			IReadOnlyCollection<long> values)
			where TQuery : WhereResultQuery
		{
			var valueTerm = new ReadOnlyCollectionInTermLong(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Long, Enum1, Enum2
		
		/// <summary>
		/// Enum pair negated long filter.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			IReadOnlyCollection<long> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			var valueTerm = new ReadOnlyCollectionInTermLong(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery>

		#region Float
		
		/// <summary>
		/// Negated float filter. The values go to the term as given; this method does no
		/// float-specific handling such as rounding.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			IReadOnlyCollection<float> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, fieldName);
			}

			var valueTerm = new ReadOnlyCollectionInTermFloat(query, fieldName, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Enum1

		/// <summary>
		/// Enum-keyed negated float filter using the same alias rule as the string variant.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			IReadOnlyCollection<float> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var name = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				name = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, name);
			}

			var valueTerm = new ReadOnlyCollectionInTermFloat(query, name, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery, TEnum1>

		#region Float, String

		/// <summary>
		/// Negated float filter with an explicit string alias; the query's own alias is not used.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			IReadOnlyCollection<float> values)
			where TQuery : WhereResultQuery
		{
			var valueTerm = new ReadOnlyCollectionInTermFloat(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Float, Enum1, Enum2
		
		/// <summary>
		/// Enum pair negated float filter.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			IReadOnlyCollection<float> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			var valueTerm = new ReadOnlyCollectionInTermFloat(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery>

		#region Double
		
		/// <summary>
		/// Negated double filter on a single field, resolved and prefixed like the other
		/// single-name overloads.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			IReadOnlyCollection<double> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, fieldName);
			}

			var valueTerm = new ReadOnlyCollectionInTermDouble(query, fieldName, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Enum1

		/// <summary>
		/// Enum-keyed negated double filter.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			IReadOnlyCollection<double> values)
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			var name = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				name = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, name);
			}

			var valueTerm = new ReadOnlyCollectionInTermDouble(query, name, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery, TEnum1>

		#region Double, String

		/// <summary>
		/// Negated double filter with an explicit string alias.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			IReadOnlyCollection<double> values)
			where TQuery : WhereResultQuery
		{
			var valueTerm = new ReadOnlyCollectionInTermDouble(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#region Double, Enum1, Enum2
		
		/// <summary>
		/// Enum pair negated double filter.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			IReadOnlyCollection<double> values)
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			var valueTerm = new ReadOnlyCollectionInTermDouble(query, query.Database.Naming.GetNameWithAlias(tableAlias, fieldName), values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#region WithNotValuesFieldTerm<TQuery>

		#region Decimal
		
		/// <summary>
		/// Negated decimal filter, keyed by a string field name only. It uses the same naming and
		/// alias steps as the other single-name negated overloads.
		/// </summary>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			IReadOnlyCollection<decimal> values)
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName(fieldName);

			if (query is TableDMLQuery && (query as TableDMLQuery).Alias != null)
			{
				fieldName = Naming.GetRawNameWithAlias((query as TableDMLQuery).Alias, fieldName);
			}

			// Not is set on the decimal term before it is added, as in the other negated
			// overloads.
			var valueTerm = new ReadOnlyCollectionInTermDecimal(query, fieldName, values);
			valueTerm.Not = true;

			query.Where.AddTerm(valueTerm);

			return query;
		}

		#endregion

		#endregion

		#endregion
	}
}
