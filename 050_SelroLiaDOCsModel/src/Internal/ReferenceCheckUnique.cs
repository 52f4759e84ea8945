using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal
{
	/// <summary>
	/// Класс обрабатывает результат проверки проверки уникальности объектов на сервере
	/// </summary>
	internal static class ReferenceCheckUnique
	{
		/// <summary>
		/// Проверка уникальности наборов объектов с предварительной загрузкой с сервера.
		/// Проверяет наборы объектов в рамках одного наследуемого справочника. В случае не уникальности генерирует исключение
		/// </summary>
		/// <param name="objects">Коллекция объектов которые будут проверяться</param>
		public static void CheckUnique(ICollection<ReferenceObject> objects)
		{
			Dictionary<Guid, CheckUniqueCache> checkUniqueCache;

			// Cancellation is not possible here, and the server is called only when at least one
			// record produced check data.
			ThrowIfHasErrors(CheckUniqueCore(objects, force: false, out checkUniqueCache), checkUniqueCache);
		}

		/// <summary>
		/// Асинхронная проверка уникальности наборов объектов с предварительной загрузкой с сервера.
		/// Проверяет наборы объектов в рамках одного наследуемого справочника. В случае не уникальности генерирует исключение
		/// </summary>
		/// <param name="objects">Коллекция объектов которые будут проверяться</param>
		/// <param name="token">Токен отмены задачи</param>
		public static async ValueTask CheckUniqueAsync(ICollection<ReferenceObject> objects, CancellationToken token)
		{
			var (checkErrorList, checkUniqueCache) = await CheckUniqueCoreAsync(objects, force: false, token).ConfigureAwait(false);

			ThrowIfHasErrors(checkErrorList, checkUniqueCache);
		}

		private static void ThrowIfHasErrors(List<UniqueIndexCheckError> checkErrorList, Dictionary<Guid, CheckUniqueCache> checkUniqueCache)
		{
			if (checkErrorList.IsNullOrEmpty())
				return;

			var exceptions = new List<Exception>(checkErrorList.Count);
			foreach (var checkError in checkErrorList)
			{
				var sourceKey = checkError.SourceKey.Guid;

				// Every error must map back to a checked record through its source Guid. The cache
				// holds only records that produced check data, so an error for any other record
				// throws.
				if (!checkUniqueCache.TryGetValue(sourceKey, out var cache))
				{
					// для данного кэша так и не получилось перейти к оригинальной версии объекта
					throw new InvalidOperationException(String.Format(Strings.Messages.ReferenceObjectNotFound, sourceKey));
				}

				// Only the check result is built here, without throwing and without loading the
				// existing record. The exception itself is raised below once all errors are
				// collected.
				var checkResult = cache.Owner._baseObject.HandleResultForCheckUnique(
					checkError, throwOnNotUnique: false, cache.UniqueIndex, getParentObject: null);
				var exception = new ObjectNotUniqueException(cache.Owner, checkResult, cache.ParentObject);

				exceptions.Add(exception);
			}

			// A single clash is thrown as is, so callers can catch ObjectNotUniqueException
			// directly. Two or more clashes are wrapped together, for example three clashes become
			// one AggregateException holding three exceptions.
			if (exceptions.Count == 1)
				throw exceptions[0];

			throw new AggregateException(exceptions);
		}

		/// <summary>
		/// проверка на уникальность с предварительной загрузкой объектов с сервера
		/// </summary>
		public static List<UniqueObjectCheckResult> IsUniqueObjects(ICollection<ReferenceObject> objects, bool reload)
		{
			if (objects.IsNullOrEmpty())
				return new List<UniqueObjectCheckResult>();

			// The first record's catalogue supplies the connection for every server call. The
			// whole batch must share one connection.
			var reference = objects.First().Reference;
			var firstReferenceId = reference.Id;

			// The short path applies when all records belong to one catalogue (a single record
			// always does). Records spread across catalogues go through the cache path, which
			// groups the lookups by catalogue.
			if (objects.Count == 1 || !objects.Any(ro => ro.Reference.Id != firstReferenceId))
			{
				return IsUnique(reference, objects, reload);
			}

			var checkErrorList = CheckUniqueCore(objects, force: false, out var checkUniqueCache);

			return ProcessServerErrors(reference.Connection, checkErrorList, checkUniqueCache, reload);
		}

		/// <summary>
		/// проверка на уникальность с предварительной загрузкой объектов с сервера
		/// </summary>
		public static async ValueTask<List<UniqueObjectCheckResult>> IsUniqueObjectsAsync(ICollection<ReferenceObject> objects, bool reload, CancellationToken token)
		{
			if (objects.IsNullOrEmpty())
				return new List<UniqueObjectCheckResult>();

			var reference = objects.First().Reference;
			var firstReferenceId = reference.Id;

			if (objects.Count == 1 || !objects.Any(ro => ro.Reference.Id != firstReferenceId))
			{
				var result = await IsUniqueAsync(reference, objects, reload, token).ConfigureAwait(false);

				return result;
			}

			var (checkErrorList, checkUniqueCache) = await CheckUniqueCoreAsync(objects, force: false, token).ConfigureAwait(false);

			return await ProcessServerErrorsAsync(reference.Connection, checkErrorList, checkUniqueCache, reload, token).ConfigureAwait(false);
		}

		#region IsUnique

		/// <summary>
		/// Проверить набор объектов на уникальность
		/// </summary>
		/// <param name="reference">Справочник к которому относятся проверяемые объекты</param>
		/// <param name="objects">Коллекция объектов которые будут проверяться</param>
		/// <param name="reload">параметр отвечает за необходимость перезагрузки объектов, которые пришли с сервера</param>
		/// <returns>Если коллекция объектов не проходит по уникальности, то метод вернёт объекты, которые раннее присутствавали в DOCs.</returns>
		public static List<UniqueObjectCheckResult> IsUnique(Reference reference, ICollection<ReferenceObject> objects, bool reload)
		{
			if (objects.IsNullOrEmpty())
				return new List<UniqueObjectCheckResult>();

			var dataObjects = FillDataObjects(reference, objects);
			// No changing record means no round trip to the server.
			if (dataObjects.Count == 0)
				return new List<UniqueObjectCheckResult>();

			var checkErrorList = reference.Connection.Server.CheckUniqueObjects(dataObjects);

			return ProcessServerErrors(checkErrorList, reference, objects, reload);
		}

		/// <summary>
		/// Асинхронная проверка набора объектов на уникальность
		/// </summary>
		/// <param name="reference">Справочник к которому относятся проверяемые объекты</param>
		/// <param name="objects">Коллекция объектов которые будут проверяться</param>
		/// <param name="reload">параметр отвечает за необходимость перезагрузки объектов, которые пришли с сервера</param>
		/// <param name="token">Токен отмены задачи</param>
		/// <returns>Если коллекция объектов не проходит по уникальности, то метод вернёт объекты, которые раннее присутствавали в DOCs.</returns>
		public static async ValueTask<List<UniqueObjectCheckResult>> IsUniqueAsync(Reference reference, ICollection<ReferenceObject> objects, bool reload, CancellationToken token)
		{
			if (objects.IsNullOrEmpty())
				return new List<UniqueObjectCheckResult>();

			var dataObjects = FillDataObjects(reference, objects);
			if (dataObjects.Count == 0)
				return new List<UniqueObjectCheckResult>();

			// The token covers both the server check and the loading of the clashing records.
			var checkErrorList = await reference.Connection.Server.CheckUniqueObjectsAsync(dataObjects, token).ConfigureAwait(false);
			var checkResult = await ProcessServerErrorsAsync(checkErrorList, reference, objects, reload, token).ConfigureAwait(false);

			return checkResult;
		}

		private static ReferenceDataObjectCollection FillDataObjects(Reference reference, ICollection<ReferenceObject> objects)
		{
			var dataObjects = new ReferenceDataObjectCollection(objects.Count);

			foreach (var obj in objects)
			{
				// Every record must belong to the given catalogue, checked by Id. A single
				// stranger aborts the whole check before anything is sent.
				if (reference.Id != obj.Reference.Id)
					throw new InvalidOperationException(String.Format(Strings.Messages.NotReferenceObjectException, obj, reference));

				// Only records that are being changed are sent. If no record is changing, the
				// server is not called at all and the result is empty.
				if (!obj.Changing)
					continue;

				var data = obj._baseObject.GetDataForCheckUnique(
							force: false, out _, out _, out _);
				if (data != null)
					dataObjects.Add(data);
			}

			return dataObjects;
		}

		private static List<UniqueObjectCheckResult> ProcessServerErrors(List<UniqueIndexCheckError> checkErrorList, Reference reference, ICollection<ReferenceObject> objects, bool reload)
		{
			if (checkErrorList.Count == 0)
				return new List<UniqueObjectCheckResult>();

			var connection = reference.Connection;

			var ids = GetExistingObjectIds(checkErrorList, reference);
			List<ReferenceObject> existingObjects;
			// The finds run under fresh configuration settings for this connection and are held
			// only for the using block. This keeps the catalogue's own view settings from hiding
			// the clashing records.
			using (reference.ChangeAndHoldConfigurationSettings(new ConfigurationSettings(connection)))
			{
				existingObjects = reload ?
					reference.Find(ids, ignoreLinks: false) :
					reference.Find(ids);
			}

			// Client views added by the clashes are loaded after the records. Each is loaded once,
			// even when several errors name the same view.
			LoadClientViews(connection, checkErrorList);

			return FillServerErrors(checkErrorList, objects, existingObjects);
		}

		private static async ValueTask<List<UniqueObjectCheckResult>> ProcessServerErrorsAsync(List<UniqueIndexCheckError> checkErrorList, Reference reference, ICollection<ReferenceObject> objects, bool reload, CancellationToken token)
		{
			if (checkErrorList.Count == 0)
				return new List<UniqueObjectCheckResult>();

			var connection = reference.Connection;

			var ids = GetExistingObjectIds(checkErrorList, reference);

			List<ReferenceObject> existingObjects;
			using (reference.ChangeAndHoldConfigurationSettings(new ConfigurationSettings(connection)))
			{
				existingObjects = reload ?
					await reference.FindAsync(ids, ignoreLinks: false, token).ConfigureAwait(false) :
					await reference.FindAsync(ids, token: token).ConfigureAwait(false);
			}

			await LoadClientViewsAsync(connection, checkErrorList, token).ConfigureAwait(false);

			return FillServerErrors(checkErrorList, objects, existingObjects);
		}

		#region Вспомогательные методы IsUnique

		private static void LoadClientViews(ServerConnection connection, List<UniqueIndexCheckError> checkErrorList)
		{
			var ids = new HashSet<int>();
			foreach (var checkError in checkErrorList)
			{
				// Only positive view ids are loaded, and the set removes duplicates, so each view
				// is requested once.
				if (checkError.AddedClientViewId > 0)
					ids.Add(checkError.AddedClientViewId);
			}

			if (ids.Count > 0)
				connection.Data.LoadClientViews(ids);
		}

		private static async ValueTask LoadClientViewsAsync(ServerConnection connection, List<UniqueIndexCheckError> checkErrorList, CancellationToken token)
		{
			var ids = new HashSet<int>();
			foreach (var checkError in checkErrorList)
			{
				if (checkError.AddedClientViewId > 0)
					ids.Add(checkError.AddedClientViewId);
			}

			if (ids.Count > 0)
				await connection.Data.LoadClientViewsAsync(ids, token).ConfigureAwait(false);
		}

		private static List<int> GetExistingObjectIds(List<UniqueIndexCheckError> checkErrorList, Reference reference)
		{
			var ids = new List<int>(checkErrorList.Count);
			foreach (var checkError in checkErrorList)
			{
				if (NoNeedToSearchExistingObject(reference, checkError))
					continue;

				// Ids follow the error order and may repeat when several errors point at the same
				// record.
				ids.Add(checkError.ObjectId);
			}

			return ids;
		}

		private static List<UniqueObjectCheckResult> FillServerErrors(List<UniqueIndexCheckError> checkErrorList, ICollection<ReferenceObject> objects, List<ReferenceObject> existingObjects)
		{
			var result = new List<UniqueObjectCheckResult>(checkErrorList.Count);
			var existingObjectsMap = new Dictionary<int, ReferenceObject>(existingObjects.Count);

			foreach (var obj in existingObjects)
			{
				// Keyed by Id. If the find returns duplicates, the last one wins.
				existingObjectsMap[obj.Id] = obj;
			}

			var checkObjectsMap = new Dictionary<Guid, ReferenceObject>(objects.Count);

			foreach (var obj in objects)
			{
				// A duplicate Guid in the input keeps the last record, so the error is reported
				// against that one.
				checkObjectsMap[obj.Guid] = obj;
			}

			foreach (var checkError in checkErrorList)
			{
				// The checked record can be missing, in which case the result's checked object is
				// null.
				checkObjectsMap.TryGetValue(checkError.SourceKey.Guid, out var checkObject);
				// For a clash inside the batch, the other record is not yet saved, so it is not
				// among the loaded ones and is taken from the batch by its Guid instead. The
				// result's existing object stays null when neither lookup finds it.
				if (!existingObjectsMap.TryGetValue(checkError.ObjectId, out var existingObject) && checkError.IsExistingInBatch)
				{
					checkObjectsMap.TryGetValue(checkError.ObjectGuid, out existingObject);
				}
				var checkResult = new UniqueObjectCheckResult(checkObject,
					existingObject, checkError.IsExistingInBatch,
					checkError.Deleted, checkError.AddedClientViewId, checkError.IndexId);
				result.Add(checkResult);
			}

			return result;
		}

		#endregion Вспомогательные методы IsUnique

		private static ReferenceDataObjectCollection PrepareCheckUnique(ICollection<ReferenceObject> objects, bool force, out Dictionary<Guid, CheckUniqueCache> checkUniqueCache)
		{
			// Null or empty input gives both a null collection and a null cache. Callers must not
			// dereference either one when no data is returned.
			if (objects.IsNullOrEmpty())
			{
				checkUniqueCache = null;
				return null;
			}

			var dataObjects = new ReferenceDataObjectCollection(objects.Count);
			checkUniqueCache = new Dictionary<Guid, CheckUniqueCache>(objects.Count);

			foreach (var obj in objects)
			{
				var data = obj._baseObject.GetDataForCheckUnique(
					force, out _, out var uniqueIndex, out var getCacheParentObject);
				if (data != null)
				{
					dataObjects.Add(data);
					// The parent object is resolved now, while the record is in hand, so that
					// errors can name it later. The cache is keyed by record Guid, so a duplicate
					// Guid keeps only the last record.
					checkUniqueCache[obj.Guid] = new CheckUniqueCache(obj, uniqueIndex, getCacheParentObject?.Invoke());
				}
			}

			// Returning null instead of an empty collection tells the callers to skip the server
			// round trip.
			if (dataObjects.Count == 0)
				return null;

			return dataObjects;
		}

		private static List<UniqueIndexCheckError> CheckUniqueCore(ICollection<ReferenceObject> objects, bool force, out Dictionary<Guid, CheckUniqueCache> checkUniqueCache)
		{
			var dataObjects = PrepareCheckUnique(objects, force, out checkUniqueCache);

			if (dataObjects is null)
				return null;

			return objects.First().Reference.Connection.Server.CheckUniqueObjects(dataObjects);
		}

		private static async ValueTask<(List<UniqueIndexCheckError>, Dictionary<Guid, CheckUniqueCache>)> CheckUniqueCoreAsync(ICollection<ReferenceObject> objects, bool force, CancellationToken token)
		{
			var dataObjects = PrepareCheckUnique(objects, force, out var checkUniqueCache);

			if (dataObjects is null)
				return default;

			return (await objects.First().Reference.Connection.Server.CheckUniqueObjectsAsync(dataObjects, token).ConfigureAwait(false), checkUniqueCache);
		}

		private static List<UniqueObjectCheckResult> ProcessServerErrors(ServerConnection connection, List<UniqueIndexCheckError> checkErrorList, Dictionary<Guid, CheckUniqueCache> checkUniqueCache, bool reload)
		{
			if (checkErrorList.IsNullOrEmpty())
				return new List<UniqueObjectCheckResult>();

			Dictionary<Reference, List<int>> existingReferences = GetExistingReferences(checkErrorList, checkUniqueCache);

			// The capacity is the total number of ids across catalogues, for example 2 ids in one
			// catalogue plus 3 in another gives 5.
			var existingObjectsMap = new Dictionary<Guid, ReferenceObject>(existingReferences.Sum(r => r.Value.Count));

			foreach (var referenceObjects in existingReferences)
			{
				var reference = referenceObjects.Key;
				var ids = referenceObjects.Value;
				var existingObjects = reload ?
					reference.Find(ids, ignoreLinks: false) :
					reference.Find(ids);

				foreach (var obj in existingObjects)
				{
					// Records from all catalogues share one map keyed by Guid. A later catalogue
					// overwrites an earlier entry with the same Guid.
					existingObjectsMap[obj.Guid] = obj;
				}
			}

			LoadClientViews(connection, checkErrorList);

			return FillServerErrors(checkErrorList, checkUniqueCache, existingObjectsMap);
		}

		private static async ValueTask<List<UniqueObjectCheckResult>> ProcessServerErrorsAsync(ServerConnection connection, List<UniqueIndexCheckError> checkErrorList, Dictionary<Guid, CheckUniqueCache> checkUniqueCache, bool reload, CancellationToken token)
		{
			if (checkErrorList.IsNullOrEmpty())
				return new List<UniqueObjectCheckResult>();

			var existingReferences = GetExistingReferences(checkErrorList, checkUniqueCache);

			var existingObjectsMap = new Dictionary<Guid, ReferenceObject>(existingReferences.Sum(r => r.Value.Count));

			foreach (var referenceObjects in existingReferences)
			{
				var reference = referenceObjects.Key;
				var ids = referenceObjects.Value;
				var existingObjects = reload ?
					await reference.FindAsync(ids, ignoreLinks: false, token).ConfigureAwait(false) :
					await reference.FindAsync(ids, token: token).ConfigureAwait(false);

				foreach (var obj in existingObjects)
				{
					existingObjectsMap[obj.Guid] = obj;
				}
			}

			await LoadClientViewsAsync(connection, checkErrorList, token).ConfigureAwait(false);

			return FillServerErrors(checkErrorList, checkUniqueCache, existingObjectsMap);
		}

		#region Вспомогательные методы IsUnique

		private static Dictionary<Reference, List<int>> GetExistingReferences(List<UniqueIndexCheckError> checkErrorList, Dictionary<Guid, CheckUniqueCache> checkUniqueCache)
		{
			var existingReferences = new Dictionary<Reference, List<int>>();

			foreach (var checkError in checkErrorList)
			{
				var sourceKey = checkError.SourceKey.Guid;

				if (!checkUniqueCache.TryGetValue(sourceKey, out var cache))
				{
					// для данного кэша так и не получилось перейти к оригинальной версии объекта
					throw new InvalidOperationException(String.Format(Strings.Messages.ReferenceObjectNotFound, sourceKey));
				}

				var checkReference = cache.Owner.Reference;

				if (NoNeedToSearchExistingObject(checkReference, checkError))
					continue;

				if (!existingReferences.TryGetValue(checkReference, out var ids))
				{
					// The list starts at the full error count so that adding ids never has to grow
					// it. One catalogue can hold every id.
					ids = new List<int>(checkErrorList.Count);
					existingReferences.Add(checkReference, ids);
				}

				ids.Add(checkError.ObjectId);
			}

			return existingReferences;
		}

		private static List<UniqueObjectCheckResult> FillServerErrors(List<UniqueIndexCheckError> checkErrorList, Dictionary<Guid, CheckUniqueCache> checkUniqueCache, Dictionary<Guid, ReferenceObject> existingObjectsMap)
		{
			var result = new List<UniqueObjectCheckResult>(checkErrorList.Count);

			foreach (var checkError in checkErrorList)
			{
				var checkObject = checkUniqueCache.TryGetValue(checkError.SourceKey.Guid, out var cache) ? cache.Owner : null;
				// Existing records are keyed by Guid here, unlike the single-catalogue path, which
				// keys them by Id. A clash inside the batch falls back to the batch record whose
				// Guid the server reported.
				if (!existingObjectsMap.TryGetValue(checkError.ObjectGuid, out var existingObject) && checkError.IsExistingInBatch &&
					checkUniqueCache.TryGetValue(checkError.ObjectGuid, out cache))
				{
					existingObject = cache.Owner;
				}

				var checkResult = new UniqueObjectCheckResult(
					checkObject, existingObject, checkError.IsExistingInBatch,
					checkError.Deleted, checkError.AddedClientViewId, checkError.IndexId);

				result.Add(checkResult);
			}

			return result;
		}

		#endregion Вспомогательные методы IsUnique
		#endregion IsUnique

		private static bool NoNeedToSearchExistingObject(Reference reference, UniqueIndexCheckError checkError)
		{
			// Nothing is loaded when the clash has no saved record (Id zero or below). A deleted
			// clash is also skipped when the catalogue does not load deleted records, because the
			// lookup could not return it anyway.
			return checkError.Deleted && !reference.LoadSettings.LoadDeleted ||
				checkError.ObjectId <= 0;
		}

		#region CanCreateUniqueObject

		/// <summary>
		/// проверяет, что объект с заданными характеристиками можно создать
		/// </summary>
		/// <param name="reference">справочник объекта, который будет создаваться</param>
		/// <param name="classObject">Класс создаваемого объекта</param>
		/// <param name="values">Мапинг системный параметр-значение</param>
		public static bool CanCreateUniqueObject(Reference reference, ClassObject classObject, IDictionary<Guid, object> values)
		{
			var checkResult = GetUniqueObjectId(reference, classObject, values);
			// A result whose Id is zero or below has no saved record behind it, so it does not
			// block creation.
			return checkResult is null || checkResult.ObjectId <= 0;
		}

		/// <summary>
		/// асинхронно проверяет, что объект с заданными характеристиками можно создать
		/// </summary>
		/// <param name="reference">справочник объекта, который будет создаваться</param>
		/// <param name="classObject">Класс создаваемого объекта</param>
		/// <param name="values">Мапинг системный параметр-значение</param>
		public static async ValueTask<bool> CanCreateUniqueObjectAsync(Reference reference, ClassObject classObject, IDictionary<Guid, object> values, CancellationToken token)
		{
			var checkResult = await GetUniqueObjectIdAsync(reference, classObject, values, token).ConfigureAwait(false);
			return checkResult is null || checkResult.ObjectId <= 0;
		}

		/// <summary>
		/// проверяет, что объект с заданными характеристиками можно создать
		/// </summary>
		/// <param name="reference">справочник объекта, который будет создаваться</param>
		/// <param name="classObject">Класс создаваемого объекта</param>
		/// <param name="values">Мапинг системный параметр-значение</param>
		/// <param name="existingObject">ранее созданный объект с характеристиками которого совпадает заданный набор значений.
		/// Если этот объект является уникальным, параметром возвращается null</param>
		public static bool CanCreateUniqueObject(Reference reference, ClassObject classObject, IDictionary<Guid, object> values, out ReferenceObject existingObject)
		{
			var checkResult = GetUniqueObjectId(reference, classObject, values);
			// Unlike the other overloads, any non-null result counts as "cannot create", even one
			// without a saved record. In that case the existing object comes back null.
			if (checkResult is not null)
			{
				existingObject = FindExistingObject(reference, checkResult);
				return false;
			}

			existingObject = null;
			return true;
		}

		/// <summary>
		/// асинхронно проверяет, что объект с заданными характеристиками можно создать
		/// </summary>
		/// <param name="reference">справочник объекта, который будет создаваться</param>
		/// <param name="classObject">Класс создаваемого объекта</param>
		/// <param name="values">Мапинг системный параметр-значение</param>
		/// <param name="token">Токен отмены задачи</param>
		public static async ValueTask<(bool, ReferenceObject)> CanCreateUniqueObjectWithExistingObjectAsync(Reference reference, ClassObject classObject, IDictionary<Guid, object> values, CancellationToken token)
		{
			var checkResult = await GetUniqueObjectIdAsync(reference, classObject, values, token).ConfigureAwait(false);
			if (checkResult is not null)
			{
				var existingObject = await FindExistingObjectAsync(reference, checkResult, token).ConfigureAwait(false);
				return (false, existingObject);
			}

			return (true, null);
		}

		/// <summary>
		/// проверяет, что объект с заданными характеристиками можно создать
		/// </summary>
		/// <param name="reference">справочник объекта, который будет создаваться</param>
		/// <param name="classObject">Класс создаваемого объекта</param>
		/// <param name="values">Мапинг системный параметр-значение</param>
		/// <param name="checkResult">результат проверки для объекта, который не проходит проверку на уникальность.
		/// Если этот объект является уникальным, параметром возвращается null</param>
		public static bool CanCreateUniqueObject(Reference reference, ClassObject classObject, IDictionary<Guid, object> values, out UniqueIndexCheckResult checkResult)
		{
			checkResult = GetUniqueObjectId(reference, classObject, values);
			return checkResult is null || checkResult.ObjectId <= 0;
		}

		/// <summary>
		/// асинхронно проверяет, что объект с заданными характеристиками можно создать
		/// </summary>
		/// <param name="reference">справочник объекта, который будет создаваться</param>
		/// <param name="classObject">Класс создаваемого объекта</param>
		/// <param name="values">Мапинг системный параметр-значение</param>
		/// <param name="token">Токен отмены задачи</param>
		public static async ValueTask<(bool, UniqueIndexCheckResult)> CanCreateUniqueObjectWithResultAsync(Reference reference, ClassObject classObject, IDictionary<Guid, object> values, CancellationToken token)
		{
			UniqueIndexCheckResult checkResult = await GetUniqueObjectIdAsync(reference, classObject, values, token).ConfigureAwait(false);
			return (checkResult is null || checkResult.ObjectId <= 0, checkResult);
		}

		/// <summary>
		/// проверяет, что набор объектов с заданными характеристиками можно создать. Вне транзакции.
		/// </summary>
		/// <param name="reference">справочник объектов, которые будут создаваться</param>
		/// <param name="parameters">коллекция параметров проверки. Содержит данные (класс, мапинг значений) для создаваемых объектов</param>
		public static bool CanCreateUniqueObjects(Reference reference, ICollection<UniqueObjectCheckParameters> parameters)
		{
			if (TryGetDataForCheckUnique(reference, parameters, out var dataObjects))
				return true;

			var checkErrorList = reference.Connection.Server.CheckUniqueObjects(dataObjects);

			return HandleResultForCheckUnique(reference, parameters, checkErrorList);
		}

		/// <summary>
		/// асинхронно проверяет, что набор объектов с заданными характеристиками можно создать. Вне транзакции.
		/// </summary>
		/// <param name="reference">справочник объектов, которые будут создаваться</param>
		/// <param name="parameters">коллекция параметров проверки. Содержит данные (класс, мапинг значений) для создаваемых объектов</param>
		/// <param name="token">Токен отмены задачи</param>
		public static async ValueTask<bool> CanCreateUniqueObjectsAsync(Reference reference, ICollection<UniqueObjectCheckParameters> parameters, CancellationToken token)
		{
			if (TryGetDataForCheckUnique(reference, parameters, out var dataObjects))
				return true;

			var checkErrorList = await reference.Connection.Server.CheckUniqueObjectsAsync(dataObjects, token).ConfigureAwait(false);

			return HandleResultForCheckUnique(reference, parameters, checkErrorList);
		}

		#region Вспомогательные методы CanCreateUniqueObject

		/// <summary>
		/// Возвращает объект с заданными характеристиками.
		/// </summary>
		/// <param name="checkResult">результат проверки параметров объекта на уникальность</param>
		public static ReferenceObject FindExistingObject(Reference reference, UniqueIndexCheckResult checkResult)
		{
			// A deleted record is returned only when the catalogue loads deleted records. An Id of
			// zero or below never leads to a lookup. The find passes true, as in a forced reload.
			if (!checkResult.IsObjectDeleted || reference.LoadSettings.LoadDeleted)
			{
				if (checkResult.ObjectId > 0)
					return reference.Find(checkResult.ObjectId, true);
			}

			return null;
		}

		/// <summary>
		/// Асинхронно возвращает объект с заданными характеристиками.
		/// </summary>
		/// <param name="checkResult">результат проверки параметров объекта на уникальность</param>
		public static async Task<ReferenceObject> FindExistingObjectAsync(Reference reference, UniqueIndexCheckResult checkResult, CancellationToken token)
		{
			if (!checkResult.IsObjectDeleted || reference.LoadSettings.LoadDeleted)
			{
				if (checkResult.ObjectId > 0)
					return await reference.FindAsync(checkResult.ObjectId, true, token).ConfigureAwait(false);
			}

			return null;
		}

		/// <summary>
		/// Возвращает результат проверки параметров объекта на уникальность.
		/// </summary>
		/// <param name="classObject">Класс проверяемого объекта</param>
		/// <param name="values">Мапинг системный параметр-значение</param>
		/// <returns>null, если проверка не требуется или исключение</returns>
		private static UniqueIndexCheckResult GetUniqueObjectId(Reference reference, ClassObject classObject, IDictionary<Guid, object> values)
		{
			if (classObject is null)
				throw new ArgumentNullException(nameof(classObject));
			// The null checks run before the unique index check, so null arguments throw even for
			// classes without an index.
			if (values is null)
				throw new ArgumentNullException(nameof(values));

			var dataObject = GetDataForCheckUnique(reference, classObject, values);
			if (dataObject is null)
				return null;

			// The server returns null when there is no clash. That null passes through as
			// "unique".
			var checkError = reference.Connection.Server.CheckUnique(dataObject);
			return HandleResultForCheckUnique(reference, classObject, checkError);
		}

		/// <summary>
		/// Возвращает результата проверки параметров объекта на уникальность.
		/// </summary>
		/// <param name="classObject">Класс проверяемого объекта</param>
		/// <param name="values">Мапинг системный параметр-значение</param>
		/// <param name="token">Токен отмены задачи</param>
		/// <returns>null, если проверка не требуется или результат проверки уникальности</returns>
		private static async Task<UniqueIndexCheckResult> GetUniqueObjectIdAsync(Reference reference, ClassObject classObject, IDictionary<Guid, object> values, CancellationToken token)
		{
			if (classObject is null)
				throw new ArgumentNullException(nameof(classObject));
			if (values is null)
				throw new ArgumentNullException(nameof(values));

			var dataObject = GetDataForCheckUnique(reference, classObject, values);
			if (dataObject is null)
				return null;

			var checkError = await reference.Connection.Server.CheckUniqueAsync(dataObject, token).ConfigureAwait(false);

			return HandleResultForCheckUnique(reference, classObject, checkError);
		}

		/// <summary>
		/// Возвращает структуры данных для проверки объекта на уникальность.
		/// </summary>
		/// <param name="classObject">Класс проверяемого объекта</param>
		/// <param name="values">Мапинг системный параметр-значение</param>
		private static ReferenceDataObject GetDataForCheckUnique(Reference reference, ClassObject classObject, IDictionary<Guid, object> values)
		{
			// Without a unique index, or with an empty one, no check is needed, and callers treat
			// null as "can create".
			if (classObject.UniqueIndex is null || classObject.UniqueIndex.Parameters.Count == 0)
				return null;

			var checkObject = new ReferenceDataObject
			{
				ClassId = classObject.GetServerId(),
				GroupId = reference.Id,
			};

			foreach (var parameter in classObject.UniqueIndex.Parameters)
			{
				switch (parameter.Info.SystemType)
				{
					case SystemParameterType.Parent:
						// The parent may be given as a record or as its Id, and it is stored as an
						// int. A missing parent key leaves ParentId unset.
						if (values.TryGetValue(parameter.Info.Guid, out object parentId))
						{
							if (parentId is ReferenceObject parentObject)
								parentId = parentObject.Id;
							checkObject.ParentId = Convert.ToInt32(parentId);
						}
						break;
					case SystemParameterType.Author:
						// The author is always the current connection user, whatever the values
						// contain.
						checkObject.AuthorId = reference.Connection.ClientView.UserId;
						break;
					case SystemParameterType.RevisionName:
						if (values.TryGetValue(parameter.Info.Guid, out object revisionName))
							checkObject.RevisionName = revisionName?.ToString() ?? classObject.FirstRevisionName;
						else
							checkObject.RevisionName = classObject.FirstRevisionName;
						break;
					case SystemParameterType.DesignContextId:
						if (values.TryGetValue(parameter.Info.Guid, out object designContextId))
							checkObject.DesignContextId = (int)designContextId;
						else
							checkObject.DesignContextId = 0;
						break;
					case SystemParameterType.NotSystem:
						// A missing value takes the parameter's default. Null passes only if the
						// parameter is nullable, otherwise an ArgumentException names the
						// parameter.
						if (!values.TryGetValue(parameter.Info.Guid, out object value))
							value = parameter.Info.DefaultValue;

						if (value is null && !parameter.Info.Nullable)
							throw new ArgumentException(string.Format(Strings.Messages.ParameterDoesNotSupportNull, parameter.Info), nameof(values));

						// Values are converted to the parameter's language type so the server
						// compares like with like. For example, a long 5 for an int parameter
						// becomes the int 5. A failed conversion throws.
						if (value is not null && value.GetType() != parameter.Info.Type.LanguageType)
							value = Convert.ChangeType(value, parameter.Info.Type.LanguageType);

						var dataParameter = new Parameter { ParameterId = parameter.Info.Id, Value = value };
						checkObject.Parameters.Add(dataParameter);
						break;
				}
			}

			return checkObject;
		}

		private static bool TryGetDataForCheckUnique(Reference reference, ICollection<UniqueObjectCheckParameters> parameters, out ReferenceDataObjectCollection dataObjects)
		{
			if (parameters.IsNullOrEmpty())
			{
				dataObjects = null;
				return true;
			}

			dataObjects = new ReferenceDataObjectCollection(parameters.Count);
			foreach (var parameter in parameters)
			{
				var dataObject = GetDataForCheckUnique(reference, parameter.Class, parameter.Values);
				if (dataObject is not null)
				{
					// A fresh Guid is the only link between a server error and its parameter set.
					// It is written back into the parameter, so the same parameters must be passed
					// to the result handler. Parameter sets without a unique index get no Guid and
					// can never be matched.
					parameter.ObjectGuid = Guid.NewGuid();
					dataObject.Key = new GuidKey(parameter.ObjectGuid);
					dataObjects.Add(dataObject);
				}
			}

			// The result is inverted: true means there is nothing to send, so the caller can
			// report "can create" without asking the server. For null or empty input, dataObjects
			// stays null and must not be used.
			return dataObjects.Count == 0;
		}

		/// <summary>
		/// Обрабатывает результат проверки параметров объекта на уникальность.
		/// </summary>
		/// <param name="reference">Справочник, в котором создаётся проверяемый объект</param>
		/// <param name="classObject">Класс проверяемого объекта</param>
		/// <param name="checkError">Результат проверки параметров объекта на уникальность</param>
		private static UniqueIndexCheckResult HandleResultForCheckUnique(Reference reference, ClassObject classObject, UniqueIndexCheckError checkError)
		{
			if (checkError is null)
				return null;

			return new UniqueIndexCheckResult(classObject.UniqueIndex, reference, checkError.ObjectId, checkError.Deleted, checkError.AddedClientViewId);
		}

		/// <summary>
		/// Обрабатывает результаты проверок наборов объектов на уникальность.
		/// Если проверка найдёт не уникальные объекты, информация о них будет записана в параметры.
		/// </summary>
		/// <param name="reference">Справочник, в котором создаются проверяемые объекты</param>
		/// <param name="parameters">Параметры проверки объектов на уникальность</param>
		/// <param name="checkErrorList">Результат проверки параметров объектов на уникальность</param>
		/// <returns>true - если объекты уникальны, иначе false</returns>
		private static bool HandleResultForCheckUnique(Reference reference, ICollection<UniqueObjectCheckParameters> parameters, List<UniqueIndexCheckError> checkErrorList)
		{
			// An empty error list means every parameter set is unique. Otherwise matching
			// parameters get their catalogue and result filled in, and the whole set reports
			// false.
			if (checkErrorList.Count == 0)
				return true;

			foreach (var checkError in checkErrorList)
			{
				// находим параметры создаваемого объекта, которого мы проверили
				var parameter = parameters.First(p => p.ObjectGuid == checkError.SourceKey.Guid);

				parameter.Reference = reference;
				parameter.CheckResult = HandleResultForCheckUnique(reference, parameter.Class, checkError);
			}

			return false;
		}

		#endregion Вспомогательные методы CanCreateUniqueObject

		#endregion CanCreateUniqueObject
	}
}
