using System;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Database.Update;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Builds dialect-specific quoted names, aliases and function calls through the gateway set in
	/// Database. Most members call Validate first and throw if no gateway is set.
	/// </summary>
	public class QueryCreator : IDatabaseGateway
	{
		/// <summary>
		/// Создает новый QueryCreator для построения запросов
		/// </summary>
		/// <param name="database"></param>
		public QueryCreator(DatabaseGateway database)
		{
			// A null gateway is accepted here. The failure shows up only at the first call that
			// validates.
			Database = database;
		}

		// Основная база данных или соединение с базой данных
		public virtual DatabaseGateway Database { get; set; }

		// Проверяет, что база данных задана
		public void Validate()
		{
			// Throws ArgumentNullException, even though the cause is an unset property rather than
			// an argument.
			if (Database == null)
				throw new ArgumentNullException(nameof(Database));
		}

		/// <summary>
		/// Returns the enum default instead of throwing when no gateway is set, so callers can
		/// check the server type without a gateway.
		/// </summary>
		public virtual DatabaseServerType DatabaseServer => Database == null ? default(DatabaseServerType) : Database.DatabaseServer;

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field(string fieldName)
		{
			Validate();
			return Database.GetFieldName(fieldName);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum>(TEnum fieldName) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			// The boxed enum goes to the Enum overload of the gateway, which may resolve the name
			// differently from the string overloads.
			return Database.GetFieldName(fieldName as Enum);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public virtual string Field(ParameterInfo field)
		{
			Validate();
			return Database.GetFieldName(field.FieldName);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field(string tableName, string fieldName)
		{
			Validate();
			return Database.GetFieldName(tableName, fieldName);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum>(string tableName, TEnum fieldName) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetFieldName(tableName, fieldName.EnumToString());
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public virtual string Field(string tableName, ParameterInfo field)
		{
			Validate();
			return Database.GetFieldName(tableName, field.FieldName);
		}
		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum>(TEnum tableName, string fieldName) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetFieldName(tableName.EnumToString(), fieldName);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum1, TEnum2>(TEnum1 tableName, TEnum2 fieldName) where TEnum1 : struct, IComparable, IFormattable, IConvertible where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetFieldName(tableName as Enum, fieldName as Enum);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field(ParameterGroup table, string fieldName)
		{
			Validate();
			// The group alias stands in for the table name, so the field is qualified by the alias
			// that Table(table, true) emits.
			return Database.GetFieldName(Alias(table), fieldName);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum>(ParameterGroup table, TEnum fieldName) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetFieldName(Alias(table), fieldName.EnumToString());
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public virtual string Field(ParameterGroup table, ParameterInfo field)
		{
			Validate();
			return Database.GetFieldName(Alias(table), field.FieldName);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field(string tableName, string fieldName, string alias)
		{
			Validate();
			return Database.GetFieldName(tableName, fieldName, alias);
		}
		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum>(string tableName, TEnum fieldName, string alias) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetFieldName(tableName, fieldName.EnumToString(), alias);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum>(TEnum tableName, string fieldName, string alias) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetFieldName(tableName.EnumToString(), fieldName, alias);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum1, TEnum2>(TEnum1 tableName, TEnum2 fieldName, string alias) where TEnum1 : struct, IComparable, IFormattable, IConvertible where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetFieldName(tableName as Enum, fieldName as Enum, alias);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field(ParameterGroup link, ParameterGroup table, string fieldName)
		{
			Validate();
			// Qualifies by the link/table alias that Table(link, table) uses, so the column
			// matches the joined table.
			return Database.GetFieldName(Alias(link, table), fieldName);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum1, TEnum2>(ParameterGroup link, TEnum1 table, TEnum2 fieldName) where TEnum1 : struct, IComparable, IFormattable, IConvertible where TEnum2 : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetFieldName(Alias(link, table), fieldName.EnumToString());
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum>(ParameterGroup link, ParameterGroup table, TEnum fieldName) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetFieldName(Alias(link, table), fieldName.EnumToString());
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public virtual string Field(ParameterGroup link, ParameterGroup table, ParameterInfo field)
		{
			Validate();
			return Database.GetFieldName(Alias(link, table), field.FieldName);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public string Field<TEnum>(ParameterGroup link, ParameterGroup table, TEnum fieldName, bool addAlias) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			// When addAlias is set, the column is also given the unique l{link}g{table}_{field}
			// alias, so equally named fields from different joins don't collide in the result.
			return Database.GetFieldName(Alias(link, table), fieldName.EnumToString(), addAlias ? Alias(link, table, fieldName.EnumToString()) : null);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для поля (например, _OBJECTS.OBJ_TABLE)
		public virtual string Field(ParameterGroup link, ParameterGroup table, ParameterInfo field, bool addAlias)
		{
			Validate();
			return Database.GetFieldName(Alias(link, table), field.FieldName, addAlias ? Alias(link, table, field) : null);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы (например, [_OBJECTS])
		public string Table(string tableName)
		{
			Validate();
			return Database.GetTableName(tableName);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы (например, [_OBJECTS])
		public string Table<TEnum>(TEnum tableName) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetTableName(tableName as Enum);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы (например, [_OBJECTS])
		public string Table(ParameterGroup table)
		{
			Validate();
			return Database.GetTableName(table.TableName);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы (например, [_OBJECTS])
		public string Table(string tableName, bool temporary)
		{
			Validate();
			return Database.GetTableName(tableName, temporary);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы (например, [_OBJECTS])
		public string Table<TEnum>(TEnum tableName, bool temporary) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetTableName(tableName as Enum, temporary);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы (например, [_OBJECTS] obj)
		public string Table(string tableName, string alias)
		{
			Validate();
			return Database.GetTableName(tableName, alias);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы (например, [_OBJECTS] obj)
		public string Table<TEnum>(TEnum tableName, string alias) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetTableName(tableName as Enum, alias);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы (например, [_OBJECTS] l0)
		public string Table(ParameterGroup table, bool addAlias)
		{
			Validate();
			// Validate also runs again inside the overload it calls.
			return Table(table, addAlias ? Alias(table) : null);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы (например, [_OBJECTS] l0)
		public string Table(ParameterGroup table, string alias)
		{
			Validate();
			// The third argument false keeps the name from being treated as a temporary table.
			return Database.GetTableName(table.TableName, alias, false);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы
		public string Table(ParameterGroup link, ParameterGroup table)
		{
			Validate();
			// Gives the table the same alias that the link/table Field overloads use to qualify
			// its columns.
			return Database.GetTableName(table.TableName, Alias(link, table), false);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы
		public string Table(string tableName, string alias, bool temporary)
		{
			// This overload skips Validate, so a missing gateway surfaces as a
			// NullReferenceException.
			return Database.GetTableName(tableName, alias, temporary);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для таблицы
		public string Table<TEnum>(TEnum tableName, string alias, bool temporary) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			Validate();
			return Database.GetTableName(tableName as Enum, alias, temporary);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для функции (например, INTERVAL(A, B))
		public string Func(string function, params object[] arguments)
		{
			Validate();
			return Database.GetFunction(function, arguments);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для функции (например, RANDSTRING(8) AS str)
		public string TabFunc(string function, string alias, params object[] arguments)
		{
			Validate();
			// The false flag is passed to the gateway's table-function builder.
			return Database.GetTableFunction(false, function, alias, arguments);
		}

		// Возвращает кросс-платформенное имя с кавычками/скобками для процедуры (например, GeneratePassword(8))
		public string Proc(string procedure, params object[] arguments)
		{
			Validate();
			return Database.GetProcedure(procedure, arguments);
		}

		// Возвращает системные функции
		public SystemFunctions SysFunc
		{
			get
			{
				// Rebuilt on every access from the current gateway, so replacing Database changes
				// the result.
				Validate();
				return Database.SystemFunctions;
			}
		}

		// Возвращает псевдоним для таблицы следующим образом {table}_{field}
		public string Alias<TEnum>(string tableAlias, TEnum fieldName) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			// The Alias members only delegate to QueryCreatorExtensions, so the naming rules live
			// in one place. They don't need a gateway.
			return QueryCreatorExtensions.Alias(tableAlias, fieldName);
		}

		// Возвращает псевдоним для таблицы
		public virtual string Alias(ParameterGroup table)
		{
			return QueryCreatorExtensions.Alias(table);
		}

		// Возвращает псевдоним для таблицы следующим образом l{link}g{table}
		public virtual string Alias<TEnum>(ParameterGroup link, TEnum table) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return QueryCreatorExtensions.Alias(link, table);
		}

		// Возвращает псевдоним для таблицы следующим образом l{link}g{table}
		public virtual string Alias(ParameterGroup link, ParameterGroup table)
		{
			return QueryCreatorExtensions.Alias(link, table);
		}

		// Возвращает псевдоним для таблицы следующим образом l{link}g{table}_{fieldName}
		public string Alias(ParameterGroup link, ParameterGroup table, ParameterInfo field)
		{
			return QueryCreatorExtensions.Alias(link, table, field.FieldName);
		}

		// Возвращает псевдоним для таблицы следующим образом l{link}g{table}_{fieldName}
		public string Alias<TEnum>(ParameterGroup link, ParameterGroup table, TEnum field) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return QueryCreatorExtensions.Alias(link, table, field.EnumToString());
		}

		// Возвращает псевдоним для таблицы следующим образом l{link}g{table}_{fieldName}
		public string Alias(ParameterGroup link, ParameterGroup table, string field)
		{
			return QueryCreatorExtensions.Alias(link, table, field);
		}

		public string Constraint(string constraint)
		{
			Validate();
			// Quoting constraint names depends on the dialect, so the gateway is needed.
			return Database.GetConstraintName(constraint);
		}
	}
}
