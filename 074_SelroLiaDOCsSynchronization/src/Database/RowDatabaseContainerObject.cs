/*
 * Presents one row of a table mapping's shared DynamicDataTable as a DatabaseContainerObject. The
 * wrapper holds only a row index and the DatabaseTypeInfo. Every value read passes the current
 * index to that type's TableMapping, so ChangeRow makes the same wrapper read another row. Related
 * objects are kept apart from the row data, in lists grouped by relation id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.References.ParameterSyncRules;
using SelroLia.DOCs.Synchronization.ContractDescriptions.Structures;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.SyncData.Database;
using SelroLia.DOCs.SyncData.Model;

namespace SelroLia.DOCs.Synchronization.Database
{
	/// <summary>
	/// Оболочка над объектом - строкой базы данных.
	/// </summary>
	internal sealed class RowDatabaseContainerObject : DatabaseContainerObject
	{
		#region Fields

		/// <summary>
		/// Not readonly, because ChangeRow moves the wrapper to another row. Reads made after that
		/// use the new index.
		/// </summary>
		private Int32 _row;
		private readonly DatabaseTypeInfo _typeInfo;
		/// <summary>
		/// Created on the first set or add. Until then it stays null, which TryGetRelationObjects,
		/// GetRelationObjects and GetRelations all have to allow for.
		/// </summary>
		private Dictionary<String, List<DatabaseObject>> _relations;

		#endregion

		#region Constructors

		public RowDatabaseContainerObject(Int32 row, DatabaseTypeInfo typeInfo)
		{
			_row = row;
			_typeInfo = typeInfo ?? throw new ArgumentNullException(nameof(typeInfo));
		}

		#endregion

		#region Properties

		public override DynamicDataTable DataTable => _typeInfo.Table.DataTable;

		/// <summary>
		/// Информация о таблице базы данных, соответствующей к объекту.
		/// </summary>
		public TableInfo DatabaseTable => _typeInfo.DatabaseTable;

		/// <summary>
		/// Индекс строки, которая соответствует к объекту.
		/// </summary>
		public override Int32 Row => _row;

		/// <summary>
		/// A row wrapper never reports itself as out of date.
		/// </summary>
		public override Boolean IsNotActual => false;

		#endregion

		#region Methods

		public override void ChangeRow(Int32 row)
		{
			_row = row;
		}

		public override Boolean TryGetValue(String columnName, out Object value)
		{
			return _typeInfo.Table.TryGetValue(this.Row, columnName, out value);
		}

		public override Boolean TryGetValue<T>(String columnName, out T value)
		{
			return _typeInfo.Table.TryGetValue(this.Row, columnName, out value);
		}

		public override Object GetValue(String columnName)
		{
			return _typeInfo.Table.GetValue(this.Row, columnName);
		}

		public override T GetValue<T>(String columnName)
		{
			return _typeInfo.Table.GetValue<T>(this.Row, columnName);
		}

		/// <summary>
		/// Replaces any list already stored under the id. A null list is stored as an empty list,
		/// so TryGetRelationObjects then returns true with zero items.
		/// </summary>
		public override void SetRelationObjects(String relationId, List<DatabaseObject> relationObjects)
		{
			if (String.IsNullOrWhiteSpace(relationId))
			{
				throw new ArgumentNullException(nameof(relationId));
			}

			(_relations ?? (_relations = new Dictionary<String, List<DatabaseObject>>()))[relationId] = relationObjects ?? new List<DatabaseObject>();
		}

		public override void AddRelationObject(String relationId, DatabaseObject relationObject)
		{
			// The id is checked before the object, so a blank id throws even when the object is
			// null.
			if (String.IsNullOrWhiteSpace(relationId))
			{
				throw new ArgumentNullException(nameof(relationId));
			}

			if (relationObject == null)
			{
				return;
			}

			var relations = _relations ?? (_relations = new Dictionary<String, List<DatabaseObject>>());

			if (!relations.TryGetValue(relationId, out var relationObjects))
			{
				relations.Add(relationId, relationObjects = new List<DatabaseObject>());
			}

			relationObjects.Add(relationObject);
		}

		public override void AddRelationObjects(String relationId, IReadOnlyCollection<DatabaseObject> relationObjects)
		{
			if (String.IsNullOrWhiteSpace(relationId))
			{
				throw new ArgumentNullException(nameof(relationId));
			}

			// Returns before the dictionary is created, so an empty call leaves no empty entry
			// behind.
			if (relationObjects.IsNullOrEmptyReadOnlyCollection())
			{
				return;
			}

			var relations = _relations ?? (_relations = new Dictionary<String, List<DatabaseObject>>());

			if (!relations.TryGetValue(relationId, out var allRelationObjects))
			{
				relations.Add(relationId, allRelationObjects = new List<DatabaseObject>());
			}

			// Duplicates are not filtered: adding the same object twice gives two entries.
			allRelationObjects.AddRange(relationObjects);
		}

		public override Boolean TryGetRelationObjects(String relationId, out List<DatabaseObject> relationObjects)
		{
			if (_relations == null)
			{
				relationObjects = null;
				return false;
			}

			return _relations.TryGetValue(relationId, out relationObjects);
		}

		/// <summary>
		/// Returns null both when no relation was ever added and when the id is unknown. Otherwise
		/// the stored list itself is returned, so changes made by the caller show up here.
		/// </summary>
		public override List<DatabaseObject> GetRelationObjects(String relationId)
		{
			if (_relations == null || !_relations.TryGetValue(relationId, out var database))
			{
				return null;
			}

			return database;
		}

		/// <summary>
		/// May be null if no relation was set or added.
		/// </summary>
		public override Dictionary<String, List<DatabaseObject>> GetRelations()
		{
			return _relations;
		}

		public override IResourceTypeInfo GetResourceType()
		{
			return _typeInfo;
		}

		public override String ToVisualString()
		{
			var stringBuilder = CacheStringBuilder.GetBuilder();

			// For row 3, the text starts with the table's string form followed by " Row: 3", and
			// the table mapping then appends that row's values.
			stringBuilder.Append(this.DatabaseTable).Append(" Row: ").Append(this.Row);
			_typeInfo.Table.BuildVisualString(stringBuilder, this.Row);

			return CacheStringBuilder.GetString(stringBuilder);
		}

		public override String ToString()
		{
			return $"{this.DatabaseTable} Row: {this.Row} {DataTable.GetDataRowVisualization(this.Row)}";
		}

		#endregion
	}
}
