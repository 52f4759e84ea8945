/*
 * Static batch operations over many reference objects or complex hierarchy links at once. Most
 * methods hand their arguments straight to a save, delete, create, import, master-server or unlock
 * helper, in sync and async pairs. The one with its own logic refreshes last revision names. It
 * first recursively loads children for simple-hierarchy objects whose children are not loaded yet.
 * It then flattens the objects and their descendants and groups their logical object guids by
 * reference. For each reference it asks the server which guids need an update, resolves each name
 * through the object's class naming rule, and sends the names back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// Класс справочника
    /// </summary>
    public partial class Reference : IComparable<Reference>
    {
        /// <summary>
        /// Only instance data whose HierarchyLink is in the Changing state goes into the save set,
        /// and the using block disposes the set after EndChanges returns or throws.
        /// </summary>
        public static bool EndChanges(IEnumerable<ComplexHierarchyLinkInstanceData> hierarchyLinks)
        {
            using (var saveSet = new ComplexHierarchyLinkInstancesSaveSet(hierarchyLinks.Where(x => x.HierarchyLink.Changing)))
                return saveSet.EndChanges();
        }

        /// <summary>
        /// This overload filters on the link's own Changing flag, because it takes the links
        /// themselves rather than instance data wrapping them.
        /// </summary>
        public static async ValueTask<bool> EndChangesAsync(IEnumerable<ComplexHierarchyLink> hierarchyLinks, CancellationToken token = default)
        {
            using (var saveSet = new ComplexHierarchyLinkSaveSet(hierarchyLinks.Where(x => x.Changing)))
                return await saveSet.EndChangesAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Async twin of the synchronous instance-data overload, with the same Changing filter and
        /// disposal of the save set after the awaited call.
        /// </summary>
        public static async ValueTask<bool> EndChangesAsync(IEnumerable<ComplexHierarchyLinkInstanceData> hierarchyLinks, CancellationToken token = default)
        {
            using (var saveSet = new ComplexHierarchyLinkInstancesSaveSet(hierarchyLinks.Where(x => x.HierarchyLink.Changing)))
                return await saveSet.EndChangesAsync(token).ConfigureAwait(false);
        }

        public static List<ComplexHierarchyLink> CheckLooping(IEnumerable<ComplexHierarchyLink> hierarchyLinks)
            => Internal.ReferenceCheckLooping.CheckLooping(hierarchyLinks);

        public static ValueTask<List<ComplexHierarchyLink>> CheckLoopingAsync(IEnumerable<ComplexHierarchyLink> hierarchyLinks, CancellationToken token = default)
            => Internal.ReferenceCheckLooping.CheckLoopingAsync(hierarchyLinks, token);

        public static void Delete(IEnumerable<ReferenceObject> objects)
            => ReferenceObjectDeleteSet.Delete(objects);

        public static ValueTask DeleteAsync(IEnumerable<ReferenceObject> objects, CancellationToken token = default)
            => ReferenceObjectDeleteSet.DeleteAsync(objects, token);

        public static void Delete(IEnumerable<ComplexHierarchyLink> hierarchyLinks)
            => ComplexHierarchyLinkDeleteSet.Delete(hierarchyLinks);

        public static ValueTask DeleteAsync(IEnumerable<ComplexHierarchyLink> hierarchyLinks, CancellationToken token = default)
            => ComplexHierarchyLinkDeleteSet.DeleteAsync(hierarchyLinks, token);

        public static List<ReferenceObject> DeleteDesktopObjects(IEnumerable<ReferenceObject> objects)
            => ReferenceObjectDeleteSet.DeleteDesktopObjects(objects);

        public static ValueTask<List<ReferenceObject>> DeleteDesktopObjectsAsync(IEnumerable<ReferenceObject> objects, CancellationToken token = default)
            => ReferenceObjectDeleteSet.DeleteDesktopObjectsAsync(objects, token);

        /// <summary>
        /// This overload always passes linkFromParents as true; use the next overload to choose the
        /// direction.
        /// </summary>
        public static IReadOnlyCollection<ComplexHierarchyLink> CreateComplexHierarchyLinks(IEnumerable<ReferenceObject> parents, IEnumerable<ReferenceObject> children)
            => ComplexHierarchyLinkCreateSet.Create(parents, children, linkFromParents: true);

        public static IReadOnlyCollection<ComplexHierarchyLink> CreateComplexHierarchyLinks(IEnumerable<ReferenceObject> parents, IEnumerable<ReferenceObject> children, bool linkFromParents)
            => ComplexHierarchyLinkCreateSet.Create(parents, children, linkFromParents);

        /// <summary>
        /// Async counterpart that likewise fixes linkFromParents to true.
        /// </summary>
        public static ValueTask<IReadOnlyCollection<ComplexHierarchyLink>> CreateComplexHierarchyLinksAsync(IEnumerable<ReferenceObject> parents, IEnumerable<ReferenceObject> children, CancellationToken token = default)
            => ComplexHierarchyLinkCreateSet.CreateAsync(parents, children, linkFromParents: true, token);

        public static ValueTask<IReadOnlyCollection<ComplexHierarchyLink>> CreateComplexHierarchyLinksAsync(IEnumerable<ReferenceObject> parents, IEnumerable<ReferenceObject> children, bool linkFromParents, CancellationToken token = default)
            => ComplexHierarchyLinkCreateSet.CreateAsync(parents, children, linkFromParents, token);

        public static void ImportFromParentStructure(IEnumerable<ReferenceObject> objects, SelroLia.DOCs.References.StructureTypes.StructureTypesReferenceObject activeStructure, SelroLia.DOCs.References.StructureTypes.StructureTypesReferenceObject parentStructure, DesignContextObject designContext = null)
            => ImportFromParentStructureSet.ImportFromParentStructure(objects, activeStructure, parentStructure, designContext);

        public static ValueTask ImportFromParentStructureAsync(IEnumerable<ReferenceObject> objects, SelroLia.DOCs.References.StructureTypes.StructureTypesReferenceObject activeStructure, SelroLia.DOCs.References.StructureTypes.StructureTypesReferenceObject parentStructure, DesignContextObject designContext = null, CancellationToken token = default)
            => ImportFromParentStructureSet.ImportFromParentStructureAsync(objects, activeStructure, parentStructure, designContext, token);

        public static void ChangeMasterServer(IReadOnlyCollection<ReferenceObject> objects, ReferenceObject masterServer, string comment = null)
            => MasterServerChangeSet.Change(objects, masterServer, comment);

        public static ValueTask ChangeMasterServerAsync(IReadOnlyCollection<ReferenceObject> objects, ReferenceObject masterServer, string comment = null, CancellationToken token = default)
            => MasterServerChangeSet.ChangeAsync(objects, masterServer, comment, token);

        public static void Unlock(IEnumerable<ReferenceObject> objects)
            => Internal.ReferenceUnlocking.Unlock(objects);

        public static ValueTask UnlockAsync(IEnumerable<ReferenceObject> objects, CancellationToken token = default)
            => Internal.ReferenceUnlocking.UnlockAsync(objects, token);

        /// <summary>
        /// Wraps the single object in a one-element array and runs the batch version on it.
        /// </summary>
        public static void UpdateLastRevisionNames(ReferenceObject @object)
            => UpdateLastRevisionNames(new[] { @object });

        /// <summary>
        /// Async single-object form, built the same way as the synchronous one.
        /// </summary>
        public static ValueTask UpdateLastRevisionNamesAsync(ReferenceObject @object, CancellationToken token = default)
            => UpdateLastRevisionNamesAsync(new[] { @object }, token);

        /// <summary>
        /// Children are loaded before the map is built, so that descendants reached through
        /// Children are present when their logical guids are collected.
        /// </summary>
        public static void UpdateLastRevisionNames(IEnumerable<ReferenceObject> objects)
        {
            var loadingObjects = GetUpdateLastRevisionNamesLoadingObjects(objects);
            if (loadingObjects.Count > 0)
                foreach (var pair in loadingObjects)
                    pair.Key.RecursiveLoad(pair.Value, RelationLoadSettings.RecursiveLoadDirection.Children);

            // The objects sequence is enumerated again here, after the loading pass, so it must
            // yield the same items on every pass.
            var map = GetUpdateLastRevisionNamesMap(objects);
            foreach (var data in map.Values)
            {
                // A reference with no revision support or no non-empty logical guids is skipped
                // without any server call.
                if (data.IsEmpty)
                    continue;

                var server = data.Reference.Connection.Server;
                int referenceId = data.Reference.Id;
                // The server returns the subset of the sent logical guids whose last revision name
                // needs refreshing; a null or empty result means nothing to do for this reference.
                var toUpdate = server.NeedUpdateLastRevisionNames(referenceId, data.LogicalObjectGuids.Keys);
                if (!toUpdate.IsNullOrEmpty())
                {
                    // Another server call fetches the existing revision names and picks one name
                    // per logical guid.
                    var lastRevNames = GetResultLastRevisionNames(toUpdate, data);

                    // The update is sent only when at least one guid received a name, because
                    // guids with no revision names are left out of the result.
                    if (lastRevNames.CountMoreThan(0))
                        server.UpdateLastRevisionNames(referenceId, lastRevNames);
                }
            }
        }

        /// <summary>
        /// Mirrors the synchronous version step by step, awaiting the loads and server calls.
        /// GetResultLastRevisionNames is still called synchronously here.
        /// </summary>
        public static async ValueTask UpdateLastRevisionNamesAsync(IEnumerable<ReferenceObject> objects, CancellationToken token = default)
        {
            var loadingObjects = GetUpdateLastRevisionNamesLoadingObjects(objects);
            if (loadingObjects.Count > 0)
            {
                foreach (var pair in loadingObjects)
                    await pair.Key.RecursiveLoadAsync(pair.Value, RelationLoadSettings.RecursiveLoadDirection.Children, token: token).ConfigureAwait(false);
            }

            var map = GetUpdateLastRevisionNamesMap(objects);
            foreach (var data in map.Values)
            {
                if (data.IsEmpty)
                    continue;

                var server = data.Reference.Connection.Server;
                int referenceId = data.Reference.Id;
                var toUpdate = await server.NeedUpdateLastRevisionNamesAsync(referenceId, data.LogicalObjectGuids.Keys, context: token).ConfigureAwait(false);
                if (!toUpdate.IsNullOrEmpty())
                {
                    var lastRevNames = GetResultLastRevisionNames(toUpdate, data);

                    if (lastRevNames.CountMoreThan(0))
                        await server.UpdateLastRevisionNamesAsync(referenceId, lastRevNames, context: token).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Collects objects from simple-hierarchy references whose children must be loaded, grouped
        /// by reference so each group needs one RecursiveLoad call. Throws ArgumentNullException
        /// for a null sequence. Each group's list is presized to the input count when the input is
        /// an ICollection, otherwise to 8; for example, a list of 3 objects gives every group
        /// capacity 3.
        /// </summary>
        private static Dictionary<Reference, List<ReferenceObject>> GetUpdateLastRevisionNamesLoadingObjects(IEnumerable<ReferenceObject> objects)
        {
            if (objects == null)
                throw new ArgumentNullException(nameof(objects));

            var capacity = objects is System.Collections.ICollection collection ? collection.Count : 8;
            var loadingObjects = new Dictionary<Reference, List<ReferenceObject>>();

            foreach (var o in objects)
                if (o.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                    FillUpdateLastRevisionNamesLoadingObjects(o, loadingObjects, capacity);

            return loadingObjects;
        }

        private static void FillUpdateLastRevisionNamesLoadingObjects(ReferenceObject ro, Dictionary<Reference, List<ReferenceObject>> loadingObjects, int capacity)
        {
            // When children are already loaded, the walk descends into them to find deeper objects
            // that are not loaded yet. Otherwise the object itself is queued, and its subtree is
            // loaded later.
            if (ro.IsChildrenLoaded)
            {
                foreach (var o in ro.Children)
                    FillUpdateLastRevisionNamesLoadingObjects(o, loadingObjects, capacity);
            }
            else
            {
                // Creates the list for a reference on first sight, so objects from different
                // references never mix.
                if (!loadingObjects.TryGetValue(ro.Reference, out var list))
                    loadingObjects.Add(ro.Reference, list = new List<ReferenceObject>(capacity));

                list.Add(ro);
            }
        }

        /// <summary>
        /// Starts with a copy of the given objects and appends their descendants. Each
        /// per-reference dictionary is presized to the total count of all objects, not only those
        /// of its own reference.
        /// </summary>
        private static Dictionary<Reference, UpdateLastRevisionNamesData> GetUpdateLastRevisionNamesMap(IEnumerable<ReferenceObject> objects)
        {
            var objectsWithChildren = objects.ToList();
            // AddChildrenToList appends to objectsWithChildren while this call enumerates the
            // original sequence, not the list being grown.
            objects.ForEach(ro => AddChildrenToList(objectsWithChildren, ro));
            var map = new Dictionary<Reference, UpdateLastRevisionNamesData>();
            foreach (var o in objectsWithChildren)
            {
                if (!map.TryGetValue(o.Reference, out var data))
                    map.Add(o.Reference, data = new UpdateLastRevisionNamesData(o.Reference, objectsWithChildren.Count));
                data.Add(o);
            }

            return map;
        }

        /// <summary>
        /// Per-reference accumulator. It maps logical object guids to one representative object,
        /// whose class later supplies the revision naming rule.
        /// </summary>
        private sealed class UpdateLastRevisionNamesData
        {
            public UpdateLastRevisionNamesData(Reference reference, int capacity)
            {
                Reference = reference;
                // Revision support is read once when the accumulator is created and applies to
                // every object added later.
                SupportsRevisions = reference.ParameterGroup.SupportsRevisions;
                LogicalObjectGuids = new Dictionary<Guid, ReferenceObject>(capacity);
            }

            public Reference Reference { get; }

            public bool SupportsRevisions { get; }

            /// <summary>
            /// Keyed by logical guid, so several objects sharing one logical guid collapse into a
            /// single entry, and the last one added wins.
            /// </summary>
            public Dictionary<Guid, ReferenceObject> LogicalObjectGuids { get; }

            public bool IsEmpty => LogicalObjectGuids.Count == 0;

            public void Add(ReferenceObject ro)
            {
                // Objects of references without revision support are ignored, which leaves IsEmpty
                // true and skips that reference entirely.
                if (!SupportsRevisions)
                    return;

                var guid = ro.SystemFields.LogicalObjectGuid;
                // Objects whose logical guid is Guid.Empty are not recorded.
                if (guid != Guid.Empty)
                    LogicalObjectGuids[guid] = ro;
            }

            public override string ToString() => $"{Reference} Count: {LogicalObjectGuids.Count}";
        }

        private static void AddChildrenToList(List<ReferenceObject> objects, ReferenceObject obj)
        {
            // Descent stops at non-simple hierarchies, partial objects and objects without
            // children. The direct children are appended before recursion, so an object's children
            // precede its grandchildren in the list.
            if (obj.Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Simple || obj.IsPartial || !obj.HasChildren)
                return;

            objects.AddRange(obj.Children);
            obj.Children.ForEach(o => AddChildrenToList(objects, o));
        }

        /// <summary>
        /// The server is asked for existing revision names of actual versions only. Every guid it
        /// returns must be a key of data.LogicalObjectGuids, because the indexer is used to find
        /// the object whose class supplies the naming rule.
        /// </summary>
        private static Dictionary<Guid, string> GetResultLastRevisionNames(List<Guid> toUpdate, UpdateLastRevisionNamesData data)
        {
            var lastRevNamesValues = data.Reference.Connection.Server.GetExistingRevisionNames(data.Reference.Id, toUpdate, actualVersionsOnly: true);
            var lastRevNames = new Dictionary<Guid, string>(toUpdate.Count);
            foreach (var pair in lastRevNamesValues)
            {
                var logicalObjectGuid = pair.Key;
                var revNames = pair.Value;
                if (!revNames.IsNullOrEmpty())
                {
                    // When the naming rule returns null, the last name in the server's list is
                    // used. For example, with names A, B and C and no rule result, the name is C.
                    string lastRevName = data.LogicalObjectGuids[logicalObjectGuid].Class.RevisionNamingRule.GetLastRevisionName(revNames) ?? revNames.Last();
                    lastRevNames.Add(logicalObjectGuid, lastRevName);
                }
            }

            return lastRevNames;
        }

        /// <summary>
        /// A reference object that reports itself as the root through IsRoot; it adds no other
        /// behaviour beyond the base ReferenceObject constructor.
        /// </summary>
        internal class RootReferenceObject : ReferenceObject
        {
            public RootReferenceObject(Reference reference) : base(reference) { }

            internal override bool IsRoot => true;
        }
    }
}
