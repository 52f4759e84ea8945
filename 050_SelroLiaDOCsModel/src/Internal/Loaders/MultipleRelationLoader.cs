/*
 * Abstract base for loaders that fetch related objects for many master objects in one request. The
 * constructor fixes the root objects, the master objects (the roots themselves when none are
 * given), the relation and the path to the root. Subclasses supply the master groups and fill
 * ObjectCollections with RelationObjects entries, and Distinct then removes duplicate objects
 * inside each entry. GetOptimizeRequestParameters decides which ids and which part of the path to
 * send, and the CreateLoadSettingsCore methods add the Prototype state when it applies. The
 * list-style ObjectLoaderBase members are stubbed here to throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using LinkInfo = SelroLia.DOCs.Model.References.Links.LinkInfo;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal abstract class MultipleRelationLoader : ObjectLoaderBase
    {
        /// <summary>
        /// Cap on master ids sent in one request: with 800 masters and 3 roots, 800 ≤ 1000, so the
        /// master ids are sent rather than the root ids.
        /// </summary>
        protected const int MaxMasterIds = 1000;

        protected abstract IEnumerable<IGrouping<ClassObject, ReferenceObject>> GetMasterObjectGroups();

        /// <summary>
        /// rootObjects must hold at least one item, because First() throws on an empty sequence. A
        /// null masterObjects makes the roots serve as the masters.
        /// </summary>
        protected MultipleRelationLoader(IEnumerable<ReferenceObject> rootObjects, ParameterGroup relation,
            IEnumerable<DesktopObject> masterObjects, List<int> pathToRoot)
            : base(rootObjects.First(), null)
        {
            RootObjects = rootObjects.TakeArray();
            MasterObjects = masterObjects?.TakeCollection() ?? RootObjects;
            ObjectCollections = new Dictionary<int, List<RelationObjects>>(MasterObjects.Count);
            PathToRoot = pathToRoot;
            Relation = relation;
        }

        protected ReferenceObject[] RootObjects { get; }

        protected ICollection<DesktopObject> MasterObjects { get; }

        protected Dictionary<int, List<RelationObjects>> ObjectCollections { get; }

        protected List<int> PathToRoot { get; }

        protected ParameterGroup Relation { get; }

        /// <summary>
        /// Removes duplicates inside each RelationObjects of every list; it does not merge entries
        /// across lists or keys.
        /// </summary>
        protected void Distinct()
        {
            foreach (var relationObjects in ObjectCollections.Values.SelectMany(list => list))
                relationObjects.Distinct();
        }

        /// <summary>
        /// The Prototype state is added when the load settings are in prototype mode, or when
        /// loadPrototypes is true. When loadPrototypes is null, the first master's reference
        /// decides. An explicit false does not cancel the settings' own prototype mode.
        /// </summary>
        protected ObjectLoadSettings CreateLoadSettingsCore(LoadSettings loadSettings,
            bool? loadPrototypes = null)
        {
            var result = CreateLoadSettings(loadSettings, -1);

            if (loadSettings._prototypeMode)
                result.AddState(ReferenceDataObject.States.Prototype);

            var prototype = loadPrototypes ?? GetPrototypeMode();

            if (prototype)
                result.AddState(ReferenceDataObject.States.Prototype);

            return result;
        }

        /// <summary>
        /// Async counterpart of CreateLoadSettingsCore with the same prototype rules; keep both in
        /// step when changing either.
        /// </summary>
        protected async ValueTask<ObjectLoadSettings> CreateLoadSettingsCoreAsync(LoadSettings loadSettings,
            CancellationToken token, bool? loadPrototypes = null)
        {
            var result = await CreateLoadSettingsAsync(loadSettings, -1, token: token).ConfigureAwait(false);

            if (loadSettings._prototypeMode)
                result.AddState(ReferenceDataObject.States.Prototype);

            var prototype = loadPrototypes ?? GetPrototypeMode();

            if (prototype)
                result.AddState(ReferenceDataObject.States.Prototype);

            return result;
        }

        /// <summary>
        /// Only the first master's reference is consulted; with no masters the result is false.
        /// </summary>
        private bool GetPrototypeMode()
        {
            var prototypeModel = false;
            if (MasterObjects.Count > 0)
                prototypeModel = MasterObjects.First().Reference.PrototypeMode;
            return prototypeModel;
        }

        /// <summary>
        /// For a hierarchy slave table, or when any master is a ComplexHierarchyLink, ids come from
        /// all masters into a HashSet, so repeats collapse. Otherwise they follow
        /// GetMasterObjectGroups in group order as a List, so repeats stay and the ids reflect what
        /// the subclass groups.
        /// </summary>
        private IReadOnlyCollection<int> GetMasterIdsParameters()
        {
            if ((Relation.SlaveGroup?.IsHierarchyTable ?? false) ||
                MasterObjects.Any(obj => obj is ComplexHierarchyLink))
            {
                var result = new HashSet<int>(MasterObjects.Count);

                foreach (var masterObject in MasterObjects)
                    result.Add(masterObject.Id);

                return result;
            }
            else
            {
                var result = new List<int>(MasterObjects.Count);

                foreach (var group in GetMasterObjectGroups())
                foreach (var masterObject in group)
                    result.Add(masterObject.Id);

                return result;
            }
        }

        /// <summary>
        /// Returns null when there are no master ids, and callers must handle that.
        /// </summary>
        private RequestParameters GetMasterRequestParameters(List<int> pathToRoot)
        {
            var masterIds = GetMasterIdsParameters();
            if (masterIds.Count == 0)
                return null;

            return new RequestParameters(masterIds, pathToRoot);
        }

        /// <summary>
        /// Fallback that sends the distinct root ids together with the full PathToRoot.
        /// </summary>
        private RequestParameters GetRootRequestParameters()
        {
            var masterIds = new HashSet<int>(RootObjects.Length);

            foreach (var root in RootObjects)
                masterIds.Add(root.Id);

            return new RequestParameters(masterIds, PathToRoot);
        }

        /// <summary>
        /// With a path of 0 or 1 steps, the master ids go with the whole path. Otherwise, when
        /// allowed and the master ids number no more than the roots or no more than 1000, they go
        /// with only the first path step. A single IsRoot root sends master ids with the first
        /// step, and anything else sends the root ids with the full path. Example: path [5,7,9],
        /// 1500 masters and 2 non-root roots skip both master branches and send the 2 root ids with
        /// [5,7,9].
        /// </summary>
        protected RequestParameters GetOptimizeRequestParameters(bool allowMaxMasterIdsOptimization = true)
        {
            if (PathToRoot.Count <= 1)
                return GetMasterRequestParameters(PathToRoot);

            if (allowMaxMasterIdsOptimization)
            {
                var masterIds = GetMasterIdsParameters();
                // Zero master ids return null here at once, without trying the root fallback
                // below.
                if (masterIds.Count == 0)
                    return null;

                // если мастер-объектов,
                // список идентификаторов которых надо передать в параметрах запроса на сервер, меньше
                if (masterIds.Count <= RootObjects.Length || masterIds.Count <= MaxMasterIds)
                {
                    return new RequestParameters(masterIds,
                        new List<int>(PathToRoot.Count > 0 ? new[] { PathToRoot[0] } : new int[0]));
                }
            }

            // Reached when the optimization is disabled or the master ids exceed both limits; the
            // master ids are recomputed and may again be null.
            if (RootObjects.Length == 1 && RootObjects[0].IsRoot)
            {
                return GetMasterRequestParameters(PathToRoot.Count > 0
                    ? new List<int>(new[] { PathToRoot[0] })
                    : new List<int>());
            }

            return GetRootRequestParameters();
        }

        #region ObjectLoaderBase

        public override void CopyTo(ObjectLoaderBase target)
        {
            throw new System.NotSupportedException();
        }

        public override void LoadNext(LoadSettings loadSettings, int count, int offset = 0)
        {
            throw new System.NotSupportedException();
        }

        public override ValueTask LoadNextAsync(LoadSettings loadSettings, int count, int offset = 0,
            CancellationToken token = default)
        {
            throw new System.NotSupportedException();
        }

        public override void LoadChunk(System.Action<ChunkObjectsArgs> onPartLoaded, LoadSettings loadSettings,
            int count, int offset = 0)
        {
            throw new System.NotSupportedException();
        }

        public override IAsyncEnumerable<ChunkObjectsArgs> LoadChunkAsync(LoadSettings loadSettings, int count,
            int offset = 0, CancellationToken token = default)
        {
            throw new System.NotSupportedException();
        }

        public override int CountLoaded
        {
            get { throw new System.NotSupportedException(); }
        }

        public override List<ReferenceObject> RecursiveLoad(int maxCount, LoadSettings loadSettings)
        {
            throw new System.NotSupportedException();
        }

        public override ValueTask<List<ReferenceObject>> RecursiveLoadAsync(int maxCount, LoadSettings loadSettings,
            CancellationToken token = default)
        {
            throw new System.NotSupportedException();
        }

        public override bool Contains(ReferenceObject item)
        {
            throw new System.NotSupportedException();
        }

        public override void CopyTo(System.Array array, int arrayIndex)
        {
            throw new System.NotSupportedException();
        }

        public override void Replace(ReferenceObject oldObject, ReferenceObject newObject)
        {
            throw new System.NotSupportedException();
        }

        public override ReferenceObject GetObject(int index)
        {
            throw new System.NotSupportedException();
        }

        public override int IndexOf(ReferenceObject item)
        {
            throw new System.NotSupportedException();
        }

        public override void AddObject(ReferenceObject @object)
        {
            throw new System.NotSupportedException();
        }

        public override bool RemoveObject(ReferenceObject @object)
        {
            throw new System.NotSupportedException();
        }

        public override List<ReferenceObject> GetObjects(bool notNull = false)
        {
            throw new System.NotSupportedException();
        }

        public override void SetObjects(List<ReferenceObject> objects)
        {
            throw new System.NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Holds the objects and complex hierarchy links loaded for one LinkInfo. Both lists are
        /// created on first access of Objects or Links, and the IsEmpty properties read the fields,
        /// so checking them allocates nothing.
        /// </summary>
        protected class RelationObjects
        {
            private readonly Lazy<Reference> _relationReference;
            private List<ReferenceObject> _objects;
            private List<ComplexHierarchyLink> _links;

            public RelationObjects(LinkInfo linkInfo)
            {
                LinkInfo = linkInfo;
                // The link's reference is resolved once, on the first read of RelationReference.
                _relationReference = new Lazy<Reference>(GetRelationReference);
            }

            public LinkInfo LinkInfo { get; }

            public List<ReferenceObject> Objects => _objects ??= new List<ReferenceObject>();

            public List<ComplexHierarchyLink> Links => _links ??= new List<ComplexHierarchyLink>();

            public bool IsEmptyObjects => _objects.IsNullOrEmpty();

            public bool IsEmptyLinks => _links.IsNullOrEmpty();

            public Reference RelationReference => _relationReference.Value;

            /// <summary>
            /// Only these four link kinds expose a LinkReference; any other LinkInfo yields null.
            /// </summary>
            private Reference GetRelationReference()
            {
                switch (LinkInfo)
                {
                    case OneToOneLink linkInfo:
                        return linkInfo.LinkReference;
                    case OneToManyRelation linkInfo:
                        return linkInfo.LinkReference;
                    case OneToOneLinkToComplexHierarchy linkInfo:
                        return linkInfo.LinkReference;
                    case OneToManyLinkToComplexHierarchy linkInfo:
                        return linkInfo.LinkReference;
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Removes duplicates by ReferenceObject equality and replaces the list only when some
            /// were found: [A,B,A] gives a 3-versus-2 count, so a two-item list replaces it. The
            /// new list follows HashSet enumeration, which does not guarantee the original order.
            /// </summary>
            public void Distinct()
            {
                if (_objects == null || _objects.Count <= 1)
                    return;

                var objects = new HashSet<ReferenceObject>(_objects);
                if (_objects.Count != objects.Count)
                    _objects = new List<ReferenceObject>(objects);
            }
        }

        /// <summary>
        /// Immutable pair of the ids to query and the path sent with them.
        /// </summary>
        protected sealed class RequestParameters
        {
            public readonly IReadOnlyCollection<int> MasterIds;
            public readonly List<int> PathToRoot;

            public RequestParameters(IReadOnlyCollection<int> masterIds, List<int> pathToRoot)
            {
                MasterIds = masterIds;
                PathToRoot = pathToRoot;
            }
        }
    }
}
