using System;
using System.Diagnostics;

using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	/// <summary>
	/// Fluent extensions for multi-row inserts; every method mutates the given query and returns
	/// that same instance, so calls can be chained without losing the derived query type.
	/// </summary>
	public static class MultiInsertQueryFluentApi
	{
		/// <summary>
		/// Добавляет новое поле <paramref name="name"/> для возврата с помощью <c>RETURNING</c> в запрос <paramref name="query"/>.
		/// </summary>
		/// <param name="name">Имя возвращаемого поля.</param>
		/// <typeparam name="TQuery">Тип запроса <paramref name="query"/>.</typeparam>
		/// <returns>
		/// Запрос <paramref name="query"/>
		/// с добавленным в конечный результат полем с именем <paramref name="name"/>.
		/// </returns>
		public static TQuery AddReturningField<TQuery>(this TQuery query, string name)
			where TQuery : MultiInsertQuery
		{
			// The name passes through the database naming rules before it is stored, so the
			// RETURNING list holds the mapped name, not the text the caller typed.
			query.AddReturningFieldCore(query.Database.Naming.GetName(name));
			return query;
		}

		/// <summary>
		/// Добавляет новое поле <paramref name="name"/> для возврата с помощью <c>RETURNING</c> в запрос <paramref name="query"/>.
		/// </summary>
		/// <param name="name">Имя возвращаемого поля.</param>
		/// <typeparam name="TQuery">Тип запроса <paramref name="query"/>.</typeparam>
		/// <typeparam name="TEnum">Тип перечисления с именами полей (<typeparamref name="TEnum"/>.</typeparam>
		/// <returns>
		/// Запрос <paramref name="query"/>
		/// с добавленным в конечный результат полем с именем <paramref name="name"/>.
		/// </returns>
		public static TQuery AddReturningField<TQuery, TEnum>(this TQuery query, TEnum name)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			// Enumeration values are turned into field names by the same naming rules, so an enum
			// member and its text form map to the same name.
			query.AddReturningFieldCore(query.Database.Naming.GetName(name));
			return query;
		}

		/// <summary>
		/// Добавляет новые поля в <paramref name="names"/> в запрос <paramref name="query"/>.
		/// </summary>
		/// <typeparam name="TQuery">Тип запроса <paramref name="query"/>.</typeparam>
		/// <returns>
		/// Запрос <paramref name="query"/>
		/// с добавленными в конечный результат полями <paramref name="names"/>.
		/// </returns>
		public static TQuery AddReturningFields<TQuery>(this TQuery query, params string[] names)
			where TQuery : MultiInsertQuery
		{
			// Each name is mapped and added in array order; an empty array leaves the query
			// unchanged, and no duplicate check is made here.
			foreach (string name in names)
			{
				query.AddReturningFieldCore(query.Database.Naming.GetName(name));
			}
			return query;
		}

		/// <summary>
		/// Добавляет новые поля в <paramref name="names"/> в запрос <paramref name="query"/>.
		/// </summary>
		/// <typeparam name="TQuery">Тип запроса <paramref name="query"/>.</typeparam>
		/// <typeparam name="TEnum">Тип перечисления с именами полей (<typeparamref name="TEnum"/>.</typeparam>
		/// <returns>
		/// Запрос <paramref name="query"/>
		/// с добавленными в конечный результат полями <paramref name="names"/>.
		/// </returns>
		public static TQuery AddReturningFields<TQuery, TEnum>(this TQuery query, params TEnum[] names)
			where TQuery : MultiInsertQuery
			where TEnum : Enum
		{
			// Same as the text overload: names are added in the order given, and an empty array
			// adds nothing.
			foreach (TEnum name in names)
			{
				query.AddReturningFieldCore(query.Database.Naming.GetName(name));
			}
			return query;
		}

		/// <summary>
		/// Добавляет новое поле <paramref name="name"/> для возврата с помощью <c>RETURNING</c> в запрос <paramref name="query"/>.
		/// </summary>
		/// <param name="name">Имя возвращаемого поля.</param>
		/// <param name="readField">Действие для дополнительного чтения изначального поля результатов запроса и переноса его данных в поля результата.</param>
		/// <typeparam name="TResult">Тип результатов запроса.</typeparam>
		/// <typeparam name="T">Тип возвращаемого поля.</typeparam>
		/// <returns>
		/// Запрос <paramref name="query"/>
		/// с добавленным в конечный результат полем с именем <paramref name="name"/>.
		/// </returns>
		public static MultiInsertQuery<TResult> AddReturningField<TResult, T>(this MultiInsertQuery<TResult> query, string name, Action<TResult, T> readField)
		{
			// The field is added before its read action is registered, so the field list and the
			// read actions are built up in the same call order.
			query.AddReturningFieldCore(query.Database.Naming.GetName(name));
			// The action receives each result row and the value of this field, letting the caller
			// copy it into the result object.
			query.AddReadAction(readField);
			return query;
		}

		/// <summary>
		/// Добавляет новое поле <paramref name="name"/> для возврата с помощью <c>RETURNING</c> в запрос <paramref name="query"/>.
		/// </summary>
		/// <param name="name">Имя возвращаемого поля.</param>
		/// <param name="readField">Действие для дополнительного чтения изначального поля результатов запроса и переноса его данных в поля результата.</param>
		/// <typeparam name="TResult">Тип результатов запроса.</typeparam>
		/// <typeparam name="T">Тип возвращаемого поля.</typeparam>
		/// <typeparam name="TEnum">Тип перечисления с именами полей (<typeparamref name="TEnum"/>.</typeparam>
		/// <returns>
		/// Запрос <paramref name="query"/>
		/// с добавленным в конечный результат полем с именем <paramref name="name"/>.
		/// </returns>
		public static MultiInsertQuery<TResult> AddReturningField<TResult, T, TEnum>(this MultiInsertQuery<TResult> query, TEnum name, Action<TResult, T> readField)
			where TEnum : Enum
		{
			query.AddReturningFieldCore(query.Database.Naming.GetName(name));
			query.AddReadAction(readField);
			return query;
		}

		/// <summary>
		/// Устанавливает имя нового таблицы для сохранения возвращаемых результатов.
		/// </summary>
		/// <param name="outputTableName">Новое имя таблицы.</param>
		/// <typeparam name="TQuery">Тип запроса <paramref name="query"/>.</typeparam>
		/// <returns>
		/// Запрос <paramref name="query"/>
		/// с новым именем таблицы с результатами.
		/// </returns>
		[DebuggerStepThrough]
		public static TQuery SetOutputTableName<TQuery>(this TQuery query, string outputTableName) where TQuery : MultiInsertQuery
		{
			// Null is kept as null rather than passed to the naming rules, so it clears the output
			// table name; any other text is mapped first.
			query.OutputTableName = outputTableName is null ? null : query.Database.Naming.GetName(outputTableName);
			return query;
		}

		/// <summary>
		/// Устанавливает имя нового таблицы для сохранения возвращаемых результатов.
		/// </summary>
		/// <param name="outputTableName">Новое имя таблицы.</param>
		/// <typeparam name="TQuery">Тип запроса <paramref name="query"/>.</typeparam>
		/// <typeparam name="TEnum">Тип перечисления с именами таблиц (<typeparamref name="TEnum"/>.</typeparam>
		/// <returns>
		/// Запрос <paramref name="query"/>
		/// с новым именем таблицы с результатами.
		/// </returns>
		[DebuggerStepThrough]
		public static TQuery SetOutputTableName<TQuery, TEnum>(this TQuery query, TEnum outputTableName) where TQuery : MultiInsertQuery where TEnum : Enum
		{
			// For an enum this null check holds only when the argument is boxed as null; a plain
			// enum value always goes through the naming rules.
			query.OutputTableName = outputTableName is null ? null : query.Database.Naming.GetName(outputTableName);
			return query;
		}
	}
}
