using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Namings;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper
{
	/// <summary>
	/// Chained helpers for CREATE TABLE; every field and key name goes through the database naming
	/// rules.
	/// </summary>
	public static class SchemaFieldFluentApi
	{
		/// <summary>
		/// Creates and adds a data table identifier field to a new data table.
		/// </summary>
		/// <param name="query">The <b>CREATE TABLE</b> builder.</param>
		/// <param name="name">The name of the field being created. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		/// <param name="sequenceName">The name of the sequence that will be used to generate the identifier values. Perhaps if specified.</param>
		/// <param name="type">The type of the field.</param>
		/// <param name="increment">The interval between consecutive sequence values. If the increment is greater than 0 then the values are increasing. If the increment is less than zero, then the values are decreasing.</param>
		/// <param name="minValue">The minimum value of the sequence.</param>
		/// <param name="maxValue">The maximum value of the sequence. If MaxValue &lt;= 0 then there is no maximum value.</param>
        public static TQuery AddIdentityField<TQuery>(this TQuery query, string name, string sequenceName = null, DataTypes type = DataTypes.Int, long increment = 1, long minValue = 1, long maxValue = 0)
	        where TQuery : CreateTableQuery
        {
			// Only the field name goes through the naming rules; the sequence name is passed on as
			// given.
			query.SetIdentityFieldCore(query.Database.Naming.GetName(name), sequenceName, type, increment, minValue, maxValue);
	        return query;
        }

		/// <summary>
		/// Creates and adds a data table identifier field to a new data table.
		/// </summary>
		/// <param name="query">The <b>CREATE TABLE</b> builder.</param>
		/// <param name="name">The name of the field being created. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		/// <param name="sequenceName">The name of the sequence that will be used to generate the identifier values. Perhaps if specified.</param>
		/// <param name="type">The type of the field.</param>
		/// <param name="increment">The interval between consecutive sequence values. If the increment is greater than 0 then the values are increasing. If the increment is less than zero, then the values are decreasing.</param>
		/// <param name="minValue">The minimum value of the sequence.</param>
		/// <param name="maxValue">The maximum value of the sequence. If MaxValue &lt;= 0 then there is no maximum value.</param>
		public static TQuery AddIdentityField<TQuery, TEnum>(this TQuery query, TEnum name, string sequenceName = null, DataTypes type = DataTypes.Int, long increment = 1, long minValue = 1, long maxValue = 0)
			where TQuery : CreateTableQuery
			where TEnum : Enum
        {
			// Only the field name goes through the naming rules; the sequence name is passed on as
			// given.
			query.SetIdentityFieldCore(query.Database.Naming.GetName(name), sequenceName, type, increment, minValue, maxValue);
	        return query;
        }

		/// <summary>
		/// Creates and adds a new field to a new data table.
		/// </summary>
		/// <param name="query">The <b>CREATE TABLE</b> builder.</param>
		/// <param name="name">The name of the field. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		/// <param name="type">DBMS data type.</param>
		/// <param name="nullable">true if the field allows null values, otherwise false.</param>
		/// <param name="size">Maximum character field.</param>
		/// <param name="precision">Optional. Field precision (total number of characters).</param>
		/// <param name="defaultValue">Optional. The value that this field will have by default. The default value is specified in a string, which must be a valid SQL expression.</param>
		/// <param name="defaultConstraint">Optional. The name of the default field value constraint (the restriction on null values for this field, which contains the DEFAULT term). If the name is not specified, the DBMS automatically assigns it.</param>
		public static TQuery AddField<TQuery>(this TQuery query, string name, DataTypes type, bool nullable = false, int size = -1, int precision = -1, string defaultValue = null, string defaultConstraint = null)
			where TQuery : CreateTableQuery
		{
			query.AddFieldCore(query.Database.Naming.GetName(name), type, nullable, size, precision, defaultValue, defaultConstraint);
			return query;
		}

		/// <summary>
		/// Creates and adds a new field to a new data table.
		/// </summary>
		/// <param name="query">The <b>CREATE TABLE</b> builder.</param>
		/// <param name="name">The name of the field. The enumeration value is in the enumeration that characterizes this table.</param>
		/// <param name="type">DBMS data type.</param>
		/// <param name="nullable">true if the field allows null values, otherwise false.</param>
		/// <param name="size">Maximum character field.</param>
		/// <param name="precision">Optional. Field precision (total number of characters).</param>
		/// <param name="defaultValue">Optional. The value that this field will have by default. The default value is specified in a string, which must be a valid SQL expression.</param>
		/// <param name="defaultConstraint">Optional. The name of the default field value constraint (the restriction on null values for this field, which contains the DEFAULT term). If the name is not specified, the DBMS automatically assigns it.</param>
		public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, DataTypes type, bool nullable = false, int size = -1, int precision = -1, string defaultValue = null, string defaultConstraint = null)
			where TQuery : CreateTableQuery
			where TEnum : Enum
		{
			query.AddFieldCore(query.Database.Naming.GetName(name), type, nullable, size, precision, defaultValue, defaultConstraint);
			return query;
		}

		/// <summary>
		/// Creates and adds a new field to a new data table.
		/// </summary>
		/// <param name="query">The <b>CREATE TABLE</b> builder.</param>
		/// <param name="fieldInfo">Field information.</param>
		public static TQuery AddField<TQuery>(this TQuery query, FieldInfo fieldInfo)
			where TQuery : CreateTableQuery
		{
			if (fieldInfo == null)
				throw new ArgumentNullException(nameof(fieldInfo));

			// Every property of the field information is passed on unchanged; only the name goes
			// through the naming rules.
			query.AddFieldCore(query.Database.Naming.GetName(fieldInfo.Name), fieldInfo.Type, fieldInfo.Nullable, fieldInfo.Size, fieldInfo.Precision, fieldInfo.DefaultValue, fieldInfo.DefaultConstraint);
			return query;
		}

		/// <summary>
		/// Creates and adds new fields to a new data table.
		/// </summary>
		/// <param name="query">The <b>CREATE TABLE</b> builder.</param>
		/// <param name="fieldInfoCollection">Field information collection.</param>
		public static TQuery AddFields<TQuery>(this TQuery query, IEnumerable<FieldInfo> fieldInfoCollection)
			where TQuery : CreateTableQuery
		{
			// A null collection throws, while an empty collection adds nothing.
			if (fieldInfoCollection == null)
				throw new ArgumentNullException(nameof(fieldInfoCollection));

			// Each element goes through the single-field overload, so a null element throws an
			// ArgumentNullException.
			foreach (var fieldInfo in fieldInfoCollection)
				AddField(query, fieldInfo);
			
			return query;
		}

		/// <summary>
		/// Sets the primary key for the data table.
		/// </summary>
		/// <param name="query">The <b>CREATE TABLE</b> builder.</param>
		/// <param name="pkName">The name of the defined constraint-primary key. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		/// <param name="fields">The names of the fields that make up the primary key. The order in which the fields will appear in the primary key definition depends on the order of the field names defined in this parameter. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		public static TQuery SetPrimaryKey<TQuery>(this TQuery query, string pkName, params string[] fields)
			where TQuery : CreateTableQuery
		{
			var naming = query.Database.Naming;
			// Both the key name and the field names are converted, and the order of the fields in
			// the key stays as given.
			query.SetPrimaryKeyCore(naming.GetName(pkName), fields.Select(naming.GetName).ToArray());
			return query;
		}

		/// <summary>
		/// Sets the primary key for the data table.
		/// </summary>
		/// <param name="query">The <b>CREATE TABLE</b> builder.</param>
		/// <param name="pkName">The name of the defined constraint-primary key. The enumeration value is in the enumeration that characterizes this table.</param>
		/// <param name="fields">The names of the fields that make up the primary key. The order in which the fields will appear in the primary key definition depends on the order of the field names defined in this parameter. The enumeration value is in the enumeration that characterizes this table.</param>
		public static TQuery SetPrimaryKey<TQuery, TEnum>(this TQuery query, TEnum pkName, params TEnum[] fields)
			where TQuery : CreateTableQuery
			where TEnum : Enum
		{
			var naming = query.Database.Naming;
			// Both the key name and the field names are converted, and the order of the fields in
			// the key stays as given.
			query.SetPrimaryKeyCore(naming.GetName(pkName), fields.Select(f => naming.GetName(f)).ToArray());
			return query;
		}
	}
}
