/*
 * Builds ReferenceObject instances from server data, reusing objects already held in the reference
 * cache. The instance Convert returns the given objects untouched. The static CreateObject
 * overloads take either a mapped table row or a ReferenceDataObject. Each overload finds a cached
 * object, or a cached version for non-actual rows, or else creates one from the class id. A
 * TryUpdateObject helper then either stops early (object being edited, or the class cannot be
 * created) or prepares the object. After that the parent is set, the data is copied, the links are
 * reset, the guid cache is updated and AfterLoad validates the result. Null is returned when no
 * instance can be created or AfterLoad reports failure.
 */
using System.Collections.Generic;
using System.Threading;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Objects;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	/// <summary>
	/// Конвертирует данные с сервере в коллекцию проиндексированных объектов объектов <see cref="ReferenceObject"/>
	/// </summary>
	internal class ObjectConverter : ObjectConverter<ReferenceObject>
	{
		public ObjectConverter(ReferenceObject parentObject, LoadSettings loadSettings, CancellationToken token) : base(parentObject, loadSettings, token)
		{
		}

		/// <summary>
		/// The objects are already built during reading, so the data set is ignored and the same
		/// list is returned.
		/// </summary>
		public override List<ReferenceObject> Convert(List<ReferenceObject> objects, DynamicDataSet dataSet) => objects;

		public static ReferenceObject CreateObject(ObjectsMapping table, int row, ObjectReadAction readAction, ReferenceObject parentObject)
		{
			Reference reference = parentObject.Reference;
			ReferenceObject result;
			bool addInCache = false;
			bool hasReloadParameters = false;

			int id = table.GetObjectId(row);
			int classId = table.GetClassId(row);
			// Actual versions, or any row when the cache does not support versions, go through the
			// main object cache; other rows go through the version cache.
			if (table.GetIsActualVersion(row) || !reference.Cache.SupportVersions)
			{
				// Объект не версия
				result = reference.Cache.GetObject(id);
				if (result == null)
				{
					// Объекта нет, создаём новый
					result = reference.CreateInstanceOfReferenceObject(classId);
					if (result == null)
						return null;
					addInCache = true;
				}
				else
				{
					// True means return at once: an object under edit comes back unchanged with
					// the row ignored, or null when the new class cannot be instantiated.
					if (TryUpdateObject(ref result, ref addInCache, ref hasReloadParameters, classId, table, row, reference))
						return result;
				}
			}
			else
			{
				if (TryCreateVersion(out result, ref addInCache, id, classId, table, row, reference))
					return result;
			}
			
			// The parent is set to parentObject only when the row names it; otherwise an existing
			// parent is kept, and the root is used only when there is none.
			if (table.GetParentId(row) == parentObject._baseObject.Id)
			{
				result._baseObject.Parent = parentObject;
			}
			else if (result._baseObject.Parent == null)
			{
				result._baseObject.Parent = reference.Root;
			}
			result._baseObject.UpdateFromObjectRowData(table, row, readAction, true);
			result.ResetLinks();

			// addInCache is true whenever a fresh instance was created, either for a missing
			// object or as a replacement after a class change.
			reference.Cache.UpdateGuidCache(result, addInCache);
			bool isCorrect = result.AfterLoad();
			if (!isCorrect)
				return null;

			table.CheckedRelations?.SetCheckedRelations(row, result);

			// The reload event fires only after AfterLoad succeeds, and only for cached objects
			// that were reused in place.
			if (hasReloadParameters)
			{
				result.RaiseOnReloadParameters();
			}

			return result;
		}

		private static bool TryUpdateObject(ref ReferenceObject result, ref bool addInCache, ref bool hasReloadParameters, int classId, ObjectsMapping table, int row, Reference reference)
		{
			if (result.Changing || result.BaseObject.IsChanged)
			{
				// Объект в режиме редактирования, пропускаем.
				return true;
			}
			
			// On a class change, a new instance of the new class is created. If it has the same
			// CLR type, only Class is swapped. Otherwise the old object is marked not actual,
			// pointing to its replacement, and the replacement is cached.
			if (result.Class != null && result.Class.GetServerId() != classId)
			{
				ReferenceObject createdObj = reference.CreateInstanceOfReferenceObject(classId);
				if (createdObj == null)
				{
					result = null;
					return true;
				}
				if (createdObj.GetType() == result.GetType())
				{
					result.Class = createdObj.Class;
					hasReloadParameters = true;
				}
				else
				{
					result.SetNotActual(createdObj, false);
					result = createdObj;
					addInCache = true;
				}
			}
			else
			{
				hasReloadParameters = true;
			}
			// Both a reused object and a replacement are marked actual again before the row data
			// is applied.
			result.IsNotActual = false;
			return false;
		}

		private static bool TryCreateVersion(out ReferenceObject result, ref bool addInCache, int objectId, int classId, ObjectsMapping table, int row, Reference reference)
		{
			int version = table.GetVersion(row);
			// A cached version is returned as is, without applying the row.
			if (reference.Cache.TryGetVersion(objectId, version, out result))
				return true;

			result = reference.CreateInstanceOfReferenceObject(classId);
			if (result == null)
			{
				result = null;
				// The result is null here, so the caller returns null.
				return true;
			}
			addInCache = true;
			return false;
		}


		/// <summary>
		/// Same flow for a ReferenceDataObject, but without version lookup, checked relations or
		/// the reload-parameters event.
		/// </summary>
		public static ReferenceObject CreateObject(ReferenceDataObject dataObject, ReferenceObject parentObject, LoadSettings loadSettings)
		{
			Reference reference = parentObject.Reference;
			ReferenceObject result;
			bool addInCache = false;

			result = reference.Cache.GetObject(((PrimaryKey)dataObject.Key).Id);
			if (result == null)
			{
				// Объекта нет, создаём новый
				result = reference.CreateInstanceOfReferenceObject(dataObject.ClassId);
				if (result == null)
					return null;

				addInCache = true;
			}
			else 
			{
				if(TryUpdateObject(ref result, ref addInCache, dataObject, reference))
					return result;
			}

			if (dataObject.ParentId == parentObject._baseObject.Id)
			{
				result._baseObject.Parent = parentObject;
			}
			else if (result._baseObject.Parent == null)
			{
				result._baseObject.Parent = reference.Root;
			}
			result._baseObject.UpdateFromReferenceDataObject(dataObject, loadSettings, true, true);
			result.ResetLinks();

			reference.Cache.UpdateGuidCache(result, addInCache);
			bool isCorrect = result.AfterLoad();
			if (!isCorrect)
				return null;

			return result;
		}

		/// <summary>
		/// Unlike the row variant, this one sets no reload flag, since its caller raises no reload
		/// event.
		/// </summary>
		private static bool TryUpdateObject(ref ReferenceObject result, ref bool addInCache, ReferenceDataObject dataObject, Reference reference)
		{
			if (result.Changing || result.BaseObject.IsChanged)
			{
				// Объект в режиме редактирования, пропускаем.
				return true;
			}

			if (result.Class != null && result.Class.GetServerId() != dataObject.ClassId)
			{
				ReferenceObject createdObj = reference.CreateInstanceOfReferenceObject(dataObject.ClassId);
				if (createdObj == null)
				{
					result = null;
					return true;
				}
				if (createdObj.GetType() == result.GetType())
				{
					result.Class = createdObj.Class;
				}
				else
				{
					result.SetNotActual(createdObj, false);
					result = createdObj;
					addInCache = true;
				}
			}

			result.IsNotActual = false;
			return false;
		}
	}
}
