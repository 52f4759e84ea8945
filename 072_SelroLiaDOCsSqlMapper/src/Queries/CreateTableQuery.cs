/*
 * Collects the parts of a CREATE TABLE statement: an optional identity column, ordinary columns
 * and an optional primary key. The internal Core methods turn each part into a provider object
 * through the abstract factories. Provider subclasses write the statement head and then call
 * BuildSqlWithoutLastComma, which emits the collected parts in a fixed order inside parentheses.
 */
using System;
using System.Collections.Generic;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Создание таблицы: столбец-идентификатор, столбцы, первичный ключ. Определения частей пишет
	/// поставщик (<see cref="CreateIdentityField"/>, <see cref="CreateModifyingField"/>,
	/// <see cref="CreateSetPrimaryKey"/>).
	/// </summary>
	public abstract class CreateTableQuery : TableDDLQuery
	{
		protected readonly List<ModifyingField> _fields = new List<ModifyingField>(8);
		protected IdentityField _identityField;
		protected PrimaryKeyField _primaryKey;

		protected CreateTableQuery(Database database, string tableName) : base(database, tableName)
		{
		}

		public override string Description => "CREATE TABLE " + TableName;

		public IReadOnlyList<ModifyingField> Fields => _fields;

		public IdentityField IdentityField => _identityField;

		public PrimaryKeyField PrimaryKey => _primaryKey;

		/// <summary>
		/// Описание таблицы, по которому создан запрос (null - запрос собран по полям).
		/// </summary>
		public TableInfo TableInfo { get; set; }

		protected abstract IdentityField CreateIdentityField(string name, string sequenceName, DataTypes type, long increment, long minValue, long maxValue);

		protected abstract ModifyingField CreateModifyingField(string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint);

		protected abstract PrimaryKeyField CreateSetPrimaryKey(string keyName, string[] fields);

		internal void AddFieldCore(string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint)
		{
			// Columns keep their order of addition, and their names are not checked for
			// duplicates.
			_fields.Add(CreateModifyingField(name, type, nullable, size, precision, defaultValue, defaultConstraint));
		}

		internal void SetIdentityFieldCore(string name, string sequenceName, DataTypes type, long increment, long minValue, long maxValue)
		{
			// Only one identity column is allowed; a second call throws and keeps the first.
			if (_identityField != null)
				throw new InvalidOperationException("Identity field is already set");

			_identityField = CreateIdentityField(name, sequenceName, type, increment, minValue, maxValue);
		}

		internal void SetPrimaryKeyCore(string keyName, string[] fields)
		{
			if (fields == null || fields.Length == 0)
				throw new ArgumentException("Empty primary key fields", nameof(fields));

			// Unlike the identity field, a second call here replaces the earlier key.
			_primaryKey = CreateSetPrimaryKey(keyName, fields);
		}

		/// <summary>
		/// " (идентификатор, столбцы, первичный ключ)" - части через запятую, без запятой в конце.
		/// </summary>
		protected void BuildSqlWithoutLastComma(StringBuilder builder)
		{
			// At least one identity field or column is required. This also guarantees that the
			// primary key's leading comma always follows an earlier part.
			if (_identityField == null && _fields.Count == 0)
				throw new InvalidOperationException("Empty fields");

			builder.Append(" (");
			bool first = true;

			// The identity column always comes first. Example: identity id, columns a and b and a
			// key give " (" + id, then ",\r\n    a", ",\r\n    b", ",\r\n    " + key and finally
			// "\r\n)".
			if (_identityField != null)
			{
				_identityField.BuildSql(builder);
				first = false;
			}

			foreach (var field in _fields)
			{
				if (!first)
					builder.Append(',');
				builder.Append("\r\n    ");
				field.BuildSql(builder);
				first = false;
			}

			if (_primaryKey != null)
			{
				builder.Append(",\r\n    ");
				_primaryKey.BuildSql(builder);
			}

			builder.Append("\r\n)");
		}
	}
}
