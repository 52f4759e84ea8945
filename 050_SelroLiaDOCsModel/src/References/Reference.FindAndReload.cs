#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Common;

using Strings = SelroLia.DOCs.Resources.Strings;
using Filter = SelroLia.DOCs.Model.Search.Filter;
using LogicalOperator = SelroLia.DOCs.Model.Search.LogicalOperator;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Class, of which objects are being loaded from DOCs server.
	/// </summary>
	public partial class Reference : IComparable<Reference>
	{
		/// <summary>
		/// Finds reference objects using <paramref name="filter"/>.
		/// </summary>
		/// <param name="anyReferenceLink">Navigation definition.</param>
		/// <param name="slaveObject">Navigation start point.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="formulaContext">Formula call context.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the operation.</param>
		/// <returns>Found reference objects.</returns>
		public async ValueTask<List<ReferenceObject>> FindAsync(
			ParameterGroup anyReferenceLink, ReferenceObject slaveObject,
			Filter? filter = null, MacroContext? formulaContext = null, CancellationToken token = default)
		{
			// The arguments are validated before the server filter is built, so a bad link fails
			// without any server-side work.
			ValidateFind(anyReferenceLink, slaveObject);

			LoadSettingsFilter serverFilter = await CreateServerFilterAsync(filter, formulaContext, token)
				.ConfigureAwait(false);

			var loader = new Internal.Loaders.AnyReferenceLinkMasterObjectsLoader(
				this, anyReferenceLink, slaveObject, serverFilter);

			// Passing maxCount -1 with offset 0 loads every master object reachable through the
			// link in a single request.
			await loader.LoadNextAsync(LoadSettings, count: -1, offset: 0, token)
				.ConfigureAwait(false);

			return loader.GetObjects(true);
		}

		/// <summary>
		/// Finds a specific number of objects based on the passed parameters.
		/// </summary>
		/// <param name="parameter">Parameter to search by.</param>
		/// <param name="op">Comparison operator.</param>
		/// <param name="value">Value for comparison.</param>
		/// <param name="maxCount">The maximum number of objects to load.</param>
		/// <param name="loadSettings">Load settings. If not specified, ParameterGroup.LoadSettings will be used.</param>
		/// <returns>A list of objects found by search parameters.</returns>
		public List<ReferenceObject> FindWithMaxCount(
			ParameterInfo parameter, ComparisonOperator op, object? value, int maxCount,
			LoadSettings? loadSettings = null)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			// Only one-to-one parameters are accepted, because the filter term is built against
			// this reference's own parameter group.
			if (!ParameterGroup.OneToOneParameters.Contains(parameter))
				throw new InvalidOperationException();

			// The filter is disposed when the method returns. This is after the synchronous Find
			// has finished, so the filter is still alive while it is in use.
			using var filter = new Filter(ParameterGroup);
			filter.Terms.AddTerm(parameter, op, value);
			
			return Find(filter, maxCount, parent: null, loadSettings: loadSettings);
		}

		/// <summary>
		/// Finds a specific number of objects based on the passed parameters and returns
		/// those objects, which were loaded from server.
		/// </summary>
		/// <param name="parameter">Parameter to search by.</param>
		/// <param name="op">Comparison operator.</param>
		/// <param name="value">Value for comparison.</param>
		/// <param name="maxCount">The maximum number of objects to load.</param>
		/// <param name="loadSettings">Load settings. If not specified, ParameterGroup.LoadSettings will be used.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the operation.</param>
		/// <returns>A list of objects found by search parameters.</returns>
		public async ValueTask<List<ReferenceObject>> FindWithMaxCountAsync(
			ParameterInfo parameter, ComparisonOperator op, object? value, int maxCount,
			LoadSettings? loadSettings = null, CancellationToken token = default)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));

			if (!ParameterGroup.OneToOneParameters.Contains(parameter))
				throw new InvalidOperationException();

			// The filter is disposed only after the search has completed.
			using var filter = new Filter(ParameterGroup);
			filter.Terms.AddTerm(parameter, op, value);
			
			return await FindAsync(filter, maxCount, parent: null, loadSettings: loadSettings, token: token).ConfigureAwait(false);
		}

		/// <summary>
		/// Finds a specific number of objects for the equality operator based on the passed parameters.
		/// </summary>
		/// <param name="parameter">Parameter to search by.</param>
		/// <param name="value">Value for comparison.</param>
		/// <param name="maxCount">The maximum number of objects to load.</param>
		/// <returns>A list of objects found by search parameters.</returns>
		public List<ReferenceObject> FindWithMaxCount(ParameterInfo parameter, object? value, int maxCount) =>
			FindWithMaxCount(parameter, ComparisonOperator.Equal, value, maxCount);

		/// <summary>
		/// Finds a specific number of objects for the equality operator based on the passed parameters and returns
		/// those objects, which were loaded from server.
		/// </summary>
		/// <param name="parameter">Parameter to search by.</param>
		/// <param name="value">Value for comparison.</param>
		/// <param name="maxCount">The maximum number of objects to load.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the operation.</param>
		/// <returns>A list of objects found by search parameters.</returns>
		public ValueTask<List<ReferenceObject>> FindWithMaxCountAsync(ParameterInfo parameter, object? value, int maxCount,
			CancellationToken token = default) =>
				FindWithMaxCountAsync(parameter, ComparisonOperator.Equal, value, maxCount, token: token);

		/// <summary>
		/// Finds one object based on the passed parameters.
		/// </summary>
		/// <param name="parameter">Parameter to search by.</param>
		/// <param name="op">Comparison operator.</param>
		/// <param name="value">Value for comparison.</param>
		/// <returns>Found object. Otherwise, null.</returns>
		public ReferenceObject? FindOne(ParameterInfo parameter, ComparisonOperator op, object? value) =>
			FindWithMaxCount(parameter, op, value, 1).FirstOrDefault();

		/// <summary>
		/// Based on the passed parameters, finds the only object and returns it
		/// in case it was loaded from the server.
		/// </summary>
		/// <param name="parameter">Parameter to search by.</param>
		/// <param name="op">Comparison operator.</param>
		/// <param name="value">Value for comparison.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the operation.</param>
		/// <returns>Found object. Otherwise, null.</returns>
		public async ValueTask<ReferenceObject?> FindOneAsync(
			ParameterInfo parameter, ComparisonOperator op, object? value, CancellationToken token = default) =>
			(await FindWithMaxCountAsync(parameter, op, value, 1, token: token).ConfigureAwait(false)).FirstOrDefault();

		/// <summary>
		/// Finds one object for the equality operator based on the passed parameters.
		/// </summary>
		/// <param name="parameter">Parameter to search by.</param>
		/// <param name="value">Value for comparison.</param>
		/// <returns>Found object. Otherwise, null.</returns>
		public ReferenceObject? FindOne(ParameterInfo parameter, object? value) =>
			FindWithMaxCount(parameter, ComparisonOperator.Equal, value, 1).FirstOrDefault();

		/// <summary>
		/// Based on the passed parameters, finds the only object for the equality operator and
		/// returns it in case it was loaded from the server.
		/// </summary>
		/// <param name="parameter">Parameter to search by.</param>
		/// <param name="value">Value for comparison.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the operation.</param>
		/// <returns>Found object. Otherwise, null.</returns>
		public async ValueTask<ReferenceObject?> FindOneAsync(
			ParameterInfo parameter, object? value, CancellationToken token = default) =>
			(await FindWithMaxCountAsync(parameter, ComparisonOperator.Equal, value, 1, token: token)
				.ConfigureAwait(false)).FirstOrDefault();

		/// <summary>
		/// Finds one object based on the passed parameters.
		/// </summary>
		/// <param name="parameterGuid">Globally unique identifier of the parameter to search by.</param>
		/// <param name="value">Value for comparison.</param>
		/// <returns>Found object. Otherwise, null.</returns>
		/// <exception cref="ArgumentException">Parameter with passed GUID was not found.</exception>
		public ReferenceObject? FindOne(Guid parameterGuid, object? value)
		{
			// An empty Guid is rejected up front with its own message rather than being reported
			// as a parameter that was not found.
			if (parameterGuid == Guid.Empty)
				throw new ArgumentException(Strings.Messages.ParameterGuidNotSetException, nameof(parameterGuid));

			var parameter = ParameterGroup.OneToOneParameters.Find(parameterGuid) ??
				throw new ArgumentException(string.Format(Strings.Messages.ParameterNotFoundInReference,
					parameterGuid, Name),
					nameof(parameterGuid));

			return FindWithMaxCount(parameter, ComparisonOperator.Equal, value, 1).FirstOrDefault();
		}

		/// <summary>
		/// Based on the passed parameters, finds the only object and returns it
		/// in case it was loaded from the server.
		/// </summary>
		/// <param name="parameterGuid">Globally unique identifier of the parameter to search by.</param>
		/// <param name="value">Value for comparison.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the operation.</param>
		/// <returns>Found object. Otherwise, null.</returns>
		/// <exception cref="ArgumentException">Parameter with passed GUID was not found.</exception>
		public async ValueTask<ReferenceObject?> FindOneAsync(
			Guid parameterGuid, object? value, CancellationToken token = default)
		{
			// This applies the same empty-Guid and not-found checks as the synchronous overload.
			if (parameterGuid == Guid.Empty)
				throw new ArgumentException(Strings.Messages.ParameterGuidNotSetException, nameof(parameterGuid));

			var parameter = ParameterGroup.OneToOneParameters.Find(parameterGuid) ??
				throw new ArgumentException(string.Format(Strings.Messages.ParameterNotFoundInReference,
					parameterGuid, Name),
					nameof(parameterGuid));

			return (await FindWithMaxCountAsync(parameter, ComparisonOperator.Equal, value, 1,
				token: token).ConfigureAwait(false)).FirstOrDefault();
		}

		/// <summary>
		/// Finds one object by the passed filter.
		/// </summary>
		/// <param name="filter">Filter.</param>
		/// <param name="formulaContext">Formula call context.</param>
		/// <returns>Found object. Otherwise, null.</returns>
		public ReferenceObject? FindOne(Filter filter, MacroContext? formulaContext = null) =>
			Find(filter, 1, formulaContext: formulaContext).FirstOrDefault();

		/// <summary>
		/// Finds one object by the passed filter and returns it in case
		/// it was loaded from the server.
		/// </summary>
		/// <param name="filter">Filter.</param>
		/// <param name="formulaContext">Formula call context.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the operation.</param>
		/// <returns>Found object. Otherwise, null.</returns>
		public async ValueTask<ReferenceObject?> FindOneAsync(
			Filter filter, MacroContext? formulaContext = null, CancellationToken token = default) =>
			(await FindAsync(filter, 1, formulaContext: formulaContext, token: token)
				.ConfigureAwait(false)).FirstOrDefault();

		/// <summary>
		/// Gets object with the passed ID from the current reference.<br/>
		/// If the object is not loaded, it will be downloaded from the server.
		/// </summary>
		/// <param name="objectKey">The key that contains the ID and version of the object to load.</param>
		/// <returns>The required object or null, if there is no such one.</returns>
		/// <exception cref="ArgumentException">
		/// The desired object is loaded in another reference.
		/// </exception>
		internal ReferenceObject? CheckActualAndFind(VersionKey? objectKey)
		{
			// Ids below 1 are treated as "no object", so a zero or negative id returns null
			// without touching the cache or the server.
			if (objectKey == null || objectKey.Id < 1)
				return null;

			if (Cache.TryGetObjectUnsafe(objectKey.Id, out ReferenceObject? result) && !result.IsNotActual)
			{
				// A cached object is reused unless the key asks for a newer version than the
				// cached one holds. A key version of 0 or less means "any version", and an object
				// in the middle of editing is never marked stale here, so local edits are not
				// discarded by a reload.
				if (objectKey.Version > 0 &&
					!result.Changing &&
					result._baseObject.ObjectInfo.Version < objectKey.Version)
					result.IsNotActual = true;
				else
					return result;
			}

			// A reference parameter group can be queried by id on the server. Otherwise the whole
			// object list is loaded and the cache is read again, so the object is found only if
			// that load puts it into the cache.
			if (ParameterGroup.IsReference)
			{
				result = FindOne(GetIdParameter(), objectKey.Id);
			}
			else
			{
				Objects.Load();
				Cache.TryGetObjectUnsafe(objectKey.Id, out result);
			}

			return result;
		}

		/// <summary>
		/// Gets object with the passed ID from the current reference.<br/>
		/// If the object is not loaded, it will be downloaded from the server.
		/// </summary>
		/// <param name="objectKey">The key that contains the ID and version of the object to load.</param>
		/// <returns>The required object or null, if there is no such one.</returns>
		/// <exception cref="ArgumentException">
		/// The desired object is loaded in another reference.
		/// </exception>
		internal async ValueTask<ReferenceObject?> CheckActualAndFindAsync(VersionKey? objectKey, CancellationToken token)
		{
			if (objectKey == null || objectKey.Id < 1)
				return null;

			if (Cache.TryGetObjectUnsafe(objectKey.Id, out ReferenceObject? result) && !result.IsNotActual)
			{
				// This follows the same staleness rule as the synchronous overload: reload only
				// when the key version is positive, the object is not being edited, and the cached
				// version is lower.
				if (objectKey.Version > 0
					&& !result.Changing
					&& result._baseObject.ObjectInfo.Version < objectKey.Version)
					result.IsNotActual = true;
				else
					return result;
			}

			// This takes the same two paths as the synchronous overload: a query by id for a
			// reference group, or a full load followed by a second cache lookup.
			if (ParameterGroup.IsReference)
			{
				result = await FindOneAsync(GetIdParameter(), objectKey.Id, token)
					.ConfigureAwait(false);
			}
			else
			{
				await Objects.LoadAsync(token).ConfigureAwait(continueOnCapturedContext: false);
				Cache.TryGetObjectUnsafe(objectKey.Id, out result);
			}

			return result;
		}

		/// <summary>
		/// Gets objects with the passed IDs from the current reference.<br/>
		/// If the objects was not loaded, they will be downloaded from the server.
		/// </summary>
		/// <param name="objectKeys">The key that contains the ID and version of the object to load.</param>
		/// <returns>The required objects or empty list, if there no such objects.</returns>
		/// <exception cref="ArgumentException">
		/// The desired objects are loaded in another reference.
		/// </exception>
		internal List<ReferenceObject> CheckActualAndFind(
			ICollection<VersionKey>? objectKeys,
			LoadSettings? loadSettings = null)
		{
			// The capacity is sized for the case where every key resolves. A null or empty
			// collection yields an empty list rather than null.
			var result = new List<ReferenceObject>(objectKeys?.Count ?? 0);

			if (objectKeys.IsNullOrEmpty())
				return result;

			// Objects that are current are added to the result first, and only the remaining ids
			// go to the server. Cached objects therefore come before loaded ones, and the result
			// does not follow the order of the keys.
			List<int> notLoaded = GetNotLoaded(objectKeys, result);

			if (notLoaded.Count > 0)
				Load(notLoaded, loadSettings, result);

			return result;
		}

		/// <summary>
		/// Gets objects with the passed IDs from the current reference.<br/>
		/// If the objects was not loaded, they will be downloaded from the server.
		/// </summary>
		/// <param name="objectKeys">The key that contains the ID and version of the object to load.</param>
		/// <returns>The required objects or empty list, if there no such objects.</returns>
		/// <exception cref="ArgumentException">
		/// The desired objects are loaded in another reference.
		/// </exception>
		internal async ValueTask<List<ReferenceObject>> CheckActualAndFindAsync(
			ICollection<VersionKey>? objectKeys,
			LoadSettings? loadSettings = null, CancellationToken token = default)
		{
			var result = new List<ReferenceObject>(objectKeys?.Count ?? 0);

			if (objectKeys.IsNullOrEmpty())
				return result;

			List<int> notLoaded = GetNotLoaded(objectKeys, result);

			if (notLoaded.Count > 0)
				await LoadAsync(notLoaded, loadSettings, result, token).ConfigureAwait(false);

			return result;
		}

		/// <summary>
		/// Gets objects with the passed IDs from the current reference.<br/>
		/// If the objects was not loaded, they will be downloaded from the server.
		/// </summary>
		/// <param name="objectKeys">The key that contains the ID and version of the object to load.</param>
		/// <returns>
		/// The required objects or empty list, if there no such objects and a list with objects that was loaded
		/// from cache.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// The desired objects are loaded in another reference.
		/// </exception>
		internal (List<ReferenceObject> Objects, List<ReferenceObject> CachedObjects)
			CheckActualAndFindWithCached(
				ICollection<VersionKey>? objectKeys,
				LoadSettings? loadSettings = null)
		{
			var result = new List<ReferenceObject>(objectKeys?.Count ?? 0);

			// On empty input both tuple members are the same empty list instance, so adding to one
			// would also change the other.
			if (objectKeys.IsNullOrEmpty())
				return (result, result);

			var cachedObjects = new List<ReferenceObject>();

			// The cachedObjects list receives only the objects served from the cache without a
			// server round trip. The objects loaded afterwards appear only in the first list.
			List<int> notLoaded = GetNotLoaded(objectKeys, result, cachedObjects);

			if (notLoaded.Count > 0)
				Load(notLoaded, loadSettings, result);

			return (result, cachedObjects);
		}

		/// <summary>
		/// Gets objects with the passed IDs from the current reference.<br/>
		/// If the objects was not loaded, they will be downloaded from the server.
		/// </summary>
		/// <param name="objectKeys">The key that contains the ID and version of the object to load.</param>
		/// <param name="loadSettings">Load settings.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the operation.</param>
		/// <returns>
		/// The required objects or empty list, if there no such objects and a list with objects that was loaded
		/// from cache.
		/// </returns>
		/// <exception cref="ArgumentException">
		/// The desired objects are loaded in another reference.
		/// </exception>
		internal async ValueTask<(List<ReferenceObject> Objects, List<ReferenceObject> CachedObjects)>
			CheckActualAndFindWithCachedAsync(
				ICollection<VersionKey>? objectKeys,
				LoadSettings? loadSettings = null, CancellationToken token = default)
		{
			var result = new List<ReferenceObject>(objectKeys?.Count ?? 0);

			if (objectKeys.IsNullOrEmpty())
				return (result, result);

			var cachedObjects = new List<ReferenceObject>();

			List<int> notLoaded = GetNotLoaded(objectKeys, result, cachedObjects);

			if (notLoaded.Count > 0)
				await LoadAsync(notLoaded, loadSettings, result, token).ConfigureAwait(false);

			return (result, cachedObjects);
		}

		/// <summary>
		/// This overload has no version to compare, so any cached object that is not flagged as not
		/// actual is accepted. Ids below 1 are skipped silently.
		/// </summary>
		private List<int> GetNotLoaded(ICollection<int> objectIds, List<ReferenceObject> result)
		{
			var notLoaded = new List<int>(objectIds.Count);

			foreach (int objectId in objectIds)
			{
				if (objectId < 1)
					continue;

				if (Cache.TryGetObjectUnsafe(objectId, out ReferenceObject? obj) && !obj.IsNotActual)
					result.Add(obj);
				else
					notLoaded.Add(objectId);
			}

			return notLoaded;
		}

		private List<int> GetNotLoaded(ICollection<VersionKey> objectKeys, List<ReferenceObject> result,
			List<ReferenceObject>? cachedObjects = null)
		{
			var notLoaded = new List<int>(objectKeys.Count);

			foreach (VersionKey objectKey in objectKeys)
			{
				// Ids below 1 are dropped here, so they produce neither a result nor a server
				// request.
				if (objectKey.Id < 1)
					continue;

				if (Cache.TryGetObjectUnsafe(objectKey.Id, out ReferenceObject? obj) && !obj.IsNotActual)
				{
					// When the requested version is newer than the cached one, the object is
					// flagged as not actual and its id is queued for reload. An object that is
					// being edited is always kept as it is.
					if (objectKey.Version > 0 &&
						!obj.Changing &&
						obj._baseObject.ObjectInfo.Version < objectKey.Version)
					{
						obj.IsNotActual = true;
						notLoaded.Add(objectKey.Id);
					}
					else
					{
						result.Add(obj);
						cachedObjects?.Add(obj);
					}
				}
				else
					notLoaded.Add(objectKey.Id);
			}

			return notLoaded;
		}

		private void Load(List<int> notLoaded, LoadSettings? loadSettings,
			List<ReferenceObject> result)
		{
			// For a reference group, a single IsOneOf query fetches all missing ids at once. The
			// limit is the number of ids requested, so the query cannot return more rows than were
			// asked for.
			if (ParameterGroup.IsReference)
			{
				List<ReferenceObject> loadedObjects = FindWithMaxCount(GetIdParameter(),
					ComparisonOperator.IsOneOf, notLoaded, notLoaded.Count, loadSettings);

				result.AddRange(loadedObjects);
			}
			else
			{
				// For any other group, the full set is loaded with no limit, because maxCount is
				// -1. The cache is then probed for each missing id, and ids the load did not
				// produce are silently left out of the result.
				Objects.Load(loadSettings: loadSettings, count: -1, offset: 0);

				foreach (int id in notLoaded)
				{
					if (Cache.TryGetObjectUnsafe(id, out ReferenceObject? obj))
						result.Add(obj);
				}
			}
		}

		private async ValueTask LoadAsync(List<int> notLoaded, LoadSettings? loadSettings,
			List<ReferenceObject> result, CancellationToken token)
		{
			// This mirrors the synchronous Load: a reference group uses one IsOneOf query by id,
			// and any other group uses a full unbounded load followed by a cache probe.
			if (ParameterGroup.IsReference)
			{
				List<ReferenceObject> loadedObjects = await FindWithMaxCountAsync(GetIdParameter(),
					ComparisonOperator.IsOneOf, notLoaded, notLoaded.Count, loadSettings, token)
					.ConfigureAwait(false);

				result.AddRange(loadedObjects);
			}
			else
			{
				await Objects.LoadAsync(loadSettings: loadSettings, count: -1, offset: 0, token)
					.ConfigureAwait(false);

				foreach (int id in notLoaded)
				{
					if (Cache.TryGetObjectUnsafe(id, out ReferenceObject? obj))
						result.Add(obj);
				}
			}
		}

		private void ValidateFind(ParameterGroup anyReferenceLink, ReferenceObject slaveObject)
		{
			if (anyReferenceLink == null)
				throw new ArgumentNullException(nameof(anyReferenceLink));

			if (slaveObject == null)
				throw new ArgumentNullException(nameof(slaveObject));

			// The link must be an any-reference link that belongs to this reference's class. The
			// loader below relies on both conditions.
			if (anyReferenceLink.LinkType != LinkType.AnyReference)
				throw new ArgumentException("AnyReferenceLink");

			if (!ParameterGroup.AnyReferenceLinks.Contains(anyReferenceLink))
				throw new ArgumentException(string.Format(Strings.Messages.ClassOfObjectNotContainsLinkError,
					ParameterGroup.Type.Name, ParameterGroup.Name,
					anyReferenceLink.Name), nameof(anyReferenceLink));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private ParameterInfo GetIdParameter() => ParameterGroup.Parameters.Find(
			SystemParameterType.ObjectId);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private ParameterInfo GetGuidParameter() => ParameterGroup.Parameters.Find(
			SystemParameterType.Guid);

		/// <summary>
		/// Loads objects by filter, using an iterator.
		/// </summary>
		/// <param name="iterator">Iterator.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="rootObject">Fake root object for hierarchical references.</param>
		/// <param name="formulaContext">Formula call context.</param>
		/// <param name="loadDirection">Recursive load direction for hierarchical references.</param>
		/// <returns>Loaded objects.</returns>
		public IReferenceObjectCollection Load(ObjectIterator iterator, Filter? filter = null,
			ReferenceObject? rootObject = null, MacroContext? formulaContext = null,
			RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad)
		{
			IReferenceObjectCollection result = CreateLoader(iterator, filter, rootObject, formulaContext,
				loadDirection);

			// The configuration settings are held only for the duration of the actual load, and
			// they are restored when the using block ends.
			using (this.ChangeAndHoldConfigurationSettings(filter))
			{
				result.Load(iterator.Count, iterator.Offset);
				// The iterator's state is advanced only after a successful load. If the load
				// throws, the iterator keeps its previous position.
				SetNextState(result, iterator);

				return result;
			}
		}

		/// <summary>
		/// Loads objects by filter, using an iterator.
		/// </summary>
		/// <param name="iterator">Iterator.</param>
		/// <param name="filter">Filter.</param>
		/// <param name="rootObject">Fake root object for hierarchical references.</param>
		/// <param name="formulaContext">Formula call context.</param>
		/// <param name="loadDirection">Recursive load direction for hierarchical references.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the operation.</param>
		/// <returns>Loaded objects.</returns>
		public async ValueTask<IReferenceObjectCollection> LoadAsync(
			ObjectIterator iterator, Filter? filter = null,
			ReferenceObject? rootObject = null, MacroContext? formulaContext = null,
			RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad,
			CancellationToken token = default)
		{
			IReferenceObjectCollection result = await CreateLoaderAsync(
				iterator, filter, rootObject, formulaContext, loadDirection, token).ConfigureAwait(false);

			using (this.ChangeAndHoldConfigurationSettings(filter))
			{
				await result.LoadAsync(iterator.Count, iterator.Offset, token).ConfigureAwait(false);
				SetNextState(result, iterator);

				return result;
			}
		}

		private IReferenceObjectCollection CreateLoader(
			ObjectIterator iterator, Filter? filter,
			ReferenceObject? rootObject, MacroContext? formulaContext,
			RelationLoadSettings.RecursiveLoadDirection loadDirection)
		{
			if (iterator == null)
				throw new ArgumentNullException(nameof(iterator));

			// The run is validated against the current sort fields before any filter is built.
			iterator.ValidateRun(LoadSettings.GetSortFields());

			// Paging is keyset-based. Once a page has been read (LastId above 0), the iterator
			// adds a filter that continues after that id. On the first page, LastId is 0 and no
			// extra filter is added.
			Filter? iteratorFilter = iterator.LastId > 0 ? iterator.CreateFilter(ParameterGroup) : null;
			using (iteratorFilter)
			{
				// The iterator condition is combined with the caller's filter using AND, so each
				// page is still limited by the caller's filter.
				filter = Filter.Merge(filter, iteratorFilter, LogicalOperator.And);

				LoadSettingsFilter serverFilter = CreateServerFilter(filter, sourceObjects: null, formulaContext);
				bool hierarchical = ParameterGroup.HasHierarchy;

				// The root object is passed only in the hierarchical case. A flat reference always
				// uses a plain collection that has no root.
				IReferenceObjectCollection result = hierarchical switch
				{
					false
					=> CreateReferenceObjectCollection(hierarchical ? rootObject : null, serverFilter,
						ignoreLink: false),

					true
					=> CreateRecursiveLoader(hierarchical ? rootObject : null, serverFilter, loadDirection,
						iteratorMode: true),
				};

				return result;
			}
		}

		private async ValueTask<IReferenceObjectCollection> CreateLoaderAsync(
			ObjectIterator iterator, Filter? filter,
			ReferenceObject? rootObject, MacroContext? formulaContext,
			RelationLoadSettings.RecursiveLoadDirection loadDirection, CancellationToken token)
		{
			if (iterator == null)
				throw new ArgumentNullException(nameof(iterator));

			iterator.ValidateRun(LoadSettings.GetSortFields());

			// Unlike the synchronous version, the iterator filter is disposed in the finally block
			// below, because a using declaration would end at the await point.
			Filter? iteratorFilter = iterator.LastId > 0 ? iterator.CreateFilter(ParameterGroup) : null;

			try
			{
				filter = Filter.Merge(filter, iteratorFilter, LogicalOperator.And);

				LoadSettingsFilter serverFilter = await CreateServerFilterAsync(filter,
					sourceObjects: null, formulaContext, token).ConfigureAwait(false);

				bool hierarchical = ParameterGroup.HasHierarchy;

				IReferenceObjectCollection result = hierarchical switch
				{
					false
					=> CreateReferenceObjectCollection(hierarchical ? rootObject : null, serverFilter,
						ignoreLink: false),

					true
					=> CreateRecursiveLoader(hierarchical ? rootObject : null, serverFilter, loadDirection,
						iteratorMode: true),
				};

				return result;
			}
			finally
			{
				iteratorFilter?.Dispose();
			}
		}

		private void SetNextState(IReferenceObjectCollection objectCollection, ObjectIterator iterator)
		{
			int lastId;
			bool hasMore;

			// In a complex hierarchy, loaded objects are not ordered by id. The next position is
			// therefore the largest distinct id, including children that were skipped. For
			// example, loaded ids {7, 3, 9} with a skipped child of 12 give a lastId of 12.
			if (ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
			{
				var idList = new HashSet<int>(objectCollection.CountLoaded);

				for (int i = 0; i < objectCollection.CountLoaded; i++)
				{
					ReferenceObject? obj = objectCollection[i];

					if (obj != null)
						idList.Add(obj.Id);
				}

				if (objectCollection is PartialRecursiveCollection partialCollection)
				{
					foreach (ReferenceObject child in partialCollection.GetChildrenSkippedObjects())
					{
						idList.Add(child.Id);
					}
				}

				lastId = idList.Count == 0 ? 0 : idList.Max();
				// Distinct ids are counted, so duplicates within a hierarchy do not inflate the
				// page. Fewer ids than the page size means there is no further page.
				hasMore = idList.Count < iterator.Count;
			}
			else
			{
				// In a flat reference, the last loaded object is treated as the highest id,
				// because continuation relies on the sort order. An empty page resets lastId to 0.
				lastId = objectCollection.CountLoaded > 0
					? objectCollection[objectCollection.CountLoaded - 1].Id
					: 0;

				// A short page means the end has been reached. A page that is exactly full reports
				// that more may exist, even if the next page turns out to be empty.
				hasMore = objectCollection.CountLoaded < iterator.Count;
			}

			iterator.SetNextState(lastId, hasMore);
		}

		/// <summary>
		/// Reloads the required objects from the server, if they were recently changed.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="throwOnError">
		/// If true, throws any exception, which occured while reloading.
		/// If false - appeared exception is the reason of the upload stop.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The passed <paramref name="objects"/> is null.
		/// </exception>
		public static void Reload(IEnumerable<ReferenceObject> objects, bool throwOnError = true) =>
			ReferenceReloading.Reload(objects, throwOnError: throwOnError);

		/// <summary>
		/// Asynchronously reloads the required objects from the server, if they were recently changed.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="throwOnError">
		/// If true, throws any exception, which occured while reloading.
		/// If false - appeared exception is the reason of the upload stop.
		/// </param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the reloading.</param>
		/// <returns>
		/// A task that represents the asynchronous reload operation.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// The passed <paramref name="objects"/> is null.
		/// </exception>
		public static ValueTask ReloadAsync(IEnumerable<ReferenceObject>? objects, bool throwOnError = true,
			CancellationToken token = default) =>
			ReferenceReloading.ReloadAsync(objects, throwOnError, token);

		/// <summary>
		/// Reloads the required objects from the server, if they were recently changed.<br/>
		/// While reloading we will receive details needed for the passed loading settings.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="additionalSettings">The required loading settings.</param>
		/// <param name="forceLoadDeleted">Not used.</param>
		/// <exception cref="ArgumentNullException">
		/// The passed <paramref name="objects"/> is null.
		/// </exception>
		[Obsolete("Use overload without forceLoadDeleted")]
		public static void Reload(IEnumerable<ReferenceObject> objects,
			IReadOnlyCollection<LoadSettings> additionalSettings, bool forceLoadDeleted = true) =>
			ReferenceReloading.Reload(objects, additionalSettings, throwOnError: true);

		/// <summary>
		/// Asynchronously reloads the required objects from the server, if they were recently changed.<br/>
		/// While reloading we will receive the details required by the passed loading settings.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="additionalSettings">The required loading settings.</param>
		/// <param name="forceLoadDeleted">Not used.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the reloading.</param>
		/// <returns>
		/// A task that represents the asynchronous reload operation.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// The passed <paramref name="objects"/> is null.
		/// </exception>
		[Obsolete("Use overload without forceLoadDeleted")]
		public static ValueTask ReloadAsync(IEnumerable<ReferenceObject>? objects,
			IReadOnlyCollection<LoadSettings> additionalSettings, bool forceLoadDeleted = true,
			CancellationToken token = default) =>
			ReferenceReloading.ReloadAsync(objects, additionalSettings, throwOnError: true, token);

		/// <summary>
		/// Reloads the required objects from the server, if they were recently changed.<br/>
		/// While reloading we will receive details needed for the passed loading settings.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="additionalSettings">The required loading settings.</param>
		/// <exception cref="ArgumentNullException">
		/// The passed <paramref name="objects"/> is null.
		/// </exception>
		public static void Reload(IEnumerable<ReferenceObject> objects,
			IReadOnlyCollection<LoadSettings> additionalSettings) =>
			ReferenceReloading.Reload(objects, additionalSettings, throwOnError: true);

		/// <summary>
		/// Asynchronously reloads the required objects from the server, if they were recently changed.<br/>
		/// While reloading we will receive the details required by the passed loading settings.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="additionalSettings">The required loading settings.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the reloading.</param>
		/// <returns>
		/// A task that represents the asynchronous reload operation.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// The passed <paramref name="objects"/> is null.
		/// </exception>
		public static ValueTask ReloadAsync(IEnumerable<ReferenceObject>? objects,
			IReadOnlyCollection<LoadSettings> additionalSettings, CancellationToken token = default) =>
			ReferenceReloading.ReloadAsync(objects, additionalSettings, throwOnError: true, token);

		/// <summary>
		/// Tries to reloads the required objects from the server, if they were recently changed.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		public static void TryReload(IEnumerable<ReferenceObject> objects) =>
			ReferenceReloading.Reload(objects, throwOnError: false);

		/// <summary>
		/// Tries to asynchronously reload the required objects from the server, if they were recently changed.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the reloading.</param>
		/// <returns>
		/// A task that represents the asynchronous reload operation.
		/// </returns>
		public static ValueTask TryReloadAsync(IEnumerable<ReferenceObject>? objects,
			CancellationToken token = default) =>
			ReferenceReloading.ReloadAsync(objects, false, token);

		/// <summary>
		/// Attempts to reload the required objects from the server if they have recently been modified.<br/>
		/// Reloading is performed taking into account the loading parameters needed for the passed load settings.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="additionalSettings">The required loading settings.</param>
		/// <param name="forceLoadDeleted">Not used.</param>
		[Obsolete("Use overload without forceLoadDeleted")]
		public static void TryReload(IEnumerable<ReferenceObject>? objects,
			IReadOnlyCollection<LoadSettings> additionalSettings, bool forceLoadDeleted = true) =>
			ReferenceReloading.Reload(objects, additionalSettings, throwOnError: false);

		/// <summary>
		/// Attempts to asynchronously reload the required objects from the server if they have recently been modified.<br/>
		/// Reloading is performed taking into account the loading parameters needed for the passed load settings.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="additionalSettings">The required loading settings.</param>
		/// <param name="forceLoadDeleted">Not used.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the reloading.</param>
		/// <returns>
		/// A task that represents the asynchronous reload operation.
		/// </returns>
		[Obsolete("Use overload without forceLoadDeleted")]
		public static ValueTask TryReloadAsync(IEnumerable<ReferenceObject>? objects,
			IReadOnlyCollection<LoadSettings> additionalSettings, bool forceLoadDeleted = true,
			CancellationToken token = default) =>
			ReferenceReloading.ReloadAsync(objects, additionalSettings, throwOnError: false, token);

		/// <summary>
		/// Attempts to reload the required objects from the server if they have recently been modified.<br/>
		/// Reloading is performed taking into account the loading parameters needed for the passed load settings.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="additionalSettings">The required loading settings.</param>
		public static void TryReload(IEnumerable<ReferenceObject>? objects,
			IReadOnlyCollection<LoadSettings> additionalSettings) =>
			ReferenceReloading.Reload(objects, additionalSettings, throwOnError: false);

		/// <summary>
		/// Attempts to asynchronously reload the required objects from the server if they have recently been modified.<br/>
		/// Reloading is performed taking into account the loading parameters needed for the passed load settings.
		/// </summary>
		/// <param name="objects">Objects for reload by new version.</param>
		/// <param name="additionalSettings">The required loading settings.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the reloading.</param>
		/// <returns>
		/// A task that represents the asynchronous reload operation.
		/// </returns>
		public static ValueTask TryReloadAsync(IEnumerable<ReferenceObject>? objects,
			IReadOnlyCollection<LoadSettings> additionalSettings, CancellationToken token = default) =>
			ReferenceReloading.ReloadAsync(objects, additionalSettings, throwOnError: false, token);

		/// <summary>
		/// Determines whether or not the passed objects are new to the DOCs server.
		/// </summary>
		/// <param name="objects">Objects to check to see if they are new to the DOCs server.</param>
		/// <param name="reload">If true, then we will take into account the objects fetched from the server.</param>
		/// <returns>List of UniqueObjectCheckResult objects.</returns>
		public static List<UniqueObjectCheckResult> IsUniqueObjects(ICollection<ReferenceObject> objects,
			bool reload = true) =>
			ReferenceCheckUnique.IsUniqueObjects(objects, reload: reload);

		/// <summary>
		/// Asynchronously determines whether or not the passed objects are new to the DOCs server.
		/// </summary>
		/// <param name="objects">Objects to check to see if they are new to the DOCs server.</param>
		/// <param name="reload">If true, then we will take into account the objects fetched from the server.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the check operation.</param>
		/// <returns>A task that represents the asynchronous check, containing a list of UniqueObjectCheckResult objects.</returns>
		public static ValueTask<List<UniqueObjectCheckResult>> IsUniqueObjectsAsync(ICollection<ReferenceObject>? objects,
			bool reload = true, CancellationToken token = default) =>
			ReferenceCheckUnique.IsUniqueObjectsAsync(objects, reload: reload, token);

		/// <summary>
		/// Loads signatures for the passed objects.
		/// </summary>
		/// <param name="objects">Objects for which need to load signatures.</param>
		public static void LoadSignatures(IEnumerable<ReferenceObject> objects) =>
			ReferenceSignatureLoader.LoadSignatures(objects, reload: false);

		/// <summary>
		/// Asynchronously loads signatures for the passed objects.
		/// </summary>
		/// <param name="objects">Objects for which need to load signatures.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the load operation.</param>
		/// <returns>
		/// A task that represents the asynchronous load operation.
		/// </returns>
		public static ValueTask LoadSignaturesAsync(IEnumerable<ReferenceObject>? objects,
			CancellationToken token = default) =>
			ReferenceSignatureLoader.LoadSignaturesAsync(objects, reload: false, token);

		/// <summary>
		/// Reload signatures for the passed objects.
		/// </summary>
		/// <param name="objects">Objects for which need to load signatures.</param>
		public static void ReloadSignatures(IEnumerable<ReferenceObject> objects) =>
			ReferenceSignatureLoader.LoadSignatures(objects, reload: true);

		/// <summary>
		/// Asynchronously reload signatures for the passed objects.
		/// </summary>
		/// <param name="objects">Objects for which need to load signatures.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the reload operation.</param>
		/// <returns>
		/// A task that represents the asynchronous reload operation.
		/// </returns>
		public static ValueTask ReloadSignaturesAsync(IEnumerable<ReferenceObject> objects,
			CancellationToken token = default) =>
			ReferenceSignatureLoader.LoadSignaturesAsync(objects, reload: true, token);

		/// <summary>
		/// Completes the editing of the objects.<br/>
		/// All changes made to the objects will be saved.
		/// </summary>
		/// <param name="objects">Objects for which editing is completed.</param>
		public static void EndChanges(IEnumerable<ReferenceObject> objects) =>
			ReferenceObjectStaticSaveSet.EndChanges(objects);

		/// <summary>
		/// Asynchronously completes the editing of the objects.<br/>
		/// All changes made to the objects will be saved.
		/// </summary>
		/// <param name="objects">Objects for which editing is completed.</param>
		/// <param name="token">A cancellation token that can be used to request cancellation of the ending changes operation.</param>
		/// <returns>
		/// A task that saves the changes of the passed objects.
		/// </returns>
		public static ValueTask<bool> EndChangesAsync(IEnumerable<ReferenceObject> objects,
			CancellationToken token = default) =>
			ReferenceObjectStaticSaveSet.EndChangesAsync(objects, token);

		/// <summary>
		/// Complete the editing of hierarchical objects.<br/>
		/// All changes made to the object will be saved to the local revision.<br/>
		/// In order for the new hierarchy to be saved on the server, it is paramount
		/// that you call <see cref="ReferenceObjectCollection.EndChanges(bool)"/>.
		/// </summary>
		/// <param name="hierarchyLinks">
		/// Hierarchical references with objects for which it is necessary to complete changes.
		/// </param>
		/// <returns>true if any changes were made.</returns>
		/// <exception cref="ArgumentNullException">The <paramref name="hierarchyLinks" /> is null.</exception>
		public static bool EndChanges(System.Collections.Generic.IEnumerable<ComplexHierarchyLink> hierarchyLinks)
		{
			// Only links that are currently being edited go into the save set, so links without
			// pending changes are skipped. A null argument throws when Where runs.
			using var saveSet = new ComplexHierarchyLinkSaveSet(hierarchyLinks.Where(x => x.Changing));

			// This saves to the local revision only. As stated in the summary, the collection's
			// EndChanges must still be called to save the hierarchy on the server.
			return saveSet.EndChanges();
		}
	}
}
