/*
 * Builds the short table and column aliases used in generated SQL, plus two helpers that turn a
 * TableInfo into a ready SELECT builder or a parameterized INSERT command. Most Alias overloads
 * end in the link/table form, so key ids decide the generated names. Both builders first check the
 * gateway and the table, then take names and quoting from the DatabaseGateway.
 */
using System;
using System.Data.Common;
using System.Text;
using SelroLia.DOCs.Common;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
	public static class QueryCreatorExtensions
	{
		// Возвращает псевдоним для таблицы
		public static string Alias<TEnum>(string tableAlias, TEnum fieldName) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			// Joins with an underscore, e.g. alias "l3g7" and enum value NAME give "l3g7_NAME".
			return tableAlias + "_" + fieldName.EnumToString();
		}

		// Возвращает псевдоним для таблицы
		public static string Alias(ParameterGroup table)
		{
			// A link group gets the prefix "l" and any other group "g", followed by the key id, so
			// a plain group with key id 5 gives "g5". Key must be a PrimaryKey or the cast throws.
			return (table.IsLink ? "l" : "g") + ((PrimaryKey)table.Key).Id;
		}

		// Для столбцов
		public static string Alias<TEnum>(ParameterGroup link, TEnum table) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			// Without a link the name is "l" plus the enum text; with link id 3 and enum value
			// Props it is "l3gProps".
			return link == null ? "l" + table.EnumToString() : "l" + ((PrimaryKey)link.Key).Id + "g" + table.EnumToString();
		}

		// Для столбцов
		public static string Alias(ParameterGroup link, ParameterGroup table)
		{
			// A null link falls back to the single-group alias; link id 3 and table id 7 give
			// "l3g7".
			return link == null ? Alias(table) : "l" + ((PrimaryKey)link.Key).Id + "g" + ((PrimaryKey)table.Key).Id;
		}

		// Возвращает псевдоним для стобца формы N_T_FN (Level_Props_ParentTaskId) для получения уникального имени
		public static string Alias(ParameterGroup link, ParameterGroup table, ParameterInfo field)
		{
			return Alias(link, table, field.FieldName);
		}

		// Возвращает псевдоним для стобца формы N_T_FN (Level_Props_ParentTaskId) для получения уникального имени
		public static string Alias<TEnum>(ParameterGroup link, ParameterGroup table, TEnum field) where TEnum : struct, IComparable, IFormattable, IConvertible
		{
			return Alias(link, table, field.EnumToString());
		}

		// Возвращает псевдоним для стобца формы N_T_FN (Level_Props_ParentTaskId) для получения уникального имени
		public static string Alias(ParameterGroup link, ParameterGroup table, string field)
		{
			// The pair alias plus the field, e.g. "l3g7_NAME", keeps same-named columns from
			// different joined groups apart.
			return Alias(link, table) + "_" + field;
		}

		/// <summary>
		/// Создает новый SELECT-запрос
		/// </summary>
		/// <param name="database"></param>
		/// <param name="table"></param>
		/// <returns></returns>
		public static SelectQueryBuilder CreateSelectQuery(this DatabaseGateway database, TableInfo table)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));
			TableInfo.Check(table);
			// Selects from the quoted table name, and the next line adds every field of the table
			// in declared order.
			SelectQueryBuilder query = SelectQueryBuilder.Create(database.GetTableName(table.Name), database);
			// добавляем поля таблицы и типы
			table.Fields.ForEach(field => query.AddField(query.Field(field.Name)));
			return query;
		}

		/// <summary>
		/// Создает новый INSERT-запрос
		/// </summary>
		public static DbCommand CreateInsertCommand(this DatabaseGateway database, TableInfo table)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));
			TableInfo.Check(table);
			StringBuilder builder = new StringBuilder();
			var fieldParams = new System.Collections.Generic.List<DbParameter>(table.Fields.Count);
			var fieldNames = new System.Collections.Generic.List<string>(table.Fields.Count);
			builder.Append($"INSERT INTO {database.GetTableName(table.Name)} (");
			foreach(var field in table.Fields)
			{
				fieldNames.Add(database.GetFieldName(field.Name));
				// One parameter per field, added in the same order as the names, so the column
				// list and the VALUES list match by position.
				fieldParams.Add(database.CreateParameter(field.Type, field.Length, null, true, field.Type, false, string.Empty));
			}
			builder.Append(fieldNames.Join(","));
			builder.Append(") VALUES (");
			// The VALUES list reuses each parameter's own name, so callers fill values through the
			// returned command's parameters.
			builder.Append(fieldParams.ConvertAll(par => par.ParameterName).Join(","));
			builder.Append(")");
			return database.CreateCommand(builder.ToString(), fieldParams.ToArray(), System.Data.CommandType.Text);
		}
	}
}
