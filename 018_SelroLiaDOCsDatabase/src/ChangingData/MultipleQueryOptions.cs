/*
 * Collects settings for a multi-row write built on a FieldValuesQueryBuilder. These are a list of
 * field names, an optional self left join with an IS NULL term for checking whether a row exists,
 * fields to match on for updates, and target/data field pairs for updates. Names are formatted
 * when they are added. Internal getters return the live lists and objects, not copies, so later
 * additions show up to any holder of them. MultipleUpdateFields stores one target/data pair.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Functions;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.ChangingData
{
	public class MultipleQueryOptions
	{
		/// <summary>
		/// Stored already formatted through Query.Field; null means no alias.
		/// </summary>
		private string _dataTableAlias;

		public int ValuesCapacity { get; set; } = 4;

		/// <summary>
		/// Formatted with Database.Naming.GetFieldName, unlike the update lists, which go through
		/// Query.Field.
		/// </summary>
		private readonly List<string> _fields = new List<string>();
		private readonly List<string> _updateOnFields = new List<string>();
		private readonly List<MultipleUpdateFields> _updateDataFields = new List<MultipleUpdateFields>();

		/// <summary>
		/// At most one existence join is allowed; it is set once by CreateCheckExistenceJoin
		/// together with its term block.
		/// </summary>
		private Join _checkExistenceJoin;
		private TermBlock _checkExistenceTerm;

		public MultipleQueryOptions(DatabaseGateway database, FieldValuesQueryBuilder query)
		{
			Database = database ?? throw new ArgumentNullException(nameof(database));
			Query = query ?? throw new ArgumentNullException(nameof(query));
		}

		public DatabaseGateway Database { get; }

		public FieldValuesQueryBuilder Query { get; }

		public string DataTableAlias
		{
			get => _dataTableAlias;
			// An empty string is stored as null rather than formatted.
			set => _dataTableAlias = string.IsNullOrEmpty(value) ? null : Query.Field(value);
		}

		/// <summary>
		/// Таблица для вывода вставленных строк
		/// </summary>
		public string OutputTableName { get; set; }
		
		public void AddField(string fieldName)
		{
			// An empty name is rejected with ArgumentNullException too, not only null.
			if (string.IsNullOrEmpty(fieldName))
				throw new ArgumentNullException(nameof(fieldName));
			
			var field = Database.Naming.GetFieldName(fieldName);

			_fields.Add(field);
		}

		public void AddField<TEnum>(TEnum fieldName)
			where TEnum : Enum
		{
			var field = Database.Naming.GetFieldName(fieldName);

			_fields.Add(field);
		}

		internal List<string> GetFields()
		{
			return _fields;
		}

		/// <summary>
		/// Добавляет присоединение таблицы для определения существует ли значение
		/// </summary>
		/// <param name="alias">Кодовый псевдоним присоединяемой таблицы</param>
		/// <param name="joinField">Поле, которое сравнивается с NULL</param>
		public Join AddCheckExistenceJoin(string alias, string joinField)
		{
			if (string.IsNullOrEmpty(joinField))
				throw new ArgumentNullException(nameof(joinField));

			// The IS NULL test goes into the separate term block, and the join is returned so the
			// caller can add its conditions.
			CreateCheckExistenceJoin(alias).AddTerm(alias, joinField, "IS", Database.ValuesManager.NullValueString);

			return _checkExistenceJoin;
		}

		/// <summary>
		/// Добавляет присоединение таблицы для определения существует ли значение
		/// </summary>
		/// <param name="alias">Кодовый псевдоним присоединяемой таблицы</param>
		/// <param name="joinField">Поле, которое сравнивается с NULL</param>
		public Join AddCheckExistenceJoin<TEnum>(string alias, TEnum joinField)
			where TEnum : Enum
		{
			CreateCheckExistenceJoin(alias).AddTerm(alias, joinField, "IS", Database.ValuesManager.NullValueString);

			return _checkExistenceJoin;
		}

		private TermBlock CreateCheckExistenceJoin(string alias)
		{
			if (string.IsNullOrEmpty(alias))
				throw new ArgumentNullException(nameof(alias));

			// A second existence join on the same options throws InvalidOperationException.
			if (_checkExistenceJoin != null)
				throw new InvalidOperationException("Join is already filled");

			// The alias is resolved from the template, then mapped to the platform's form, and the
			// query's own table is joined under it.
			var actualAlias = Query.GetAliasByTemplate(alias);
			var platformAlias = DbSystemObjectsNameFactory.GetPlatformAlias(Database, actualAlias);
			var table = Query.Table(Query.TableName, platformAlias);

			// A left outer join keeps rows with no match, so the joined field is NULL exactly when
			// no match exists.
			_checkExistenceJoin = new Join(table, Query, JoinType.LeftOuter)
				.JoinWithNoLock();

			return _checkExistenceTerm = new TermBlock(Query);
		}

		internal Join GetCheckExistenceJoin()
		{
			return _checkExistenceJoin;
		}

		internal TermBlock GetCheckExistenceTerm()
		{
			return _checkExistenceTerm;
		}

		public void AddUpdateOnField(string fieldName)
		{
			if (string.IsNullOrEmpty(fieldName))
				throw new ArgumentNullException(nameof(fieldName));

			var field = Query.Field(fieldName);

			_updateOnFields.Add(field);
		}

		public void AddUpdateOnField<TEnum>(TEnum fieldName)
			where TEnum : Enum
		{
			var field = Query.Field(fieldName);

			_updateOnFields.Add(field);
		}

		/// <summary>
		/// Pairs the field to update with the data field that supplies its value; the string
		/// overload requires both names to be non-empty.
		/// </summary>
		public void UpdateDataField(string fieldName, string dataFieldName)
		{
			if (string.IsNullOrEmpty(fieldName))
				throw new ArgumentNullException(nameof(fieldName));

			if (string.IsNullOrEmpty(dataFieldName))
				throw new ArgumentNullException(nameof(dataFieldName));

			var field = Query.Field(fieldName);
			var dataField = Query.Field(dataFieldName);

			_updateDataFields.Add(new MultipleUpdateFields(field, dataField));
		}

		public void UpdateDataField<TEnum>(TEnum fieldName, string dataFieldName)
			where TEnum : Enum
		{
			var field = Query.Field(fieldName);
			var dataField = Query.Field(dataFieldName);

			_updateDataFields.Add(new MultipleUpdateFields(field, dataField));
		}

		public void UpdateDataField<TEnum1, TEnum2>(TEnum1 fieldName, TEnum2 dataFieldName)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			var field = Query.Field(fieldName);
			var dataField = Query.Field(dataFieldName);

			_updateDataFields.Add(new MultipleUpdateFields(field, dataField));
		}

		internal List<string> GetUpdateOnFields()
		{
			return _updateOnFields;
		}

		internal List<MultipleUpdateFields> GetUpdateDataFields()
		{
			return _updateDataFields;
		}
	}

	/// <summary>
	/// Immutable pair of already formatted names: the field to set and the data field that supplies
	/// its value.
	/// </summary>
	internal sealed class MultipleUpdateFields
	{
		public readonly string Field;
		public readonly string DataField;

		public MultipleUpdateFields(string field, string dataField)
		{
			Field = field;
			DataField = dataField;
		}
	}
}
