using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// Writes the imported objects of one reference. An object is identified by its key
	/// (<see cref="GetObjectKey"/>, the object's Guid unless a subclass names another key): objects
	/// whose key already exists in the database are updated, the others are added. Subclasses for
	/// special references (files, users, instances...) adjust the objects before saving
	/// (<see cref="BeforeSaveObject"/>) and finish them after saving (<see cref="ObjectCompleteAsync"/>).
	/// </summary>
	public class ImportObjectAction
	{
		// Columns of the existing-objects query, in this order; the key parameter column (if any)
		// and the version columns follow.
		private const int _objectIdIndex = 0;
		private const int _objectGuidIndex = 2;
		private const int _classIdIndex = 4;
		private const int _defaultParameterIndex = 5;

		public ImportObjectAction(ImportContext context, ReferenceGateway referenceGateway, ImportGateway importGateway)
		{
			Context = context ?? throw new ArgumentNullException(nameof(context));
			ReferenceGateway = referenceGateway ?? throw new ArgumentNullException(nameof(referenceGateway));
			ImportGateway = importGateway ?? throw new ArgumentNullException(nameof(importGateway));
		}

		protected ImportContext Context { get; }

		protected ReferenceGateway ReferenceGateway { get; }

		protected ImportGateway ImportGateway { get; }

		/// <summary>
		/// True when the objects carry parameters that refer to other imported objects, so the
		/// ids in them are replaced after all objects are written.
		/// </summary>
		public virtual bool ContainsLinkedParameters => false;

		/// <summary>
		/// The parameter whose value is the object's key; null when the key is the object's Guid.
		/// </summary>
		public virtual ParameterInfo KeyParameterInfo => null;

		/// <summary>
		/// The parameter that holds the file storage of the object; null for references without files.
		/// </summary>
		public virtual ParameterInfo FileServerParameterInfo => null;

		/// <summary>
		/// True when the class of the imported objects is not mapped to the target class on import.
		/// </summary>
		protected virtual bool IgnoreClass => false;

		/// <summary>
		/// The key under which the object is looked up among the existing objects.
		/// </summary>
		public virtual object GetObjectKey(ReferenceDataObject obj) => obj.Key.Guid;

		/// <summary>
		/// Finds the database record of an imported object; true when the object exists in the database.
		/// </summary>
		internal bool TryGetExistingObject(ReferenceDataObject obj, Dictionary<object, ReferenceDataObjectDbInfo> existingDbObjects,
			out object key, out ReferenceDataObjectDbInfo dbInfo)
		{
			key = GetObjectKey(obj);
			return existingDbObjects.TryGetValue(key, out dbInfo) && dbInfo.DatabaseId > 0;
		}

		/// <summary>
		/// Reads the database records of the imported objects into <paramref name="existingDbObjects"/>
		/// (filled beforehand with one entry per imported object). True when any object exists.
		/// </summary>
		internal bool ReadExistingDBObjectsInfo(List<ReferenceDataObject> importedObjects, Dictionary<object, ReferenceDataObjectDbInfo> existingDbObjects)
		{
			if (importedObjects.Count == 0)
				return false;

			ParameterGroup group = ReferenceGateway.Group;
			ParameterInfo defaultParameter = group.DefaultParameterId > 0 ? group.Parameters?.Find(group.DefaultParameterId) : null;
			bool found = false;

			using (new DatabaseSession(ReferenceGateway.Database))
			{
				// Segments keep the list of keys in one term inside the statement limit.
				foreach (var segment in importedObjects.SplitBySegments(ReferenceGateway.Database.Features.MaxRowsPerInsert))
				{
					SelectQueryBuilder query = BuildExistingDBObjectsInfoQuery(segment, defaultParameter);
					using (DbDataReader reader = query.ExecuteReader())
					{
						int defaultParameterIndex = defaultParameter != null ? _defaultParameterIndex : -1;
						while (reader.Read())
							found |= ReadExistingDBObjectsInfoQueryData(reader, defaultParameterIndex, existingDbObjects);
					}
				}
			}

			return found;
		}

		/// <summary>
		/// The query of the existing records: object id (the Id column the record writer fills), creation date, Guid, modification date,
		/// class and default parameter, then the key parameter and the version columns.
		/// </summary>
		protected virtual SelectQueryBuilder BuildExistingDBObjectsInfoQuery(IReadOnlyList<ReferenceDataObject> importedObjects, ParameterInfo defaultParameter)
		{
			ParameterGroup group = ReferenceGateway.Group;
			string alias = AliasBuilder.BuildForGroup(group);

			SelectQueryBuilder query = SelectQueryBuilder.Create(group, alias, ReferenceGateway.Database).WithNoLock()
				.AddField(alias, SystemFields.Id)
				.AddField(alias, SystemFields.CreationDate)
				.AddField(alias, SystemFields.ObjectGuid)
				.AddField(alias, SystemFields.EditDate)
				.AddField(alias, SystemFields.ClassId)
				.AddFieldIf(defaultParameter != null, alias, defaultParameter?.FieldName);

			if (KeyParameterInfo != null && KeyParameterInfo.FieldName != defaultParameter?.FieldName)
				query.AddField(alias, KeyParameterInfo.FieldName);

			query
				.AddField(alias, SystemFields.Version)
				.AddField(alias, SystemFields.ClientViewId);

			if (FileServerParameterInfo != null)
				query.AddField(alias, FileServerParameterInfo.FieldName);

			AddCheckExistTerm(query, importedObjects);
			return query;
		}

		/// <summary>
		/// Limits the existing-objects query to the keys of the imported objects (their Guids).
		/// </summary>
		protected virtual void AddCheckExistTerm(SelectQueryBuilder query, IReadOnlyList<ReferenceDataObject> objects)
		{
			query.Where.AddOneOfTerm(AliasBuilder.BuildForGroup(ReferenceGateway.Group), SystemFields.ObjectGuid, objects.Select(obj => obj.Key.Guid).ToList());
		}

		/// <summary>
		/// Reads one row of the existing-objects query into the entry of its imported object; false
		/// when the row belongs to no imported object.
		/// </summary>
		protected virtual bool ReadExistingDBObjectsInfoQueryData(DbDataReader reader, int defaultParameterIndex, Dictionary<object, ReferenceDataObjectDbInfo> existingDbObjects)
		{
			object key;
			if (KeyParameterInfo == null)
			{
				key = reader.GetGuid(_objectGuidIndex);
			}
			else
			{
				int keyIndex = reader.GetFieldIndex(KeyParameterInfo.FieldName);
				if (keyIndex < 0 || reader.IsDBNull(keyIndex))
					return false;

				// String keys are compared in lower case, as GetObjectKey gives them.
				object value = reader.GetValue(keyIndex);
				key = value is string text ? text.ToLower() : value;
			}

			if (!existingDbObjects.TryGetValue(key, out ReferenceDataObjectDbInfo objectDb))
				return false;

			ReadObjectMainData(reader, defaultParameterIndex, objectDb);
			return true;
		}

		/// <summary>
		/// Reads the id, the name (default parameter) and, where the query has them, the version and
		/// the client view of a record.
		/// </summary>
		protected void ReadObjectMainData(DbDataReader reader, int defaultParameterIndex, ReferenceDataObjectDbInfo objectDb)
		{
			objectDb.DatabaseId = reader.GetInt32(_objectIdIndex);

			if (defaultParameterIndex >= 0 && defaultParameterIndex < reader.FieldCount && !reader.IsDBNull(defaultParameterIndex))
				objectDb.NameInDB = reader.GetValue(defaultParameterIndex).ToString();

			int versionIndex = reader.GetFieldIndex(SystemFields.Version);
			if (versionIndex >= 0 && !reader.IsDBNull(versionIndex))
				objectDb.Version = Convert.ToInt32(reader.GetValue(versionIndex));

			int clientViewIndex = reader.GetFieldIndex(SystemFields.ClientViewId);
			if (clientViewIndex >= 0 && !reader.IsDBNull(clientViewIndex))
				objectDb.ClientViewId = Convert.ToInt32(reader.GetValue(clientViewIndex));

			int fileStorageIndex = FileServerParameterInfo != null ? reader.GetFieldIndex(FileServerParameterInfo.FieldName) : -1;
			if (fileStorageIndex >= 0 && !reader.IsDBNull(fileStorageIndex))
				objectDb.FileStorage = Convert.ToInt32(reader.GetValue(fileStorageIndex));
		}

		/// <summary>
		/// Takes a new object into the list of objects to add; false when the object is not added.
		/// </summary>
		internal virtual bool TryAddNewTempObject(List<TempImportObject> newObjects, TempImportObject tempObject)
		{
			newObjects.Add(tempObject);
			return true;
		}

		/// <summary>
		/// Writes the objects: existing ones are updated (or only mapped to their records when
		/// <paramref name="skipUpdateExistingObjects"/> is set), new ones are added. Every written
		/// object is registered in the context under its new id.
		/// </summary>
		internal virtual async ValueTask ImportObjectsAsync(
			List<TempImportObject> tempObjects,
			bool skipUpdateExistingObjects,
			Dictionary<object, ReferenceDataObjectDbInfo> existingDbObjects,
			Dictionary<object, FailedObjectDescription> failedObjects,
			ReferenceDataCache dataCache)
		{
			var newObjects = new List<TempImportObject>(tempObjects.Count);
			var updatedObjects = new List<TempImportObject>(tempObjects.Count);

			foreach (TempImportObject tempObject in tempObjects)
			{
				if (tempObject.Skip)
					continue;

				if (tempObject.ExistingDatabaseId <= 0)
				{
					TryAddNewTempObject(newObjects, tempObject);
					continue;
				}

				if (skipUpdateExistingObjects)
				{
					// The existing record stays as it is; links to the object resolve to it.
					ReferenceDataObject obj = tempObject.DataObject;
					obj.ReplaceImportedFirstStage(Context, true, IgnoreClass);
					obj.Key.Id = tempObject.ExistingDatabaseId;
					Context.RegisterImportedObject(obj.Key, obj.GroupId, ImportedObjectType.Object, false, tempObject.ExistingDatabaseId);
					continue;
				}

				updatedObjects.Add(tempObject);
			}

			if (newObjects.Count > 0)
			{
				var collection = new ReferenceDataObjectCollection(newObjects.Count);
				foreach (TempImportObject tempObject in newObjects)
				{
					ReferenceDataObject obj = tempObject.DataObject;
					obj.ReplaceImportedFirstStage(Context, true, IgnoreClass);
					BeforeSaveObject(obj, false);
					collection.Add(obj);
				}

				ReferenceGateway.AddRecords(collection, Context, dataCache);

				foreach (ReferenceDataObject obj in collection)
				{
					Context.RegisterImportedObject(obj.Key, obj.GroupId, ImportedObjectType.Object, false);
					await ObjectCompleteAsync(obj, false).ConfigureAwait(false);
				}
			}

			if (updatedObjects.Count > 0)
			{
				var collection = new ReferenceDataObjectCollection(updatedObjects.Count);
				foreach (TempImportObject tempObject in updatedObjects)
				{
					ReferenceDataObject obj = tempObject.DataObject;
					obj.ReplaceImportedFirstStage(Context, true, IgnoreClass);
					obj.Key.Id = tempObject.ExistingDatabaseId;
					BeforeSaveObject(obj, true);
					collection.Add(obj);
				}

				ReferenceGateway.UpdateRecords(collection, ImportGateway.AutoUnlock, Context, dataCache);

				for (int i = 0; i < collection.Count; i++)
				{
					ReferenceDataObject obj = collection[i];
					Context.RegisterImportedObject(obj.Key, obj.GroupId, ImportedObjectType.Object, true, updatedObjects[i].ExistingDatabaseId);
					await ObjectCompleteAsync(obj, true).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Called before the object is written; <paramref name="update"/> is true when an existing
		/// record is updated.
		/// </summary>
		protected virtual void BeforeSaveObject(ReferenceDataObject obj, bool update)
		{
		}

		/// <summary>
		/// Called after the object is written, when its id and version are known.
		/// </summary>
		protected virtual ValueTask ObjectCompleteAsync(ReferenceDataObject obj, bool update) => default;
	}
}
