/*
 * Builds an in-memory tree of loaded relations that starts from one or more root objects of a
 * single kind, either ReferenceObject or ComplexHierarchyLink; the kind is fixed at construction
 * as Mode. Fill and Load, and their static and async counterparts, clear the previous result, skip
 * roots that are still new, and walk the RelationLoadSettings tree. Each setting with Load set
 * becomes a Relation, whose objects, Link pairs or hierarchy links come either from the loader
 * classes or from data the masters already hold. Child settings recurse through LoadChildRelations
 * into SlaveRelations. Load first fetches missing parameters and to-one links of the roots in one
 * batch and can load the roots recursively, while Fill goes straight to the relation settings. A
 * List<int> path of group ids is passed from each relation toward the root and handed to the
 * loaders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Links
{
    // Представление дерева отношений объектов в виде дерева в оперативной памяти.
    public class RelationTree
    {
        /// <summary>
        /// Set once by the constructor from the kind of the first root. Mode itself is read only
        /// for the exception messages in Load and LoadAsync; every other branch tests the runtime
        /// type of _rootObjects (ReferenceObject[] or ComplexHierarchyLink[]) instead.
        /// </summary>
        public enum LoadingMode
        {
            // Заполнено дерево, основанное на объектах.
            Objects = 0,
            // Заполнено дерево, основанное на связях в иерархии.
            HierarchyLinks = 1
        };

        // Корневой объект для поддеревьев.
        private readonly DesktopObject[] _rootObjects;

        /// <summary>
        /// Built on the first read of RootObjects and kept afterwards. It is a list copy of the
        /// root array taken at that moment, so it also contains roots that PrepareRootObjects later
        /// skips because they are new.
        /// </summary>
        private ReadOnlyCollection<ReferenceObject> _rootObjectsCollection;
        /// <summary>
        /// Same lazy pattern as _rootObjectsCollection, for the hierarchy-link mode; in Objects
        /// mode it becomes an empty collection rather than null.
        /// </summary>
        private ReadOnlyCollection<ComplexHierarchyLink> _rootHierarchyLinksCollection;
        /// <summary>
        /// Top-level relations of the last Fill or Load; PrepareRootObjects clears it at the start
        /// of each run. Besides one relation per enabled root setting, it also receives the
        /// relations that FillAnyReference builds through LoadRootRelations below each
        /// any-reference sub relation. So entries here can have a non-null MasterRelation.
        /// </summary>
        private readonly List<Relation> _relations = new List<Relation>();

        /// <summary>
        /// Accepts exactly the two supported root kinds. The array is created with the concrete
        /// element type, because later code decides the mode by testing whether _rootObjects is a
        /// ReferenceObject[] or a ComplexHierarchyLink[].
        /// </summary>
        public RelationTree(DesktopObject rootObject)
        {
            if (rootObject is null)
            {
                throw new ArgumentNullException(nameof(rootObject));
            }

            if (rootObject is ReferenceObject referenceObject)
            {
                _rootObjects = new ReferenceObject[] { referenceObject };
                Mode = LoadingMode.Objects;
            }
            else if (rootObject is ComplexHierarchyLink hierarchyLink)
            {
                _rootObjects = new ComplexHierarchyLink[] { hierarchyLink };
                Mode = LoadingMode.HierarchyLinks;
            }
            else
            {
                // Any other DesktopObject subtype is rejected here, with the full type name as the
                // message, so no later method has to handle a third kind.
                throw new NotSupportedException(rootObject.GetType().FullName);
            }
        }

        /// <summary>
        /// The first element decides the kind. Later elements of the other kind, or of any other
        /// type, are left out by OfType without an error. An empty sequence, or one whose first
        /// element is null, makes FirstOrDefault yield null and throws ArgumentException.
        /// </summary>
        public RelationTree(IEnumerable<DesktopObject> rootObjects)
        {
            if (rootObjects is null)
            {
                throw new ArgumentNullException(nameof(rootObjects));
            }

            DesktopObject first = rootObjects.FirstOrDefault()
                ?? throw new ArgumentException(nameof(rootObjects));
            if (first is ReferenceObject)
            {
                // A sequence that already is an array of the matching element type is kept as the
                // same instance, not copied, so later changes the caller makes to that array show
                // up in the tree. Any other sequence is enumerated a second time, after
                // FirstOrDefault, and materialized into a new array.
                _rootObjects = rootObjects is ReferenceObject[] references
                    ? references
                    : rootObjects.OfType<ReferenceObject>().ToArray();
                Mode = LoadingMode.Objects;
            }
            else if (first is ComplexHierarchyLink)
            {
                // Same rule as the ReferenceObject branch: a ComplexHierarchyLink[] is kept as is,
                // and anything else is filtered and copied.
                _rootObjects = rootObjects is ComplexHierarchyLink[] hlinks
                    ? hlinks
                    : rootObjects.OfType<ComplexHierarchyLink>().ToArray();
                Mode = LoadingMode.HierarchyLinks;
            }
            else
            {
                throw new NotSupportedException(first.GetType().FullName);
            }
        }

        public LoadingMode Mode { get; }

        /// <summary>
        /// The first root of the unfiltered array in Objects mode, otherwise null. Load and
        /// PrepareLoadRootObjectsParameters use its Reference and MainGroup for the whole batch;
        /// they are reached only when the prepared roots are a ReferenceObject array.
        /// </summary>
        public ReferenceObject RootObject =>
            _rootObjects is ReferenceObject[] references ? references[0] : null;

        /// <summary>
        /// Built lazily on first access; in HierarchyLinks mode it is an empty collection, unlike
        /// RootObject, which is null.
        /// </summary>
        public ReadOnlyCollection<ReferenceObject> RootObjects => _rootObjectsCollection ??= CreateObjectsCollection();

        /// <summary>
        /// The first hierarchy-link root, or null in Objects mode; the counterpart of RootObject.
        /// </summary>
        public ComplexHierarchyLink RootHierarchyLink =>
            _rootObjects is ComplexHierarchyLink[] hlinks ? hlinks[0] : null;

        /// <summary>
        /// Built lazily; empty rather than null in Objects mode.
        /// </summary>
        public ReadOnlyCollection<ComplexHierarchyLink> RootHierarchyLinks => _rootHierarchyLinksCollection ??= CreateHierarchyLinksCollection();

        /// <summary>
        /// AsReadOnly wraps the live _relations list. A collection obtained before a later Fill or
        /// Load therefore changes with it: PrepareRootObjects clears the list and the new run
        /// refills it.
        /// </summary>
        public ReadOnlyCollection<Relation> Relations => _relations.AsReadOnly();

        /// <summary>
        /// Only forwarded to MultipleLinkLoader and MultipleAnyReferenceLinkLoader. The object-list
        /// path in FillObjectLinks, the product and applicability relations and the root parameter
        /// step do not read it.
        /// </summary>
        public bool SetObjectsInLinks { get; set; }

        /// <summary>
        /// When true, the Fill* link methods first sort masters by what their links already hold.
        /// Reached targets are taken as they are, and target ids are resolved through
        /// linkSettings.StaticReference when it is set and otherwise left unresolved. Only masters
        /// with nothing usable go to the loaders.
        /// </summary>
        public bool LoadOnlyUnloadedRelations { get; set; }

        /// <summary>
        /// Passed only to the MultipleLinkLoader constructor. Object lists, any-reference links,
        /// hierarchy, product and applicability relations are loaded without it. The static Fill
        /// overloads that take a single root leave it null.
        /// </summary>
        public MacroContext FilterContext { get; set; }

        #region Fill

        /// <summary>
        /// Builds relations straight from settings.Relations. Unlike Load, it loads no parameters
        /// of the roots, does not take to-one relations from already loaded link data, and does not
        /// load the roots recursively. A null settings throws here, while Load tolerates it.
        /// </summary>
        public void Fill(LoadSettings settings)
        {
            if (settings is null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // Also clears _relations. When every root is new the array is empty, and the tree ends
            // with no relations instead of sending new objects to the loaders.
            var rootObjects = PrepareRootObjects();
            if (rootObjects.Length != 0)
            {
                LoadRootRelations(rootObjects, settings.Relations);
            }
        }

        /// <summary>
        /// Same steps as Fill; the token goes to every awaited loader call below.
        /// </summary>
        public async ValueTask FillAsync(LoadSettings settings, CancellationToken token = default)
        {
            if (settings is null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            var rootObjects = PrepareRootObjects();
            if (rootObjects.Length != 0)
            {
                await LoadRootRelationsAsync(rootObjects, settings.Relations, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs three steps in a fixed order. First, parameters and to-one links of the roots are
        /// fetched in one batch and turned into relations. Then the roots are loaded recursively in
        /// loadDirection. Last, the remaining relation settings are filled. A null settings skips
        /// the first step and leaves linkSettingsToLoad null, so only the recursive load can still
        /// happen.
        /// </summary>
        public void Load(
            LoadSettings settings,
            RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad)
        {
            DesktopObject[] rootObjects = PrepareRootObjects()!;
            if (rootObjects is null)
            {
                throw new InvalidOperationException(Mode.EnumToString());
            }
            if (rootObjects.Length == 0)
            {
                return;
            }

            List<RelationLoadSettings> linkSettingsToLoad = null;
            // Only ReferenceObject roots get the parameter step and the recursive load. For
            // ComplexHierarchyLink roots linkSettingsToLoad stays null, and LoadRootRelations then
            // returns at once.
            if (rootObjects is ReferenceObject[] objects)
            {
                if (settings != null)
                {
                    linkSettingsToLoad = LoadRootObjectsParameters(objects, settings);
                }
                if (loadDirection != RelationLoadSettings.RecursiveLoadDirection.NotLoad)
                {
                    // RootObject is the first entry of the unfiltered root array. Its Reference
                    // loads the whole filtered batch objects, so all roots are expected to share
                    // that Reference.
                    RootObject.Reference.RecursiveLoad(objects, loadDirection, settings);
                }
            }
            // linkSettingsToLoad holds only the enabled settings that are not to-one links. The
            // to-one settings were already turned into relations and added to _relations by
            // LoadRootObjectsParameters, so they come first in Relations.
            LoadRootRelations(rootObjects, linkSettingsToLoad);
        }

        /// <summary>
        /// Same order as Load. The parameter step awaits the async loader, and the recursive load
        /// goes through RecursiveLoadAsync of RootObject's Reference.
        /// </summary>
        public async ValueTask LoadAsync(
            LoadSettings settings,
            RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad,
            CancellationToken token = default)
        {
            DesktopObject[] rootObjects = PrepareRootObjects();
            if (rootObjects is null)
            {
                throw new InvalidOperationException(Mode.EnumToString());
            }
            if (rootObjects.Length == 0)
            {
                return;
            }

            List<RelationLoadSettings> linkSettingsToLoad = null;
            if (rootObjects is ReferenceObject[] objects)
            {
                if (settings != null)
                {
                    linkSettingsToLoad = await LoadRootObjectsParametersAsync(objects, settings, token).ConfigureAwait(false);
                }
                if (loadDirection != RelationLoadSettings.RecursiveLoadDirection.NotLoad)
                {
                    await RootObject.Reference.RecursiveLoadAsync(objects, loadDirection, settings, token).ConfigureAwait(false);
                }
            }
            await LoadRootRelationsAsync(rootObjects, linkSettingsToLoad, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a throwaway tree and returns its Relations wrapper. A null root returns an empty
        /// collection instead of reaching the constructor, which would throw. FilterContext stays
        /// null on this path.
        /// </summary>
        public static ReadOnlyCollection<Relation> Fill(
            DesktopObject rootObject,
            LoadSettings settings,
            bool setObjectsInLinks = false,
            bool loadOnlyUnloadedRelations = false)
        {
            if (rootObject is null)
            {
                return ObjectHelper.EmptyReadOnlyCollection<Relation>();
            }

            var tree = new RelationTree(rootObject)
            {
                SetObjectsInLinks = setObjectsInLinks,
                LoadOnlyUnloadedRelations = loadOnlyUnloadedRelations,
            };
            tree.Fill(settings);
            return tree.Relations;
        }

        /// <summary>
        /// Async counterpart of the wrapper above, with the same null handling and no
        /// FilterContext.
        /// </summary>
        public static async ValueTask<ReadOnlyCollection<Relation>> FillAsync(
            DesktopObject rootObject,
            LoadSettings settings,
            bool setObjectsInLinks = false,
            bool loadOnlyUnloadedRelations = false,
            CancellationToken token = default)
        {
            if (rootObject is null)
            {
                return ObjectHelper.EmptyReadOnlyCollection<Relation>();
            }

            var tree = new RelationTree(rootObject)
            {
                SetObjectsInLinks = setObjectsInLinks,
                LoadOnlyUnloadedRelations = loadOnlyUnloadedRelations,
            };
            await tree.FillAsync(settings, token).ConfigureAwait(false);
            return tree.Relations;
        }

        /// <summary>
        /// A sequence that IsNullOrEmpty reports as null or empty returns an empty collection.
        /// Otherwise the constructor rules apply: the first element picks the mode, and elements of
        /// the other kind are dropped.
        /// </summary>
        public static ReadOnlyCollection<Relation> Fill(
            IEnumerable<DesktopObject> rootObjects,
            LoadSettings settings,
            bool setObjectsInLinks = false,
            bool loadOnlyUnloadedRelations = false,
            MacroContext filterContext = null)
        {
            if (rootObjects.IsNullOrEmpty())
            {
                return ObjectHelper.EmptyReadOnlyCollection<Relation>();
            }

            var tree = new RelationTree(rootObjects)
            {
                SetObjectsInLinks = setObjectsInLinks,
                LoadOnlyUnloadedRelations = loadOnlyUnloadedRelations,
                FilterContext = filterContext,
            };
            tree.Fill(settings);
            return tree.Relations;
        }

        /// <summary>
        /// Async counterpart of the multi-root Fill wrapper; the token is passed on to
        /// tree.FillAsync.
        /// </summary>
        public static async ValueTask<ReadOnlyCollection<Relation>> FillAsync(
            IEnumerable<DesktopObject> rootObjects,
            LoadSettings settings,
            bool setObjectsInLinks = false,
            bool loadOnlyUnloadedRelations = false,
            MacroContext filterContext = null,
            CancellationToken token = default)
        {
            if (rootObjects.IsNullOrEmpty())
            {
                return ObjectHelper.EmptyReadOnlyCollection<Relation>();
            }

            var tree = new RelationTree(rootObjects)
            {
                SetObjectsInLinks = setObjectsInLinks,
                LoadOnlyUnloadedRelations = loadOnlyUnloadedRelations,
                FilterContext = filterContext,
            };
            await tree.FillAsync(settings, token).ConfigureAwait(false);
            return tree.Relations;
        }

        /// <summary>
        /// Single-root wrapper for the instance Load. Unlike the single-root Fill wrappers, it does
        /// pass filterContext on to the tree.
        /// </summary>
        public static ReadOnlyCollection<Relation> Load(
            DesktopObject rootObject,
            LoadSettings settings,
            bool setObjectsInLinks = false,
            bool loadOnlyUnloadedRelations = false,
            RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad,
            MacroContext filterContext = null)
        {
            if (rootObject is null)
            {
                return ObjectHelper.EmptyReadOnlyCollection<Relation>();
            }

            var tree = new RelationTree(rootObject)
            {
                SetObjectsInLinks = setObjectsInLinks,
                LoadOnlyUnloadedRelations = loadOnlyUnloadedRelations,
                FilterContext = filterContext,
            };
            tree.Load(settings, loadDirection);
            return tree.Relations;
        }

        /// <summary>
        /// Async counterpart of the single-root Load wrapper.
        /// </summary>
        public static async ValueTask<ReadOnlyCollection<Relation>> LoadAsync(
            DesktopObject rootObject,
            LoadSettings settings,
            bool setObjectsInLinks = false,
            bool loadOnlyUnloadedRelations = false,
            RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad,
            MacroContext filterContext = null,
            CancellationToken token = default)
        {
            if (rootObject is null)
            {
                return ObjectHelper.EmptyReadOnlyCollection<Relation>();
            }

            var tree = new RelationTree(rootObject)
            {
                SetObjectsInLinks = setObjectsInLinks,
                LoadOnlyUnloadedRelations = loadOnlyUnloadedRelations,
                FilterContext = filterContext,
            };
            await tree.LoadAsync(settings, loadDirection, token).ConfigureAwait(false);
            return tree.Relations;
        }

        /// <summary>
        /// Multi-root Load wrapper; the parameter step and the recursive load run only when the
        /// first root is a ReferenceObject.
        /// </summary>
        public static ReadOnlyCollection<Relation> Load(
            IEnumerable<DesktopObject> rootObjects,
            LoadSettings settings,
            bool setObjectsInLinks = false,
            bool loadOnlyUnloadedRelations = false,
            RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad,
            MacroContext filterContext = null)
        {
            if (rootObjects.IsNullOrEmpty())
            {
                return ObjectHelper.EmptyReadOnlyCollection<Relation>();
            }

            var tree = new RelationTree(rootObjects)
            {
                SetObjectsInLinks = setObjectsInLinks,
                LoadOnlyUnloadedRelations = loadOnlyUnloadedRelations,
                FilterContext = filterContext,
            };
            tree.Load(settings, loadDirection);
            return tree.Relations;
        }

        /// <summary>
        /// Async counterpart of the multi-root Load wrapper.
        /// </summary>
        public static async ValueTask<ReadOnlyCollection<Relation>> LoadAsync(
            IEnumerable<DesktopObject> rootObjects,
            LoadSettings settings,
            bool setObjectsInLinks = false,
            bool loadOnlyUnloadedRelations = false,
            RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad,
            MacroContext filterContext = null,
            CancellationToken token = default)
        {
            if (rootObjects.IsNullOrEmpty())
            {
                return ObjectHelper.EmptyReadOnlyCollection<Relation>();
            }

            var tree = new RelationTree(rootObjects)
            {
                SetObjectsInLinks = setObjectsInLinks,
                LoadOnlyUnloadedRelations = loadOnlyUnloadedRelations,
                FilterContext = filterContext,
            };
            await tree.LoadAsync(settings, loadDirection, token).ConfigureAwait(false);
            return tree.Relations;
        }

        /// <summary>
        /// Loads, for a batch of objects, each listed parameter that at least one object has not
        /// loaded yet. The load settings are a CopyForAdditionalLoader copy of the first object's
        /// Reference.LoadSettings. Nothing runs when rootObjects is null, the id list is null or
        /// empty, the batch is empty, or every parameter is already present.
        /// </summary>
        public static void LoadParameters(IEnumerable<ReferenceObject> rootObjects, IReadOnlyCollection<int> parameterIds)
        {
            if (!TryPrepareLoadRootObjectsParameters(rootObjects, parameterIds, out IReadOnlyList<ReferenceObject> objects, out LoadSettings loadSettings))
            {
                return;
            }

            // The loader gets the list that TryPrepareLoadRootObjectsParameters produced, the same
            // list the missing parameters were checked against.
            var loader = new ObjectsAdditionalParametersLoader(objects);
            loader.Load(loadSettings);
        }

        /// <summary>
        /// Returns default, an already completed ValueTask, when there is nothing to load, so
        /// awaiting it costs no loader call.
        /// </summary>
        public static ValueTask LoadParametersAsync(IEnumerable<ReferenceObject> rootObjects, IReadOnlyCollection<int> parameterIds, CancellationToken token = default)
        {
            if (!TryPrepareLoadRootObjectsParameters(rootObjects, parameterIds, out IReadOnlyList<ReferenceObject> objects, out LoadSettings loadSettings))
            {
                return default;
            }

            var loader = new ObjectsAdditionalParametersLoader(objects);
            return loader.LoadAsync(loadSettings, token);
        }

        /// <summary>
        /// Same as the id overload, with parameters identified by Guid.
        /// </summary>
        public static void LoadParameters(IEnumerable<ReferenceObject> rootObjects, IReadOnlyCollection<Guid> parameterGuids)
        {
            if (!TryPrepareLoadRootObjectsParameters(rootObjects, parameterGuids, out IReadOnlyList<ReferenceObject> objects, out LoadSettings loadSettings))
            {
                return;
            }

            var loader = new ObjectsAdditionalParametersLoader(objects);
            loader.Load(loadSettings);
        }

        /// <summary>
        /// Async counterpart of the Guid overload; it returns a completed ValueTask when nothing is
        /// missing.
        /// </summary>
        public static ValueTask LoadParametersAsync(IEnumerable<ReferenceObject> rootObjects, IReadOnlyCollection<Guid> parameterGuids, CancellationToken token = default)
        {
            if (!TryPrepareLoadRootObjectsParameters(rootObjects, parameterGuids, out IReadOnlyList<ReferenceObject> objects, out LoadSettings loadSettings))
            {
                return default;
            }

            var loader = new ObjectsAdditionalParametersLoader(objects);
            return loader.LoadAsync(loadSettings, token);
        }

        /// <summary>
        /// Takes the parameter ids from settings._parameters, keeping only positive ones, and
        /// copies settings itself rather than the Reference's settings. A non-null
        /// OmitHasChildrenCheck makes the loader run even when every parameter is present.
        /// </summary>
        public static void LoadParameters(IEnumerable<ReferenceObject> rootObjects, LoadSettings settings)
        {
            if (!TryPrepareLoadRootObjectsParameters(rootObjects, settings, out IReadOnlyList<ReferenceObject> objects, out LoadSettings loadSettings))
            {
                return;
            }

            var loader = new ObjectsAdditionalParametersLoader(objects);
            loader.Load(loadSettings);
        }

        /// <summary>
        /// Async counterpart of the settings overload.
        /// </summary>
        public static ValueTask LoadParametersAsync(IEnumerable<ReferenceObject> rootObjects, LoadSettings settings, CancellationToken token = default)
        {
            if (!TryPrepareLoadRootObjectsParameters(rootObjects, settings, out IReadOnlyList<ReferenceObject> objects, out LoadSettings loadSettings))
            {
                return default;
            }

            var loader = new ObjectsAdditionalParametersLoader(objects);
            return loader.LoadAsync(loadSettings, token);
        }

        #endregion

        /// <summary>
        /// ToList copies the root array, so the collection keeps the roots as they were at first
        /// access. In HierarchyLinks mode it is an empty list.
        /// </summary>
        private ReadOnlyCollection<ReferenceObject> CreateObjectsCollection() =>
            (_rootObjects is ReferenceObject[] references ? references.ToList() : new List<ReferenceObject>()).AsReadOnly();

        /// <summary>
        /// Counterpart for ComplexHierarchyLink roots; empty in Objects mode.
        /// </summary>
        private ReadOnlyCollection<ComplexHierarchyLink> CreateHierarchyLinksCollection() =>
            (_rootObjects is ComplexHierarchyLink[] hlinks ? hlinks.ToList() : new List<ComplexHierarchyLink>()).AsReadOnly();

        #region Load methods

        /// <summary>
        /// Used for table one-to-many relations: one MultipleObjectListLoader call covers all
        /// masters. prototypeMode is read from the first master's Reference and applied to the
        /// whole batch. The result replaces the relation's objects through SetObjects, which builds
        /// each Link from the object's Reference.LinkInfo.Master.Id. An empty master list leaves
        /// the relation untouched.
        /// </summary>
        private static void LoadObjectLists<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> path)
            where T : DesktopObject
        {
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return;
            }

            bool prototypeMode = masterObjects[0].Reference.PrototypeMode;
            var loader = new MultipleObjectListLoader(rootObjects, linkSettings.Relation, masterObjects, path);
            List<ReferenceObject> objects = loader.Load(linkSettings, prototypeMode);
            relation.SetObjects(objects);
        }

        /// <summary>
        /// Async counterpart of LoadObjectLists; the result also replaces the relation's objects.
        /// </summary>
        private static async ValueTask LoadObjectListsAsync<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> path,
            CancellationToken token)
            where T : DesktopObject
        {
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return;
            }

            bool prototypeMode = masterObjects[0].Reference.PrototypeMode;
            var loader = new MultipleObjectListLoader(rootObjects, linkSettings.Relation, masterObjects, path);
            List<ReferenceObject> objects = await loader.LoadAsync(linkSettings, prototypeMode, token).ConfigureAwait(false);
            relation.SetObjects(objects);
        }

        /// <summary>
        /// Loads link targets of all masters through one MultipleLinkLoader, which receives the
        /// relation to fill. FilterContext and SetObjectsInLinks come from the tree's properties.
        /// hierarchy is true only when called from the FillLinksToHierarchy methods.
        /// </summary>
        private void LoadLinks<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> path,
            bool hierarchy = false)
            where T : DesktopObject
        {
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return;
            }

            var loader = new MultipleLinkLoader(rootObjects, masterObjects, linkSettings.Relation, path, this.FilterContext);
            loader.Load(linkSettings, relation, this.SetObjectsInLinks, hierarchy);
        }

        /// <summary>
        /// Async counterpart of LoadLinks. The token is a named optional parameter here, so callers
        /// pass it as token: token.
        /// </summary>
        private async ValueTask LoadLinksAsync<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> path,
            bool hierarchy = false,
            CancellationToken token = default)
            where T : DesktopObject
        {
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return;
            }

            var loader = new MultipleLinkLoader(rootObjects, masterObjects, linkSettings.Relation, path, this.FilterContext);
            await loader.LoadAsync(linkSettings, relation, this.SetObjectsInLinks, hierarchy, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Any-reference counterpart of LoadLinks. This loader gets SetObjectsInLinks but not
        /// FilterContext.
        /// </summary>
        private void LoadAnyReferenceLinks<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> path)
            where T : DesktopObject
        {
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return;
            }

            var loader = new MultipleAnyReferenceLinkLoader(rootObjects, masterObjects, linkSettings.Relation, path);
            loader.Load(linkSettings, relation, this.SetObjectsInLinks);
        }

        /// <summary>
        /// Async counterpart of LoadAnyReferenceLinks.
        /// </summary>
        private async ValueTask LoadAnyReferenceLinksAsync<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> path,
            CancellationToken token)
            where T : DesktopObject
        {
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return;
            }

            var loader = new MultipleAnyReferenceLinkLoader(rootObjects, masterObjects, linkSettings.Relation, path);
            await loader.LoadAsync(linkSettings, relation, this.SetObjectsInLinks, token).ConfigureAwait(false);
        }

        #endregion

        #region Fill loaded objects and links

        /// <summary>
        /// Puts one master into at most one of three buckets, by the state of its to-one link for
        /// relationGroup. A loaded link with an initialized reference adds its linked object. A
        /// link with only ids loaded adds the target id. Any other state queues the master itself
        /// for loading. A loaded link with no linked object adds nothing, so that master is neither
        /// reported nor reloaded.
        /// </summary>
        private static void FillLoadedLinkToOne(
          DesktopObject desktopObject,
          ParameterGroup relationGroup,
          List<DesktopObject> loadingObjects,
          HashSet<int> loadingIds,
          List<ReferenceObject> loadedObjects)
        {
            OneToOneLink relationLink = desktopObject.Links.ToOne.Find(relationGroup);
            if (relationLink is null)
            {
                // Связь не загружена или не имеет ссылки на группу связей.
                return;
            }
            if (relationLink.IsLinkedReferenceInitialized && relationLink.IsLoaded)
            {
                ReferenceObject linkObject = relationLink.LinkedObject;
                if (linkObject != null)
                {
                    loadedObjects.Add(linkObject);
                }
            }
            else if (relationLink.IsLinkedObjectIdsLoaded)
            {
                // LinkedObjectKey may be null; a null key and a non-positive id both count as no
                // target. For example, an id-only link with id 0 adds neither an id nor the
                // master.
                int linkObjectId = relationLink.LinkedObjectKey?.Id ?? 0;
                if (linkObjectId > 0)
                {
                    loadingIds.Add(linkObjectId);
                }
            }
            else
            {
                loadingObjects.Add(desktopObject);
            }
        }

        /// <summary>
        /// Hierarchy version of the to-one check. There is no id-only state here, so a link that is
        /// not fully loaded with an initialized reference always queues the master for loading.
        /// </summary>
        private static void FillLoadedLinkToOneHierarchy(
            DesktopObject desktopObject,
            ParameterGroup relationGroup,
            List<DesktopObject> loadingObjects,
            HashSet<int> loadingIds,
            List<ComplexHierarchyLink> loadedObjects)
        {
            OneToOneLinkToComplexHierarchy relationLink = desktopObject.Links.ToOneToComplexHierarchy.Find(relationGroup);
            if (relationLink is null)
            {
                // Связь не загружена или не имеет ссылки на группу связей.
                return;
            }
            if (relationLink.IsLinkedReferenceInitialized && relationLink.IsLoaded)
            {
                ComplexHierarchyLink linkObject = relationLink.LinkedComplexLink;
                if (linkObject != null)
                {
                    loadedObjects.Add(linkObject);
                }
            }
            else
            {
                loadingObjects.Add(desktopObject);
            }
        }

        /// <summary>
        /// For to-many relations the state of the whole relation counts. Loaded copies every
        /// target. Otherwise the target keys are used only when ids are loaded and the relation is
        /// a OneToManyLink, the type that exposes GetLinkedObjectsKeys. Ids go into a HashSet, so
        /// two masters pointing at object 7 lead to a single lookup of 7.
        /// </summary>
        private static void FillLoadedLinkToMany(
            DesktopObject desktopObject,
            ParameterGroup relationGroup,
            List<DesktopObject> loadingObjects,
            HashSet<int> loadingIds,
            List<ReferenceObject> loadedObjects)
        {
            OneToManyRelation manyRelation = desktopObject.Links.ToMany.Find(relationGroup);
            if (manyRelation is null)
            {
                // Связь не загружена или не имеет ссылки на группу связей.
                return;
            }
            if (manyRelation.State == LoadState.Loaded)
            {
                loadedObjects.AddRange(manyRelation.Objects);
            }
            else
            {
                if (manyRelation.IsLinkedObjectIdsLoaded && manyRelation is OneToManyLink manyLink)
                {
                    loadingIds.AddRange(manyLink.GetLinkedObjectsKeys().Select(k => k.Id));
                }
                else
                {
                    loadingObjects.Add(desktopObject);
                }
            }
        }

        /// <summary>
        /// Hierarchy to-many check: a Loaded relation contributes its complex links, and any other
        /// state queues the master.
        /// </summary>
        private static void FillLoadedLinkToManyHierarchy(
            DesktopObject desktopObject,
            ParameterGroup relationGroup,
            List<DesktopObject> loadingObjects,
            HashSet<int> loadingIds,
            List<ComplexHierarchyLink> loadedObjects)
        {
            OneToManyLinkToComplexHierarchy manyRelation = desktopObject.Links.ToManyToComplexHierarchy.Find(relationGroup);
            if (manyRelation is null)
            {
                // Связь не загружена или не имеет ссылки на группу связей.
                return;
            }
            if (manyRelation.State == LoadState.Loaded)
            {
                loadedObjects.AddRange(manyRelation.GetLinkedComplexLinks());
            }
            else
            {
                loadingObjects.Add(desktopObject);
            }
        }

        /// <summary>
        /// Any-reference links have no id-only state. A Loaded link adds its objects, enumerated
        /// from the link itself, and any other state queues the master.
        /// </summary>
        private static void FillLoadedAnyReferenceLink(
            DesktopObject desktopObject,
            ParameterGroup relationGroup,
            List<DesktopObject> loadingObjects,
            List<ReferenceObject> loadedObjects)
        {
            AnyReferenceLink anyRelation = desktopObject.Links.AnyReference.Find(relationGroup);
            if (anyRelation is null)
            {
                // Связь не загружена или не имеет ссылки на группу связей.
                return;
            }
            if (anyRelation.State == LoadState.Loaded)
            {
                loadedObjects.AddRange(anyRelation);
            }
            else
            {
                loadingObjects.Add(desktopObject);
            }
        }

        #endregion

        #region Fill links

        /// <summary>
        /// Fills a table one-to-many relation and returns the path that its child relations will
        /// receive. The path handed to the loader differs from the returned one: the loader sees
        /// the master group id when the relation is at the root. The child relations get the
        /// relation id followed by the master group id.
        /// </summary>
        private List<int> FillObjectLinks<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot)
            where T : DesktopObject
        {
            ParameterGroup relationGroup = linkSettings.Relation;
            var path = new List<int>(pathToRoot.Count + 2);
            // Reused below to make sure the returned path names the group that the masters belong
            // to.
            int masterGroupId = linkSettings.Owner.MasterGroup.Id; // Идентификатор группы объектов, к которой применяется пользовательская загрузка
            // Example: for pathToRoot [10] and relation id 25 the loader path is [25, 10]. For an
            // empty pathToRoot it is just [30], where 30 is the master group id.
            if (pathToRoot.Count > 0)
            {
                path.Add(relationGroup.Id);
                path.AddRange(pathToRoot);
            }
            else
            {
                path.Add(masterGroupId);
            }
            // With no masters, the loader path is returned unchanged, without the master-group
            // adjustment below. For an empty pathToRoot the children then get [30] instead of [25,
            // 30].
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return path;
            }

            if (this.LoadOnlyUnloadedRelations)
            {
                var loadedMasters = new List<DesktopObject>(masterObjects.Count);
                var loadingIds = new HashSet<int>(masterObjects.Count);
                var loadedObjects = new List<ReferenceObject>(masterObjects.Count);
                foreach (T masterObject in masterObjects)
                {
                    FillLoadedLinkToMany(masterObject, relationGroup, loadedMasters, loadingIds, loadedObjects);
                }
                // The loader runs first because LoadObjectLists replaces the relation's objects
                // through SetObjects. Targets that were already loaded and the objects found by id
                // are appended only after that, so the replacement cannot discard them.
                LoadObjectLists(rootObjects, relation, loadedMasters, linkSettings, path);
                relation.AddObjects(loadedObjects);
                // Ids are resolved only when a StaticReference is configured. The objects found
                // this way are added without Link entries, because AddObjects does not touch the
                // relation's links.
                if (loadingIds.Count > 0 && linkSettings.StaticReference != null)
                {
                    // The IDisposable returned by ClearAndHoldUseConfigurationSettings is disposed
                    // right after the Find call, so whatever it holds is scoped to that single
                    // lookup.
                    using (linkSettings.StaticReference.ClearAndHoldUseConfigurationSettings())
                    {
                        List<ReferenceObject> loadedReferenceObjects = linkSettings.StaticReference.Find(loadingIds, linkSettings);
                        relation.AddObjects(loadedReferenceObjects);
                    }
                }
            }
            else
            {
                LoadObjectLists(rootObjects, relation, masterObjects, linkSettings, path);
            }
            // Example with master group 30 and relation 25: an empty pathToRoot returns [25, 30].
            // A loader path of [25, 10] becomes [25, 30, 10]. When 10 already is the master group,
            // [25, 10] stays as it is.
            if (pathToRoot.Count == 0)
            {
                path = new List<int>(2) { relationGroup.Id, masterGroupId };
            }
            else if (path.Count > 1 && path[1] != masterGroupId)
            {
                path.Insert(1, masterGroupId);
            }
            return path;
        }

        /// <summary>
        /// Async counterpart of FillObjectLinks, with the same path rules and the same
        /// loader-then-append order.
        /// </summary>
        private async ValueTask<List<int>> FillObjectLinksAsync<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot,
            CancellationToken token)
            where T : DesktopObject
        {
            ParameterGroup relationGroup = linkSettings.Relation;
            var path = new List<int>(pathToRoot.Count + 2);
            int masterGroupId = linkSettings.Owner.MasterGroup.Id; // Идентификатор группы объектов, к которой применяется пользовательская загрузка
            if (pathToRoot.Count > 0)
            {
                path.Add(relationGroup.Id);
                path.AddRange(pathToRoot);
            }
            else
            {
                path.Add(masterGroupId);
            }
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return path;
            }

            if (this.LoadOnlyUnloadedRelations)
            {
                var loadedMasters = new List<DesktopObject>(masterObjects.Count);
                var loadingIds = new HashSet<int>(masterObjects.Count);
                var loadedObjects = new List<ReferenceObject>(masterObjects.Count);
                foreach (T masterObject in masterObjects)
                {
                    FillLoadedLinkToMany(masterObject, relationGroup, loadedMasters, loadingIds, loadedObjects);
                }
                await LoadObjectListsAsync(rootObjects, relation, loadedMasters, linkSettings, path, token).ConfigureAwait(false);
                relation.AddObjects(loadedObjects);
                if (loadingIds.Count > 0 && linkSettings.StaticReference != null)
                {
                    using (linkSettings.StaticReference.ClearAndHoldUseConfigurationSettings())
                    {
                        List<ReferenceObject> loadedReferenceObjects = await linkSettings.StaticReference.FindAsync(loadingIds, linkSettings, token).ConfigureAwait(false);
                        relation.AddObjects(loadedReferenceObjects);
                    }
                }
            }
            else
            {
                await LoadObjectListsAsync(rootObjects, relation, masterObjects, linkSettings, path, token).ConfigureAwait(false);
            }
            if (pathToRoot.Count == 0)
            {
                path = new List<int>(2) { relationGroup.Id, masterGroupId };
            }
            else if (path.Count > 1 && path[1] != masterGroupId)
            {
                path.Insert(1, masterGroupId);
            }
            return path;
        }

        /// <summary>
        /// Fills an ordinary link relation, to-one or to-many, then loads the targets recursively
        /// as linkSettings asks, and returns [relation id, ...pathToRoot] for the child relations.
        /// </summary>
        private List<int> FillLinks<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> referenceObjects,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot)
            where T : DesktopObject
        {
            ParameterGroup relationGroup = linkSettings.Relation;
            // A swapped group is recorded with a negative id, so the loaders can tell the
            // direction. For example, group 25 swapped under pathToRoot [10] gives [-25, 10], and
            // unswapped it gives [25, 10].
            var path = new List<int>(pathToRoot.Count + 2) { relationGroup.Swapped ? -relationGroup.Id : relationGroup.Id };
            path.AddRange(pathToRoot);
            if (referenceObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return path;
            }

            if (this.LoadOnlyUnloadedRelations)
            {
                var loadedMasters = new List<DesktopObject>(referenceObjects.Count);    // Объекты без загруженной связи с этой группой
                var loadingIds = new HashSet<int>(referenceObjects.Count);
                var loadedObjects = new List<ReferenceObject>(referenceObjects.Count);  // Загруженные связанные объекты
                // IsToManyRelation picks the matching bucket method. Either way loadedMasters
                // receives the masters that still need the loader, despite its name.
                if (relationGroup.IsToManyRelation)
                {
                    foreach (T masterObject in referenceObjects)
                    {
                        FillLoadedLinkToMany(masterObject, relationGroup, loadedMasters, loadingIds, loadedObjects);
                    }
                }
                else
                {
                    foreach (T masterObject in referenceObjects)
                    {
                        FillLoadedLinkToOne(masterObject, relationGroup, loadedMasters, loadingIds, loadedObjects);
                    }
                }
                // The loader is called before the already loaded targets and the id lookups are
                // appended, the same order as in FillObjectLinks.
                this.LoadLinks(rootObjects, relation, loadedMasters, linkSettings, path);
                relation.AddObjects(loadedObjects);
                if (loadingIds.Count > 0 && linkSettings.StaticReference != null)
                {
                    using (linkSettings.StaticReference.ClearAndHoldUseConfigurationSettings())
                    {
                        List<ReferenceObject> loadedReferenceObjects = linkSettings.StaticReference.Find(loadingIds, linkSettings);
                        relation.AddObjects(loadedReferenceObjects);
                    }
                }
                // Hierarchy links are collected here only from targets that were already loaded,
                // through their Children. Masters sent to the loader rely on the loader, with
                // hierarchy false, for whatever it adds.
                if (linkSettings.LoadHierarchy && loadedObjects.Count > 0)
                {
                    var hlinks = loadedObjects.SelectMany(obj => obj.Children.GetHierarchyLinks()).ToList();
                    relation.AddHierarchyLinks(hlinks);
                }
            }
            else
            {
                this.LoadLinks(rootObjects, relation, referenceObjects, linkSettings, path);
            }

            // Runs on both branches, after all targets are in the relation, so the recursive load
            // starts from the full target set.
            LoadObjectsByDirection(linkSettings, relation);

            return path;
        }

        /// <summary>
        /// Async counterpart of FillLinks, with the same swapped-id path, the same order and the
        /// same recursive step.
        /// </summary>
        private async ValueTask<List<int>> FillLinksAsync<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot,
            CancellationToken token)
            where T : DesktopObject
        {
            ParameterGroup relationGroup = linkSettings.Relation;
            var path = new List<int>(pathToRoot.Count + 2) { relationGroup.Swapped ? -relationGroup.Id : relationGroup.Id };
            path.AddRange(pathToRoot);
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return path;
            }

            if (this.LoadOnlyUnloadedRelations)
            {
                var loadedMasters = new List<DesktopObject>(masterObjects.Count);   // Объекты без загруженной связи с этой группой
                var loadingIds = new HashSet<int>(masterObjects.Count);
                var loadedObjects = new List<ReferenceObject>(masterObjects.Count); // Загруженные связанные объекты
                if (relationGroup.IsToManyRelation)
                {
                    foreach (T masterObject in masterObjects)
                    {
                        FillLoadedLinkToMany(masterObject, relationGroup, loadedMasters, loadingIds, loadedObjects);
                    }
                }
                else
                {
                    foreach (T masterObject in masterObjects)
                    {
                        FillLoadedLinkToOne(masterObject, relationGroup, loadedMasters, loadingIds, loadedObjects);
                    }
                }
                await this.LoadLinksAsync(rootObjects, relation, loadedMasters, linkSettings, path, token: token).ConfigureAwait(false);
                relation.AddObjects(loadedObjects);
                if (loadingIds.Count > 0 && linkSettings.StaticReference != null)
                {
                    using (linkSettings.StaticReference.ClearAndHoldUseConfigurationSettings())
                    {
                        List<ReferenceObject> loadedReferenceObjects = await linkSettings.StaticReference.FindAsync(loadingIds, linkSettings, token).ConfigureAwait(false);
                        relation.AddObjects(loadedReferenceObjects);
                    }
                }
                if (linkSettings.LoadHierarchy && loadedObjects.Count > 0)
                {
                    var hlinks = loadedObjects.SelectMany(obj => obj.Children.GetHierarchyLinks()).ToList();
                    relation.AddHierarchyLinks(hlinks);
                }
            }
            else
            {
                await this.LoadLinksAsync(rootObjects, relation, masterObjects, linkSettings, path, token: token).ConfigureAwait(false);
            }

            await this.LoadObjectsByDirectionAsync(linkSettings, relation, token).ConfigureAwait(false);

            return path;
        }

        /// <summary>
        /// Link relation whose slave group is a hierarchy table. The loader is called with
        /// hierarchy true, and the links already loaded go into the relation's hierarchy links
        /// rather than its objects. No StaticReference lookup happens on this path.
        /// </summary>
        private List<int> FillLinksToHierarchy<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> referenceObjects,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot)
            where T : DesktopObject
        {
            ParameterGroup relationGroup = linkSettings.Relation;
            // Unlike FillLinks, the id here is never negated for a swapped group.
            var path = new List<int>(pathToRoot.Count + 2) { relationGroup.Id };
            path.AddRange(pathToRoot);
            if (referenceObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return path;
            }

            if (this.LoadOnlyUnloadedRelations)
            {
                var loadedMasters = new List<DesktopObject>(referenceObjects.Count);
                var loadingIds = new HashSet<int>(referenceObjects.Count);
                var loadedLinks = new List<ComplexHierarchyLink>(referenceObjects.Count);
                if (relationGroup.IsToManyRelation)
                {
                    foreach (T masterObject in referenceObjects)
                    {
                        FillLoadedLinkToManyHierarchy(masterObject, relationGroup, loadedMasters, loadingIds, loadedLinks);
                    }
                }
                else
                {
                    foreach (T masterObject in referenceObjects)
                    {
                        FillLoadedLinkToOneHierarchy(masterObject, relationGroup, loadedMasters, loadingIds, loadedLinks);
                    }
                }
                // The already loaded links are appended after the loader call, so they are added
                // to what the loader wrote.
                this.LoadLinks(rootObjects, relation, loadedMasters, linkSettings, path, true);
                relation.AddHierarchyLinks(loadedLinks);
            }
            else
            {
                this.LoadLinks(rootObjects, relation, referenceObjects, linkSettings, path, true);
            }

            LoadObjectsByDirection(linkSettings, relation);

            return path;
        }

        /// <summary>
        /// Async counterpart of FillLinksToHierarchy.
        /// </summary>
        private async ValueTask<List<int>> FillLinksToHierarchyAsync<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot,
            CancellationToken token)
            where T : DesktopObject
        {
            ParameterGroup relationGroup = linkSettings.Relation;
            var path = new List<int>(pathToRoot.Count + 2) { relationGroup.Id };
            path.AddRange(pathToRoot);
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return path;
            }

            if (this.LoadOnlyUnloadedRelations)
            {
                var loadedMasters = new List<DesktopObject>(masterObjects.Count);
                var loadingIds = new HashSet<int>(masterObjects.Count);
                var loadedLinks = new List<ComplexHierarchyLink>(masterObjects.Count);
                if (relationGroup.IsToManyRelation)
                {
                    foreach (T masterObject in masterObjects)
                    {
                        FillLoadedLinkToManyHierarchy(masterObject, relationGroup, loadedMasters, loadingIds, loadedLinks);
                    }
                }
                else
                {
                    foreach (T masterObject in masterObjects)
                    {
                        FillLoadedLinkToOneHierarchy(masterObject, relationGroup, loadedMasters, loadingIds, loadedLinks);
                    }
                }
                await this.LoadLinksAsync(rootObjects, relation, loadedMasters, linkSettings, path, hierarchy: true, token: token).ConfigureAwait(false);
                relation.AddHierarchyLinks(loadedLinks);
            }
            else
            {
                await this.LoadLinksAsync(rootObjects, relation, masterObjects, linkSettings, path, hierarchy: true, token: token).ConfigureAwait(false);
            }

            await this.LoadObjectsByDirectionAsync(linkSettings, relation, token).ConfigureAwait(false);

            return path;
        }

        #endregion

        #region Fill any reference links

        /// <summary>
        /// Fills an any-reference relation, whose targets can come from several references. Each
        /// enabled child setting then becomes a sub relation, holding only the targets of its own
        /// reference, attached as a slave relation. The child settings are not passed through
        /// LoadChildRelations here.
        /// </summary>
        private List<int> FillAnyReferenceLinks<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> referenceObjects,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot)
            where T : DesktopObject
        {
            ParameterGroup relationGroup = linkSettings.Relation;
            // The id is used as is; any-reference groups are not negated for swapped direction.
            var path = new List<int>(pathToRoot.Count + 2) { relationGroup.Id };
            path.AddRange(pathToRoot);
            if (referenceObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return path;
            }

            if (this.LoadOnlyUnloadedRelations)
            {
                var loadedReferenceObjects = new List<DesktopObject>(referenceObjects.Count);   // Объекты без загруженной связи с этой группой
                var loadedObjects = new List<ReferenceObject>(referenceObjects.Count);          // Загруженные связанные объекты
                foreach (T masterObject in referenceObjects)
                {
                    FillLoadedAnyReferenceLink(masterObject, relationGroup, loadedReferenceObjects, loadedObjects);
                }
                this.LoadAnyReferenceLinks(rootObjects, relation, loadedReferenceObjects, linkSettings, path);
                relation.AddObjects(loadedObjects);
            }
            else
            {
                this.LoadAnyReferenceLinks(rootObjects, relation, referenceObjects, linkSettings, path);
            }

            // Runs after the objects are in the relation, because FillAnyReference reads them back
            // through GetObjectsRaw.
            foreach (RelationLoadSettings anyLinkSettings in linkSettings.Relations)
            {
                if (anyLinkSettings.Load)
                {
                    Relation anyRelation = FillAnyReference(relation, anyLinkSettings);
                    relation.AddSlaveRelation(anyRelation);
                }
            }

            return path;
        }

        /// <summary>
        /// Async counterpart of FillAnyReferenceLinks.
        /// </summary>
        private async ValueTask<List<int>> FillAnyReferenceLinksAsync<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            Relation relation,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot,
            CancellationToken token)
            where T : DesktopObject
        {
            ParameterGroup relationGroup = linkSettings.Relation;
            var path = new List<int>(pathToRoot.Count + 2) { relationGroup.Id };
            path.AddRange(pathToRoot);
            if (masterObjects.IsNullOrEmptyReadOnlyCollection())
            {
                return path;
            }

            if (this.LoadOnlyUnloadedRelations)
            {
                var loadedReferenceObjects = new List<DesktopObject>(masterObjects.Count);  // Объекты без загруженной связи с этой группой
                var loadedObjects = new List<ReferenceObject>(masterObjects.Count);         // Загруженные связанные объекты
                foreach (T masterObject in masterObjects)
                {
                    FillLoadedAnyReferenceLink(masterObject, relationGroup, loadedReferenceObjects, loadedObjects);
                }
                await this.LoadAnyReferenceLinksAsync(rootObjects, relation, loadedReferenceObjects, linkSettings, path, token).ConfigureAwait(false);
                relation.AddObjects(loadedObjects);
            }
            else
            {
                await this.LoadAnyReferenceLinksAsync(rootObjects, relation, masterObjects, linkSettings, path, token).ConfigureAwait(false);
            }

            foreach (RelationLoadSettings anyLinkSettings in linkSettings.Relations)
            {
                if (anyLinkSettings.Load)
                {
                    Relation anyRelation = await FillAnyReferenceAsync(relation, anyLinkSettings, token).ConfigureAwait(false);
                    relation.AddSlaveRelation(anyRelation);
                }
            }

            return path;
        }

        /// <summary>
        /// Builds one sub relation of an any-reference relation. It keeps the master relation's
        /// objects whose Reference.Id equals the child setting's Relation.Id. For example, objects
        /// from references 3, 3 and 8 give two objects under a setting with id 3 and one under a
        /// setting with id 8. The raw list is used, so duplicates are kept.
        /// </summary>
        private Relation FillAnyReference(Relation masterRelation, RelationLoadSettings linkSettings)
        {
            var relation = new Relation();
            relation.Initialize(linkSettings, masterRelation);
            List<ReferenceObject> masterObjects = masterRelation.GetObjectsRaw();
            int referenceGroupId = linkSettings.Relation.Id;
            var objects = new List<ReferenceObject>(masterObjects?.Count ?? 0);
            if (masterObjects != null)
            {
                objects.AddRange(masterObjects.Where(ro => ro.Reference.Id == referenceGroupId));
            }
            relation.AddObjects(objects);
            // The child settings of the sub relation go through LoadRootRelations with the sub
            // relation as master. Their relations are added to the tree's top-level _relations,
            // not to this relation's SlaveRelations. A List<ReferenceObject> passes the cast
            // there, so an empty objects list is safe.
            LoadRootRelations(objects, linkSettings.Relations, relation);
            return relation;
        }

        /// <summary>
        /// Async counterpart of FillAnyReference; the nested relations also land in the top-level
        /// list.
        /// </summary>
        private async ValueTask<Relation> FillAnyReferenceAsync(Relation masterRelation, RelationLoadSettings linkSettings, CancellationToken token)
        {
            var relation = new Relation();
            relation.Initialize(linkSettings, masterRelation);
            List<ReferenceObject> masterObjects = masterRelation.GetObjectsRaw();
            int referenceGroupId = linkSettings.Relation.Id;
            var objects = new List<ReferenceObject>(masterObjects?.Count ?? 0);
            if (masterObjects != null)
            {
                objects.AddRange(masterObjects.Where(ro => ro.Reference.Id == referenceGroupId));
            }
            relation.AddObjects(objects);
            await LoadRootRelationsAsync(objects, linkSettings.Relations, token, relation).ConfigureAwait(false);
            return relation;
        }

        #endregion

        /// <summary>
        /// Creates the relation for one setting and picks a filling strategy. The settings
        /// subclasses are checked before the relation flags, so an applicability or product setting
        /// is handled by its own method whatever its Relation flags say. Only the last three
        /// branches run LoadChildRelations here; the other branches load their children themselves.
        /// </summary>
        private Relation Fill<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot,
            Relation masterRelation)
            where T : DesktopObject
        {
            var relation = new Relation();
            relation.Initialize(linkSettings, masterRelation);
            // A LinkedObjectLoadSettings yields an initialized but empty relation, with no loader
            // call and no child relations.
            if (linkSettings is LinkedObjectLoadSettings)
            {
                return relation;
            }
            if (linkSettings is ApplicabilityRelationLoadSettings)
            {
                this.FillApplicability(relation, masterObjects, linkSettings);
            }
            else if (linkSettings is StartProductRelationLoadSettings)
            {
                this.FillStartProduct(relation, masterObjects, linkSettings);
            }
            else if (linkSettings is EndProductRelationLoadSettings)
            {
                this.FillEndProduct(relation, masterObjects, linkSettings);
            }
            else if (linkSettings.Relation.IsAnyReferenceLink)
            {
                this.FillAnyReferenceLinks(rootObjects, relation, masterObjects, linkSettings, pathToRoot);
            }
            else if (linkSettings.Relation.IsHierarchyTable)
            {
                // A hierarchy-table relation collects the hierarchy links of the masters. Its
                // children then receive the path [relation id, ...pathToRoot].
                List<int> path = FillComplexHierarchyLinksFromReferenceObjects(masterObjects, relation, linkSettings, pathToRoot);
                LoadChildRelations(rootObjects, linkSettings, relation, path);
            }
            else if (linkSettings.Relation.SlaveGroup?.IsHierarchyTable ?? false)
            {
                List<int> path = this.FillLinksToHierarchy(rootObjects, relation, masterObjects, linkSettings, pathToRoot);
                LoadChildRelations(rootObjects, linkSettings, relation, path);
            }
            else
            {
                // IsTableOneToMany picks the object-list path with its master-group adjusted path.
                // Any other relation takes the link path with a sign for swapped groups.
                List<int> path = linkSettings.Relation.IsTableOneToMany
                ? this.FillObjectLinks(rootObjects, relation, masterObjects, linkSettings, pathToRoot)
                : this.FillLinks(rootObjects, relation, masterObjects, linkSettings, pathToRoot);
                LoadChildRelations(rootObjects, linkSettings, relation, path);
            }
            return relation;
        }

        /// <summary>
        /// Async counterpart of Fill&lt;T&gt;, with the same branch order.
        /// </summary>
        private async ValueTask<Relation> FillAsync<T>(
            IReadOnlyList<ReferenceObject> rootObjects,
            IReadOnlyList<T> masterObjects,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot,
            Relation masterRelation,
            CancellationToken token)
            where T : DesktopObject
        {
            var relation = new Relation();
            relation.Initialize(linkSettings, masterRelation);
            if (linkSettings is LinkedObjectLoadSettings)
            {
                return relation;
            }
            if (linkSettings is ApplicabilityRelationLoadSettings)
            {
                await this.FillApplicabilityAsync(relation, masterObjects, linkSettings, token).ConfigureAwait(false);
            }
            else if (linkSettings is StartProductRelationLoadSettings)
            {
                await this.FillStartProductAsync(relation, masterObjects, linkSettings, token).ConfigureAwait(false);
            }
            else if (linkSettings is EndProductRelationLoadSettings)
            {
                await this.FillEndProductAsync(relation, masterObjects, linkSettings, token).ConfigureAwait(false);
            }
            else if (linkSettings.Relation.IsAnyReferenceLink)
            {
                await this.FillAnyReferenceLinksAsync(rootObjects, relation, masterObjects, linkSettings, pathToRoot, token).ConfigureAwait(false);
            }
            else if (linkSettings.Relation.IsHierarchyTable)
            {
                List<int> path = await FillComplexHierarchyLinksFromReferenceObjectsAsync(masterObjects, relation, linkSettings, pathToRoot, token).ConfigureAwait(false);
                await LoadChildRelationsAsync(rootObjects, linkSettings, relation, path, token).ConfigureAwait(false);
            }
            else if (linkSettings.Relation.SlaveGroup?.IsHierarchyTable ?? false)
            {
                List<int> path = await this.FillLinksToHierarchyAsync(rootObjects, relation, masterObjects, linkSettings, pathToRoot, token).ConfigureAwait(false);
                await LoadChildRelationsAsync(rootObjects, linkSettings, relation, path, token).ConfigureAwait(false);
            }
            else
            {
                List<int> path = linkSettings.Relation.IsTableOneToMany
                    ? await this.FillObjectLinksAsync(rootObjects, relation, masterObjects, linkSettings, pathToRoot, token).ConfigureAwait(false)
                    : await this.FillLinksAsync(rootObjects, relation, masterObjects, linkSettings, pathToRoot, token).ConfigureAwait(false);
                await LoadChildRelationsAsync(rootObjects, linkSettings, relation, path, token).ConfigureAwait(false);
            }
            return relation;
        }

        #region FillComplexHierarchyLinks

        /// <summary>
        /// Picks the objects whose parents are not loaded yet, so the recursive load does not fetch
        /// again what an object already holds. The order of the input is kept.
        /// </summary>
        private static List<ReferenceObject> GetLoadingParents(IReadOnlyCollection<ReferenceObject> rootObjects)
        {
            var objects = new List<ReferenceObject>(rootObjects.Count);
            foreach (ReferenceObject obj in rootObjects)
            {
                if (!obj.IsParentsLoaded)
                {
                    objects.Add(obj);
                }
            }
            return objects;
        }

        /// <summary>
        /// Same filter for children, using IsChildrenLoaded.
        /// </summary>
        private static List<ReferenceObject> GetLoadingChildren(ReferenceObject[] rootObjects)
        {
            var objects = new List<ReferenceObject>(rootObjects.Length);
            foreach (ReferenceObject obj in rootObjects)
            {
                if (!obj.IsChildrenLoaded)
                {
                    objects.Add(obj);
                }
            }
            return objects;
        }

        /// <summary>
        /// Builds a hierarchy-table relation from the complex hierarchy links of the masters.
        /// Objects that are not ReferenceObject are dropped. Missing children and parents are
        /// loaded first, and then the links of every master are read. Child links come before
        /// parent links, and the list replaces any previous hierarchy links of the relation.
        /// </summary>
        private static List<int> FillComplexHierarchyLinksFromReferenceObjects<T>(
            IReadOnlyList<T> masterObjects,
            Relation relation,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot)
          where T : DesktopObject
        {
            var rootObjects = masterObjects.OfType<ReferenceObject>().ToArray();
            var path = new List<int>(pathToRoot.Count + 2) { linkSettings.Relation.Id };
            path.AddRange(pathToRoot);
            var resultLinks = new List<ComplexHierarchyLink>();

            // Example: ChildrenParents alone enters both blocks with full depth. ChildrenOneLevel
            // together with Parents loads children one level and parents fully. HasFlag treats
            // RecursiveLoadHierarchy as a flags value.
            bool childOneLevel = linkSettings.RecursiveLoadHierarchy.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel);
            bool parentOneLevel = linkSettings.RecursiveLoadHierarchy.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel);
            bool childrenParents = linkSettings.RecursiveLoadHierarchy.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenParents);
            if (childOneLevel || childrenParents || linkSettings.RecursiveLoadHierarchy.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Children))
            {
                List<ReferenceObject> loadingObjects = GetLoadingChildren(rootObjects);
                if (loadingObjects.Count > 0)
                {
                    if (childOneLevel)
                    {
                        // The first object's Reference loads the whole batch, so the masters are
                        // expected to share one Reference.
                        loadingObjects[0].Reference.RecursiveLoad(loadingObjects, RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel, linkSettings);
                    }
                    else
                    {
                        loadingObjects[0].Reference.RecursiveLoad(loadingObjects, RelationLoadSettings.RecursiveLoadDirection.Children, linkSettings);
                    }
                }
                // Links are read from all masters, including those that already had their children
                // loaded, so the result does not depend on what was fetched now.
                resultLinks.AddRange(rootObjects.SelectMany(x => x.Children.GetHierarchyLinks()));
            }
            if (parentOneLevel || childrenParents || linkSettings.RecursiveLoadHierarchy.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Parents))
            {
                List<ReferenceObject> loadingObjects = GetLoadingParents(rootObjects);
                if (loadingObjects.Count > 0)
                {
                    if (parentOneLevel)
                    {
                        loadingObjects[0].Reference.RecursiveLoad(loadingObjects, RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel, linkSettings);
                    }
                    else
                    {
                        loadingObjects[0].Reference.RecursiveLoad(loadingObjects, RelationLoadSettings.RecursiveLoadDirection.Parents, linkSettings);
                    }
                }
                resultLinks.AddRange(rootObjects.SelectMany(x => x.Parents.GetHierarchyLinks()));
            }

            // SetHierarchyLinks with a single argument leaves the relation's objects and links as
            // they were.
            relation.SetHierarchyLinks(resultLinks);
            return path;
        }

        /// <summary>
        /// Async counterpart of FillComplexHierarchyLinksFromReferenceObjects, with the same order
        /// and flags.
        /// </summary>
        private static async ValueTask<List<int>> FillComplexHierarchyLinksFromReferenceObjectsAsync<T>(
            IReadOnlyList<T> masterObjects,
            Relation relation,
            RelationLoadSettings linkSettings,
            List<int> pathToRoot,
            CancellationToken token)
          where T : DesktopObject
        {
            // A null masterObjects gives an empty array here, so the method still returns a path
            // and sets empty hierarchy links.
            var rootObjects = masterObjects?.OfType<ReferenceObject>().ToArray() ?? Array.Empty<ReferenceObject>();
            var path = new List<int>(pathToRoot.Count + 2) { linkSettings.Relation.Id };
            path.AddRange(pathToRoot);
            var resultLinks = new List<ComplexHierarchyLink>();

            bool OneLevel = linkSettings.RecursiveLoadHierarchy.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel);
            bool ParentOneLevel = linkSettings.RecursiveLoadHierarchy.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel);
            bool ChildrenParents = linkSettings.RecursiveLoadHierarchy.HasFlag(RelationLoadSettings.RecursiveLoadDirection.ChildrenParents);
            if (OneLevel || ChildrenParents || linkSettings.RecursiveLoadHierarchy.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Children))
            {
                List<ReferenceObject> loadingObjects = GetLoadingChildren(rootObjects);
                if (loadingObjects.Count > 0)
                {
                    if (OneLevel)
                    {
                        await loadingObjects[0].Reference.RecursiveLoadAsync(loadingObjects, RelationLoadSettings.RecursiveLoadDirection.ChildrenOneLevel, linkSettings, token).ConfigureAwait(false);
                    }
                    else
                    {
                        await loadingObjects[0].Reference.RecursiveLoadAsync(loadingObjects, RelationLoadSettings.RecursiveLoadDirection.Children, linkSettings, token).ConfigureAwait(false);
                    }
                }
                foreach (ReferenceObject obj in rootObjects)
                {
                    resultLinks.AddRange(obj.Children.GetHierarchyLinks());
                }
            }
            if (ParentOneLevel || ChildrenParents || linkSettings.RecursiveLoadHierarchy.HasFlag(RelationLoadSettings.RecursiveLoadDirection.Parents))
            {
                List<ReferenceObject> loadingObjects = GetLoadingParents(rootObjects);
                if (loadingObjects.Count > 0)
                {
                    if (ParentOneLevel)
                    {
                        await loadingObjects[0].Reference.RecursiveLoadAsync(loadingObjects, RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel, linkSettings, token).ConfigureAwait(false);
                    }
                    else
                    {
                        await loadingObjects[0].Reference.RecursiveLoadAsync(loadingObjects, RelationLoadSettings.RecursiveLoadDirection.Parents, linkSettings, token).ConfigureAwait(false);
                    }
                }
                foreach (ReferenceObject obj in rootObjects)
                {
                    resultLinks.AddRange(obj.Parents.GetHierarchyLinks());
                }
            }

            relation.SetHierarchyLinks(resultLinks);
            return path;
        }

        #endregion

        /// <summary>
        /// Returns the internal array itself, not a copy, including roots that PrepareRootObjects
        /// skips as new.
        /// </summary>
        internal DesktopObject[] GetRoots() => _rootObjects;

        #region Methods

        // Подготавливает корневые объекты для заполнения дерева. 
        // Если заполняются мастер-объекты, то добавленные проверяются на валидность их Id. Если корневым объектом является ссылочный объект, то этот объект должен быть создан в БД.
        // Для иерархических связей (комплексных связей в иерархии), он не должен быть новым.
        // Метод возвращает массив корневых объектов готовых для заполнения дерева.
        private DesktopObject[] PrepareRootObjects()
        {
            // Clearing here makes every Fill or Load start from an empty result, also when it
            // later returns early because no root is left.
            _relations.Clear();

            // When no root is new the array itself is returned. When some are, a filtered copy is
            // made; a single root that is new yields an empty array, and the callers then load
            // nothing.
            if (!_rootObjects.Any(ro => ro.IsNew))
            {
                return _rootObjects;
            }
            if (_rootObjects is ReferenceObject[] references)
            {
                // ToArray<DesktopObject> produces a DesktopObject[], not a ReferenceObject[]. The
                // type tests in Load and the cast in LoadRootRelations see this runtime type.
                return references.Where(ro => !ro.IsNew).ToArray<DesktopObject>();
            }
            if (_rootObjects is ComplexHierarchyLink[] hlinks)
            {
                return hlinks.Where(ro => !ro.IsNew).ToArray<DesktopObject>();
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Builds one load settings object for all objects, holding each requested parameter that
        /// any object still lacks. The scan over the objects stops at the first one that reports
        /// the parameter as not loaded, so every ParameterInfo is added at most once. Example: ids
        /// {5, 7}, where B lacks 5 and nobody lacks 7, adds only 5 and returns true.
        /// </summary>
        private static bool TryPrepareLoadRootObjectsParameters(
            IEnumerable<ReferenceObject> rootObjects,
            IReadOnlyCollection<int> parameterIds,
            out IReadOnlyList<ReferenceObject> objects,
            out LoadSettings loadSettings)
        {
            if (rootObjects is null || parameterIds.IsNullOrEmptyReadOnlyCollection())
            {
                loadSettings = null;
                objects = null;
                return false;
            }
            // The sequence is materialized once, and the same list is handed back to the caller
            // for the loader.
            objects = rootObjects.TakeReadOnlyList();
            if (objects.Count == 0)
            {
                loadSettings = null;
                return false;
            }
            bool loadNeeded = false;
            // The settings are copied from the first object's Reference, so the batch is expected
            // to share one Reference.
            loadSettings = objects[0].Reference.LoadSettings.CopyForAdditionalLoader();
            foreach (int parameterId in parameterIds)
            {
                foreach (ReferenceObject rootObject in objects)
                {
                    ParameterInfo parameterInfo = rootObject.ParameterValues.TryGetParameterInfoIfIsNotLoaded(parameterId);
                    if (parameterInfo != null)
                    {
                        loadSettings.Add(parameterInfo);
                        loadNeeded = true;
                        break;
                    }
                }
            }
            return loadNeeded;
        }

        /// <summary>
        /// Guid counterpart of the id overload, with the same first-lacking-object rule.
        /// </summary>
        private static bool TryPrepareLoadRootObjectsParameters(
            IEnumerable<ReferenceObject> rootObjects,
            IReadOnlyCollection<Guid> parameterGuids,
            out IReadOnlyList<ReferenceObject> objects,
            out LoadSettings loadSettings)
        {
            if (rootObjects is null || parameterGuids.IsNullOrEmptyReadOnlyCollection())
            {
                loadSettings = null;
                objects = null;
                return false;
            }
            objects = rootObjects.TakeReadOnlyList();
            if (objects.Count == 0)
            {
                loadSettings = null;
                return false;
            }
            bool loadNeeded = false;
            loadSettings = objects[0].Reference.LoadSettings.CopyForAdditionalLoader();
            foreach (Guid parameterGuid in parameterGuids)
            {
                foreach (ReferenceObject rootObject in objects)
                {
                    ParameterInfo parameterInfo = rootObject.ParameterValues.TryGetParameterInfoIfIsNotLoaded(parameterGuid);
                    if (parameterInfo != null)
                    {
                        loadSettings.Add(parameterInfo);
                        loadNeeded = true;
                        break;
                    }
                }
            }
            return loadNeeded;
        }

        /// <summary>
        /// Settings-based variant. It copies the given settings rather than the Reference's
        /// settings, and it skips parameter ids that are not positive.
        /// </summary>
        private static bool TryPrepareLoadRootObjectsParameters(
            IEnumerable<ReferenceObject> rootObjects,
            LoadSettings settings,
            out IReadOnlyList<ReferenceObject> objects,
            out LoadSettings loadSettings)
        {
            if (rootObjects is null || settings is null)
            {
                loadSettings = null;
                objects = null;
                return false;
            }
            objects = rootObjects.TakeReadOnlyList();
            if (objects.Count == 0)
            {
                loadSettings = null;
                return false;
            }
            bool loadNeeded = false;
            loadSettings = settings.CopyForAdditionalLoader();
            if (settings.OmitHasChildrenCheck != null)
            {
                loadNeeded = true;  // Используется для обхода CheckLoadingLinks
            }
            // Only positive ids are checked. The copy made by CopyForAdditionalLoader still
            // decides what else the loader sees.
            foreach (int parameterId in settings._parameters.Where(id => id > 0))
            {
                foreach (ReferenceObject rootObject in objects)
                {
                    ParameterInfo parameterInfo = rootObject.ParameterValues.TryGetParameterInfoIfIsNotLoaded(parameterId);
                    if (parameterInfo != null)
                    {
                        loadSettings.Add(parameterInfo);
                        loadNeeded = true;
                        break;
                    }
                }
            }
            return loadNeeded;
        }

        /// <summary>
        /// Splits settings for the roots. Missing parameters and link checks go into a copy for one
        /// batch load. To-one settings go either into that batch or straight into relations built
        /// from loaded data. Every other enabled setting is returned in linkSettingsToLoad for
        /// LoadRootRelations.
        /// </summary>
        private void PrepareLoadRootObjectsParameters(
            IReadOnlyList<ReferenceObject> rootObjects,
            LoadSettings settings,
            out List<RelationLoadSettings> linkSettingsToLoad,
            out LoadSettings loadSettings)
        {
            // The settings must be built for the group of the first root; a mismatch throws before
            // anything is loaded.
            if (settings.MasterGroup != RootObject.MainGroup)
            {
                throw new InvalidOperationException("settings.MasterGroup");
            }

            linkSettingsToLoad = new List<RelationLoadSettings>(settings.Relations.Count);

            loadSettings = settings.CopyForAdditionalLoader();
            // Unlike the settings overload of TryPrepareLoadRootObjectsParameters, no id filter is
            // applied here.
            foreach (int parameterId in settings._parameters)
            {
                foreach (ReferenceObject rootObject in rootObjects)
                {
                    ParameterInfo parameterInfo = rootObject.ParameterValues.TryGetParameterInfoIfIsNotLoaded(parameterId);
                    if (parameterInfo != null)
                    {
                        loadSettings.Add(parameterInfo);
                        break;
                    }
                }
            }

            // For each group to check, the objects are scanned until one has that link in an
            // unloaded state, and only then is CheckLink called and the scan stopped. A to-one or
            // to-many link that is loaded, or holds loaded ids, moves on to the next object
            // without looking at the other link kinds.
            foreach (int groupId in settings.RelationsForCheck)
            {
                foreach (ReferenceObject rootObject in rootObjects)
                {
                    OneToOneLink oneToOne = rootObject.Links.ToOne.Find(groupId);
                    if (oneToOne != null)
                    {
                        if (oneToOne.IsLoaded || oneToOne.IsLinkedObjectIdsLoaded)
                        {
                            continue;
                        }
                        loadSettings.CheckLink(oneToOne.LinkGroup);
                        break;
                    }
                    OneToManyRelation oneToMany = rootObject.Links.ToMany.Find(groupId);
                    if (oneToMany != null)
                    {
                        if (oneToMany.State == LoadState.Loaded)
                        {
                            continue;
                        }
                        // A to-many relation that is not loaded still counts as ready when it is a
                        // OneToManyLink with ids loaded, matching FillLoadedLinkToMany.
                        if (oneToMany is OneToManyLink asLink && asLink.IsLinkedObjectIdsLoaded)
                        {
                            continue;
                        }
                        loadSettings.CheckLink(oneToMany.LinkGroup);
                        break;
                    }
                    // An any-reference link is checked only when neither a to-one nor a to-many
                    // link for the group exists on this object.
                    AnyReferenceLink anyReference = rootObject.Links.AnyReference.Find(groupId);
                    if (anyReference != null)
                    {
                        if (anyReference.State != LoadState.Loaded)
                        {
                            loadSettings.CheckLink(anyReference.LinkGroup);
                            break;
                        }
                    }
                }
            }

            // Only enabled settings are considered. Non-to-one settings always go to
            // linkSettingsToLoad.
            foreach (RelationLoadSettings relationSettings in settings.Relations)
            {
                if (relationSettings.Load)
                {
                    if (relationSettings.IsLinkToOne)
                    {
                        bool needLoad = true;
                        // A to-one setting with child relations is always batch loaded. Without
                        // children it is loaded only when some root still lacks the data that
                        // FillLoadRootObjectsParameters will read: the linked object when there is
                        // no StaticReference, or the target ids when there is one.
                        if (relationSettings.Relations.Count == 0)
                        {
                            needLoad = false;
                            if (relationSettings.StaticReference is null)
                            {
                                foreach (ReferenceObject rootObject in rootObjects)
                                {
                                    OneToOneLink link = rootObject.Links.ToOne.Find(relationSettings.Relation);
                                    if (link != null && !link.IsLoaded)
                                    {
                                        needLoad = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (ReferenceObject rootObject in rootObjects)
                                {
                                    OneToOneLink link = rootObject.Links.ToOne.Find(relationSettings.Relation);
                                    if (link != null && !link.IsLinkedObjectIdsLoaded)
                                    {
                                        needLoad = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // needLoad adds the setting to the batch, and its relation is built after
                        // the loader runs. Otherwise the relation is built now from loaded data
                        // and added to _relations before the batch load. It then gets no
                        // LoadObjectsByDirection and no child relations.
                        if (needLoad)
                        {
                            loadSettings.AddRelation(relationSettings);
                        }
                        else
                        {
                            FillLoadRootObjectsParameters(rootObjects, relationSettings, out Relation relation, out _);
                            _relations.Add(relation);
                        }
                    }
                    else
                    {
                        linkSettingsToLoad.Add(relationSettings);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a to-one relation for the roots from link data already in memory, with path
        /// [relation id]. Roots whose link is missing, not loaded, or points to no object get no
        /// entry. A target shared by two roots is listed twice in the raw objects, while Objects
        /// removes the duplicate by Id.
        /// </summary>
        private static void FillLoadRootObjectsParameters(
            IReadOnlyList<ReferenceObject> rootObjects,
            RelationLoadSettings linkSettings,
            out Relation relation,
            out List<int> relationPath)
        {
            relation = new Relation();
            relation.Initialize(linkSettings, null);
            relationPath = new List<int>(1) { linkSettings.Relation.Id };

            var linkedObjects = new List<ReferenceObject>(rootObjects.Count);
            var links = new List<Link>(rootObjects.Count);
            // Without a StaticReference the linked object itself must be loaded on the link.
            if (linkSettings.StaticReference == null)
            {
                foreach (ReferenceObject source in rootObjects)
                {
                    OneToOneLink link = source.Links.ToOne.Find(linkSettings.Relation);
                    if (link != null && link.IsLoaded)
                    {
                        ReferenceObject linkedObject = link.LinkedObject;
                        if (linkedObject != null)
                        {
                            linkedObjects.Add(linkedObject);
                            links.Add(new Link(source.Id, linkedObject.Id));
                        }
                    }
                }
            }
            else
            {
                Reference reference = linkSettings.StaticReference;
                foreach (ReferenceObject source in rootObjects)
                {
                    OneToOneLink link = source.Links.ToOne.Find(linkSettings.Relation);
                    if (link != null && link.IsLinkedObjectIdsLoaded)
                    {
                        // With a StaticReference only the id state is required, and the object is
                        // taken from that reference's Cache. An id that is not cached gives null
                        // and is skipped, so no Find call is made here.
                        ReferenceObject linkedObject = reference.Cache.GetObject(link.SourceObjectKey.Id);
                        if (linkedObject != null)
                        {
                            linkedObjects.Add(linkedObject);
                            links.Add(new Link(source.Id, linkedObject.Id));
                        }
                    }
                }
            }

            // Objects and links are set together, so each Link pairs a root Id with its target Id.
            relation.SetObjects(linkedObjects, links);
        }

        /// <summary>
        /// Runs the batch parameter and to-one load for the roots, then completes each batch-loaded
        /// to-one relation. Each such relation gets a recursive load by direction and its child
        /// relations, and is added to _relations. The returned list holds the settings left for
        /// LoadRootRelations.
        /// </summary>
        private List<RelationLoadSettings> LoadRootObjectsParameters(IReadOnlyList<ReferenceObject> rootObjects, LoadSettings settings)
        {
            PrepareLoadRootObjectsParameters(rootObjects, settings, out List<RelationLoadSettings> linkSettingsToLoad, out LoadSettings loadSettings);
            // The loader runs only when the batch holds something: parameters, link checks or
            // to-one relations. When none is present, the relations built during preparation are
            // the only ones added.
            if (loadSettings._parameters.Count > 0 || loadSettings.RelationsForCheckCount > 0 || loadSettings.Relations.Count > 0)
            {
                var loader = new ObjectsAdditionalParametersLoader(rootObjects.TakeReadOnlyList());
                loader.Load(loadSettings);
                // These relations are built after the loader, because
                // FillLoadRootObjectsParameters reads the linked objects or ids that the load has
                // just supplied.
                foreach (RelationLoadSettings linkSettings in loadSettings.Relations)
                {
                    FillLoadRootObjectsParameters(rootObjects, linkSettings, out Relation relation, out List<int> relationPath);
                    LoadObjectsByDirection(linkSettings, relation);
                    LoadChildRelations(rootObjects, linkSettings, relation, relationPath);
                    _relations.Add(relation);
                }
            }
            return linkSettingsToLoad;
        }

        /// <summary>
        /// Async counterpart of LoadRootObjectsParameters. The preparation stays synchronous, and
        /// the same three steps run for each to-one relation.
        /// </summary>
        private async ValueTask<List<RelationLoadSettings>> LoadRootObjectsParametersAsync(
            IReadOnlyList<ReferenceObject> rootObjects,
            LoadSettings settings,
            CancellationToken token)
        {
            PrepareLoadRootObjectsParameters(rootObjects, settings, out List<RelationLoadSettings> linkSettingsToLoad, out LoadSettings loadSettings);
            if ( loadSettings._parameters.Count > 0 || loadSettings.RelationsForCheckCount > 0 || loadSettings.Relations.Count > 0)
            {
                var loader = new ObjectsAdditionalParametersLoader(rootObjects.TakeReadOnlyList());
                await loader.LoadAsync(loadSettings, token).ConfigureAwait(false);
                foreach (RelationLoadSettings linkSettings in loadSettings.Relations)
                {
                    FillLoadRootObjectsParameters(rootObjects, linkSettings, out Relation relation, out List<int> relationPath);
                    await this.LoadObjectsByDirectionAsync(linkSettings, relation, token).ConfigureAwait(false);
                    await LoadChildRelationsAsync(rootObjects, linkSettings, relation, relationPath, token).ConfigureAwait(false);
                    _relations.Add(relation);
                }
            }
            return linkSettingsToLoad;
        }

        // Заполняет иерархию всех корневых объектов по стартовым настройкам settings.
        // masterRelations - ссылка на родительскую связь, используется для связей по типу ANY.
        private void LoadRootRelations(IReadOnlyList<DesktopObject> rootObjects, IEnumerable<RelationLoadSettings> relationLoadSettings, Relation masterRelation = null)
        {
            if (relationLoadSettings is null)
            {
                return;
            }

            // One empty list is reused for every setting. The Fill* methods copy pathToRoot into
            // new lists and never change it.
            var emptyParentPath = new List<int>();
            // The cast succeeds only when the runtime type is a list of ReferenceObject, such as
            // an unfiltered ReferenceObject[] or the List<ReferenceObject> from FillAnyReference.
            // For hierarchy links, or a DesktopObject[] from filtering, the roots become the Root
            // of the first item's Reference. That path indexes [0] and so needs a non-empty list.
            var roots = rootObjects as IReadOnlyList<ReferenceObject> ?? new ReferenceObject[] { rootObjects[0].Reference.Root };
            foreach (RelationLoadSettings linkSettings in relationLoadSettings)
            {
                if (linkSettings.Load)
                {
                    // rootObjects, not roots, are the masters; roots are passed on as the loaders'
                    // root context.
                    _relations.Add(this.Fill(roots, rootObjects, linkSettings, emptyParentPath, masterRelation));
                }
            }
        }

        // Заполняет иерархию всех корневых объектов по стартовым настройкам settings.
        // masterRelations - ссылка на родительскую связь, используется для связей по типу ANY.
        private async ValueTask LoadRootRelationsAsync(
            IReadOnlyList<DesktopObject> rootObjects,
            IEnumerable<RelationLoadSettings> relationLoadSettings,
            CancellationToken token,
            Relation masterRelation = null)
        {
            if (relationLoadSettings is null)
            {
                return;
            }

            var emptyParentPath = new List<int>();
            // Same root selection as in the synchronous LoadRootRelations.
            var roots = rootObjects as IReadOnlyList<ReferenceObject> ?? new ReferenceObject[] { rootObjects[0].Reference.Root };
            foreach (RelationLoadSettings linkSettings in relationLoadSettings)
            {
                if (linkSettings.Load)
                {
                    _relations.Add(await this.FillAsync(roots, rootObjects, linkSettings, emptyParentPath, masterRelation, token).ConfigureAwait(false));
                }
            }
        }

        /// <summary>
        /// Builds and attaches the slave relations of relation for each enabled child setting,
        /// taking relation's current objects or hierarchy links as masters. Because it reads them
        /// when called, the objects added earlier by the recursive load or the id lookups are
        /// included.
        /// </summary>
        private void LoadChildRelations(IReadOnlyList<ReferenceObject> rootObjects,
            LoadSettings linkSettings, Relation relation, List<int> path)
        {
            foreach (RelationLoadSettings childLinkSettings in linkSettings.Relations)
            {
                if (childLinkSettings.Load)
                {
                    Relation childRelation;
                    // Children whose master group is a hierarchy table, and applicability settings
                    // on a hierarchy-table relation, take complex hierarchy links as masters
                    // instead of objects.
                    if ((childLinkSettings.Relation.MasterGroup?.IsHierarchyTable ?? false) ||
                        (childLinkSettings.Relation.IsHierarchyTable && childLinkSettings is ApplicabilityRelationLoadSettings))
                    {
                        List<ComplexHierarchyLink> hierarchyLinks = relation.GetHierarchyLinksRaw();
                        // When the relation has no hierarchy links, they are derived from the
                        // parents of its objects, loading missing parents first. An object with
                        // several parents contributes several links.
                        if (hierarchyLinks is null)
                        {
                            List<ReferenceObject> masterObjects = relation.GetObjectsRaw();
                            hierarchyLinks = new List<ComplexHierarchyLink>(masterObjects?.Count ?? 0);
                            if (masterObjects != null)
                            {
                                List<ReferenceObject> loadingObjects = GetLoadingParents(masterObjects);
                                if (loadingObjects.Count > 0)
                                {
                                    loadingObjects[0].Reference.RecursiveLoad(loadingObjects, RelationLoadSettings.RecursiveLoadDirection.Parents, linkSettings);
                                }
                                foreach (ReferenceObject obj in masterObjects)
                                {
                                    hierarchyLinks.AddRange(obj.Parents.GetHierarchyLinks());
                                }
                            }
                        }
                        // The roots for such children are the Root of the first link's Reference,
                        // or none when there are no links. The child's path starts empty instead
                        // of continuing path.
                        ReferenceObject[] childObjects = hierarchyLinks.IsNullOrEmpty()
                            ? Array.Empty<ReferenceObject>()
                            : new ReferenceObject[] { hierarchyLinks[0].Reference.Root };
                        childRelation = Fill(childObjects, hierarchyLinks, childLinkSettings, new List<int>(), relation);
                    }
                    else
                    {
                        // The raw object list is passed as masters, without the duplicate removal
                        // of Objects, together with the current path.
                        IReadOnlyList<ReferenceObject> masterObjects = (IReadOnlyList<ReferenceObject>)relation.GetObjectsRaw() ?? Array.Empty<ReferenceObject>();
                        childRelation = Fill(rootObjects, masterObjects, childLinkSettings, path, relation);
                    }
                    relation.AddSlaveRelation(childRelation);
                }
            }
        }

        /// <summary>
        /// Async counterpart of LoadChildRelations, with the same choice of masters and paths.
        /// </summary>
        private async ValueTask LoadChildRelationsAsync(IReadOnlyList<ReferenceObject> rootObjects,
            LoadSettings linkSettings, Relation relation, List<int> path, CancellationToken token)
        {
            foreach (RelationLoadSettings childLinkSettings in linkSettings.Relations)
            {
                if (childLinkSettings.Load)
                {
                    Relation childRelation;
                    if ((childLinkSettings.Relation.MasterGroup?.IsHierarchyTable ?? false) ||
                        (childLinkSettings.Relation.IsHierarchyTable && childLinkSettings is ApplicabilityRelationLoadSettings))
                    {
                        List<ComplexHierarchyLink> hierarchyLinks = relation.GetHierarchyLinksRaw();
                        if (hierarchyLinks is null)
                        {
                            List<ReferenceObject> masterObjects = relation.GetObjectsRaw();
                            hierarchyLinks = new List<ComplexHierarchyLink>(masterObjects?.Count ?? 0);
                            if (masterObjects != null)
                            {
                                List<ReferenceObject> loadingObjects = GetLoadingParents(masterObjects);
                                if (loadingObjects.Count > 0)
                                {
                                    await loadingObjects[0].Reference.RecursiveLoadAsync(loadingObjects, RelationLoadSettings.RecursiveLoadDirection.Parents, linkSettings, token).ConfigureAwait(false);
                                }
                                foreach (ReferenceObject obj in masterObjects)
                                {
                                    hierarchyLinks.AddRange(obj.Parents.GetHierarchyLinks());
                                }
                            }
                        }
                        ReferenceObject[] childObjects = hierarchyLinks.IsNullOrEmpty()
                            ? Array.Empty<ReferenceObject>()
                            : new ReferenceObject[] { hierarchyLinks[0].Reference.Root };
                        childRelation = await FillAsync(childObjects, hierarchyLinks, childLinkSettings, new List<int>(), relation, token).ConfigureAwait(false);
                    }
                    else
                    {
                        IReadOnlyList<ReferenceObject> masterObjects = (IReadOnlyList<ReferenceObject>)relation.GetObjectsRaw() ?? Array.Empty<ReferenceObject>();
                        childRelation = await FillAsync(rootObjects, masterObjects, childLinkSettings, path, relation, token).ConfigureAwait(false);
                    }
                    relation.AddSlaveRelation(childRelation);
                }
            }
        }

        /// <summary>
        /// Returns true with the relation's raw objects only when a recursive direction is set, the
        /// slave group exists, its ReferenceGroup has a hierarchy type other than None, and the
        /// relation holds at least one object.
        /// </summary>
        private static bool TryGetObjectsForDirection(
            RelationLoadSettings linkSettings,
            Relation relation,
            out List<ReferenceObject> loadedObjects)
        {
            if (linkSettings.RecursiveLoadHierarchy == RelationLoadSettings.RecursiveLoadDirection.NotLoad)
            {
                loadedObjects = null;
                return false;
            }

            ParameterGroup childGroup = linkSettings.Relation.SlaveGroup;
            // A relation without a SlaveGroup, for example an any-reference one, never loads
            // recursively.
            if (childGroup is null || childGroup.ReferenceGroup.HierarchyType == ReferenceHierarchyType.None)
            {
                loadedObjects = null;
                return false;
            }
            loadedObjects = relation.GetObjectsRaw();
            return !loadedObjects.IsNullOrEmpty();
        }

        /// <summary>
        /// Extends a relation along the hierarchy of its targets. The recursive load returns the
        /// newly reached objects, which are appended without Link entries, and child relations are
        /// then built with those objects as roots and an empty path.
        /// </summary>
        private void LoadObjectsByDirection(RelationLoadSettings linkSettings, Relation relation)
        {
            if (!TryGetObjectsForDirection(linkSettings, relation, out List<ReferenceObject> loadedObjects))
            {
                return;
            }

            // The first object's Reference loads for all objects of the relation, so they are
            // expected to share one Reference.
            List<ReferenceObject> newObjects = loadedObjects[0].Reference.RecursiveLoad(loadedObjects, linkSettings.RecursiveLoadHierarchy, linkSettings);
            relation.AddObjects(newObjects);

            if (newObjects.Count > 0)
            {
                // LoadChildRelations reads the relation's full raw object list as masters, so the
                // new objects matter here only as the roots handed to the loaders.
                LoadChildRelations(newObjects, linkSettings, relation, new List<int>());
            }
        }

        /// <summary>
        /// Async counterpart of LoadObjectsByDirection.
        /// </summary>
        private async ValueTask LoadObjectsByDirectionAsync(RelationLoadSettings linkSettings, Relation relation, CancellationToken token)
        {
            if (!TryGetObjectsForDirection(linkSettings, relation, out List<ReferenceObject> loadedObjects))
            {
                return;
            }

            List<ReferenceObject> newObjects = await loadedObjects[0].Reference.RecursiveLoadAsync(loadedObjects, linkSettings.RecursiveLoadHierarchy, linkSettings, token).ConfigureAwait(false);
            relation.AddObjects(newObjects);

            if (newObjects.Count > 0)
            {
                await LoadChildRelationsAsync(newObjects, linkSettings, relation, new List<int>(), token).ConfigureAwait(false);
            }
        }

        #region Fill product for Operation (BuildRateVersion)

        /// <summary>
        /// Links each master interval to the product whose Guid equals its StartProductGuid value.
        /// All products are found in one call to the ProductsClassifier of the master group's
        /// connection. Child relations use the products as roots with an empty path.
        /// </summary>
        private void FillStartProduct<T>(Relation relation, IReadOnlyList<T> masterObjects, RelationLoadSettings linkSettings)
            where T : DesktopObject
        {
            System.Collections.Generic.Dictionary<Guid, List<int>> objectGuids = GetProductObjectsMap(masterObjects, IntervalReferenceObject.FieldKeys.StartProductGuid);
            // Only distinct Guids are searched, because they are the keys of the map; masters
            // sharing a product are resolved by one entry.
            List<ReferenceObject> products = linkSettings.MasterGroup.Connection.References.ProductsClassifier.Find(objectGuids.Keys);
            FillProducts(relation, objectGuids, products);

            // LoadChildRelations runs only when child settings exist; the foreach inside it would
            // otherwise do nothing.
            if (linkSettings.Relations.Count > 0)
            {
                LoadChildRelations(products, linkSettings, relation, new List<int>());
            }
        }

        /// <summary>
        /// Async counterpart of FillStartProduct. The classifier is obtained through
        /// GetProductsClassifierAsync and searched with null load settings.
        /// </summary>
        private async ValueTask FillStartProductAsync<T>(Relation relation, IReadOnlyList<T> masterObjects, RelationLoadSettings linkSettings, CancellationToken token)
            where T : DesktopObject
        {
            System.Collections.Generic.Dictionary<Guid, List<int>> objectGuids = GetProductObjectsMap(masterObjects, IntervalReferenceObject.FieldKeys.StartProductGuid);
            ProductsClassifierReference prClassifier = await linkSettings.MasterGroup.Connection.References.GetProductsClassifierAsync(token).ConfigureAwait(false);
            List<ReferenceObject> products = await prClassifier.FindAsync(objectGuids.Keys, loadSettings: null, token).ConfigureAwait(false);
            FillProducts(relation, objectGuids, products);

            if (linkSettings.Relations.Count > 0)
            {
                await LoadChildRelationsAsync(products, linkSettings, relation, new List<int>(), token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same as FillStartProduct, with EndProductGuid selecting the product.
        /// </summary>
        private void FillEndProduct<T>(Relation relation, IReadOnlyList<T> masterObjects, RelationLoadSettings linkSettings)
            where T : DesktopObject
        {
            var objectGuids = GetProductObjectsMap(masterObjects, IntervalReferenceObject.FieldKeys.EndProductGuid);
            List<ReferenceObject> products = linkSettings.MasterGroup.Connection.References.ProductsClassifier.Find(objectGuids.Keys);
            FillProducts(relation, objectGuids, products);

            if (linkSettings.Relations.Count > 0)
            {
                LoadChildRelations(products, linkSettings, relation, new List<int>());
            }
        }

        /// <summary>
        /// Async counterpart of FillEndProduct.
        /// </summary>
        private async ValueTask FillEndProductAsync<T>(Relation relation, IReadOnlyList<T> masterObjects, RelationLoadSettings linkSettings, CancellationToken token)
            where T : DesktopObject
        {
            var objectGuids = GetProductObjectsMap(masterObjects, IntervalReferenceObject.FieldKeys.EndProductGuid);
            ProductsClassifierReference prClassifier = await linkSettings.MasterGroup.Connection.References.GetProductsClassifierAsync(token).ConfigureAwait(false);
            List<ReferenceObject> products = await prClassifier.FindAsync(objectGuids.Keys, loadSettings: null, token).ConfigureAwait(false);
            FillProducts(relation, objectGuids, products);

            if (linkSettings.Relations.Count > 0)
            {
                await LoadChildRelationsAsync(products, linkSettings, relation, new List<int>(), token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Groups master ids by the Guid value of the given parameter. Masters that are not
        /// IntervalReferenceObject are skipped. Example: intervals 1 and 2 with value G and
        /// interval 3 with H give {G: [1, 2], H: [3]}.
        /// </summary>
        private static Dictionary<Guid, List<int>> GetProductObjectsMap<T>(IReadOnlyList<T> masterObjects, Guid parameterGuid)
          where T : DesktopObject
        {
            var objectGuids = new Dictionary<Guid, List<int>>(masterObjects.Count);
            foreach (T masterObject in masterObjects)
            {
                if (masterObject is IntervalReferenceObject intervalReferenceObject)
                {
                    // The value is read as a Guid. Intervals with the same value share one list,
                    // so one product later links to all of them.
                    Guid g = intervalReferenceObject[parameterGuid].GetGuid();
                    if (!objectGuids.TryGetValue(g, out List<int> obj))
                    {
                        objectGuids.Add(g, obj = new List<int>());
                    }
                    obj.Add(intervalReferenceObject.Id);
                }
            }

            return objectGuids;
        }

        /// <summary>
        /// Creates a Link from every master id to the product with the matching Guid. Example:
        /// product P with Guid G and the map {G: [1, 2]} yield the links (1, P.Id) and (2, P.Id). A
        /// product without a matching key stays among the objects but gets no link.
        /// </summary>
        private static void FillProducts(Relation relation, Dictionary<Guid, List<int>> objectGuids, List<ReferenceObject> products)
        {
            var links = new List<Link>(products.Count);
            foreach (ReferenceObject product in products)
            {
                if (objectGuids.TryGetValue(product.Guid, out List<int> productIds))
                {
                    foreach (int productId in productIds)
                    {
                        links.Add(new Link(productId, product.Id));
                    }
                }
            }
            relation.SetObjects(products, links);
        }

        #endregion

        #region FillApplicability

        /// <summary>
        /// Loads the applicability intervals for the masters' Guids through the
        /// ProductsApplicability reference. The configuration is adjusted for the duration of the
        /// load and the child relations. The intervals become the relation's objects, linked back
        /// to master ids, and are also stored per group in the masters' ReferencesStorage.
        /// </summary>
        private void FillApplicability<T>(Relation relation, IReadOnlyList<T> masterObjects, RelationLoadSettings linkSettings)
            where T : DesktopObject
        {
            (Dictionary<Guid, int> objectGuids, Reference reference, ReferencesStorage subReferenceStorage) = GetApplicabilityObjectsMap(masterObjects);
            // Returns without setting anything when there are no masters or the first master's
            // Reference has no Storage. The relation then keeps null raw objects.
            if (objectGuids is null)
            {
                return;
            }

            ProductsApplicabilityReference applicabilityReference = reference.Connection.References.ProductsApplicability;
            // The using scope covers the child relations too, so they load under the same adjusted
            // configuration settings.
            using (ChangeAndHoldConfigurationSettingsForApplicability(reference, applicabilityReference))
            {
                List<IntervalReferenceObject> loadedIntervals = applicabilityReference.GetApplicability(objectGuids.Keys);
                FillApplicability(relation, objectGuids, reference, subReferenceStorage, loadedIntervals);

                if (linkSettings.Relations.Count > 0)
                {
                    LoadChildRelations(loadedIntervals, linkSettings, relation, new List<int>());
                }
            }
        }

        /// <summary>
        /// Async counterpart of FillApplicability. The applicability reference is obtained through
        /// GetProductsApplicabilityAsync.
        /// </summary>
        private async ValueTask FillApplicabilityAsync<T>(Relation relation, IReadOnlyList<T> masterObjects, RelationLoadSettings linkSettings, CancellationToken token)
            where T : DesktopObject
        {
            (Dictionary<Guid, int> objectGuids, Reference reference, ReferencesStorage subReferenceStorage) = GetApplicabilityObjectsMap(masterObjects);
            if (objectGuids is null)
            {
                return;
            }

            ProductsApplicabilityReference applicabilityReference = await
                reference.Connection.References.GetProductsApplicabilityAsync(token)
                         .ConfigureAwait(false);
            using (ChangeAndHoldConfigurationSettingsForApplicability(reference, applicabilityReference))
            {
                List<IntervalReferenceObject> loadedIntervals = await applicabilityReference.GetApplicabilityAsync(objectGuids.Keys, token).ConfigureAwait(false);
                FillApplicability(relation, objectGuids, reference, subReferenceStorage, loadedIntervals);

                if (linkSettings.Relations.Count > 0)
                {
                    await LoadChildRelationsAsync(loadedIntervals, linkSettings, relation, new List<int>(), token).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Maps each master Guid to its Id and returns the first master's Reference and Storage.
        /// With duplicate Guids the indexer keeps the last Id; for example, two masters with Guid G
        /// and Ids 4 then 9 map G to 9.
        /// </summary>
        private static (Dictionary<Guid, int> objectGuids, Reference reference, ReferencesStorage subReferenceStorage) GetApplicabilityObjectsMap<T>(IReadOnlyList<T> masterObjects)
          where T : DesktopObject
        {
            Reference reference = masterObjects.FirstOrDefault()?.Reference;
            ReferencesStorage subReferenceStorage = reference?.Storage;
            if (subReferenceStorage is null || masterObjects.Count == 0)
            {
                return (null, null, null);
            }
            var objectGuids = new Dictionary<Guid, int>(masterObjects.Count);
            foreach (T masterObject in masterObjects)
            {
                objectGuids[masterObject.Guid] = masterObject.Id;
            }
            return (objectGuids, reference, subReferenceStorage);
        }

        /// <summary>
        /// Builds a ConfigurationSettings from the Reference's settings and holds it on the
        /// applicability reference. DesignContext is cleared when the Reference's parameter group
        /// does not support design contexts, so that context is not applied to the applicability
        /// load.
        /// </summary>
        private static IDisposable ChangeAndHoldConfigurationSettingsForApplicability(
          Reference reference,
          ProductsApplicabilityReference applicabilityReference)
        {
            var configurationSettings = new ConfigurationSettings(reference.ConfigurationSettings);
            if (!reference.ParameterGroup.SupportsDesignContexts)
            {
                configurationSettings.DesignContext = null;
            }

            return applicabilityReference.ChangeAndHoldConfigurationSettings(configurationSettings);
        }

        // Подготовка входимости объекта в составы с учетом контекста конструкторского состава
        private static void FillApplicability(
            Relation relation,
            Dictionary<Guid, int> objectGuids,
            Reference reference,
            ReferencesStorage subReferenceStorage,
            List<IntervalReferenceObject> intervals)
        {
            // Every interval, including those deleted in the design context, is put into the
            // relation's objects; the check below filters only the map and the links.
            var objects = new List<ReferenceObject>(intervals.Count);
            objects.AddRange(intervals);
            var links = new List<Link>(intervals.Count);
            // The storage entry is created on first use. It maps a ParameterGroup Guid to a
            // dictionary from object Guid to that object's intervals.
            if (!(subReferenceStorage["Applicability"] is Dictionary<Guid, Dictionary<Guid, List<IntervalReferenceObject>>> subReferenceMap))
            {
                subReferenceStorage["Applicability"] = subReferenceMap = new Dictionary<Guid, Dictionary<Guid, List<IntervalReferenceObject>>>();
            }
            // The entry for this Reference's group is replaced whole on each call, so intervals
            // from an earlier load do not accumulate.
            var guidsMap = new Dictionary<Guid, List<IntervalReferenceObject>>(objectGuids.Count);
            subReferenceMap[reference.ParameterGroup.Guid] = guidsMap;
            // Every requested Guid gets an empty list up front, so an object without applicability
            // is stored as an empty list rather than left out.
            foreach (Guid guid in objectGuids.Keys)
            {
                guidsMap.Add(guid, new List<IntervalReferenceObject>());
            }
            foreach (IntervalReferenceObject interval in intervals)
            {
                // Intervals marked DeletedInDesignContext are neither stored nor linked.
                if (!interval.SystemFields.DeletedInDesignContext)
                {
                    // Requires ObjectGuid to have a value; Nullable.Value throws on a null one.
                    Guid objectGuid = interval.ObjectGuid.Value;
                    if (!guidsMap.TryGetValue(objectGuid, out List<IntervalReferenceObject> intervalsForGuids))
                    {
                        guidsMap.Add(objectGuid, intervalsForGuids = new List<IntervalReferenceObject>());
                    }

                    intervalsForGuids.Add(interval);
                    // Only intervals whose ObjectGuid belongs to a requested master get a Link.
                    // Others are stored under their own Guid without one.
                    if (objectGuids.TryGetValue(objectGuid, out int masterId))
                    {
                        links.Add(new Link(masterId, interval.Id));
                    }
                }
            }
            relation.SetObjects(objects, links);
        }

        #endregion

        #endregion

        #region Nested types

        /// <summary>
        /// Common base for the two id maps, so Relation.IdMap can hold either one.
        /// </summary>
        internal abstract class BaseIdLinkMap
        {
        }

        /// <summary>
        /// Maps a master id to a list of VersionKey. Empty wraps a null map, so every lookup on it
        /// returns the fallback value.
        /// </summary>
        internal class IdLinkMap : BaseIdLinkMap
        {
            public static readonly IdLinkMap Empty = new IdLinkMap(null);
            private readonly Dictionary<int, List<VersionKey>> _linkKeysMap;

            public IdLinkMap(Dictionary<int, List<VersionKey>> linkKeysMap)
            {
                _linkKeysMap = linkKeysMap;
            }

            /// <summary>
            /// Returns VersionKey.Empty when the map is null or the id is absent. Otherwise it
            /// returns the single key of the list; SingleOrDefault throws InvalidOperationException
            /// for more than one key and returns default(VersionKey) for an empty list.
            /// </summary>
            public VersionKey GetKey(int masterId)
            {
                return _linkKeysMap is null || !_linkKeysMap.TryGetValue(masterId, out List<VersionKey> keys)
                  ? VersionKey.Empty 
                  : keys.SingleOrDefault();
            }

            /// <summary>
            /// A miss returns a new empty list, so adding to it does not change the map. A hit
            /// returns the stored list itself, so changes made by a caller do reach the map.
            /// </summary>
            public List<VersionKey> GetKeys(int masterId)
            {
                return _linkKeysMap is null || !_linkKeysMap.TryGetValue(masterId, out List<VersionKey> keys)
                  ? new List<VersionKey>()
                  : keys;
            }
        }

        /// <summary>
        /// Two-level variant, keyed first by master id and then by an int key, each pair holding a
        /// list of VersionKey.
        /// </summary>
        internal class ReferenceIdLinkMap : BaseIdLinkMap
        {
            public static readonly ReferenceIdLinkMap Empty = new ReferenceIdLinkMap(null);
            private readonly Dictionary<int, Dictionary<int, List<VersionKey>>> _linkKeysMap;

            public ReferenceIdLinkMap(Dictionary<int, Dictionary<int, List<VersionKey>>> linkKeysMap)
            {
                _linkKeysMap = linkKeysMap;
            }

            /// <summary>
            /// As in IdLinkMap.GetKeys, a miss gives a fresh empty dictionary and a hit gives the
            /// stored one.
            /// </summary>
            public Dictionary<int, List<VersionKey>> GetKeys(int masterId)
            {
                return _linkKeysMap is null || !_linkKeysMap.TryGetValue(masterId, out Dictionary<int, List<VersionKey>> keys)
                    ? new Dictionary<int, List<VersionKey>>()
                    : keys;
            }
        }

        /// <summary>
        /// One master-to-slave pair by object Id, as stored in Relation.Links. Context is optional
        /// and is not set by any Link created in this class.
        /// </summary>
        public class Link
        {
            public Link(int masterObjectId, int slaveObjectId, byte[] context = null)
            {
                this.MasterObjectId = masterObjectId;
                this.SlaveObjectId = slaveObjectId;
                this.Context = context;
            }

            public int MasterObjectId { get; }
            public int SlaveObjectId { get; }

            public byte[] Context { get; }

            public override string ToString() => $"Master: {MasterObjectId} Slave: {SlaveObjectId}";
        }

        /// <summary>
        /// Adds the slave's reference Id to the pair, so equal slave object Ids from different
        /// references can be told apart.
        /// </summary>
        public class ReferenceLink : Link
        {
            public ReferenceLink(int masterObjectId, int slaveReferenceId, int slaveObjectId, byte[] context = null) : 
                base(masterObjectId, slaveObjectId, context)
            {
                this.SlaveReferenceId = slaveReferenceId;
            }

            public int SlaveReferenceId { get; }

            public override string ToString() => $"Master: {MasterObjectId} SlaveReference: {SlaveReferenceId} Slave: {SlaveObjectId}";
        }

        /// <summary>
        /// One node of the tree: the settings it was built from, its master relation, the raw
        /// objects or hierarchy links, the Link pairs, and its slave relations. The raw lists are
        /// the caller's lists, not copies: SetObjects and the first AddObjects or AddHierarchyLinks
        /// store the list that is passed in.
        /// </summary>
        public class Relation
        {
            /// <summary>
            /// Written by SetObjects and AddObjects. It can hold duplicates, which only the Objects
            /// view removes.
            /// </summary>
            private List<ReferenceObject> _objectsRaw;
            /// <summary>
            /// Cached view of _objectsRaw without duplicates. It is reset to null whenever the raw
            /// list is replaced or extended, so the next read rebuilds it.
            /// </summary>
            private ReadOnlyCollection<ReferenceObject> _objects;
            private List<Link> _links;
            private List<ComplexHierarchyLink> _hierarchyLinks;
            private readonly List<Relation> _slaveRelations = new List<Relation>();

            public RelationLoadSettings LoadSettings { get; private set; }
            public Relation MasterRelation { get; private set; }
            /// <summary>
            /// Removes duplicates by (Id, Reference.Id) for any-reference relations, and also when
            /// LoadSettings or its Relation is null, because targets from different references can
            /// share an Id. Other relations remove duplicates by Id alone. Example: Id 5 from
            /// references 1 and 2 stays twice in an any-reference relation and once otherwise.
            /// Reading it also creates an empty raw list when none exists.
            /// </summary>
            public ReadOnlyCollection<ReferenceObject> Objects => _objects ??= this.LoadSettings?.Relation?.IsAnyReferenceLink ?? true
                    ? (_objectsRaw ??= new List<ReferenceObject>())
                        .Distinct(x => (x.Id, x.Reference.Id))
                        .ToList()
                        .AsReadOnly()
                    : (_objectsRaw ??= new List<ReferenceObject>())
                        .Distinct(x => x.Id)
                        .ToList()
                        .AsReadOnly();
            /// <summary>
            /// Wraps the live link list; SetObjects or SetHierarchyLinks with links replace that
            /// list.
            /// </summary>
            public ReadOnlyCollection<Link> Links => (_links ??= new List<Link>()).AsReadOnly();
            public ReadOnlyCollection<ComplexHierarchyLink> HierarchyLinks
            {
                get
                {
                    // Returns null unless the settings request hierarchy loading or the master
                    // group is a hierarchy table. The caller therefore gets null rather than an
                    // empty collection for ordinary relations.
                    if (LoadSettings.LoadHierarchy || LoadSettings.MasterGroup.IsHierarchyTable)
                    {
                        return (_hierarchyLinks ??= new List<ComplexHierarchyLink>()).AsReadOnly();
                    }
                    return null;
                }
            }
            public ReadOnlyCollection<Relation> SlaveRelations => _slaveRelations.AsReadOnly();

            /// <summary>
            /// Typed as the common base, so either an IdLinkMap or a ReferenceIdLinkMap can be
            /// attached.
            /// </summary>
            internal BaseIdLinkMap IdMap { get; set; }

            /// <summary>
            /// Gives the tree the raw list itself, duplicates included, and null when nothing was
            /// set yet.
            /// </summary>
            internal List<ReferenceObject> GetObjectsRaw() => _objectsRaw;

            /// <summary>
            /// Returns null when no hierarchy links were set; LoadChildRelations uses that null to
            /// derive links from the objects' parents.
            /// </summary>
            internal List<ComplexHierarchyLink> GetHierarchyLinksRaw() => _hierarchyLinks;

            /// <summary>
            /// Called right after construction by every Fill path. LoadSettings and MasterRelation
            /// have private setters, so this is the only place they are assigned.
            /// </summary>
            internal void Initialize(RelationLoadSettings loadSettings, Relation masterRelation)
            {
                this.LoadSettings = loadSettings;
                this.MasterRelation = masterRelation;
            }

            internal void SetObjects(List<ReferenceObject> objects)
            {
                // Each Link takes its master Id from the object's own Reference.LinkInfo.Master.
                // This overload suits the object-list loaders, whose results carry their master
                // that way.
                var links = new List<Link>(objects.Select(ro => new Link(ro.Reference.LinkInfo.Master.Id, ro.Id)));
                SetObjects(objects, links);
            }

            /// <summary>
            /// Replaces objects and links together and drops the cached Objects view. The passed
            /// lists are stored as they are.
            /// </summary>
            internal void SetObjects(List<ReferenceObject> objects, List<Link> links)
            {
                _objectsRaw = objects;
                _objects = null;
                _links = links;
            }

            /// <summary>
            /// Replaces hierarchy links and links together; the objects are left as they were.
            /// </summary>
            internal void SetHierarchyLinks(List<ComplexHierarchyLink> hlinks, List<Link> links)
            {
                _hierarchyLinks = hlinks;
                _links = links;
            }

            /// <summary>
            /// Replaces only the hierarchy links; links and objects are kept.
            /// </summary>
            internal void SetHierarchyLinks(List<ComplexHierarchyLink> links)
            {
                _hierarchyLinks = links;
            }

            /// <summary>
            /// An empty list returns early without touching anything. The first non-empty call
            /// adopts the caller's list as the raw list, so later AddRange calls also grow that
            /// caller's list. Links are not added, so appended objects have no Link entries.
            /// </summary>
            internal void AddObjects(List<ReferenceObject> objects)
            {
                if (objects.Count == 0)
                {
                    return;
                }
                if (_objectsRaw == null)
                {
                    _objectsRaw = objects;
                }
                else
                {
                    _objectsRaw.AddRange(objects);
                }
                // Resetting the cache makes the next read of Objects include the appended objects.
                _objects = null;
            }

            /// <summary>
            /// Same adopt-then-append rule as AddObjects. There is no cached view to reset for
            /// hierarchy links.
            /// </summary>
            internal void AddHierarchyLinks(List<ComplexHierarchyLink> links)
            {
                if (links.Count == 0)
                {
                    return;
                }
                if (_hierarchyLinks == null)
                {
                    _hierarchyLinks = links;
                }
                else
                {
                    _hierarchyLinks.AddRange(links);
                }
            }

            internal void AddSlaveRelation(Relation slaveRelation) => _slaveRelations.Add(slaveRelation);

            /// <summary>
            /// Delegates to LoadSettings.Relation; a relation created but not yet initialized has
            /// no LoadSettings to read.
            /// </summary>
            public override string ToString() => this.LoadSettings.Relation.ToString();
        }

        #endregion
    }
}
