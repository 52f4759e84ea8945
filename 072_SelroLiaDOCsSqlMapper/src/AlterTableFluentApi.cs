using System;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper
{
	/// <summary>
	/// Chained helpers for ALTER TABLE; every field name goes through the database's naming rules
	/// before it reaches the query.
	/// </summary>
	public static class AlterTableFluentApi
	{
		/// <summary>
		/// Creates and adds a new field to the data table.
		/// </summary>
		/// <param name="query">The <b>ALTER TABLE</b> builder.</param>
		/// <param name="name">The name of the field. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		/// <param name="type">DBMS data type.</param>
		/// <param name="nullable">true if the field allows null values, otherwise false.</param>
		/// <param name="size">Optional. Maximum character field.</param>
		/// <param name="precision">Optional. Field precision (total number of characters).</param>
		/// <param name="defaultValue">Optional. The value that this field will have by default. The default value is specified in a string, which must be a valid SQL expression.</param>
		/// <param name="defaultConstraint">Optional. The name of the default field value constraint (the restriction on null values for this field, which contains the DEFAULT term). If the name is not specified, the DBMS automatically assigns it.</param>
		public static TQuery AddField<TQuery>(this TQuery query, string name, DataTypes type, bool nullable = false, int size = -1, int precision = -1, string defaultValue = null, string defaultConstraint = null)
			where TQuery : AlterTableQuery
		{
			// The name is converted with the database naming so that it follows the conventions of
			// the serving DBMS.
			query.AddFieldCore(query.Database.Naming.GetName(name), type, nullable, size, precision, defaultValue, defaultConstraint);
			return query;
		}

		/// <summary>
		/// Creates and adds a new field to the data table.
		/// </summary>
		/// <param name="query">The <b>ALTER TABLE</b> builder.</param>
		/// <param name="name">The name of the field. The enumeration value is in the enumeration that characterizes this table.</param>
		/// <param name="type">DBMS data type.</param>
		/// <param name="nullable">true if the field allows null values, otherwise false.</param>
		/// <param name="size">Optional. Maximum character field.</param>
		/// <param name="precision">Optional. Field precision (total number of characters).</param>
		/// <param name="defaultValue">Optional. The value that this field will have by default. The default value is specified in a string, which must be a valid SQL expression.</param>
		/// <param name="defaultConstraint">Optional. The name of the default field value constraint (the restriction on null values for this field, which contains the DEFAULT term). If the name is not specified, the DBMS automatically assigns it.</param>
		public static TQuery AddField<TQuery, TEnum>(this TQuery query, TEnum name, DataTypes type, bool nullable = false, int size = -1, int precision = -1, string defaultValue = null, string defaultConstraint = null)
			where TQuery : AlterTableQuery
			where TEnum : Enum
		{
			query.AddFieldCore(query.Database.Naming.GetName(name), type, nullable, size, precision, defaultValue, defaultConstraint);
			return query;
		}

		/// <summary>
		/// Creates and adds a new field to the data table.
		/// </summary>
		/// <param name="query">The <b>ALTER TABLE</b> builder.</param>
		/// <param name="fieldInfo">Field information.</param>
		public static TQuery AddField<TQuery>(this TQuery query, FieldInfo fieldInfo)
			where TQuery : AlterTableQuery
		{
			// Checked here because the field information is dereferenced before the core method is
			// called.
			if (fieldInfo == null)
				throw new ArgumentNullException(nameof(fieldInfo));

			// Every property of the field information is passed on unchanged; only the name goes
			// through the naming rules.
			query.AddFieldCore(
				query.Database.Naming.GetName(fieldInfo.Name),
				fieldInfo.Type,
				fieldInfo.Nullable,
				fieldInfo.Size,
				fieldInfo.Precision,
				fieldInfo.DefaultValue,
				fieldInfo.DefaultConstraint);

			return query;
		}

		/// <summary>
		/// Changes the definition of the data table field.
		/// </summary>
		/// <param name="query">The <b>ALTER TABLE</b> builder.</param>
		/// <param name="name">The name of the field. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		/// <param name="type">DBMS data type.</param>
		/// <param name="nullable">true if the field allows null values, otherwise false.</param>
		/// <param name="size">Optional. Maximum character field.</param>
		/// <param name="precision">Optional. Field precision (total number of characters).</param>
		/// <param name="defaultValue">Optional. The value that this field will have by default. The default value is specified in a string, which must be a valid SQL expression.</param>
		/// <param name="defaultConstraint">Optional. The name of the default field value constraint (the restriction on null values for this field, which contains the DEFAULT term). If the name is not specified, the DBMS automatically assigns it.</param>
		public static TQuery AlterField<TQuery>(this TQuery query, string name, DataTypes type, bool nullable = false, int size = -1, int precision = -1, string defaultValue = null, string defaultConstraint = null)
			where TQuery : AlterTableQuery
		{
			query.AlterFieldCore(query.Database.Naming.GetName(name), type, nullable, size, precision, defaultValue, defaultConstraint);
			return query;
		}

		/// <summary>
		/// Changes the definition of the data table field.
		/// </summary>
		/// <param name="query">The <b>ALTER TABLE</b> builder.</param>
		/// <param name="name">The name of the field. The enumeration value is in the enumeration that characterizes this table.</param>
		/// <param name="type">DBMS data type.</param>
		/// <param name="nullable">true if the field allows null values, otherwise false.</param>
		/// <param name="size">Optional. Maximum character field.</param>
		/// <param name="precision">Optional. Field precision (total number of characters).</param>
		/// <param name="defaultValue">Optional. The value that this field will have by default. The default value is specified in a string, which must be a valid SQL expression.</param>
		/// <param name="defaultConstraint">Optional. The name of the default field value constraint (the restriction on null values for this field, which contains the DEFAULT term). If the name is not specified, the DBMS automatically assigns it.</param>
		public static TQuery AlterField<TQuery, TEnum>(this TQuery query, TEnum name, DataTypes type, bool nullable = false, int size = -1, int precision = -1, string defaultValue = null, string defaultConstraint = null)
			where TQuery : AlterTableQuery
			where TEnum : Enum
		{
			query.AlterFieldCore(query.Database.Naming.GetName(name), type, nullable, size, precision, defaultValue, defaultConstraint);
			return query;
		}

		/// <summary>
		/// Changes the definition of the data table field.
		/// </summary>
		public static TQuery AlterField<TQuery>(this TQuery query, FieldInfo fieldInfo)
			where TQuery : AlterTableQuery
		{
			// Checked here because the field information is dereferenced before the core method is
			// called.
			if (fieldInfo == null)
				throw new ArgumentNullException(nameof(fieldInfo));

			query.AlterFieldCore(
				query.Database.Naming.GetName(fieldInfo.Name),
				fieldInfo.Type,
				fieldInfo.Nullable,
				fieldInfo.Size,
				fieldInfo.Precision,
				fieldInfo.DefaultValue,
				fieldInfo.DefaultConstraint);

			return query;
		}

		/// <summary>
		/// Removes a field from the data table.
		/// </summary>
		/// <param name="query">The <b>ALTER TABLE</b> builder.</param>
		/// <param name="name">The name of the field for deletion. String representation. Characters can be added to the name taking into account the naming rules of the serving DBMS: in Oracle - '$', in MSSQL - '_', '#', '@' .</param>
		public static TQuery DropField<TQuery>(this TQuery query, string name)
			where TQuery : AlterTableQuery
		{
			// The name goes through the same naming conversion that was used when the field was
			// added, so the same field is found.
			query.DropFieldCore(query.Database.Naming.GetName(name));
			return query;
		}

		/// <summary>
		/// Removes a field from the data table.
		/// </summary>
		/// <param name="query">The <b>ALTER TABLE</b> builder.</param>
		/// <param name="name">The name of the field for deletion. The enumeration value is in the enumeration that characterizes this table.</param>
		public static TQuery DropField<TQuery, TEnum>(this TQuery query, TEnum name)
			where TQuery : AlterTableQuery
			where TEnum : Enum
		{
			query.DropFieldCore(query.Database.Naming.GetName(name));
			return query;
		}

		/// <summary>
		/// Removes a field from the data table.
		/// </summary>
		public static TQuery DropField<TQuery>(this TQuery query, FieldInfo fieldInfo)
			where TQuery : AlterTableQuery
		{
			// Checked here because the field information is dereferenced before the core method is
			// called.
			if (fieldInfo == null)
				throw new ArgumentNullException(nameof(fieldInfo));

			query.DropFieldCore(query.Database.Naming.GetName(fieldInfo.Name));
			return query;
		}
	}
}
