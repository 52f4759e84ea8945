/*
 * Reads reference objects column by column from a DbDataReader row. ReferenceLoadInfo keeps an
 * ordered list of field readers. Each reader consumes its columns and advances a shared column
 * index, and a shared addParameter flag tells later readers whether to store values.
 * TableObjectIdField sets that flag, ParameterInfoField reads one parameter value, and
 * LinkObjectIdField reads a link and optionally a whole linked object. ReferenceObjectsCollection
 * indexes the loaded objects by id and by mark guid.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	class ReferenceLoadInfo
	{
		public ComplexHierarchyReferenceGateway ComplexHierarchyGateway { get; set; }
		public bool? ExtendedParametersOnly { get; set; }
		public int ExtendedParametersStartIndex { get; set; }
		public int ExtendedParametersCount { get; set; }

		private readonly List<ReferenceField> _referenceFieldsToLoad = new List<ReferenceField>(20);

		public int LoadedFieldIndex { get; set; } = -1;

		public ReferenceField[] ReferenceFields { get; private set; }

		public bool ExecuteAfterReadObjectData { get; set; } = true;

		public void Add(ReferenceField field)
		{
			_referenceFieldsToLoad.Add(field);
		}

		/// <summary>
		/// The array is built only on the first call, so fields added later never appear in
		/// ReferenceFields; every call resets LoadedFieldIndex to -1.
		/// </summary>
		public void CommitFieldsList()
		{
			if (ReferenceFields == null)
				ReferenceFields = _referenceFieldsToLoad.ToArray();

			LoadedFieldIndex = -1;
		}

		public abstract class ReferenceField
		{
			public abstract bool Process(ReferenceLoadInfo loadInfo, DbDataReader reader, ReferenceDataObject data, bool linked, ref int columnIndex, ref bool addParameter);

			/// <summary>
			/// The base version leaves all arguments untouched and returns false; LinkObjectIdField
			/// overrides it to run its Process and pass the outcome back through result.
			/// </summary>
			public virtual bool ProcessLinkObjectIdField(ReferenceLoadInfo loadInfo, DbDataReader reader, ReferenceDataObject data,
				bool linked, ref int columnIndex, ref bool addParameter, ref bool result)
			{
				return false;
			}
		}

		[DebuggerDisplay("ParameterInfoField: {ParameterInfo}")]
		public class ParameterInfoField : ReferenceField
		{

			public int ParameterId { get; }
			public ParameterInfo ParameterInfo { get; }
			private readonly Func<DbDataReader, int, DynamicData> _readMethod;

			public ParameterInfoField(ParameterInfo parameter, Database.IEncryption encryptor)
			{
        ParameterId = parameter.Key.Id;
        ParameterInfo = parameter;

        bool encryptionSupported = encryptor != null && encryptor.EncryptionSupported;
        // Encrypted parameters are read by their real type only when an encryptor is given and
        // supports encryption; otherwise the declared ParameterType picks the reader.
        _readMethod = (parameter.Encrypted && encryptionSupported) ?
          ParameterTypeInfo.GetReadMethod(parameter.RealParameterType) :
          ParameterTypeInfo.GetReadMethod(parameter.ParameterType);
			}

			public override bool Process(ReferenceLoadInfo loadInfo, DbDataReader reader, ReferenceDataObject data, bool linked,
				ref int columnIndex, ref bool addParameter)
			{
				if (addParameter) 
				{
          DynamicData value = (reader.IsDBNull(columnIndex) ? null : _readMethod(reader, columnIndex));
          data.Parameters.Add(ParametersFactory.Create(ParameterId, value, ParameterInfo.CertificateGuid));
				}

				// The column is consumed even when addParameter is false, which keeps later fields
				// aligned with the row.
				columnIndex++;
				return false;
			}
		}

		public class TableObjectIdField : ReferenceField
		{
			public override bool Process(ReferenceLoadInfo loadInfo, DbDataReader reader, ReferenceDataObject data, bool linked,
				ref int columnIndex, ref bool addParameter)
			{
				// A null object id tells the following fields not to store their values, though
				// they still consume their columns.
				addParameter = !reader.IsDBNull(columnIndex);
				columnIndex++;

				return false;
			}
		}

		public class LinkObjectIdField : ReferenceField
		{
			private readonly int _linkId;
			private readonly ParameterGroup _reference;

			public LinkObjectIdField(ParameterGroup link, ParameterGroup reference)
			{
        _linkId = link.Key.Id;
        _reference = reference;
			}

			public override bool ProcessLinkObjectIdField(ReferenceLoadInfo loadInfo, DbDataReader reader, ReferenceDataObject data,
				bool linked, ref int columnIndex, ref bool addParameter, ref bool result)
			{
				result = Process(loadInfo, reader, data, linked, ref columnIndex, ref addParameter);
				return true;
			}

			public override bool Process(ReferenceLoadInfo loadInfo, DbDataReader reader, ReferenceDataObject data, bool linked,
				ref int columnIndex, ref bool addParameter)
			{
				// On a linked pass this returns true at once and consumes no columns.
				if (linked)
					return true;

				addParameter = !reader.IsDBNull(columnIndex);
				if (addParameter)
				{
		      // Column layout: the link id, then, when there is a reference, the added and deleted
		      // client view ids, the context, and the linked object's system-parameter columns.
		      data.AddLink(_linkId, reader.GetInt32(columnIndex++), false);

        addParameter = (_reference != null);
        // Without a reference only the link id column exists, and the cleared flag stops later
        // fields from storing values.
        if (!addParameter)
          return false;

		      var link = new LinkObject
				  {
					  AddedClientViewId = reader.GetInt32(columnIndex++),
					  DeletedClientViewId = reader.GetInt32(columnIndex++),
				  };

				  if (!reader.IsDBNull(columnIndex))
					  link.Context = (byte[]) reader.GetValue(columnIndex);
				  columnIndex++;

				  // The null state of this column decides whether a linked object is present;
				  // FillDataObject reads its columns starting here.
				  addParameter = !reader.IsDBNull(columnIndex);
				  if (addParameter)
				  {
					  DataObjectReader.FillDataObject(_reference, loadInfo, reader, link, true, ref columnIndex);
					  data.AddLinkedObject(_linkId, link);

            // After the linked object is read, the field at LoadedFieldIndex may take over; if its
            // ProcessLinkObjectIdField returns true, its result is returned, otherwise this method
            // returns false.
            if (loadInfo.LoadedFieldIndex < loadInfo.ReferenceFields.Length)
            {
              bool result = false;
              if (loadInfo.ReferenceFields[loadInfo.LoadedFieldIndex].ProcessLinkObjectIdField(loadInfo, reader, data, false, ref columnIndex, ref addParameter, ref result))
                return result;
            }
				  }
				  else
					  columnIndex += _reference.SystemParameters.Count;
				}
				else
				{
					// These skips match the columns read when a link exists. For example, with 5
					// system parameters and a null link id at column 10, the next field starts at
					// 10 + 4 + 5 = 19. That is the same column reached by reading columns 10 to 13
					// and then skipping 5 from 14.
					if (_reference != null)
						columnIndex += 4 + _reference.SystemParameters.Count;
					else
						columnIndex += 1;
				}
				
				return false;
			}
		}
	}

	class ReferenceObjectPositionInfo
	{
		public int ObjectPk;
		public int ObjectId;
		public int Order;

		public override string ToString()
		{
			return string.Format("PK: {0} Id: {1} Order: {2}", ObjectPk, ObjectId, Order);
		}
	}


	/// <summary>
	/// Коллекция объектов с доступом по идентификатору и уникальному идентификатору пометки.
	/// </summary>
	public sealed class ReferenceObjectsCollection
	{
		/// <summary>
		/// Every added object goes into this list; the two maps index the objects by id and, when
		/// it is set, by guid.
		/// </summary>
		private readonly ReferenceDataObjectCollection _objects;

		private readonly Dictionary<int, ReferenceDataObject> _idMap;

		private readonly Dictionary<Guid, ReferenceDataObject> _guidMap;

		/// <summary>
		/// Создает экземпляр пустой коллекции объектов.
		/// </summary>
		public ReferenceObjectsCollection(int capacity = 4)
		{
			_objects = new ReferenceDataObjectCollection(capacity);
			_idMap = new Dictionary<int, ReferenceDataObject>(capacity);
			_guidMap = new Dictionary<Guid, ReferenceDataObject>(capacity);
		}

		/// <summary>
		/// Получает объект по идентификатору.
		/// </summary>
		public ReferenceDataObject this[int id]
		{
			get { return _idMap[id]; }
		}

		/// <summary>
		/// Получает объект по уникальному идентификатору пометки.
		/// </summary>
		public ReferenceDataObject this[Guid guid]
		{
			get { return _guidMap[guid]; }
		}

		/// <summary>
		/// Количество объектов в коллекции.
		/// </summary>
		public int Count
		{
			// Count comes from the list, so two objects added with the same id are both counted
			// while the id index keeps only the later one.
			get { return _objects.Count; }
		}

    /// <summary>
    /// Links is set from outside and is not maintained by Add.
    /// </summary>
    public List<ComplexHierarchyLinkData.HierarchyLink> Links { get; set; }

		/// <summary>
		/// Проверяет наличие объекта в коллекции по идентификатору.
		/// </summary>
		public bool Contains(int id)
		{
			return _idMap.ContainsKey(id);
		}

		/// <summary>
		/// Проверяет наличие объекта в коллекции по уникальному идентификатору пометки.
		/// </summary>
		public bool Contains(Guid guid)
		{
			return _guidMap.ContainsKey(guid);
		}

		/// <summary>
		/// Получает объект по идентификатору, если объект найден.
		/// </summary>
		public bool TryGet(int id, out ReferenceDataObject dataObject)
		{
			return _idMap.TryGetValue(id, out dataObject);
		}

		/// <summary>
		/// Получает объект по уникальному идентификатору пометки, если объект найден.
		/// </summary>
		public bool TryGet(Guid guid, out ReferenceDataObject dataObject)
		{
			return _guidMap.TryGetValue(guid, out dataObject);
		}

		/// <summary>
		/// Добавляет объект в коллекцию.
		/// </summary>
		public void Add(ReferenceDataObject dataObject)
		{
			if (dataObject == null)
				throw new ArgumentNullException("dataObject");

			_objects.Add(dataObject);

			// Objects with an empty guid can be found only by id.
			if (dataObject.Key.Guid != Guid.Empty)
				_guidMap[dataObject.Key.Guid] = dataObject;

			_idMap[dataObject.Key.Id] = dataObject;
		}

		/// <summary>
		/// Возвращает список идентификаторов.
		/// </summary>
		public IReadOnlyCollection<int> GetIds()
		{
			return _idMap.Keys;
		}

		public Dictionary<int, ReferenceDataObject> GetDataDictionary()
		{
			// The internal dictionary itself is returned, so changes made through it alter the id
			// index but not the object list or the guid index.
			return _idMap;
		}

		/// <summary>
		/// Возвращает список объектов.
		/// </summary>
		public ReferenceDataObjectCollection GetObjects()
		{
			return _objects;
		}

		public override string ToString()
		{
			return string.Format("Count: {0}", Count);
		}
	}
}
