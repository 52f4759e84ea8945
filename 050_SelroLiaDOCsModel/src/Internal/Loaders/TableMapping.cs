/*
 * Maps the columns of a DynamicDataTable to object fields by column name, once per table, so that
 * rows can be read by index. Names that parse as integers become parameters when positive, and
 * system fields (the negated SystemFields value) when zero or negative. "HasChildren" is a byte
 * column. "SlaveID_n" and "SlaveID_n_v" are a one-way link's id and version columns, and
 * "HasLink_n" holds relation flags. Create builds a mapping only for a non-empty table whose name
 * does not start with "~", and stores the result in the table's tags. The getters return a default
 * value when their column is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Structure;
using SystemObjectType = SelroLia.DOCs.Model.Structure.SystemObjectType;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	/// <summary>
	/// Класс для сопоставления колонок таблицы с объектом
	/// </summary>
	internal sealed class TableMapping
	{
		/// <summary>
		/// Keyed by the negated column number; for example, column "-5" parses to -5 and is stored
		/// under (SystemFields)5.
		/// </summary>
		private readonly Dictionary<SystemFields, DynamicDataColumn> _systemFields;
		/// <summary>
		/// Дополнительные параметры графа
		/// </summary>
		public readonly Dictionary<int, DynamicDataColumn> Parameters;
		/// <summary>
		/// Keyed by the number after "SlaveID_"; each entry holds the id column and, once seen, the
		/// version column.
		/// </summary>
		public readonly Dictionary<int, ToOneLinkMapping> Links;
		/// <summary>
		/// Keyed by the number in two-part "HasLink_n" column names.
		/// </summary>
		public readonly Dictionary<int, BooleanDynamicDataColumn> CheckedRelations;

		public readonly ByteDynamicDataColumn HasChildrenColumn; // Колонка может не быть

		public TableMapping(DynamicDataTable dataTable)
		{
			// These counts are only dictionary capacity hints; the three prefixes do not overlap,
			// so the Parameters capacity cannot go negative.
			Int32 systemFieldsCount = dataTable.Columns.Count(c => c.Name.StartsWith("-"));
			Int32 linksCount = dataTable.Columns.Count(c => c.Name.StartsWith("SlaveID")); // Имя колонки - "SlaveID_ID"
			Int32 relationsCount = dataTable.Columns.Count(c => c.Name.StartsWith("HasLink"));

			_systemFields = new Dictionary<SystemFields, DynamicDataColumn>(systemFieldsCount);
			Links = new Dictionary<int, ToOneLinkMapping>(linksCount);
			CheckedRelations = new Dictionary<int, BooleanDynamicDataColumn>(relationsCount);
			Parameters = new Dictionary<int, DynamicDataColumn>(dataTable.Columns.Count - systemFieldsCount - linksCount - relationsCount);

			foreach (DynamicDataColumn column in dataTable.Columns)
			{
				int parameterIndex;
				// A whole-integer name is a parameter if positive and a system field otherwise.
				// Add throws on a duplicate number.
				if (Int32.TryParse(column.Name, out parameterIndex))
				{
					if (parameterIndex > 0)
						Parameters.Add(parameterIndex, column);
					else
						_systemFields.Add((SystemFields)(-parameterIndex), column);
				}
				else if (column.Name == "HasChildren")
				{
					HasChildrenColumn = (ByteDynamicDataColumn)column;
				}
				else
				{
					// For example, "SlaveID_7" splits into two parts and maps link 7's id column,
					// and "HasLink_3" maps relation 3. A three-part SlaveID name whose last part
					// equals the negated ObjectVersion value sets link 7's version column. Other
					// shapes are skipped.
					string[] split = column.Name.Split('_');
					if (split.Length >= 2 && Int32.TryParse(split[1], out parameterIndex))
					{
						switch (split[0])
						{
							case "SlaveID": // Однонаправленная связь
								{
									int versionField;
									if (split.Length == 2) // SlaveID_ID
									{
										Links.Add(parameterIndex, new ToOneLinkMapping((Int32DynamicDataColumn)column));
									}
									else if (split.Length == 3 && Int32.TryParse(split[2], out versionField) && versionField == -(int)SystemFields.ObjectVersion) // SlaveID_ID_Version
									{
										// The SlaveID_n column must come earlier in column order;
										// otherwise this indexer throws KeyNotFoundException.
										Links[parameterIndex].SetVersionColumn((Int32DynamicDataColumn)column);
									}
								}
								break;

							case "HasLink": // Двунаправленная связь
								if (split.Length == 2)
								{
									CheckedRelations.Add(parameterIndex, (BooleanDynamicDataColumn)column);
								}
								break;
						}
					}
				}
			}
		}

		public static TableMapping Create(DynamicDataTable dataTable)
		{
			TableMapping result = null;
			// An empty table or one named with a leading "~" gets no mapping, but the tag is still
			// written, with null.
			if (dataTable.RowCount > 0 && !dataTable.Name.StartsWith("~"))
			{
				result = new TableMapping(dataTable);
			}
            dataTable.Tags["TableMapping"] = result;
			return result;
		}

		/// <summary>
		/// Each getter reads one system-field column at the given row. A missing column yields 0,
		/// false, Guid.Empty or a default DateTime instead of throwing.
		/// </summary>
		public Int32 GetPK(Int32 row)
		{
			return GetInt32Value(SystemFields.PrimaryKey, row);
		}

		public Int32 GetObjectId(Int32 row)
		{
			return GetInt32Value(SystemFields.ObjectId, row);
		}

		public Int32 GetVersion(Int32 row)
		{
			return GetInt32Value(SystemFields.ObjectVersion, row);
		}

		public Boolean GetIsActualVersion(Int32 row)
		{
			return GetBooleanValue(SystemFields.IsActualVersion, row);
		}

		public Int32 GetClientViewId(Int32 row)
		{
			return GetInt32Value(SystemFields.ClientViewId, row);
		}

		public Guid GetGuid(Int32 row)
		{
			return GetGuidValue(SystemFields.Guid, row);
		}

		public Boolean GetIsDeleted(Int32 row)
		{
			return GetBooleanValue(SystemFields.IsDeleted, row);
		}

		public ReferenceDataObject.States GetState(Int32 row)
		{
			// The state is stored as an integer and cast to the enum, so a missing column yields
			// state 0.
			return (ReferenceDataObject.States)GetInt32Value(SystemFields.State, row);
		}

		public Int32 GetAuthorId(Int32 row)
		{
			return GetInt32Value(SystemFields.AuthorId, row);
		}

		public DateTime GetCreationDate(Int32 row)
		{
			return GetDateTimeValue(SystemFields.CreationDate, row);
		}

		public Int32 GetEditorId(Int32 row)
		{
			return GetInt32Value(SystemFields.EditorId, row);
		}

		public DateTime GetEditDate(Int32 row)
		{
			return GetDateTimeValue(SystemFields.EditDate, row);
		}

		public Int32 GetClassId(Int32 row)
		{
			return GetInt32Value(SystemFields.ClassID, row);
		}

		public Int32 GetMasterId(Int32 row)
		{
			return GetInt32Value(SystemFields.MasterID, row);
		}

		public Int32 GetParentId(Int32 row)
		{
			return GetInt32Value(SystemFields.ParentId, row);
		}
        
		public SystemObjectType GetSystemObject(Int32 row)
		{
			return (SystemObjectType)GetInt32Value(SystemFields.SystemObject, row);
		}

		public Boolean GetIsFirstUse(Int32 row)
		{
			return GetBooleanValue(SystemFields.s_FirstUse, row);
		}

		public Int32 GetOrder(Int32 row)
		{
			return GetInt32Value(SystemFields.Order, row);
		}

		public Int32 GetSourceVersion(Int32 row)
		{
			return GetInt32Value(SystemFields.s_SourceVersion, row);
		}

		public Int32 GetOwnerId(Int32 row)
		{
			return GetInt32Value(SystemFields.OwnerId, row);
		}

		public int GetStageId(int row)
		{
			return GetInt32Value(SystemFields.StageId, row);
		}

		public Int32 GetNomenclatureObjectId(Int32 row)
		{
			return GetInt32Value(SystemFields.s_NomenclatureObjectID, row);
		}

		public Int32 GetLinkedObjectId(Int32 row)
		{
			return GetInt32Value(SystemFields.s_LinkedObjectID, row);
		}

		public Int32 GetLinkedObjectClassId(Int32 row)
		{
			return GetInt32Value(SystemFields.s_LinkedObjectClassID, row);
		}

		public Int32 GetProductStructureID(Int32 row)
		{
			Int32DynamicDataColumn productStructureIDColumn = GetColumn<Int32DynamicDataColumn>(SystemFields.s_ProductStructureID);
			// Unlike the other Int32 getters, this one yields -1 rather than 0 when the column is
			// missing.
			return productStructureIDColumn == null ? -1 : productStructureIDColumn.GetValue(row);
		}

		public Int32 GetInsertedStructureID(Int32 row)
		{
			return GetInt32Value(SystemFields.s_InsertedStructureID, row);
		}

		public Int32? GetOriginalLinkId(Int32 row)
		{
			return GetNullableInt32Value(SystemFields.OriginalLinkId, row);
		}
		
		private TColumn GetColumn<TColumn>(SystemFields field)
			where TColumn : DynamicDataColumn
		{
			DynamicDataColumn column;
			if (!_systemFields.TryGetValue(field, out column))
				return null;

			// The cast throws InvalidCastException if the column exists with another type, for
			// example when a Boolean getter meets an Int32 column.
			return (TColumn)column;
		}

		private Boolean GetBooleanValue(SystemFields field, Int32 row)
		{
			BooleanDynamicDataColumn column = GetColumn<BooleanDynamicDataColumn>(field);
			return column == null ? false : column.GetValue(row);
		}

		private Int32 GetInt32Value(SystemFields field, Int32 row)
		{
			Int32DynamicDataColumn column = GetColumn<Int32DynamicDataColumn>(field);
			return column == null ? 0 : column.GetValue(row);
		}

		private Int32? GetNullableInt32Value(SystemFields field, Int32 row)
		{
			NullableInt32DynamicDataColumn column = GetColumn<NullableInt32DynamicDataColumn>(field);
			return column?.GetValue(row);
		}
        
		private Guid GetGuidValue(SystemFields field, Int32 row)
		{
			GuidDynamicDataColumn column = GetColumn<GuidDynamicDataColumn>(field);
			return column == null ? Guid.Empty : column.GetValue(row);
		}

		private DateTime GetDateTimeValue(SystemFields field, Int32 row)
		{
			DateTimeDynamicDataColumn column = GetColumn<DateTimeDynamicDataColumn>(field);
			return column == null ? new DateTime() : column.GetValue(row);
		}

		/// <summary>
		/// Returns the stored byte widened to int, or 0 when the table has no HasChildren column.
		/// </summary>
		public int GetHasChildren(int row)
		{
			if (HasChildrenColumn == null)
				return 0;

			return HasChildrenColumn.GetValue(row);
		}
		
		/// <summary>
		/// Returns 0 for a link number that has no SlaveID column; otherwise it reads the row from
		/// the link's id column.
		/// </summary>
		public Int32 GetLinkedObjectId(Int32 row, Int32 linkId)
		{
			ToOneLinkMapping link;
			if (!Links.TryGetValue(linkId, out link)) // Не запрашивали такую колонку при создании вьюхи
				return 0;

			return link.GetObjectId(row);
		}

		public Int32 GetLinkedObjectVersion(Int32 row, Int32 linkId)
		{
			ToOneLinkMapping link;
			if (!Links.TryGetValue(linkId, out link)) // Не запрашивали такую колонку при создании вьюхи
				return 0;

			return link.GetVersion(row);
		}
		
		/// <summary>
		/// Pairs a link's object-id column with an optional version column that SetVersionColumn
		/// adds later; until then GetVersion returns 0.
		/// </summary>
		internal sealed class ToOneLinkMapping
		{
			private readonly Int32DynamicDataColumn _objectIdColumn;
			private Int32DynamicDataColumn _versionColumn;

			public ToOneLinkMapping(Int32DynamicDataColumn objectIdColumn)
			{
				_objectIdColumn = objectIdColumn;
			}

			public void SetVersionColumn(Int32DynamicDataColumn versionColumn)
			{
				_versionColumn = versionColumn;
			}

			public Int32 GetObjectId(Int32 row)
			{
				return _objectIdColumn.GetValue(row);
			}

			public Int32 GetVersion(Int32 row)
			{
				return _versionColumn == null ? 0 : _versionColumn.GetValue(row);
			}
		}
	}
}
