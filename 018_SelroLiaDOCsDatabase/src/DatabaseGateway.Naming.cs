/*
 * Lets query code name tables, columns, functions, procedures, constraints and parameters through
 * the gateway alone. Most members forward to the overload of the same shape on Naming,
 * ValuesManager or Features, so their output depends only on those helpers. GetTempTableName
 * instead goes to CommonSqlExtensions with this gateway. GetFieldNameOnly picks its rule by
 * DatabaseServer: PostgreSQL uses PostgreSqlExtensions, and every other server, Oracle included,
 * uses MsSqlExtensions.
 */
using System;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Имена объектов БД, типы и параметры по правилам сервера шлюза: передаются
	/// <see cref="Naming"/>, <see cref="ValuesManager"/> и <see cref="Features"/>.
	/// </summary>
	public abstract partial class DatabaseGateway
	{
		/// <summary>
		/// Each string overload and its Enum twin pass the same arguments on, so an Enum name and
		/// its string form go through the same Naming rules.
		/// </summary>
		public string GetTableName(string tableName) => Naming.GetTableName(tableName);

		public string GetTableName(Enum tableName) => Naming.GetTableName(tableName);

		public string GetTableName(string tableName, bool temporary) => Naming.GetTableName(tableName, temporary);

		public string GetTableName(Enum tableName, bool temporary) => Naming.GetTableName(tableName, temporary);

		public string GetTableName(string tableName, string alias) => Naming.GetTableName(tableName, alias);

		public string GetTableName(Enum tableName, string alias) => Naming.GetTableName(tableName, alias);

		public string GetTableName(string tableName, string alias, bool temporary) => Naming.GetTableName(tableName, alias, temporary);

		public string GetTableName(Enum tableName, string alias, bool temporary) => Naming.GetTableName(tableName, alias, temporary);

		/// <summary>
		/// Unlike GetTableName, this takes only a name and passes it to Naming.GetTableNameOnly.
		/// </summary>
		public string GetTableNameOnly(string tableName) => Naming.GetTableNameOnly(tableName);

		/// <summary>
		/// Имя временной таблицы сервера (#name, ##name или таблица схемы для временных данных).
		/// </summary>
		public string GetTempTableName(string tableName, bool isGlobal = false, bool tableNameOnly = false)
			=> CommonSqlExtensions.GetTempTableName(this, tableName, isGlobal, tableNameOnly);

		public string GetFieldName(string fieldName) => Naming.GetFieldName(fieldName);

		public string GetFieldName(Enum fieldName) => Naming.GetFieldName(fieldName);

		public string GetFieldName(string table, string fieldName) => Naming.GetFieldName(table, fieldName);

		public string GetFieldName(Enum table, Enum fieldName) => Naming.GetFieldName(table, fieldName);

		public string GetFieldName(string table, Enum fieldName) => Naming.GetFieldName(table, fieldName);

		/// <summary>
		/// The alias overloads exist for strings and for enum pairs only; an enum field of a string
		/// table has no alias overload.
		/// </summary>
		public string GetFieldName(string table, string fieldName, string alias) => Naming.GetFieldName(table, fieldName, alias);

		public string GetFieldName(Enum table, Enum fieldName, string alias) => Naming.GetFieldName(table, fieldName, alias);

		/// <summary>
		/// Имя столбца без имени таблицы и без скобок/кавычек.
		/// </summary>
		public string GetFieldNameOnly(string fieldName)
			=> DatabaseServer == DatabaseServerType.PostgreSql
				? PostgreSqlExtensions.GetFieldNameOnly(fieldName)
				: MsSqlExtensions.GetFieldNameOnly(fieldName);

		/// <summary>
		/// The arguments travel on as the same params array, so their formatting is done by Naming.
		/// </summary>
		public string GetFunction(string function, params object[] arguments) => Naming.GetFunction(function, arguments);

		public string GetTableFunction(bool system, string function, string alias, params object[] arguments) => Naming.GetTableFunction(system, function, alias, arguments);

		public string GetProcedure(string procedure, params object[] arguments) => Naming.GetProcedure(procedure, arguments);

		public string GetConstraintName(string constraintName) => Naming.GetConstraintName(constraintName);

		public string GetDbType(ParameterTypeId type, int size) => ValuesManager.GetDbType(type, size);

		/// <summary>
		/// typeName defaults to an empty string and is passed on unchanged with the other
		/// arguments.
		/// </summary>
		public DbParameter CreateParameter(ParameterTypeId type, int maxSize, object value, bool nullable, ParameterTypeId realType, bool encrypted, string typeName = "")
			=> ValuesManager.CreateParameter(type, maxSize, value, nullable, realType, encrypted, typeName);

		/// <summary>
		/// Псевдоним, заданный для сервера шлюза (см. <see cref="AliasByPlatformHelper"/>).
		/// </summary>
		public string GetPlatformAlias(string alias) => alias.GetPlatformAlias(DatabaseServer);

		/// <summary>
		/// Наибольшее число значений в списке IN (...) для сервера.
		/// </summary>
		public int MaxInListItemsCount => Features.MaxInListItemsCount;
	}
}
