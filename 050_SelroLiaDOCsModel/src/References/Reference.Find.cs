/*
 * Changes owner and revision data for batches of objects, and looks up objects of a reference by
 * id, guid, unique value, parameter value, class or filter. Lookups by a single id or guid first
 * try the object cache and ignore entries marked IsNotActual. On a miss, a group with IsReference
 * set is queried on the server through the id or guid parameter; otherwise the whole Objects
 * collection is loaded and the cache is read again. Filter lookups build a loader with
 * CreateLoader and call RecursiveLoad, returning an empty list when no loader is made. Async
 * overloads mirror the synchronous steps and await with ConfigureAwait(false).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using SelroLia.DOCs.Annotations;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Remoting.Serialization;
using SelroLia.DOCs.Model.Internal.Diff;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.References.Classifiers;
using SelroLia.DOCs.Model.References.Classifiers.Internal;
using SelroLia.DOCs.Model.References.Files.Storages;
using SelroLia.DOCs.Model.References.ObjectHistory;
using SelroLia.DOCs.Model.References.Revisions;
using SelroLia.DOCs.Model.References.Tables;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Security;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Tasks;
using SelroLia.DOCs.Model.Work;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	public partial class Reference : IComparable<Reference>
	{
		#region Методы

		#region Разное

		/// <summary>
		/// Validation runs first, so a null argument, a reference without owner support or a
		/// foreign object stops the call before anything is sent. The objects sequence is
		/// enumerated three times (validation, id collection, local update), so it must yield the
		/// same items each time.
		/// </summary>
		public void SetObjectsOwner([NotNull] IEnumerable<ReferenceObject> objects, [NotNull] Users.UserReferenceObject owner)
		{
			ValidateSetObjectsOwner(objects, owner);

			var ownerId = owner.Id;

			// New objects are left out of the server request but still get the owner set locally
			// below; if every object is new, no server call is made.
			var objectIds = objects.Where(o => !o.IsNew).Select(x => x.Id).ToArray();
            if (objectIds.Length != 0)
				Connection.Server.SetObjectsOwner(objectIds, Id, ownerId);

			// The local OwnerId is written only after the server call returns, so an exception
			// from the server leaves the local owner values unchanged.
			foreach (var obj in objects)
				obj._baseObject.ObjectInfo.OwnerId = ownerId;
		}

		/// <summary>
		/// Same steps as SetObjectsOwner, with the server call awaited and cancellable through
		/// token.
		/// </summary>
		public async ValueTask SetObjectsOwnerAsync([NotNull] IEnumerable<ReferenceObject> objects, [NotNull] UserReferenceObject owner, CancellationToken token = default)
		{
			ValidateSetObjectsOwner(objects, owner);

			var ownerId = owner.Id;

			var objectIds = objects.Where(o => !o.IsNew).Select(x => x.Id).ToArray();
			if (objectIds.Length != 0)
				await Connection.Server.SetObjectsOwnerAsync(objectIds, Id, ownerId, token).ConfigureAwait(false);

			foreach (var obj in objects)
				obj._baseObject.ObjectInfo.OwnerId = ownerId;
		}

		/// <summary>
		/// The reference must support owners, and every object must belong to this reference.
		/// </summary>
		private void ValidateSetObjectsOwner(IEnumerable<ReferenceObject> objects, UserReferenceObject owner)
		{
			if (objects == null)
				throw new ArgumentNullException(nameof(objects));

			if (owner == null)
				throw new ArgumentNullException(nameof(owner));

			if (!ParameterGroup.SupportsOwner)
				throw new InvalidOperationException(String.Format(Strings.Messages.ReferenceDoesNotSupportOwnerParameter, Name));

			foreach (var obj in objects)
			{
				// Membership is decided by comparing reference ids, not reference instances.
				if (obj.Reference.Id != Id)
					throw new InvalidOperationException(string.Format(Strings.Messages.SetObjectsOwnerObjectFromAnotherReferenceError, obj));
			}
		}

		/// <summary>
		/// References are ordered by name.
		/// </summary>
		public int CompareTo(Reference other)
		{
			// A null other is compared as a null name, and String.Compare orders null before any
			// string, so a reference with a name sorts after a null other.
			return String.Compare(Name, other?.Name);
		}

        /// <summary>
        /// Each key object is moved under the logical object guid given as its value and receives a
        /// new revision name. Existing names for all target guids come from one server call made
        /// before the loop. An object already under its target guid is skipped.
        /// </summary>
        public void UseAsRevisions([NotNull] Dictionary<ReferenceObject, Guid> objects, RevisionLevelObject revisionLevel = null, String sourceRevisionName = null)
        {
            ValidateUseAsRevisions(objects);

            // The name lists are shared per guid and GetNewRevisionName appends to them, so when
            // two objects map to the same guid, the second one sees the name given to the first
            // and gets a different one.
            var existingNamesByGuid = GetExistingRevisionNames(objects.Values.ToList());
            foreach (var pair in objects)
            {
                var obj = pair.Key;
                var newGuid = pair.Value;

                if (obj.SystemFields.LogicalObjectGuid == newGuid)
                    continue;

                // Relies on the server returning an entry for every requested guid; a missing
                // entry makes the dictionary indexer throw KeyNotFoundException.
                var existingNames = existingNamesByGuid[newGuid];

                // Checked before a name is generated, so an object that cannot be changed adds
                // nothing to the shared name list.
                obj.ValidateChanging();

                var newRevisionName = GetNewRevisionName(existingNames, sourceRevisionName, revisionLevel, obj.Class, out var lastRevisionName);
                
                obj.SystemFields.ResetRevisionData(newGuid, newRevisionName, sourceRevisionName, lastRevisionName);
            }
        }
        
		private void ValidateUseAsRevisions(Dictionary<ReferenceObject, Guid> objects)
		{
			// Revision support is checked before the null check, so a null dictionary on a
			// reference without revisions raises InvalidOperationException rather than
			// ArgumentNullException.
			if (!ParameterGroup.SupportsRevisions)
				throw new InvalidOperationException(String.Format(Strings.Messages.ReferenceNotSupportRevisionsError, Name));

			if (objects == null)
				throw new ArgumentNullException(nameof(objects));

			foreach (var pair in objects)
			{
				var obj = pair.Key;

				if (obj.Reference.Id != Id)
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotContainsNamedObjectError, obj, this));
			}
		}

		[NotNull]
		private static string GetNewRevisionName([NotNull]List<string> existingNames, [CanBeNull]string sourceRevisionName, RevisionLevelObject revisionLevel, [NotNull]Model.Classes.ClassObject classObject, [NotNull]out string lastRevisionName)
		{
			// Without an explicit level, the first of the rule's sorted levels is used;
			// FirstOrDefault yields null when the rule has no levels.
			var level = revisionLevel ?? classObject.RevisionNamingRule.SortedRevisionLevels.FirstOrDefault();

			var revisionNamingRule = classObject.RevisionNamingRule;
			var newRevisionName = revisionNamingRule.GetNewRevisionName(existingNames, sourceRevisionName, level);

			// Adding the new name to the caller's list makes later calls for the same guid see it,
			// and makes the last revision name below take it into account.
			existingNames.Add(newRevisionName);

			lastRevisionName = revisionNamingRule.GetLastRevisionName(existingNames);

			return newRevisionName;
		}

		public List<string> GetExistingRevisionNames(Guid logicalObjectGuid)
		{
			// Wraps the list overload for one guid; the indexer throws if the server result has no
			// entry for it.
			return GetExistingRevisionNames(new List<Guid> { logicalObjectGuid })[logicalObjectGuid];
		}

		public Dictionary<Guid, List<string>> GetExistingRevisionNames(List<Guid> logicalObjectGuids)
		{
			return Connection.Server.GetExistingRevisionNames(Id, logicalObjectGuids, false);
        }

		#endregion

		#region Иерархическая структура

		/// <summary>
		/// Создает связку для указанного нового подчиненного объекта для установки ссылки на главный объект в дальнейшем
		/// </summary>
		public virtual ComplexHierarchyLink CreateEmptyHierarchLink(ReferenceObject childObject)
		{
			// Only a new child is accepted, because the link is created with no parent and the
			// parent is expected to be set later.
			if (!childObject.IsNew)
				throw new InvalidOperationException("childObject must be new (childOject.IsNew == true)");

			// When this reference cannot create a complex hierarchy link, the method returns null
			// instead of throwing.
			var hierarchLink = CreateInstanceOfComplexHierarchyLink();
			if (hierarchLink is null)
				return null;

			hierarchLink.Initialize(null, childObject);
			return hierarchLink;
		}
		#endregion

		#region Получение справочников и объектов без открытия

		/// <summary>
		/// Загружает перечень простых справочников (только ID и Name) по указанным ID
		/// </summary>
		public static Dictionary<Int32, SimpleReference> LoadSimpleReferences(ServerConnection connection, params int[] referenceIDs)
		{
			var result = new Dictionary<Int32, SimpleReference>();

			// An empty dictionary is returned for null ids, a null connection or a disconnected
			// one; otherwise the server's dictionary is returned directly and the local one is
			// discarded.
			if (referenceIDs is null || connection is null || !connection.IsConnected)
				return result;

			return connection.Server.LoadSimpleReferences(referenceIDs);
		}

		public static Dictionary<Int32, SimpleObject> LoadSimpleObjects(ServerConnection connection, Int32 referenceID, List<Int32> objectIDs)
		{
			var result = new Dictionary<Int32, SimpleObject>();

			// Reference id 0 is treated as no reference and yields an empty dictionary; objectIDs
			// itself is not checked here and is passed to the server together with the client view
			// id.
			if (connection is null || !connection.IsConnected || referenceID == 0)
				return result;

			return connection.Server.LoadSimpleObjects(connection.ClientView.Id, referenceID, objectIDs);
		}

		#endregion

		#region Загрузка

		/// <summary>
		/// Ids below 1 never match and return null without touching the cache or server.
		/// </summary>
		public ReferenceObject Find(int objectId)
		{
			if (objectId < 1)
				return null;

			if (Cache.TryGetObjectUnsafe(objectId, out ReferenceObject obj) && !obj.IsNotActual)
				return obj;

			// For a group with IsReference set, a single server query by the id parameter is made
			// and its result is returned as is.
			if (ParameterGroup.IsReference)
				return FindOne(GetIdParameter(), objectId);

			// Otherwise the whole Objects collection is loaded; the second cache read does not
			// filter on IsNotActual and yields null when the id is still absent.
			Objects.Load();

			Cache.TryGetObjectUnsafe(objectId, out obj);

			return obj;
		}

		public async ValueTask<ReferenceObject> FindAsync(int objectId, CancellationToken token = default)
		{
			if (objectId < 1)
				return null;

			if (Cache.TryGetObjectUnsafe(objectId, out ReferenceObject obj) && !obj.IsNotActual)
				return obj;

			if (ParameterGroup.IsReference)
				return await FindOneAsync(GetIdParameter(), objectId, token).ConfigureAwait(false);

			await Objects.LoadAsync(token).ConfigureAwait(false);

			Cache.TryGetObjectUnsafe(objectId, out obj);

			return obj;
		}

		/// <summary>
		/// Skips the cache entirely and always queries the server with an id-equals filter,
		/// limiting RecursiveLoad to one object; ignoreLinks is passed through to the loader.
		/// </summary>
		public ReferenceObject Find(int objectId, bool ignoreLinks)
		{
			if (objectId < 1)
				return null;

			using (var filter = new Model.Search.Filter(ParameterGroup))
			{
				filter.Terms.AddTerm(GetIdParameter(), Model.Search.ComparisonOperator.Equal, objectId);

				return CreateLoader(filter, null, null, null, ignoreLinks).RecursiveLoad(1).FirstOrDefault();
			}
		}

		public async ValueTask<ReferenceObject> FindAsync(int objectId, bool ignoreLinks, CancellationToken token = default)
		{
			if (objectId < 1)
				return null;

			// The filter is disposed only after the awaited load finishes, because both awaits sit
			// inside the using block.
			using (var filter = new Model.Search.Filter(ParameterGroup))
			{
				filter.Terms.AddTerm(GetIdParameter(), Model.Search.ComparisonOperator.Equal, objectId);

				var loader = await CreateLoaderAsync(filter, null, null, null, ignoreLinks, token).ConfigureAwait(false);
				return (await loader.RecursiveLoadAsync(1, token: token).ConfigureAwait(false)).FirstOrDefault();
			}
		}

		/// <summary>
		/// A null or empty id collection returns a new empty list; otherwise one IsOneOf query is
		/// made, capped at the number of ids given, with no cache lookup.
		/// </summary>
		public List<ReferenceObject> Find(ICollection<Int32> objectIds, bool ignoreLinks)
		{
			if (objectIds.IsNullOrEmpty())
				return new List<ReferenceObject>();

			using (var filter = new Model.Search.Filter(ParameterGroup))
			{
				filter.Terms.AddTerm(GetIdParameter(), Model.Search.ComparisonOperator.IsOneOf, objectIds);

				return CreateLoader(filter, null, null, null, ignoreLinks).RecursiveLoad(objectIds.Count);
			}
		}

		public async ValueTask<List<ReferenceObject>> FindAsync(ICollection<Int32> objectIds, bool ignoreLinks, CancellationToken token = default)
		{
			if (objectIds.IsNullOrEmpty())
				return new List<ReferenceObject>();

			using (var filter = new Model.Search.Filter(ParameterGroup))
			{
				filter.Terms.AddTerm(GetIdParameter(), Model.Search.ComparisonOperator.IsOneOf, objectIds);

				var loader = await CreateLoaderAsync(filter, null, null, null, ignoreLinks, token).ConfigureAwait(false);
				return await loader.RecursiveLoadAsync(objectIds.Count, token: token).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// The result list is passed to both GetNotLoaded and Load, which add to it; Load runs only
		/// when GetNotLoaded returns a non-empty collection.
		/// </summary>
		public List<ReferenceObject> Find(ICollection<Int32> objectIds, LoadSettings loadSettings = null)
		{
			var result = new List<ReferenceObject>(objectIds?.Count ?? 0);

			if (objectIds.IsNullOrEmpty())
				return result;

			var notLoaded = GetNotLoaded(objectIds, result);
			if (notLoaded.Count > 0)
				Load(notLoaded, loadSettings, result);

			return result;
		}

		/// <summary>
		/// Same steps as the synchronous overload, awaiting LoadAsync for the remaining ids.
		/// </summary>
		public async ValueTask<List<ReferenceObject>> FindAsync(ICollection<Int32> objectIds, LoadSettings loadSettings = null, CancellationToken token = default)
		{
			var result = new List<ReferenceObject>(objectIds?.Count ?? 0);

			if (objectIds.IsNullOrEmpty())
				return result;

			var notLoaded = GetNotLoaded(objectIds, result);
			if (notLoaded.Count > 0)
				await LoadAsync(notLoaded, loadSettings, result, token).ConfigureAwait(false);

			return result;
		}

		public ReferenceObject Find(Guid objectGuid)
		{
			// Guid.Empty never matches and returns null.
			if (objectGuid == Guid.Empty)
				return null;

			if (Cache.TryGetObjectUnsafe(objectGuid, out ReferenceObject obj) && !obj.IsNotActual)
				return obj;

			if (ParameterGroup.IsReference)
				return FindOne(GetGuidParameter(), objectGuid);

			// While the root master object is being changed, objects added through the link are
			// searched by guid before the full load, since they are looked up in LinkInfo rather
			// than in the cache.
			if (LinkInfo.RootMasterObject.Changing)
			{
				obj = LinkInfo.GetAddedObjects()?.FirstOrDefault(obj_ => obj_._baseObject.Guid == objectGuid);
				if (obj != null)
					return obj;
			}

			// Loading the whole collection is the last resort; the cache is then read again
			// without an IsNotActual check.
			Objects.Load();

			Cache.TryGetObjectUnsafe(objectGuid, out obj);

			return obj;
		}

		public async ValueTask<ReferenceObject> FindAsync(Guid objectGuid, CancellationToken token = default)
		{
			if (objectGuid == Guid.Empty)
				return null;

			if (Cache.TryGetObjectUnsafe(objectGuid, out ReferenceObject obj) && !obj.IsNotActual)
				return obj;

			if (ParameterGroup.IsReference)
				return await FindOneAsync(GetGuidParameter(), objectGuid, token).ConfigureAwait(false);

			if (LinkInfo.RootMasterObject.Changing)
			{
				obj = LinkInfo.GetAddedObjects()?.FirstOrDefault(obj_ => obj_._baseObject.Guid == objectGuid);
				if (obj != null)
					return obj;
			}

			await Objects.LoadAsync(token).ConfigureAwait(false);

			Cache.TryGetObjectUnsafe(objectGuid, out obj);

			return obj;
		}

		/// <summary>
		/// Unlike the int overload, a null collection throws here. The result holds cached objects
		/// first and loaded ones after them, so it does not follow the input order and may be
		/// shorter than the input when guids are not found.
		/// </summary>
		public List<ReferenceObject> Find(ICollection<Guid> objectGuids, LoadSettings loadSettings = null)
		{
			if (objectGuids == null)
				throw new ArgumentNullException(nameof(objectGuids));

			var result = new List<ReferenceObject>(objectGuids.Count);
			if (objectGuids.Count == 0)
				return result;

			var notLoaded = new List<Guid>(objectGuids.Count);
			foreach (var objectGuid in objectGuids)
			{
				// Empty guids are skipped silently rather than failing the call.
				if (objectGuid == Guid.Empty)
					continue;

				if (Cache.TryGetObjectUnsafe(objectGuid, out ReferenceObject obj) && !obj.IsNotActual)
					result.Add(obj);
				else
					notLoaded.Add(objectGuid);
			}

			if (notLoaded.Count == 0)
				return result;

			if (ParameterGroup.IsReference)
			{
				// One IsOneOf query for all missing guids, capped at their count, with the
				// caller's load settings.
				var objects = FindWithMaxCount(GetGuidParameter(), Model.Search.ComparisonOperator.IsOneOf, notLoaded, notLoaded.Count, loadSettings);
				result.AddRange(objects);
			}
			else
			{
				if (LinkInfo.RootMasterObject.Changing)
				{
					var addedObjects = LinkInfo.GetAddedObjects();
					if (addedObjects != null)
					{
						// Iterates over a copy because matched guids are removed from notLoaded
						// inside the loop.
						foreach (var objectGuid in notLoaded.ToList())
						{
							var obj = addedObjects.FirstOrDefault(obj_ => obj_._baseObject.Guid == objectGuid);
							if (obj != null)
							{
								notLoaded.Remove(objectGuid);
								result.Add(obj);
							}
						}
					}
				}

				if (notLoaded.Count > 0)
				{
					// Only guids still missing after the added-object search cause a full load;
					// guids absent from the cache after the load are dropped from the result.
					Objects.Load();

					foreach (var objectGuid in notLoaded)
					{
						if (Cache.TryGetObjectUnsafe(objectGuid, out ReferenceObject obj))
							result.Add(obj);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Same steps as the synchronous guid-list overload, with the server query and the
		/// collection load awaited.
		/// </summary>
		public async ValueTask<List<ReferenceObject>> FindAsync(ICollection<Guid> objectGuids, LoadSettings loadSettings = null, CancellationToken token = default)
		{
			if (objectGuids == null)
				throw new ArgumentNullException(nameof(objectGuids));

			var result = new List<ReferenceObject>(objectGuids.Count);
			if (objectGuids.Count == 0)
				return result;

			var notLoaded = new List<Guid>(objectGuids.Count);
			foreach (var objectGuid in objectGuids)
			{
				if (objectGuid == Guid.Empty)
					continue;

				if (Cache.TryGetObjectUnsafe(objectGuid, out ReferenceObject obj) && !obj.IsNotActual)
					result.Add(obj);
				else
					notLoaded.Add(objectGuid);
			}

			if (notLoaded.Count == 0)
				return result;

			if (ParameterGroup.IsReference)
			{
				var objects = await FindWithMaxCountAsync(GetGuidParameter(), Model.Search.ComparisonOperator.IsOneOf, notLoaded, notLoaded.Count, loadSettings, token).ConfigureAwait(false);
				result.AddRange(objects);
			}
			else
			{
				if (LinkInfo.RootMasterObject.Changing)
				{
					var addedObjects = LinkInfo.GetAddedObjects();
					if (addedObjects != null)
					{
						foreach (var objectGuid in notLoaded.ToList())
						{
							var obj = addedObjects.FirstOrDefault(obj_ => obj_._baseObject.Guid == objectGuid);
							if (obj != null)
							{
								notLoaded.Remove(objectGuid);
								result.Add(obj);
							}
						}
					}
				}

				if (notLoaded.Count > 0)
				{
					await Objects.LoadAsync(token).ConfigureAwait(false);

					foreach (var objectGuid in notLoaded)
					{
						if (Cache.TryGetObjectUnsafe(objectGuid, out ReferenceObject obj))
							result.Add(obj);
					}
				}
			}

			return result;
		}

        /// <summary>
        /// Delegates to FindCore, which throws NotSupportedException in this class; a type that
        /// supports unique values must override FindCore.
        /// </summary>
        public virtual ReferenceObject Find(string uniqueValue)
        {
			return FindCore(uniqueValue);
        }

        internal virtual ReferenceObject FindCore(string uniqueValue)
		{
			throw new NotSupportedException();
		}

        /// <summary>
        /// Delegates to FindCoreAsync, which throws NotSupportedException in this class unless
        /// overridden.
        /// </summary>
        public virtual ValueTask<ReferenceObject> FindAsync(string uniqueValue, CancellationToken token = default)
        {
			return FindCoreAsync(uniqueValue, token);
        }

		internal virtual ValueTask<ReferenceObject> FindCoreAsync(string uniqueValue, CancellationToken token = default)
		{
			throw new NotSupportedException();
		}

        /// <summary>
        /// Only one-to-one parameters are searched; an empty guid or a guid not found among them
        /// raises ArgumentException before any query.
        /// </summary>
        public List<ReferenceObject> Find(Guid parameterGuid, object value)
        {
            if (parameterGuid == Guid.Empty)
                throw new ArgumentException(Strings.Messages.ParameterGuidNotSetException, nameof(parameterGuid));

            var parameter = ParameterGroup.OneToOneParameters.Find(parameterGuid) ?? throw new ArgumentException(string.Format(Strings.Messages.ParameterNotFoundInReference, parameterGuid, Name), nameof(parameterGuid));

            return FindWithMaxCount(parameter, Model.Search.ComparisonOperator.Equal, value, -1);
        }

        public ValueTask<List<ReferenceObject>> FindAsync(Guid parameterGuid, object value, CancellationToken token = default)
        {
            if (parameterGuid == Guid.Empty)
                throw new ArgumentException(Strings.Messages.ParameterGuidNotSetException, nameof(parameterGuid));

            var parameter = ParameterGroup.OneToOneParameters.Find(parameterGuid) ?? throw new ArgumentException(string.Format(Strings.Messages.ParameterNotFoundInReference, parameterGuid, Name), nameof(parameterGuid));

            return FindWithMaxCountAsync(parameter, Model.Search.ComparisonOperator.Equal, value, -1, null, token);
        }

        /// <summary>
        /// Equality lookup on the given parameter, with -1 passed as the maximum count.
        /// </summary>
        public List<ReferenceObject> Find(ParameterInfo parameter, object value)
        {
            return FindWithMaxCount(parameter, Model.Search.ComparisonOperator.Equal, value, -1);
        }

        public ValueTask<List<ReferenceObject>> FindAsync(ParameterInfo parameter, object value, CancellationToken token = default)
        {
            return FindWithMaxCountAsync(parameter, Model.Search.ComparisonOperator.Equal, value, -1, null, token);
        }

        public List<ReferenceObject> Find(ParameterInfo parameter, Model.Search.ComparisonOperator op, object value)
		{
			return FindWithMaxCount(parameter, op, value, -1);
		}

        public ValueTask<List<ReferenceObject>> FindAsync(ParameterInfo parameter, Model.Search.ComparisonOperator op, object value, CancellationToken token = default)
        {
            return FindWithMaxCountAsync(parameter, op, value, -1, null, token);
        }

        /// <summary>
        /// The Class system parameter is looked up before the null check on classes runs, since
        /// arguments are evaluated left to right; a null classes still throws before Find is
        /// entered.
        /// </summary>
        public List<ReferenceObject> Find(IEnumerable<Model.Classes.ClassObject> classes)
		{
			return Find(ParameterGroup.Parameters.Find(SystemParameterType.Class), Model.Search.ComparisonOperator.IsOneOf, classes ?? throw new ArgumentNullException(nameof(classes)));
		}

        public ValueTask<List<ReferenceObject>> FindAsync(IEnumerable<Model.Classes.ClassObject> classes, CancellationToken token = default)
		{
			return FindAsync(ParameterGroup.Parameters.Find(SystemParameterType.Class), Model.Search.ComparisonOperator.IsOneOf, classes ?? throw new ArgumentNullException(nameof(classes)), token);
		}
		#endregion

		#region Поиск по фильтру

		/// <summary>
		/// The cast selects the overload that takes a parent, with no parent given.
		/// </summary>
		public List<ReferenceObject> Find(Model.Search.Filter filter, Model.Macros.MacroContext formulaContext = null)
		{
			return Find(filter, (ReferenceObject)null, formulaContext);
		}

		public ValueTask<List<ReferenceObject>> FindAsync(Model.Search.Filter filter, Model.Macros.MacroContext formulaContext = null, CancellationToken token = default)
		{
			return FindAsync(filter, null, formulaContext, token);
		}

		/// <summary>
		/// Passes a null parent to the overload that takes a maximum count.
		/// </summary>
		public List<ReferenceObject> Find(Model.Search.Filter filter, int maxCount, Model.Macros.MacroContext formulaContext = null)
		{
			return Find(filter, maxCount, null, formulaContext);
		}
		
		public ValueTask<List<ReferenceObject>> FindAsync(Model.Search.Filter filter, int maxCount, Model.Macros.MacroContext formulaContext = null, CancellationToken token = default)
		{
			return FindAsync(filter, maxCount, null, formulaContext, null, token);
		}
		
		/// <summary>
		/// The cache shortcut applies only when searchInCache is set, a filter is given and exactly
		/// one object is requested; a cache miss or a stale entry falls through to the server
		/// search with a null parent.
		/// </summary>
		public List<ReferenceObject> Find(Model.Search.Filter filter, int maxCount, bool searchInCache, Model.Macros.MacroContext formulaContext = null)
		{
			if (searchInCache && filter != null && maxCount == 1)
			{
				var obj = Cache.FindObject(filter, formulaContext);
				if (obj != null && !obj.IsNotActual)
					return new List<ReferenceObject>(new[] { obj });
			}
			
			return Find(filter, maxCount, null, formulaContext);
		}

		public async ValueTask<List<ReferenceObject>> FindAsync(Model.Search.Filter filter, int maxCount, bool searchInCache, Model.Macros.MacroContext formulaContext = null, CancellationToken token = default)
		{
			if (searchInCache && filter != null && maxCount == 1)
			{
				var obj = Cache.FindObject(filter, formulaContext);
				if (obj != null && !obj.IsNotActual)
					return new List<ReferenceObject>(new[] { obj });
			}

			return await FindAsync(filter, maxCount, null, formulaContext, token: token).ConfigureAwait(false);
		}

		/// <summary>
		/// When CreateLoader returns null, an empty list is returned instead of null.
		/// </summary>
		public List<ReferenceObject> Find(Model.Search.Filter filter, ReferenceObject parent, Model.Macros.MacroContext formulaContext = null)
		{
			var loader = CreateLoader(filter, parent, formulaContext);
			return loader != null ? loader.RecursiveLoad() : new List<ReferenceObject>();
		}

		public async ValueTask<List<ReferenceObject>> FindAsync(Model.Search.Filter filter, ReferenceObject parent, Model.Macros.MacroContext formulaContext = null, CancellationToken token = default)
		{
			// The loader is created synchronously; only the loading itself is awaited.
			var loader = CreateLoader(filter, parent, formulaContext);
			if (loader is null)
				return new List<ReferenceObject>();

			return await loader.RecursiveLoadAsync(token: token).ConfigureAwait(false);
		}

		/// <summary>Создает объект загрузчика по заданному фильтру и родителю и запрашивает объекты, используя метод RecursiveLoad.</summary>
		public List<ReferenceObject> Find(Model.Search.Filter filter, int maxCount, ReferenceObject parent, Model.Macros.MacroContext formulaContext = null, LoadSettings loadSettings = null)
		{
			// Same as the parent overload, but passes maxCount and loadSettings to RecursiveLoad.
			var loader = CreateLoader(filter, parent, formulaContext);
			return loader != null ? loader.RecursiveLoad(maxCount, loadSettings) : new List<ReferenceObject>();
		}

		public async ValueTask<List<ReferenceObject>> FindAsync(Model.Search.Filter filter, int maxCount, ReferenceObject parent, Model.Macros.MacroContext formulaContext = null, LoadSettings loadSettings = null, CancellationToken token = default)
		{
			var loader = CreateLoader(filter, parent, formulaContext);
			if (loader is null)
				return new List<ReferenceObject>();

			return await loader.RecursiveLoadAsync(maxCount, loadSettings, token).ConfigureAwait(false);
		}
		#endregion

		/// <summary>
		/// ValidateFind checks the link group and slave object, the optional filter is turned into
		/// a server filter, and a dedicated loader built from this reference, the link group and
		/// the slave object fetches the objects in one LoadNext call using this reference's
		/// LoadSettings.
		/// </summary>
		public List<ReferenceObject> Find([NotNull] ParameterGroup anyReferenceLink, [NotNull] ReferenceObject slaveObject, Model.Search.Filter filter = null, Model.Macros.MacroContext formulaContext = null)
		{
			ValidateFind(anyReferenceLink, slaveObject);

			var serverFilter = CreateServerFilter(filter, formulaContext);
			var loader = new AnyReferenceLinkMasterObjectsLoader(this, anyReferenceLink, slaveObject, serverFilter);

			loader.LoadNext(LoadSettings, -1, 0);
			return loader.GetObjects(true);
		}
		#endregion
	}
}
