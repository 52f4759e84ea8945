using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Методы быстрого создания условий в запросах с типом результата <see cref="WhereResultQuery"/> ("SELECT", "DELETE").
	/// </summary>
	public static class WhereResultQueryDynamicColumnFluentApi
	{
		#region ValueField

		/// <summary>
		/// Быстрое создание условия "Поле = Динамическая колонка".
		/// </summary>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="fieldName">Имя поля.<para>Если <see langword="null"/>, то имя поля определяется именем динамической колонки.</para></param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="rowIndex">Номер строки.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValueFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			DynamicDataColumn dataColumn,
			int rowIndex )
			where TQuery : WhereResultQuery
		{
			// A null fieldName falls back to the dynamic column's own name, so the column and the
			// field can share one name without repeating it. The name passes through the database
			// naming before any alias is attached. Only the bare field name is formatted here.
			fieldName = query.Database.Naming.GetName( fieldName ?? dataColumn.Name );

			// The query's own alias is used only when the query is a TableDMLQuery and its Alias
			// is set. Otherwise the field stays unqualified, so it binds to whatever table the
			// statement targets.
			if ( query is TableDMLQuery tableQuery && tableQuery.Alias != null )
			{
				// The raw variant is used because fieldName is already formatted by the naming on
				// the line above. Formatting it again would apply the naming twice to the field
				// part.
				fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );
			}

			// The term takes the value of a single row, rowIndex, from dataColumn and compares the
			// field with it for equality. Each call adds one more term to Where, so repeated calls
			// stack conditions rather than replace one. The same query instance is returned so
			// calls can be chained.
			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValueField( query, fieldName, dataColumn, rowIndex ) );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле = Динамическая колонка".
		/// </summary>
		/// <typeparam name="TEnum">Тип имени поля.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="rowIndex">Номер строки.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValueFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			DynamicDataColumn dataColumn,
			int rowIndex )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			// This enum overload has no null fallback to the column name. The field name always
			// comes from the enum value through the database naming.
			string fieldNameString = query.Database.Naming.GetName( fieldName );

			// The alias handling is the same as in the string overload. The query's own alias is
			// added only for a TableDMLQuery whose Alias is not null.
			if ( query is TableDMLQuery tableQuery && tableQuery.Alias != null )
			{
				fieldNameString = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldNameString );
			}

			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValueField( query, fieldNameString, dataColumn, rowIndex ) );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле = Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="rowIndex">Номер строки.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValueFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			DynamicDataColumn dataColumn,
			int rowIndex )
			where TQuery : WhereResultQuery
		{
			// The caller gives the alias explicitly, so the query's own Alias is never consulted
			// here. GetNameWithAlias formats and joins both parts in one step, and no separate raw
			// join is needed.
			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValueField( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), dataColumn, rowIndex ) );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле = Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <typeparam name="TEnum1">Тип псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип имени поля.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="rowIndex">Номер строки.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValueFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			DynamicDataColumn dataColumn,
			int rowIndex )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			// The enum alias and the enum field name are both resolved by the database naming, as
			// in the string alias overload. The query's own Alias is ignored.
			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValueField( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), dataColumn, rowIndex ) );

			return query;
		}
		#endregion

		#region ValuesField

		/// <summary>
		/// Быстрое создание условия "Поле IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="fieldName">Имя поля.<para>Если <see langword="null"/>, то имя поля определяется именем динамической колонки.</para></param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="rowCount">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			DynamicDataColumn dataColumn,
			int rowCount )
			where TQuery : WhereResultQuery
		{
			// As in the single-value case, a null fieldName falls back to the column name. Naming
			// is applied before the alias is attached.
			fieldName = query.Database.Naming.GetName( fieldName ?? dataColumn.Name );

			if ( query is TableDMLQuery tableQuery && tableQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );
			}

			// rowCount sets how many rows of dataColumn feed the IN list. This overload takes the
			// rows from the start of the column, unlike the offset and count overloads, which take
			// a window.
			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, fieldName, dataColumn, rowCount ) );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <typeparam name="TEnum">Тип имени поля.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="fieldName">Имя поля.<para>Если <see langword="null"/>, то имя поля определяется именем динамической колонки.</para></param>
		/// <param name="dataColumn">Динамическая колонка (Значения).</param>
		/// <param name="rowCount">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			DynamicDataColumn dataColumn,
			int rowCount )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			// The enum field name is resolved through the naming. There is no fallback to the
			// column name.
			string fieldNameString = query.Database.Naming.GetName( fieldName );

			if ( query is TableDMLQuery tableQuery && tableQuery.Alias != null )
			{
				fieldNameString = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldNameString );
			}

			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, fieldNameString, dataColumn, rowCount ) );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="rowCount">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			DynamicDataColumn dataColumn,
			int rowCount )
			where TQuery : WhereResultQuery
		{
			// The alias is explicit, so the query's own Alias is not used for this term.
			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), dataColumn, rowCount ) );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <typeparam name="TEnum1">Тип псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип имени поля.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="rowCount">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			DynamicDataColumn dataColumn,
			int rowCount )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			// Both enum names are resolved and joined by the naming in one call.
			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), dataColumn, rowCount ) );

			return query;
		}
		#endregion

		#region NotValuesField

		/// <summary>
		/// Быстрое создание условия "Поле NOT IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="fieldName">Имя поля.<para>Если <see langword="null"/>, то имя поля определяется именем динамической колонки.</para></param>
		/// <param name="dataColumn">Динамическая колонка (Значения).</param>
		/// <param name="rowCount">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			DynamicDataColumn dataColumn,
			int rowCount )
			where TQuery : WhereResultQuery
		{
			// A null fieldName falls back to the column name, the same as in the IN overloads.
			// This keeps IN and NOT IN terms on the same field built identically.
			fieldName = query.Database.Naming.GetName( fieldName ?? dataColumn.Name );

			if ( query is TableDMLQuery tableQuery && tableQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );
			}

			// The NOT IN term is built as an ordinary IN term and then negated. There is no
			// separate factory for the negated form.
			var inTerm = OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, fieldName, dataColumn, rowCount );
			// Not is set before the term is added to Where. This way the term never sits in the
			// condition list in its positive form.
			inTerm.Not = true;
			query.Where.AddTerm( inTerm );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="fieldName">Имя поля.<para>Если <see langword="null"/>, то имя поля определяется именем динамической колонки.</para></param>
		/// <param name="dataColumn">Динамическая колонка (Значения).</param>
		/// <param name="offset">Смещение.</param>
		/// <param name="count">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			DynamicDataColumn dataColumn,
			int offset,
			int count )
			where TQuery : WhereResultQuery
		{
			// A null fieldName falls back to the column name, and naming is applied before the
			// alias.
			fieldName = query.Database.Naming.GetName( fieldName ?? dataColumn.Name );

			if ( query is TableDMLQuery tableQuery && tableQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );
			}

			// This overload reads a window of the column: count rows starting at row offset. For
			// example, offset 10 and count 5 build the IN list from rows 10 through 14.
			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, fieldName, dataColumn, offset, count ) );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <typeparam name="TEnum">Тип имени поля.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="fieldName">Имя поля.<para>Если <see langword="null"/>, то имя поля определяется именем динамической колонки.</para></param>
		/// <param name="dataColumn">Динамическая колонка (Значения).</param>
		/// <param name="offset">Смещение.</param>
		/// <param name="count">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			DynamicDataColumn dataColumn,
			int offset,
			int count )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			// The enum field name is resolved through the naming. There is no fallback to the
			// column name.
			string fieldNameString = query.Database.Naming.GetName( fieldName );

			if ( query is TableDMLQuery tableQuery && tableQuery.Alias != null )
			{
				fieldNameString = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldNameString );
			}

			// The window is count rows starting at offset, the same as in the string overload.
			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, fieldNameString, dataColumn, offset, count ) );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="offset">Смещение.</param>
		/// <param name="count">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			DynamicDataColumn dataColumn,
			int offset,
			int count )
			where TQuery : WhereResultQuery
		{
			// The alias is explicit, so the query's own Alias is ignored. The window is count rows
			// starting at offset.
			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), dataColumn, offset, count ) );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <typeparam name="TEnum1">Тип псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип имени поля.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="offset">Смещение.</param>
		/// <param name="count">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			DynamicDataColumn dataColumn,
			int offset,
			int count )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			// The enum alias and the enum field name are joined by the naming. The window is count
			// rows starting at offset.
			query.Where.AddTerm( OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), dataColumn, offset, count ) );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле NOT IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="fieldName">Имя поля.<para>Если <see langword="null"/>, то имя поля определяется именем динамической колонки.</para></param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="offset">Смещение.</param>
		/// <param name="count">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string fieldName,
			DynamicDataColumn dataColumn,
			int offset,
			int count )
			where TQuery : WhereResultQuery
		{
			// A null fieldName falls back to the column name, and naming is applied before the
			// alias.
			fieldName = query.Database.Naming.GetName( fieldName ?? dataColumn.Name );

			if ( query is TableDMLQuery tableQuery && tableQuery.Alias != null )
			{
				fieldName = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldName );
			}

			// The term is built over the same offset and count window as the IN variant and then
			// negated below.
			var inTerm = OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, fieldName, dataColumn, offset, count );
			// Negation is applied before AddTerm, so the term joins Where already as NOT IN.
			inTerm.Not = true;
			query.Where.AddTerm( inTerm );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле NOT IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <typeparam name="TEnum">Тип имени поля.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="rowCount">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			DynamicDataColumn dataColumn,
			int rowCount )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			// The enum field name is resolved through the naming. There is no fallback to the
			// column name.
			string fieldNameString = query.Database.Naming.GetName( fieldName );

			if ( query is TableDMLQuery tableQuery && tableQuery.Alias != null )
			{
				fieldNameString = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldNameString );
			}

			// The first rowCount rows of dataColumn become the list. The term is then negated to
			// NOT IN.
			var inTerm = OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, fieldNameString, dataColumn, rowCount );
			// Not is set before the term is added to Where.
			inTerm.Not = true;
			query.Where.AddTerm( inTerm );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле NOT IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="rowCount">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			DynamicDataColumn dataColumn,
			int rowCount )
			where TQuery : WhereResultQuery
		{
			// The alias is explicit, so the query's own Alias is not used. The term is built as IN
			// over the first rowCount rows and then negated.
			var inTerm = OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), dataColumn, rowCount );
			// Not is set before AddTerm, so Where never holds the positive form of this term.
			inTerm.Not = true;
			query.Where.AddTerm( inTerm );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле NOT IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <typeparam name="TEnum1">Тип псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип имени поля.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="rowCount">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			DynamicDataColumn dataColumn,
			int rowCount )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			// The enum alias and the enum field name are joined by the naming. The term is built
			// as IN over the first rowCount rows and then negated.
			var inTerm = OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), dataColumn, rowCount );
			// Not is set before the term is added to Where.
			inTerm.Not = true;
			query.Where.AddTerm( inTerm );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле NOT IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <typeparam name="TEnum">Тип имени поля.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="offset">Смещение.</param>
		/// <param name="count">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum>(
			this TQuery query,
			TEnum fieldName,
			DynamicDataColumn dataColumn,
			int offset,
			int count )
			where TQuery : WhereResultQuery
			where TEnum : Enum
		{
			// The enum field name is resolved through the naming, and the query's own alias is
			// added only for an aliased TableDMLQuery.
			string fieldNameString = query.Database.Naming.GetName( fieldName );

			if ( query is TableDMLQuery tableQuery && tableQuery.Alias != null )
			{
				fieldNameString = Naming.GetRawNameWithAlias( tableQuery.Alias, fieldNameString );
			}

			// The window is count rows starting at offset. The IN term built over it is negated
			// below.
			var inTerm = OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, fieldNameString, dataColumn, offset, count );
			// Not is set before AddTerm.
			inTerm.Not = true;
			query.Where.AddTerm( inTerm );

			return query;
		}

		/// <summary>
		/// Быстрое создание условия "Поле NOT IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="offset">Смещение.</param>
		/// <param name="count">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithNotValuesFieldTerm<TQuery>(
			this TQuery query,
			string tableAlias,
			string fieldName,
			DynamicDataColumn dataColumn,
			int offset,
			int count )
			where TQuery : WhereResultQuery
		{
			// The alias is explicit, so the query's own Alias is ignored. The term is built over
			// the offset and count window and then negated.
			var inTerm = OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), dataColumn, offset, count );
			// Not is set before the term is added to Where.
			inTerm.Not = true;
			query.Where.AddTerm( inTerm );

			return query;
		}
		/// <summary>
		/// Быстрое создание условия "Поле NOT IN Динамическая колонка".
		/// </summary>
		/// <typeparam name="TQuery">Тип параметризованного запроса типа результата <see cref="WhereResultQuery"/>.</typeparam>
		/// <typeparam name="TEnum1">Тип псевдонима таблицы.</typeparam>
		/// <typeparam name="TEnum2">Тип имени поля.</typeparam>
		/// <param name="query">Объект параметризованного запроса.</param>
		/// <param name="tableAlias">Псевдоним таблицы.</param>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="dataColumn">Динамическая колонка.</param>
		/// <param name="offset">Смещение.</param>
		/// <param name="count">Кол-во строк.</param>
		/// <returns>Объект параметризованного запроса.</returns>
		public static TQuery WithNotValuesFieldTerm<TQuery, TEnum1, TEnum2>(
			this TQuery query,
			TEnum1 tableAlias,
			TEnum2 fieldName,
			DynamicDataColumn dataColumn,
			int offset,
			int count )
			where TQuery : WhereResultQuery
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			// The enum alias and the enum field name are joined by the naming. The term is built
			// over the offset and count window and then negated.
			var inTerm = OperatorTermsDynamicColumnFieldFluentApi.CreateValuesField( query, query.Database.Naming.GetNameWithAlias( tableAlias, fieldName ), dataColumn, offset, count );
			// Not is set before the term is added to Where, matching every other NOT IN overload.
			inTerm.Not = true;
			query.Where.AddTerm( inTerm );

			return query;
		}
		#endregion

	}

}
