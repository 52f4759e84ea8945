/*
 * Creates substitutes inside a design context: copies of hierarchy links or reference objects that
 * carry this context's id, a deleted flag and, in most cases, the id of the original. The
 * collection Substitute methods return an empty result for null or empty input. Otherwise they
 * validate the context, the items, the existence of the originals and the right to edit in the
 * structure type before building any copy. Link copies receive the original's parameters and
 * either its categories or its one-to-one and one-to-many relations; object copies in simple
 * hierarchies recurse through the children, passing each new substitute down as the parent.
 * Applicability is then copied from each original to its substitute, and the async variants repeat
 * the same steps with awaited loads. Single-item overloads, including MoveChanges, reject null,
 * wrap the argument in a one-element list and forward to the collection overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Comparison;
using SelroLia.DOCs.Model.DesignContexts;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.ManagedTasks;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.ApplicabilityConditions;
using SelroLia.DOCs.Model.References.Bom;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Editing;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Nomenclature.Nomenclatures;
using SelroLia.DOCs.Model.References.Workspaces;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.Nomenclature.Categories;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    public partial class DesignContextObject : SpecialReferenceObject<DesignContextsReference>
    {
        private const int _emptyDesignContextId = 0;
        /// <summary>
        /// Stored as OriginalId for substitutes made in ProductsApplicabilityReference, so those
        /// copies carry no id of the object they came from.
        /// </summary>
        private const int _emptyOriginalId = 0;

        /// <summary>
        /// True only for the context whose Guid equals DesignContextsReference.DefaultContextGuid;
        /// ValidateEditByCurrentUser lets this context through without any rights check.
        /// </summary>
        public bool IsMain => SystemFields.Guid == DesignContextsReference.DefaultContextGuid;

        /// <summary>
        /// Checks if the current employee has permission to edit this design context
        /// </summary>
        /// <returns>
        /// <see langword="True"/> if the user has permission to edit the design context object; otherwise, <see langword="False"/>
        /// </returns>
        public bool ValidateEditByCurrentUser(bool throwOnError = false)
        {
            // The main context returns true before AccessRights is consulted, so throwOnError has
            // no effect for it.
            if (IsMain)
            {
                return true;
            }

            // For references with a complex hierarchy the required right is
            // ObjectCreateHierarchyLink; for every other hierarchy type it is plain Change on this
            // object.
            bool hasAccess = AccessRights.IsCommandAllowed(Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex
                    ? AccessType.Object.ObjectCreateHierarchyLink
                    : AccessType.Object.Change,
                this);

            // With throwOnError false, a denied check simply returns false; only the throwing path
            // looks further into why access failed.
            if (!hasAccess && throwOnError)
            {
                // When the context object can no longer be found, the "not found" message is
                // thrown instead of the access message, naming the reference group and this Id.
                if (!_baseObject.CheckExistence())
                {
                    throw new InvalidOperationException(
                        string.Format(Messages.ObjectWithIdNotFoundInReference, Reference.ParameterGroup.Name, Id));
                }

                throw new InvalidOperationException(string.Format(Messages.NoAccessForEditDesignContext, ToString()));
            }

            return hasAccess;
        }

        #region Замещения
        /// <summary>
        /// Returns the first element of the collection overload's result; a null argument throws
        /// before any validation runs.
        /// </summary>
        public ComplexHierarchyLink Substitute(ComplexHierarchyLink hierarchyLink, bool delete = false)
            => Substitute(new List<ComplexHierarchyLink>
            {
                hierarchyLink ?? throw new ArgumentNullException(nameof(hierarchyLink))
            }, delete).FirstOrDefault();

        /// <summary>
        /// Async counterpart of the single-link Substitute; the null check happens while the list
        /// is built, so it throws before the awaited call starts.
        /// </summary>
        public async Task<ComplexHierarchyLink> SubstituteAsync(ComplexHierarchyLink hierarchyLink, bool delete = false, CancellationToken token = default)
            => (await SubstituteAsync(new List<ComplexHierarchyLink>
            {
                hierarchyLink ?? throw new ArgumentNullException(nameof(hierarchyLink))
            }, delete, token).ConfigureAwait(false)).FirstOrDefault();

        /// <summary>
        /// Forwards with the default parent of null, so the collection overload treats the object
        /// as a top-level item and may load its subtree.
        /// </summary>
        public ReferenceObject Substitute(ReferenceObject referenceObject, bool delete = false)
            => Substitute(new List<ReferenceObject>
            {
                referenceObject ?? throw new ArgumentNullException(nameof(referenceObject))
            }, delete).FirstOrDefault();

        /// <summary>
        /// Async single-object form; token is passed by name because the collection overload has a
        /// parent parameter between delete and token.
        /// </summary>
        public async Task<ReferenceObject> SubstituteAsync(ReferenceObject referenceObject, bool delete = false, CancellationToken token = default)
            => (await SubstituteAsync(new List<ReferenceObject>
            {
                referenceObject ?? throw new ArgumentNullException(nameof(referenceObject))
            }, delete, token: token).ConfigureAwait(false)).FirstOrDefault();

        /// <summary>
        /// Builds one new hierarchy link for each distinct input link, keeping the same parent and
        /// child objects, and marks it as belonging to this context.
        /// </summary>
        public IReadOnlyCollection<ComplexHierarchyLink> Substitute(IEnumerable<ComplexHierarchyLink> hierarchyLinks, bool delete = false)
        {
            // Null or empty input returns an empty array before any validation, so no rights or
            // existence checks are made in that case.
            if (hierarchyLinks.IsNullOrEmpty())
            {
                return Array.Empty<ComplexHierarchyLink>();
            }

            // All four checks run before the first copy is generated, so a failure leaves nothing
            // half-created.
            ValidateDesignContextForCreateSubstitute();
            ValidateHierarchyLinksForSubstitute(hierarchyLinks);
            ValidateOriginalsExist(hierarchyLinks);
            ValidateCanEditInStructureType(this, hierarchyLinks);

            // Maps each original link to its copy; the keys also serve to skip duplicates in the
            // input, and the map later drives CopyApplicability.
            var copies = new Dictionary<ComplexHierarchyLink, ComplexHierarchyLink>();

            // Должны рекурсивно подгрузить все категории, так как копирование их не происходит; решено с помощью копирования всех категорий "один в один", что не корректно
            IList<ReferenceObject> allCategories = null;

            // Every copy is generated in the reference of the first link, and the nomenclature
            // branch below is chosen from that reference alone.
            var reference = hierarchyLinks.First().Reference;
            if (reference is NomenclatureReference)
            {
                // The load settings request only the Categories relation; static references are
                // switched off before the fill, which limits what RelationTree.Fill loads for the
                // links.
                var categoriesLoadSettings = new LoadSettings(reference.ParameterGroup);
                categoriesLoadSettings.AddRelation(NomenclatureHierarchyLink.RelationKeys.Categories);

                var categoriesReference = new CategoriesReference(reference.Connection);
                // Loads the complete category tree once, so each copy can be given category
                // objects by id from this list rather than by a lookup per link.
                allCategories = categoriesReference.Objects.RecursiveLoad();

                categoriesLoadSettings.SetStaticReferences(StaticReferenceLoadSettings.None);
                RelationTree.Fill(hierarchyLinks, categoriesLoadSettings);
            }

            foreach (var hierarchyLink in hierarchyLinks)
            {
                // If the same link appears twice in the input, only its first occurrence produces
                // a copy.
                if (copies.ContainsKey(hierarchyLink))
                {
                    continue;
                }

                // The new link joins the same parent and child objects as the original.
                var referenceObject = reference.GenerateNewComplexHierarchyLink(hierarchyLink.ParentObject, hierarchyLink.ChildObject);

                // копируем все параметры
                referenceObject.ParameterValues.SetValues(hierarchyLink.ParameterValues);

                // These three fields tie the copy to this context: DesignContextId is this
                // object's Id, the deleted flag comes from delete, and OriginalId points back to
                // the source link.
                referenceObject.DesignContextId = Id;
                referenceObject.DeletedInDesignContext = delete;
                referenceObject.SystemFields.OriginalId = hierarchyLink.Id;

                // Both the original and the copy must be nomenclature links for categories to be
                // copied; any other combination falls through to relation copying.
                if (hierarchyLink is NomenclatureHierarchyLink nomenclatureHierarchyLink
                    && referenceObject is NomenclatureHierarchyLink nomenclatureHierarchyLinkCopy)
                {
                    // Category objects come from the preloaded allCategories list, matched by the
                    // ids linked to the original, and are attached without being copied.
                    var categoriesToCopy = nomenclatureHierarchyLink.CategoriesLink.GetLinkedObjectsId();

                    foreach (var category in allCategories.Where(st => categoriesToCopy.Contains(st.Id)))
                    {
                        nomenclatureHierarchyLinkCopy.CategoriesLink.AddLinkedObjectWithNoCopy(category);
                    }
                }
                else
                {
                    // копируем связи
                    var context = new CopyReferenceObjectsContext(hierarchyLink.Reference.ParameterGroup.HierarchyGroup.GetRelations()
                        .Where(l => (l.LinkType == LinkType.OneToMany || l.LinkType == LinkType.OneToOne) && !l.IsAsymmetricLink)
                        .Select(l => l.Guid));
                    // Only one-to-one and one-to-many relations of the hierarchy group that are
                    // not asymmetric are included in the copy context.
                    hierarchyLink.Links.CopyTo(referenceObject.Links, context);
                }

                // Clears the change-tracking state left by SetValues and the field assignments
                // above, so the new link is not flagged as modified.
                referenceObject.ParameterValues.ClearStates();
                referenceObject.SystemFields.IsModified = false;
                copies.Add(hierarchyLink, referenceObject);
            }

            // The dictionary is recast to DesktopObject keys and values so CopyApplicability can
            // accept links and objects alike; delete is passed through.
            CopyApplicability(copies.ToDictionary(x => (DesktopObject)x.Key, x => (DesktopObject)x.Value), delete);
            return copies.Values;
        }
        
        /// <summary>
        /// Follows the same steps as the synchronous link overload; the existence check, the
        /// category load and the relation fill are awaited with the token.
        /// </summary>
        public async Task<IReadOnlyCollection<ComplexHierarchyLink>> SubstituteAsync(IEnumerable<ComplexHierarchyLink> hierarchyLinks, bool delete = false, CancellationToken token = default)
        {
            if (hierarchyLinks.IsNullOrEmpty())
            {
                return Array.Empty<ComplexHierarchyLink>();
            }

            ValidateDesignContextForCreateSubstitute();
            ValidateHierarchyLinksForSubstitute(hierarchyLinks);
            // Awaited here, and before the structure-type check, so the validation order matches
            // the synchronous version.
            await ValidateOriginalsExistAsync(hierarchyLinks, token).ConfigureAwait(false);
            ValidateCanEditInStructureType(this, hierarchyLinks);

            var copies = new Dictionary<ComplexHierarchyLink, ComplexHierarchyLink>();

            // Должны рекурсивно подгрузить все категории, так как копирование их не происходит; решено с помощью копирования всех категорий "один в один", что не корректно
            IList<ReferenceObject> allCategories = null;

            var reference = hierarchyLinks.First().Reference;

            if (reference is NomenclatureReference)
            {
                var categoriesLoadSettings = new LoadSettings(reference.ParameterGroup);
                categoriesLoadSettings.AddRelation(NomenclatureHierarchyLink.RelationKeys.Categories);

                var categoriesReference = new CategoriesReference(reference.Connection);
                // The recursive category load is awaited before the relation fill, so
                // allCategories is complete before the loop reads it.
                allCategories = await categoriesReference.Objects.RecursiveLoadAsync(token).ConfigureAwait(false);

                categoriesLoadSettings.SetStaticReferences(StaticReferenceLoadSettings.None);
                await RelationTree.FillAsync(hierarchyLinks, categoriesLoadSettings, token: token).ConfigureAwait(false);
            }

            foreach (var hierarchyLink in hierarchyLinks)
            {
                if (copies.ContainsKey(hierarchyLink))
                {
                    continue;
                }

                var referenceObject = reference.GenerateNewComplexHierarchyLink(hierarchyLink.ParentObject, hierarchyLink.ChildObject);

                // копируем все параметры
                referenceObject.ParameterValues.SetValues(hierarchyLink.ParameterValues);

                referenceObject.DesignContextId = Id;
                referenceObject.DeletedInDesignContext = delete;
                // Sets OriginalId on the link itself, where the synchronous version sets it
                // through SystemFields.
                referenceObject.OriginalId = hierarchyLink.Id;

                if (hierarchyLink is NomenclatureHierarchyLink nomenclatureHierarchyLink
                    && referenceObject is NomenclatureHierarchyLink nomenclatureHierarchyLinkCopy)
                {
                    var categoriesToCopy = nomenclatureHierarchyLink.CategoriesLink.GetLinkedObjectsId();

                    foreach (var category in allCategories.Where(st => categoriesToCopy.Contains(st.Id)))
                    {
                        nomenclatureHierarchyLinkCopy.CategoriesLink.AddLinkedObjectWithNoCopy(category);
                    }
                }
                else
                {
                    // копируем связи
                    var context = new CopyReferenceObjectsContext(hierarchyLink.Reference.ParameterGroup.HierarchyGroup.GetRelations()
                        .Where(l => (l.LinkType == LinkType.OneToMany || l.LinkType == LinkType.OneToOne) && !l.IsAsymmetricLink)
                        .Select(l => l.Guid));
                    hierarchyLink.Links.CopyTo(referenceObject.Links, context);
                }
                
                referenceObject.ParameterValues.ClearStates();
                referenceObject.SystemFields.IsModified = false;
                copies.Add(hierarchyLink, referenceObject);
            }

            // Awaited last, after every copy exists, so applicability is copied for the whole set
            // of links in one call.
            await CopyApplicabilityAsync(copies.ToDictionary(x => (DesktopObject)x.Key, x => (DesktopObject)x.Value), delete, token).ConfigureAwait(false);
            return copies.Values;
        }

        /// <summary>
        /// Creates substitutes for reference objects; when called recursively, parent is the new
        /// substitute under which the children's copies are placed.
        /// </summary>
        public IReadOnlyCollection<ReferenceObject> Substitute(
            IEnumerable<ReferenceObject> referenceObjects,
            bool delete = false,
            ReferenceObject parent = null)
        {
            // Empty or null input ends the call here; in a recursive call this means a node
            // without qualifying children.
            if (referenceObjects.IsNullOrEmpty())
            {
                return Array.Empty<ReferenceObject>();
            }

            ValidateDesignContextForCreateSubstitute();
            ValidateReferenceObjectsForCreateSubstitute(referenceObjects);
            ValidateOriginalsExist(referenceObjects);
            ValidateCanEditInStructureType(this, referenceObjects);

            var substituted = new List<ReferenceObject>();
            var copies = new Dictionary<ReferenceObject, ReferenceObject>();
            // Collects, for each new substitute, the substitutes made for its children, so they
            // can be handed to AddTreeChildrenToSaveSet once the loop ends.
            var treeChildrenDictionary = new Dictionary<ReferenceObject, IReadOnlyCollection<ReferenceObject>>();

            var reference = referenceObjects.First().Reference;
            // If the first object has no reference, the loop is skipped and the call returns an
            // empty list after CopyApplicability receives an empty map.
            if (reference != null)
            {
                // Only the top-level call of a simple hierarchy loads the child subtree; recursive
                // calls always pass a parent and so skip the load.
                if (parent == null && reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                {
                    reference.RecursiveLoad(referenceObjects, RelationLoadSettings.RecursiveLoadDirection.Children);
                }

                foreach (var referenceObject in referenceObjects)
                {
                    if (copies.ContainsKey(referenceObject))
                    {
                        continue;
                    }

                    var copyContext = new CopyReferenceObjectsContext(
                        referenceObject.Class.GetRelations().Where(link =>
                                (link.LinkType == LinkType.OneToMany || link.LinkType == LinkType.OneToOne) &&
                                !link.IsAsymmetricLink)
                            .Select(link => link.Guid))
                    {
                        // An explicit parent wins; otherwise the copy keeps the original's own
                        // parent.
                        ParentObject = parent ?? referenceObject.Parent
                    };

                    // An object that already belongs to this context and has a parent is not
                    // copied unless delete is set; it is moved under the parent in place.
                    if (referenceObject.SystemFields.DesignContextId == Id
                        && copyContext.ParentObject != null
                        && !delete)
                    {
                        // BeginChanges is called only if editing has not started, so an object
                        // already open for changes is not restarted.
                        if (!referenceObject.Changing)
                        {
                            referenceObject.BeginChanges();
                        }

                        referenceObject.SetParentCore(copyContext.ParentObject);
                        // Marking the base object modified makes the new parent part of the
                        // pending changes, and the object itself is returned instead of a copy.
                        referenceObject._baseObject.IsModified = true;

                        substituted.Add(referenceObject);
                    }
                    else
                    {
                        // Any other case copies the object through the reference using the
                        // filtered relations and the chosen parent.
                        var copySet = reference.CopyReferenceObject(referenceObject, copyContext);
                        var substituteItem = copySet?.GetNewObject(referenceObject);

                        // A save set is created only when the copy has none.
                        if (substituteItem.SaveSet == null)
                        {
                            substituteItem.CreateSaveSet();
                        }

                        // AttachToMasterObject is false when the copy's parent is already in this
                        // context; a top-level copy under a main-context parent gets true, while
                        // its children, copied recursively under that new substitute, get false.
                        substituteItem.AttachToMasterObject =
                            substituteItem.Parent?.SystemFields.DesignContextId == Id
                                ? false : true;
                        // DesignContextId is set here before the children are processed, which is
                        // what makes the check above give false for them.
                        substituteItem.SystemFields.DesignContextId = Id;
                        substituteItem.SystemFields.StartDate = DateTime.Today;
                        substituteItem.SystemFields.DeletedInDesignContext = delete;
                        // Applicability references get OriginalId 0; every other reference records
                        // the Id of the copied object.
                        substituteItem.SystemFields.OriginalId = reference is ProductsApplicabilityReference ? _emptyOriginalId : referenceObject.Id;

                        // For references with revisions, the copy keeps the original's logical
                        // object guid and revision names and flags, staying in the same revision
                        // chain.
                        if (reference.ParameterGroup.SupportsRevisions)
                        {
                            substituteItem.SystemFields.LogicalObjectGuid = referenceObject.SystemFields.LogicalObjectGuid;
                            substituteItem.SystemFields.RevisionName = referenceObject.SystemFields.RevisionName;
                            substituteItem.SystemFields.IsActualRevision = referenceObject.SystemFields.IsActualRevision;
                            substituteItem.SystemFields.SourceRevisionName =
                                referenceObject.SystemFields.SourceRevisionName; 
                            substituteItem.SystemFields.LastRevisionName =
                                referenceObject.SystemFields.LastRevisionName;
                        }

                        // Child processing happens only in a simple hierarchy; in other hierarchy
                        // types only this object is copied.
                        if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                        {
                            // On deletion, this context's earlier changes among the children are
                            // removed first, and Children is reloaded so the selection below sees
                            // the state after that removal.
                            if (delete)
                            {
                                DeleteChanges(referenceObject.Children
                                    .Where(o => o.SystemFields.DesignContextId == Id)
                                    .ToList());
                                referenceObject.Children.Reload();
                            }

                            // When deleting, every child not in the recycle bin is included;
                            // otherwise children already marked deleted in a context are skipped
                            // as well.
                            var children = delete
                                ? referenceObject.Children.Where(o => !o.IsInRecycleBin)
                                : referenceObject.Children.Where(o => !o.SystemFields.DeletedInDesignContext && !o.IsInRecycleBin);
                            if (!children.IsNullOrEmpty())
                            {
                                // Recursion with the new substitute as parent builds the copied
                                // subtree level by level.
                                var treeChildren = Substitute(children, delete, substituteItem);
                                treeChildrenDictionary.Add(substituteItem, treeChildren);
                            }

                            // After the subtree is copied, children carrying the
                            // deleted-in-context mark are removed through DeleteChanges.
                            DeleteChanges(referenceObject.Children
                                .Where(o => o.SystemFields.DeletedInDesignContext)
                                .ToList());
                        }

                        // Only real copies go into copies, so objects moved in place above get no
                        // applicability copying.
                        copies.Add(referenceObject, substituteItem);
                    }
                }
            }

            CopyApplicability(copies.ToDictionary(x => (DesktopObject)x.Key, x => (DesktopObject)x.Value), delete);

            // The result lists objects moved in place first, then the new copies.
            substituted.AddRange(copies.Values);
            // Runs after every level has returned, so the map holds each substitute and the
            // children's substitutes created under it.
            AddTreeChildrenToSaveSet(treeChildrenDictionary);
            return substituted;
        }
        
        /// <summary>
        /// Mirrors the synchronous object overload; the parent lookup, BeginChanges, the subtree
        /// load, the child reload and the recursion are awaited.
        /// </summary>
        public async Task<IReadOnlyCollection<ReferenceObject>> SubstituteAsync(
            IEnumerable<ReferenceObject> referenceObjects,
            bool delete = false,
            ReferenceObject parent = null,
            CancellationToken token = default)
        {
            if (referenceObjects.IsNullOrEmpty())
            {
                return Array.Empty<ReferenceObject>();
            }

            ValidateDesignContextForCreateSubstitute();
            ValidateReferenceObjectsForCreateSubstitute(referenceObjects);
            // Awaited before the structure-type check, so the same validation order as the
            // synchronous version is kept.
            await ValidateOriginalsExistAsync(referenceObjects, token).ConfigureAwait(false);
            ValidateCanEditInStructureType(this, referenceObjects);

            var result = new List<ReferenceObject>();
            var copies = new Dictionary<ReferenceObject, ReferenceObject>();
            var treeChildrenDictionary = new Dictionary<ReferenceObject, IReadOnlyCollection<ReferenceObject>>();

            var reference = referenceObjects.First().Reference;
            if (reference != null)
            {
                if (parent == null && reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                {
                    // As in the synchronous version, only a top-level call on a simple hierarchy
                    // loads the children recursively.
                    await reference.RecursiveLoadAsync(referenceObjects, RelationLoadSettings.RecursiveLoadDirection.Children, token: token).ConfigureAwait(false);
                }

                foreach (var referenceObject in referenceObjects)
                {
                    if (copies.ContainsKey(referenceObject))
                    {
                        continue;
                    }
                    
                    var copyContext = new CopyReferenceObjectsContext(
                        referenceObject.Class.GetRelations().Where(link =>
                                (link.LinkType == LinkType.OneToMany || link.LinkType == LinkType.OneToOne) &&
                                !link.IsAsymmetricLink)
                            .Select(link => link.Guid))
                    {
                        // Without an explicit parent, the parent is fetched by GetParentAsync
                        // instead of reading the Parent property.
                        ParentObject = parent ?? await referenceObject.GetParentAsync(token).ConfigureAwait(false)
                    };

                    if (referenceObject.SystemFields.DesignContextId == Id
                        && copyContext.ParentObject != null
                        && !delete)
                    {
                        if (!referenceObject.Changing)
                        {
                            // Editing is started asynchronously only when the object is not
                            // already being changed.
                            await referenceObject.BeginChangesAsync(token).ConfigureAwait(false);
                        }
                        referenceObject.SetParentCore(copyContext.ParentObject);
                        referenceObject._baseObject.IsModified = true;

                        result.Add(referenceObject);
                    }
                    else
                    {
                        var copySet = reference.CopyReferenceObject(referenceObject, copyContext);
                        var substituteItem = copySet?.GetNewObject(referenceObject);

                        if (substituteItem.SaveSet == null)
                        {
                            substituteItem.CreateSaveSet();
                        }

                        substituteItem.AttachToMasterObject =
                            substituteItem.Parent?.SystemFields.DesignContextId == Id
                                ? false : true;
                        substituteItem.SystemFields.DesignContextId = Id;
                        substituteItem.SystemFields.StartDate = DateTime.Today;
                        substituteItem.SystemFields.DeletedInDesignContext = delete;
                        substituteItem.SystemFields.OriginalId = reference is ProductsApplicabilityReference ? _emptyOriginalId : referenceObject.Id;

                        if (reference.ParameterGroup.SupportsRevisions)
                        {
                            substituteItem.SystemFields.LogicalObjectGuid = referenceObject.SystemFields.LogicalObjectGuid;
                            substituteItem.SystemFields.RevisionName = referenceObject.SystemFields.RevisionName;
                            substituteItem.SystemFields.IsActualRevision = referenceObject.SystemFields.IsActualRevision;
                            substituteItem.SystemFields.SourceRevisionName =
                                referenceObject.SystemFields.SourceRevisionName; 
                            substituteItem.SystemFields.LastRevisionName =
                                referenceObject.SystemFields.LastRevisionName;
                        }

                        if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                        {
                            if (delete)
                            {
                                DeleteChanges(referenceObject.Children
                                    .Where(o => o.SystemFields.DesignContextId == Id)
                                    .ToList());
                                // The reload is awaited so the child selection below works on the
                                // list as it stands after DeleteChanges.
                                await referenceObject.Children.ReloadAsync(token).ConfigureAwait(false);
                            }

                            var children = delete
                                ? referenceObject.Children.Where(o => !o.IsInRecycleBin)
                                : referenceObject.Children.Where(o => !o.SystemFields.DeletedInDesignContext && !o.IsInRecycleBin);
                            if (!children.IsNullOrEmpty())
                            {
                                // The recursive call passes the token on, so cancelling stops the
                                // work at any depth of the tree.
                                var treeChildren = await SubstituteAsync(children, delete, substituteItem, token).ConfigureAwait(false);
                                treeChildrenDictionary.Add(substituteItem, treeChildren);
                            }

                            DeleteChanges(referenceObject.Children
                                .Where(o => o.SystemFields.DeletedInDesignContext)
                                .ToList());
                        }

                        copies.Add(referenceObject, substituteItem);
                    }
                }
            }

            // Applicability is copied only for the objects in copies, not for the ones moved in
            // place.
            await CopyApplicabilityAsync(copies.ToDictionary(x => (DesktopObject)x.Key, x => (DesktopObject)x.Value), delete, token).ConfigureAwait(false);

            result.AddRange(copies.Values);
            AddTreeChildrenToSaveSet(treeChildrenDictionary);
            return result;
        }
        #endregion

        #region Объединение
        /// <summary>
        /// Rejects null and forwards the link as a one-element list.
        /// </summary>
        public void MoveChanges(ComplexHierarchyLink hierarchyLink)
            => MoveChanges(new List<ComplexHierarchyLink>
            {
                hierarchyLink ?? throw new ArgumentNullException(nameof(hierarchyLink))
            });

        /// <summary>
        /// Returns the collection overload's ValueTask directly; a null argument throws before any
        /// task is created.
        /// </summary>
        public ValueTask MoveChangesAsync(ComplexHierarchyLink hierarchyLink, CancellationToken token = default)
            => MoveChangesAsync(new List<ComplexHierarchyLink>
            {
                hierarchyLink ?? throw new ArgumentNullException(nameof(hierarchyLink))
            }, token);

        /// <summary>
        /// Rejects null and forwards the object as a one-element list.
        /// </summary>
        public void MoveChanges(ReferenceObject referenceObject)
            => MoveChanges(new List<ReferenceObject>
            {
                referenceObject ?? throw new ArgumentNullException(nameof(referenceObject))
            });

        /// <summary>
        /// Wraps the object and returns the collection overload's ValueTask without awaiting it
        /// here.
        /// </summary>
        public ValueTask MoveChangesAsync(ReferenceObject referenceObject, CancellationToken token = default)
            => MoveChangesAsync(new List<ReferenceObject>
            {
                referenceObject ?? throw new ArgumentNullException(nameof(referenceObject))
            }, token);
        #endregion
    }
}
