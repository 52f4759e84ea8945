using System;
using System.Collections.Generic;

using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Расширения для <see cref="WhereResultQuery"/>.
	/// </summary>
	public static partial class WhereResultQueryFluentApi
	{
		#region WithValuesFieldTerm

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<bool> values )
			where TQuery : WhereResultQuery
		{
			// The field is converted by the database naming first and only then joined with the
			// query's alias. The alias itself is never passed to GetName here. Swapping the two
			// steps would feed the alias-qualified text into the conversion.
			fieldName = query.Database.Naming.GetName( fieldName );
			// Only a TableDMLQuery carries an Alias. Any other WhereResultQuery, or a
			// TableDMLQuery whose Alias is null, keeps the converted field name unqualified.
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				// GetRawNameWithAlias is called on the Naming type itself, not on
				// query.Database.Naming. The join therefore does not consult the database's naming
				// instance; only the field part was converted above.
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// values is passed through with no null, empty or duplicate check, so such lists reach
			// InTermBool as they are. Each call adds a separate term, so calling twice for one
			// field leaves two conditions rather than replacing the first.
			query.Where.AddTerm( new InTermBool( query, fieldName, values ) );
			// The same instance comes back typed as TQuery, so a chain keeps the caller's derived
			// query type and its members.
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<bool> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			// A fresh local is needed because fieldName is a TEnum and the converted name is a
			// string. After conversion the enum path follows exactly the same alias rule as the
			// string overload.
			string name = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				// Same join as in the string overload: only the field part went through the
				// naming, and the alias is attached raw.
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			// As with the string overload, each call appends one more term, and values is not
			// checked here.
			query.Where.AddTerm( new InTermBool( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<bool> values )
			where TQuery : WhereResultQuery
		{
			// The explicit tableAlias wins outright because the query's own Alias is never read
			// here. A TableDMLQuery that already has an alias still gets the name built from the
			// pair passed in.
			query.Where.AddTerm( new InTermBool( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<bool> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			// The type arguments are written out, so the call binds to the generic enum overload
			// of GetNameWithAlias. Alias and field are both handed to the naming instance, unlike
			// the single-name overloads, which use the raw join.
			query.Where.AddTerm( new InTermBool(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			// Returning the query keeps the chain going with its original static type.
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<byte> values )
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// A byte list always becomes InTermByte. An IReadOnlyList<byte> cannot bind to the
			// short, int or long overloads, since variance does not apply to value types.
			query.Where.AddTerm( new InTermByte( query, fieldName, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<byte> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName( fieldName );
			// Skipped for queries that are not TableDMLQuery and when Alias is null; the name then
			// stays unqualified.
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			query.Where.AddTerm( new InTermByte( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<byte> values )
			where TQuery : WhereResultQuery
		{
			// tableAlias is not checked for null here and goes straight to GetNameWithAlias; the
			// query's own Alias plays no part.
			query.Where.AddTerm( new InTermByte( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<byte> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm( new InTermByte(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<short> values )
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// A short list becomes InTermShort, never InTermInt. Passing the same numbers as an
			// int list instead selects the int overload and its term type.
			query.Where.AddTerm( new InTermShort( query, fieldName, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<short> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			query.Where.AddTerm( new InTermShort( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<short> values )
			where TQuery : WhereResultQuery
		{
			// The explicit alias bypasses TableDMLQuery.Alias, so the same query can filter on a
			// joined table's field with a different alias.
			query.Where.AddTerm( new InTermShort( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<short> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm( new InTermShort(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<int> values )
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// IReadOnlyList<T> is covariant only for reference types. A List<int> therefore cannot
			// bind to the long, double or decimal overloads, and the caller's element type alone
			// selects InTermInt. To reach InTermLong, convert first, e.g. values.Select(x =>
			// (long)x).ToList().
			query.Where.AddTerm( new InTermInt( query, fieldName, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<int> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			query.Where.AddTerm( new InTermInt( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<int> values )
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm( new InTermInt( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<int> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm( new InTermInt(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<long> values )
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// The long overload is reached only by an IReadOnlyList<long>. For example, new long[]
			// { 1, 2 } binds here, while new int[] { 1, 2 } binds to the int overload.
			query.Where.AddTerm( new InTermLong( query, fieldName, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<long> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			query.Where.AddTerm( new InTermLong( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<long> values )
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm( new InTermLong( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<long> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm( new InTermLong(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<float> values )
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// Values reach InTermFloat still as float. Widened to double, 0.1f would become
			// 0.100000001490116..., which differs from the double 0.1.
			query.Where.AddTerm( new InTermFloat( query, fieldName, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<float> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			query.Where.AddTerm( new InTermFloat( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<float> values )
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm( new InTermFloat( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<float> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm( new InTermFloat(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<double> values )
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// Double values go to their own term type. A float list is not accepted here because
			// no implicit conversion exists between the two list types.
			query.Where.AddTerm( new InTermDouble( query, fieldName, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<double> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			query.Where.AddTerm( new InTermDouble( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<double> values )
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm( new InTermDouble( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<double> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm( new InTermDouble(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<decimal> values )
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// Decimal keeps its own term, so values such as 0.1m reach InTermDecimal exactly
			// without passing through a binary floating type.
			query.Where.AddTerm( new InTermDecimal( query, fieldName, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<decimal> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				// The alias is attached to the already converted name; an enum field is resolved
				// before qualification, exactly as in the other enum overloads.
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			query.Where.AddTerm( new InTermDecimal( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<decimal> values )
			where TQuery : WhereResultQuery
		{
			query.Where.AddTerm( new InTermDecimal( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<decimal> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			// Both enum arguments are resolved by the naming instance; neither is used as raw
			// text.
			query.Where.AddTerm( new InTermDecimal(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<string> values )
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// Null entries inside the list are not filtered here and reach InTermString as given,
			// as do duplicates and empty strings.
			query.Where.AddTerm( new InTermString( query, fieldName, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<string> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			query.Where.AddTerm( new InTermString( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<string> values )
			where TQuery : WhereResultQuery
		{
			// The field is resolved together with the explicit alias. No second qualification with
			// the query's own Alias follows, so the name is never prefixed twice.
			query.Where.AddTerm( new InTermString( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<string> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm( new InTermString(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<DateTime> values )
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// DateTime values are handed over with their Kind untouched; no conversion to UTC or
			// to local time happens here.
			query.Where.AddTerm( new InTermDateTime( query, fieldName, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<DateTime> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			query.Where.AddTerm( new InTermDateTime( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<DateTime> values )
			where TQuery : WhereResultQuery
		{
			// The explicit alias overload builds the whole name in one call, so no separate
			// GetName step precedes it.
			query.Where.AddTerm( new InTermDateTime( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<DateTime> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			query.Where.AddTerm( new InTermDateTime(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string fieldName, IReadOnlyList<Guid> values )
			where TQuery : WhereResultQuery
		{
			fieldName = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, fieldName );
			}
			// Guid values go on as given; the list is neither sorted nor deduplicated here.
			query.Where.AddTerm( new InTermGuid( query, fieldName, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum">Тип перечисления.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>( this TQuery query, TEnum fieldName, IReadOnlyList<Guid> values )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			string name = query.Database.Naming.GetName( fieldName );
			if( query is TableDMLQuery tableDMLQuery && tableDMLQuery.Alias != null )
			{
				// Applied only for a TableDMLQuery with a non-null Alias, after the enum field has
				// been converted.
				name = Naming.GetRawNameWithAlias( tableDMLQuery.Alias, name );
			}
			query.Where.AddTerm( new InTermGuid( query, name, values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery>( this TQuery query, string tableAlias, string fieldName, IReadOnlyList<Guid> values )
			where TQuery : WhereResultQuery
		{
			// The query's own Alias is ignored when an alias is passed explicitly, even if the two
			// differ.
			query.Where.AddTerm( new InTermGuid( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), values ) );
			return query;
		}

		/// <summary>
		/// Добавляет условие по полю со значениями.
		/// </summary>
		/// <typeparam name="TEnum1">Тип перечисления псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип перечисления поля.</typeparam>
		/// <param name="query">Запрос.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="values">Значения.</param>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>( this TQuery query, TEnum1 tableAlias, TEnum2 fieldName, IReadOnlyList<Guid> values )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			// Explicit type arguments bind the enum overload of GetNameWithAlias for both alias
			// and field.
			query.Where.AddTerm( new InTermGuid(
				query,
				query.Database.Naming.GetNameWithAlias<TEnum1, TEnum2>( tableAlias, fieldName ),
				values
			) );
			return query;
		}

		#endregion
	}
}
