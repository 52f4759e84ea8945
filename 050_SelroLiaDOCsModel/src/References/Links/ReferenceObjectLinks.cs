/*
 * Keeps, for one owner object, a lazily created manager for each kind of link: to-one, swapped
 * to-one, to-many, swapped to-many, to-one and to-many complex-hierarchy, any-reference and
 * search-query links. The Find methods send a lookup by parameter group or by link Guid to the
 * right manager, choosing the swapped one when needed. The internal state methods (change
 * tracking, reset, filling data objects, clearing the partial flag, copying, clearing) read the
 * backing fields directly, so they touch only managers that already exist and never create new
 * ones. The static Fill/FillAsync pair walks a LoadSettings tree recursively, batch-loading linked
 * objects for many roots at once. At each level the loaded objects become the masters of the next
 * level, and a path of ids leads back to the root. With loadOnlyUnloadedRelations set, the
 * TryCheck helpers reuse links that are already loaded and narrow the masters to the objects that
 * still need loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Links
{
    public sealed class ReferenceObjectLinks
    {
        /// <summary>
        /// Created only by this assembly. The owner is handed to every manager when that manager is
        /// first built, so it must be set before any manager property is read.
        /// </summary>
        internal ReferenceObjectLinks( DesktopObject owner )
        {
            Owner = owner;
        }

        public DesktopObject Owner { get; private set; }

        #region [+] OneToOne ...

        /// <summary>
        /// Stays null until ToOne is first read. IsOneToOneLoaded and the internal state methods
        /// test this field so that checking state never creates a manager.
        /// </summary>
        private OneToOneLinkManager _oneToOne;

        public bool IsOneToOneLoaded => _oneToOne != null;

        /// <summary>
        /// Built on first access with the swapped flag false. Reading this property, even only to
        /// search, creates the manager.
        /// </summary>
        public OneToOneLinkManager ToOne => _oneToOne ?? ( _oneToOne = new OneToOneLinkManager( Owner, false ) );

        /// <summary>
        /// Returns the same cached instance as ToOne, so old callers and new ones share one
        /// manager.
        /// </summary>
        [Obsolete( "Use ToOne" )]
        public OneToOneLinkManager OneToOne => ToOne;

        #endregion

        #region [+] ToOneToComplexHierarchy ...

        /// <summary>
        /// Null until ToOneToComplexHierarchy is first read. This kind has no swapped variant.
        /// </summary>
        private OneToOneLinkToComplexHierarchyManager _toOneToComplexHierarchy;

        public OneToOneLinkToComplexHierarchyManager ToOneToComplexHierarchy => _toOneToComplexHierarchy ?? ( _toOneToComplexHierarchy = new OneToOneLinkToComplexHierarchyManager( Owner ) );

        #endregion

        #region [+] SwappedToOne ...

        /// <summary>
        /// Holds the swapped-direction to-one links apart from _oneToOne, even though both fields
        /// have the same manager type.
        /// </summary>
        private OneToOneLinkManager _swappedToOne;

        /// <summary>
        /// Same manager type as ToOne but built with the swapped flag true, so it is a separate
        /// instance with its own links.
        /// </summary>
        public OneToOneLinkManager SwappedToOne => _swappedToOne ?? ( _swappedToOne = new OneToOneLinkManager( Owner, true ) );

        #endregion

        #region [+] OneToMany ...

        /// <summary>
        /// Null until ToMany is first read. IsOneToManyLoaded tests it without creating the
        /// manager.
        /// </summary>
        private OneToManyRelationManager _oneToMany;

        public bool IsOneToManyLoaded => _oneToMany != null;

        public OneToManyRelationManager ToMany => _oneToMany ?? ( _oneToMany = new OneToManyRelationManager( Owner, false ) );

        [Obsolete( "Use ToMany" )]
        public OneToManyRelationManager OneToMany => ToMany;

        #endregion

        #region [+] ToManyToComplexHierarchy ...

        private OneToManyLinkToComplexHierarchyManager _toManyToComplexHierarchy;

        public OneToManyLinkToComplexHierarchyManager ToManyToComplexHierarchy => _toManyToComplexHierarchy ?? ( _toManyToComplexHierarchy = new OneToManyLinkToComplexHierarchyManager( Owner ) );

        #endregion

        #region [+] SwappedOneToMany ...

        /// <summary>
        /// Swapped to-many links, kept apart from _oneToMany in the same way the swapped to-one
        /// links are kept apart.
        /// </summary>
        private OneToManyRelationManager _swappedToMany;

        public OneToManyRelationManager SwappedToMany => _swappedToMany ?? ( _swappedToMany = new OneToManyRelationManager( Owner, true ) );

        #endregion

        #region [+] AnyReference ...

        /// <summary>
        /// Any-reference links take part in change tracking, reset, data filling, partial clearing
        /// and both clears. They are never loaded by the static Fill methods.
        /// </summary>
        private AnyReferenceLinkManager _anyReference;

        public AnyReferenceLinkManager AnyReference => _anyReference ?? ( _anyReference = new AnyReferenceLinkManager( Owner ) );

        #endregion

        #region [+] SearchQuery ...

        /// <summary>
        /// Search-query links are copied and cleared here, but IsModified, ResetState and the data
        /// fill methods leave them out.
        /// </summary>
        private SearchQueryLinkManager _searchQueryLinkManager;

        public SearchQueryLinkManager SearchQuery => _searchQueryLinkManager ?? ( _searchQueryLinkManager = new SearchQueryLinkManager( Owner ) );

        #endregion

        #region Methods

        /// <summary>
        /// A group goes to the swapped manager only when it is swapped and also links to its own
        /// reference. A swapped group that points to a different reference is looked up in ToMany.
        /// Calling this creates whichever manager it reads.
        /// </summary>
        public OneToManyRelation FindToManyRelation( ParameterGroup group )
        {
            return group.Swapped && group.LinkToSameReference
                ? SwappedToMany.Find( group )
                : ToMany.Find( group );
        }

        /// <summary>
        /// Searches the group lists of ToMany first and of SwappedToMany second, then sends the
        /// group found through the group overload, which may still pick the swapped manager. For
        /// example, a Guid found in ToMany's groups whose group is Swapped with LinkToSameReference
        /// set resolves through SwappedToMany.Find. Returns null when neither list holds the Guid.
        /// SwappedToMany is created only when ToMany misses.
        /// </summary>
        public OneToManyRelation FindToManyRelation( Guid linkGuid )
        {
            var toMany = ToMany.LinkGroups.Find( linkGuid );

            if( toMany != null )
                return FindToManyRelation( toMany );

            var swappedToMany = SwappedToMany.LinkGroups.Find( linkGuid );

            // Reached only when ToMany's groups do not contain the Guid.
            return swappedToMany != null ? FindToManyRelation( swappedToMany ) : null;
        }

        /// <summary>
        /// Same routing rule as FindToManyRelation: swapped and same-reference groups use
        /// SwappedToOne, and every other group uses ToOne.
        /// </summary>
        public OneToOneLink FindToOneLink( ParameterGroup group )
        {
            return group.Swapped && group.LinkToSameReference 
                ? SwappedToOne.Find( group ) 
                : ToOne.Find( group );
        }

        /// <summary>
        /// Checks the ToOne groups before the SwappedToOne groups and returns null when neither
        /// contains the Guid. The group found is passed back through the routing overload.
        /// </summary>
        public OneToOneLink FindToOneLink( Guid linkGuid )
        {
            var toOne = ToOne.LinkGroups.Find( linkGuid );

            if( toOne != null )
                return FindToOneLink( toOne );

            var swappedToOne = SwappedToOne.LinkGroups.Find( linkGuid );

            return swappedToOne != null ? FindToOneLink( swappedToOne ) : null;
        }

        /// <summary>
        /// Complex-hierarchy links have no swapped manager, so this and the three methods after it
        /// pass the call straight to a single manager and create it if needed.
        /// </summary>
        public OneToManyLinkToComplexHierarchy FindToManyToComplexHierarchyLink( ParameterGroup group )
        {
            return ToManyToComplexHierarchy.Find( group );
        }

        public OneToManyLinkToComplexHierarchy FindToManyToComplexHierarchyLink( Guid linkGuid )
        {
            return ToManyToComplexHierarchy.Find( linkGuid );
        }

        public OneToOneLinkToComplexHierarchy FindToOneToComplexHierarchyLink( ParameterGroup group )
        {
            return ToOneToComplexHierarchy.Find( group );
        }

        public OneToOneLinkToComplexHierarchy FindToOneToComplexHierarchyLink( Guid linkGuid )
        {
            return ToOneToComplexHierarchy.Find( linkGuid );
        }

        public SearchQueryLink FindSearchQueryLink( ParameterGroup group )
        {
            return SearchQuery.Find( group );
        }

        public SearchQueryLink FindSearchQueryLink( Guid linkGuid )
        {
            return SearchQuery.Find( linkGuid );
        }

        /// <summary>
        /// True if any created manager except the search-query one reports a change. Managers that
        /// were never created count as unmodified. Because &amp;&amp; binds tighter than ||, each
        /// clause is a null check plus that manager's own flag.
        /// </summary>
        internal bool IsModified =>
            _oneToOne != null && _oneToOne.IsModified
            || _oneToMany != null && _oneToMany.IsModified
            || _swappedToMany != null && _swappedToMany.IsModified
            || _swappedToOne != null && _swappedToOne.IsModified
            || _anyReference != null && _anyReference.IsModified
            || _toOneToComplexHierarchy?.IsModified == true
            || _toManyToComplexHierarchy?.IsModified == true;

        /// <summary>
        /// Resets the per-link state in every created manager except the search-query one. The
        /// null-conditionals skip missing managers, missing link lists and null entries in those
        /// lists.
        /// </summary>
        internal void ResetState()
        {
            _oneToOne?.Links?.ForEach( x => x?.ResetState() );
            _oneToMany?.Links?.ForEach( x => x?.ResetState() );
            _swappedToMany?.Links?.ForEach( x => x?.ResetState() );
            _swappedToOne?.Links?.ForEach( x => x?.ResetState() );
            _anyReference?.Links?.ForEach( x => x?.ResetState() );
            _toOneToComplexHierarchy?.Links?.ForEach( x => x?.ResetState() );
            _toManyToComplexHierarchy?.Links?.ForEach( x => x?.ResetState() );
        }

        /// <summary>
        /// Only the to-many and swapped to-many managers take part. Managers that were never
        /// created are skipped.
        /// </summary>
        internal void UpdateModified( SelroLia.DOCs.Data.ReferenceDataObject data )
        {
            _oneToMany?.UpdateModified( data );
            _swappedToMany?.UpdateModified( data );
        }

        /// <summary>
        /// Each existing link writes its own contents into the shared data object, one manager
        /// after another. Links in managers that were never created add nothing. Search-query links
        /// are not written.
        /// </summary>
        internal void FillReferenceDataObject( SelroLia.DOCs.Data.ReferenceDataObject data )
        {
            _oneToOne?.Links?.ForEach( l => l?.FillReferenceDataObject( data ) );
            _oneToMany?.Links?.ForEach( l => l?.FillReferenceDataObject( data ) );
            _swappedToMany?.Links?.ForEach( l => l?.FillReferenceDataObject( data ) );
            _swappedToOne?.Links?.ForEach( l => l?.FillReferenceDataObject( data ) );
            _anyReference?.Links?.ForEach( l => l?.FillReferenceDataObject( data ) );
            _toOneToComplexHierarchy?.Links.ForEach( l => l?.FillReferenceDataObject( data ) );
            _toManyToComplexHierarchy?.Links.ForEach( l => l?.FillReferenceDataObject( data ) );
        }

        /// <summary>
        /// Only to-one, to-many and any-reference links write hierarchy-link data. Swapped and
        /// complex-hierarchy links are not asked.
        /// </summary>
        internal void FillComplexHierarchyLink( SelroLia.DOCs.Data.HierarchyLinkData data )
        {
            _oneToOne?.Links?.ForEach( l => l?.FillComplexHierarchyLinkData( data ) );
            _oneToMany?.Links?.ForEach( l => l?.FillComplexHierarchyLinkData( data ) );
            _anyReference?.Links?.ForEach( l => l?.FillComplexHierarchyLinkData( data ) );
        }

        /// <summary>
        /// Marks objects that are already loaded behind the links as no longer partial. Links that
        /// have loaded nothing are skipped, so no loading is started here.
        /// </summary>
        internal void ClearPartial()
        {
            if( _oneToOne != null )
            {
                foreach( var link in _oneToOne.Links )
                {
                    if( link != null && link.IsLoaded && link.LinkedObject != null )
                        link.LinkedObject._baseObject.ObjectInfo.Partial = false;
                }
            }

            if( _oneToMany != null )
            {
                foreach( var link in _oneToMany.Links )
                {
                    // CountLoaded > 0 skips to-many links that have not loaded any objects yet.
                    // The objects are then taken from the link's loader rather than by enumerating
                    // Objects.
                    if( link != null && link.Objects.CountLoaded > 0 )
                    {
                        var linkedObjects = link.Objects._loader.GetObjects( false );

                        foreach( var linkedObject in linkedObjects )
                            linkedObject._baseObject.ObjectInfo.Partial = false;
                    }
                }
            }

            if( _swappedToMany != null )
            {
                foreach( var link in _swappedToMany.Links )
                {
                    if( link != null && link.Objects.CountLoaded > 0 )
                    {
                        var linkedObjects = link.Objects._loader.GetObjects( false );

                        foreach( var linkedObject in linkedObjects )
                            linkedObject._baseObject.ObjectInfo.Partial = false;
                    }
                }
            }

            if( _swappedToOne != null )
            {
                foreach( var link in _swappedToOne.Links )
                {
                    if( link != null && link.IsLoaded && link.LinkedObject != null )
                        link.LinkedObject._baseObject.ObjectInfo.Partial = false;
                }
            }

            if( _anyReference != null )
            {
                foreach( var link in _anyReference.Links )
                {
                    // Any-reference links are checked by State and enumerated directly. Only a
                    // link still in NotLoaded is skipped.
                    if( link != null && link.State != LoadState.NotLoaded )
                    {
                        foreach( var linkedObject in link )
                            linkedObject._baseObject.ObjectInfo.Partial = false;
                    }
                }
            }
        }

        /// <summary>
        /// For each kind, a source manager that was never created and a null context leave the
        /// target's field null too. In every other case, both the source manager and the target
        /// manager are read through their properties, which creates them if needed, and then
        /// copied. For example, with a non-null context all eight managers end up created on both
        /// sides, even the empty ones.
        /// </summary>
        internal void CopyTo( ReferenceObjectLinks links, CopyReferenceObjectsContext context )
        {
            if( _oneToOne == null && context == null )
                links._oneToOne = null;
            else
                ToOne.CopyTo( links.ToOne, context );

            if( _oneToMany == null && context == null )
                links._oneToMany = null;
            else
                ToMany.CopyTo( links.ToMany, context );

            if( _swappedToMany == null && context == null )
                links._swappedToMany = null;
            else
                SwappedToMany.CopyTo( links.SwappedToMany, context );

            if( _swappedToOne == null && context == null )
                links._swappedToOne = null;
            else
                SwappedToOne.CopyTo( links.SwappedToOne, context );

            if( _anyReference == null && context == null )
                links._anyReference = null;
            else
                AnyReference.CopyTo( links.AnyReference, context );

            if( _toOneToComplexHierarchy == null && context == null )
                links._toOneToComplexHierarchy = null;
            else
                ToOneToComplexHierarchy.CopyTo( links.ToOneToComplexHierarchy, context );

            if( _toManyToComplexHierarchy == null && context == null )
                links._toManyToComplexHierarchy = null;
            else
                ToManyToComplexHierarchy.CopyTo( links.ToManyToComplexHierarchy, context );

            if( _searchQueryLinkManager == null && context == null )
                links._searchQueryLinkManager = null;
            else
                SearchQuery.CopyTo( links.SearchQuery, context );
        }

        /// <summary>
        /// Only the to-one manager is light-copied, and only when the source already has one. The
        /// target's ToOne is created on demand.
        /// </summary>
        internal void LinksLightCopyTo( ReferenceObjectLinks links )
        {
            if( _oneToOne != null )
                ToOne.LightCopyTo( links.ToOne );
        }

        /// <summary>
        /// Clears every link but keeps the managers themselves. See Clear(bool) for dropping
        /// managers.
        /// </summary>
        public void Clear()
        {
            ClearInternal();
        }

        /// <summary>
        /// needClearLink filters by each link's group. For example, g =&gt; g.Id == 5 clears only
        /// links whose group id is 5. A null filter clears every non-null link. Managers that were
        /// never created are skipped and no manager is set to null.
        /// </summary>
        internal void ClearInternal(
            Func<ParameterGroup, bool> needClearLink = null
            )
        {
            // The predicate is built once and shared by all eight link lists, which is why it is
            // typed on the common LinkInfo base.
            Func<LinkInfo, bool> predicate = needClearLink == null
                ? new Func<LinkInfo, bool>( l => l != null )
                : new Func<LinkInfo, bool>( l => l != null && needClearLink( l.LinkGroup ) );

            if( _oneToOne != null )
            {
                foreach( var link in _oneToOne.Links.Where( predicate ) )
                    link.Clear();
            }

            if( _oneToMany != null )
            {
                foreach( var link in _oneToMany.Links.Where( predicate ) )
                {
                    // Table-style to-many links are cleared without touching back references,
                    // while every other to-many link also clears its back references.
                    var clearBackReference = !( link is OneToManyTable );

                    link.Clear( clearBackReference );
                }
            }

            if( _anyReference != null )
            {
                foreach( var link in _anyReference.Links.Where( predicate ) )
                    link.Clear();
            }

            if( _swappedToMany != null )
            {
                foreach( var link in _swappedToMany.Links.Where( predicate ) )
                {
                    var clearBackReference = !( link is OneToManyTable );

                    link.Clear( clearBackReference );
                }
            }

            if( _swappedToOne != null )
            {
                foreach( var link in _swappedToOne.Links.Where( predicate ) )
                    link.Clear();
            }

            if( _toOneToComplexHierarchy != null )
            {
                foreach( var link in _toOneToComplexHierarchy.Links.Where( predicate ) )
                    link.Clear();
            }

            if( _toManyToComplexHierarchy != null )
            {
                foreach( var link in _toManyToComplexHierarchy.Links.Where( predicate ) )
                    link.Clear();
            }

            if( _searchQueryLinkManager != null )
            {
                foreach( var link in _searchQueryLinkManager.Links.Where( predicate ) )
                    link.Clear();
            }
        }

        /// <summary>
        /// A full clear also drops a manager, so it is lazily recreated later. This happens only
        /// when none of its links still reports a change after Clear. One-to-one, swapped to-one
        /// and to-one hierarchy links test IsChanged, and the others test IsModified.
        /// </summary>
        public void Clear( bool full )
        {
            // A non-full clear keeps all managers and uses the unfiltered ClearInternal path.
            if( !full )
            {
                Clear();
                return;
            }

            if( _oneToOne != null )
            {
                // At this point full is always true because the false case returned earlier, so
                // destroyManager starts true. Any one changed link is enough to keep the manager.
                var destroyManager = full;

                foreach( var link in _oneToOne.Links.Where( l => l != null ) )
                {
                    link.Clear();

                    if( link.IsChanged )
                        destroyManager = false;
                }

                if( destroyManager )
                    _oneToOne = null;
            }

            if( _oneToMany != null )
            {
                var destroyManager = full;

                foreach( var link in _oneToMany.Links.Where( l => l != null ) )
                {
                    link.Clear();

                    if( link.IsModified )
                        destroyManager = false;
                }

                if( destroyManager )
                    _oneToMany = null;
            }

            if( _anyReference != null )
            {
                var destroyManager = full;

                foreach( var link in _anyReference.Links.Where( l => l != null ) )
                {
                    link.Clear();

                    if( link.IsModified )
                        destroyManager = false;
                }

                if( destroyManager )
                    _anyReference = null;
            }

            if( _swappedToMany != null )
            {
                var destroyManager = full;

                foreach( var link in _swappedToMany.Links.Where( l => l != null ) )
                {
                    link.Clear();

                    if( link.IsModified )
                        destroyManager = false;
                }

                if( destroyManager )
                    _swappedToMany = null;
            }

            if( _swappedToOne != null )
            {
                var destroyManager = full;

                foreach( var link in _swappedToOne.Links.Where( l => l != null ) )
                {
                    link.Clear();

                    if( link.IsChanged )
                        destroyManager = false;
                }

                if( destroyManager )
                    _swappedToOne = null;
            }

            if( _toOneToComplexHierarchy != null )
            {
                var destroyManager = full;

                foreach( var link in _toOneToComplexHierarchy.Links.Where( l => l != null ) )
                {
                    link.Clear();

                    if( link.IsChanged )
                        destroyManager = false;
                }

                if( destroyManager )
                    _toOneToComplexHierarchy = null;
            }

            if( _toManyToComplexHierarchy != null )
            {
                var destroyManager = full;

                foreach( var link in _toManyToComplexHierarchy.Links.Where( l => l != null ) )
                {
                    link.Clear();

                    if( link.IsModified )
                        destroyManager = false;
                }

                if( destroyManager )
                    _toManyToComplexHierarchy = null;
            }

            if( _searchQueryLinkManager != null )
            {
                // Search-query links have no change check here, so once cleared the manager is
                // always dropped.
                var destroyManager = full;

                foreach( var link in _searchQueryLinkManager.Links.Where( l => l != null ) )
                {
                    link.Clear();
                }

                if( destroyManager )
                    _searchQueryLinkManager = null;
            }
        }

        /// <summary>
        /// Takes to-one link values from a loaded data object for the relations that the settings
        /// mark to load and that ToOne already has as link groups. Reading ToOne creates that
        /// manager if it is missing.
        /// </summary>
        internal void UpdateToOneLinks( SelroLia.DOCs.Data.ReferenceDataObject dataObject, LoadSettings loadSettings )
        {
            var links = ToOne.LinkGroups;

            foreach( var relationSettings in loadSettings.Relations )
            {
                if( !relationSettings.Load || !relationSettings.Relation.IsLinkToOne || !links.Contains( relationSettings.Relation ) )
                    continue;

                var toOne = ToOne[ relationSettings.Relation ];

                // A link with local changes is skipped so that its pending value is not
                // overwritten by the loaded data.
                if( toOne.IsChanged )
                    continue;

                ReferenceObject linkedObject = null;

                // Only the first entry of the loaded linked data is used for a to-one link.
                var linkedObjectData = dataObject.GetLinkedObjects( relationSettings.Relation.Id );
                bool isLinkedByGuidPair = relationSettings?.StaticReference != null;
                if( !linkedObjectData.IsNullOrEmpty() )
                {
                    // When the settings carry a static reference, the linked object is built under
                    // that reference's root. Otherwise it is built under the link's own reference.
                    Reference staticReference = isLinkedByGuidPair ? relationSettings.StaticReference : toOne.LinkReference;

                    linkedObject = ObjectConverter.CreateObject( linkedObjectData[ 0 ], staticReference.Root, relationSettings );
                }

                // No data gives an empty key. A static-reference link stores only the version key
                // of the built object. Any other link receives the object itself.
                if( linkedObject == null )
                    toOne.SetEmptyObjectKey( false );
                else if( isLinkedByGuidPair )
                    toOne.SetObjectKey( new VersionKey( linkedObject ), false );
                else
                    toOne.SetObjects( linkedObject );
            }
        }

        /// <summary>
        /// Does nothing unless the owner is a ReferenceObject. That object is the single root,
        /// masters are null and the path starts empty, and prototypes are loaded only when the
        /// owner is itself a prototype.
        /// </summary>
        public void Fill( LoadSettings settings, bool loadOnlyUnloadedRelations = false )
        {
            if( Owner is ReferenceObject referenceObject )
                Fill( new[] { referenceObject }, null, settings, new List<int>(), referenceObject.IsPrototype, loadOnlyUnloadedRelations );
        }

        /// <summary>
        /// Async twin of Fill with the same root, path and prototype choices. The token is passed
        /// down to every loader and recursive call.
        /// </summary>
        public async ValueTask FillAsync( LoadSettings settings, bool loadOnlyUnloadedRelations = false, CancellationToken token = default )
        {
            if( Owner is ReferenceObject referenceObject )
                await FillAsync( new[] { referenceObject }, null, settings, new List<int>(), referenceObject.IsPrototype, loadOnlyUnloadedRelations, token ).ConfigureAwait( false );
        }

        /// <summary>
        /// Recursive batch loader. Each enabled relation in settings is loaded for all current
        /// masters at once, or for the roots at the top level where masters are null. The resulting
        /// objects then become the masters for that relation's own nested settings. Any-reference
        /// links, hierarchy tables and relations whose slave group is a hierarchy table are
        /// skipped, along with their subtrees.
        /// </summary>
        internal static void Fill( IReadOnlyList<ReferenceObject> rootObjects, IReadOnlyList<ReferenceObject> masterObjects, LoadSettings settings, List<Int32> pathToRoot, Boolean loadPrototypes, Boolean loadOnlyUnloadedRelations )
        {
            var initialMasterObjects = masterObjects;

            foreach( var linkSettings in settings.Relations )
            {
                // TryCheck helpers may narrow masterObjects through ref, so it is restored before
                // each sibling relation. Otherwise one relation's narrowing would limit the next.
                masterObjects = initialMasterObjects;

                if( linkSettings.Load && linkSettings.Type == LoadSettingsType.Relation )
                {
                    var objects = new List<ReferenceObject>();
                    var path = new List<Int32>( pathToRoot.Count + 1 );

                    if( !linkSettings.Relation.IsAnyReferenceLink && !linkSettings.Relation.IsHierarchyTable && ( linkSettings.Relation.SlaveGroup?.IsHierarchyTable != true ) )
                    {
                        if( linkSettings.Relation.IsTableOneToMany )
                        {
                            // Read from the current settings level, so nested levels use their own
                            // master group.
                            var masterGroupId = settings.MasterGroup.Id;

                            // The loader path is [relationId, …pathToRoot] at nested levels and
                            // only [masterGroupId] at the top level.
                            if( pathToRoot.Count > 0 )
                            {
                                path.Add( linkSettings.Relation.Id );
                                path.AddRange( pathToRoot );
                            }
                            else
                            {
                                path.Add( masterGroupId );
                            }

                            // Without loadOnlyUnloadedRelations, the check is skipped and
                            // everything is loaded. With it, a true result means every master is
                            // loaded, so the loader is skipped and the recursion continues over
                            // the objects already present. A false result has narrowed
                            // masterObjects to the unloaded ones, so the loader adds new objects
                            // after the reused ones.
                            if( !loadOnlyUnloadedRelations || !TryCheckObjectLists( rootObjects, ref masterObjects, linkSettings, out objects ) )
                            {
                                var objectListLoader = new MultipleObjectListLoader( rootObjects, linkSettings.Relation, masterObjects, path );

                                objects.AddRange( objectListLoader.Load( linkSettings, loadPrototypes ) );
                            }

                            if( objects.Count > 0 )
                            {
                                // The recursion path differs from the loader path. At the top
                                // level it becomes [relationId, masterGroupId]. At nested levels
                                // masterGroupId is inserted at index 1 unless already there. For
                                // example, pathToRoot [7,3], relation 12 and master group 4 give
                                // the loader [12,7,3] and the recursion [12,4,7,3].
                                if( pathToRoot.Count == 0 )
                                    path = new List<Int32> { linkSettings.Relation.Id, masterGroupId };
                                else if( path.Count > 1 && path[ 1 ] != masterGroupId )
                                    path.Insert( 1, masterGroupId );

                                Fill( rootObjects, objects, linkSettings, path, loadPrototypes, loadOnlyUnloadedRelations );
                            }
                        }
                        else
                        {
                            // Non-table links use the same path [relationId, …pathToRoot] for
                            // loading and for the recursion. It is never empty, even at the top
                            // level.
                            path.Add( linkSettings.Relation.Id );
                            path.AddRange( pathToRoot );

                            if( !loadOnlyUnloadedRelations || !TryCheckLinks( rootObjects, ref masterObjects, linkSettings, out objects ) )
                            {
                                var linkLoader = new MultipleLinkLoader( rootObjects, masterObjects, linkSettings.Relation, path, null );

                                objects.AddRange( linkLoader.Load( linkSettings, loadPrototypes ) );
                            }

                            if( objects.Count > 0 )
                                Fill( rootObjects, objects, linkSettings, path, loadPrototypes, loadOnlyUnloadedRelations );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps and path rules as the synchronous Fill, awaiting each loader and
        /// each recursive call in order, so the relations at one level are processed one at a time.
        /// </summary>
        internal static async ValueTask FillAsync( IReadOnlyList<ReferenceObject> rootObjects, IReadOnlyList<ReferenceObject> masterObjects, LoadSettings settings, List<Int32> pathToRoot, Boolean loadPrototypes, Boolean loadOnlyUnloadedRelations, CancellationToken token )
        {
            var initialMasterObjects = masterObjects;

            foreach( var linkSettings in settings.Relations )
            {
                // Restored for each relation for the same reason as in Fill, since TryCheck may
                // have narrowed it.
                masterObjects = initialMasterObjects;

                if( linkSettings.Load && linkSettings.Type == LoadSettingsType.Relation )
                {
                    var objects = new List<ReferenceObject>();
                    var path = new List<Int32>( pathToRoot.Count + 1 );

                    if( !linkSettings.Relation.IsAnyReferenceLink && !linkSettings.Relation.IsHierarchyTable && ( linkSettings.Relation.SlaveGroup?.IsHierarchyTable != true ) )
                    {
                        if( linkSettings.Relation.IsTableOneToMany )
                        {
                            var masterGroupId = settings.MasterGroup.Id;

                            if( pathToRoot.Count > 0 )
                            {
                                path.Add( linkSettings.Relation.Id );
                                path.AddRange( pathToRoot );
                            }
                            else
                            {
                                path.Add( masterGroupId );
                            }

                            if( !loadOnlyUnloadedRelations || !TryCheckObjectLists( rootObjects, ref masterObjects, linkSettings, out objects ) )
                            {
                                var objectListLoader = new MultipleObjectListLoader( rootObjects, linkSettings.Relation, masterObjects, path );

                                // Passing the token lets cancellation stop a batch part-way,
                                // leaving earlier relations already filled.
                                objects.AddRange( await objectListLoader.LoadAsync( linkSettings, loadPrototypes, token ).ConfigureAwait( false ) );
                            }

                            if( objects.Count > 0 )
                            {
                                if( pathToRoot.Count == 0 )
                                    path = new List<Int32> { linkSettings.Relation.Id, masterGroupId };
                                else if( path.Count > 1 && path[ 1 ] != masterGroupId )
                                    path.Insert( 1, masterGroupId );

                                await FillAsync( rootObjects, objects, linkSettings, path, loadPrototypes, loadOnlyUnloadedRelations, token ).ConfigureAwait( false );
                            }
                        }
                        else
                        {
                            path.Add( linkSettings.Relation.Id );
                            path.AddRange( pathToRoot );

                            if( !loadOnlyUnloadedRelations || !TryCheckLinks( rootObjects, ref masterObjects, linkSettings, out objects ) )
                            {
                                var linkLoader = new MultipleLinkLoader( rootObjects, masterObjects, linkSettings.Relation, path, null );

                                objects.AddRange( await linkLoader.LoadAsync( linkSettings, loadPrototypes, token ).ConfigureAwait( false ) );
                            }

                            if( objects.Count > 0 )
                                await FillAsync( rootObjects, objects, linkSettings, path, loadPrototypes, loadOnlyUnloadedRelations, token ).ConfigureAwait( false );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits the masters, or the roots when masters is null, by the state of their table-style
        /// to-many link for this relation. Objects whose link is not a OneToManyTable count as
        /// neither loaded nor unloaded and are left out of both lists. Returns true when nothing
        /// needs loading, including when the list is empty. Otherwise masterObjects is replaced by
        /// the unloaded objects and false is returned.
        /// </summary>
        private static Boolean TryCheckObjectLists( IReadOnlyList<ReferenceObject> rootObjects, ref IReadOnlyList<ReferenceObject> masterObjects, RelationLoadSettings linkSettings, out List<ReferenceObject> loadedObjects )
        {
            var roots = masterObjects ?? rootObjects;

            var unloadedObjects = new List<ReferenceObject>( roots.Count );
            loadedObjects = new List<ReferenceObject>( roots.Count );

            foreach( var o in roots )
            {
                if( o.Links.ToMany.Find( linkSettings.Relation ) is OneToManyTable link )
                {
                    // An empty link or one in the Loaded state counts as done, and its current
                    // objects are reused as the next level's masters.
                    if( link.IsEmptyLinkedObjects || link.State == LoadState.Loaded )
                        loadedObjects.AddRange( link.Objects );
                    else
                        unloadedObjects.Add( o );
                }
            }

            if( unloadedObjects.Count == 0 )
                return true;

            masterObjects = unloadedObjects;

            return false;
        }

        /// <summary>
        /// Same contract as TryCheckObjectLists for non-table links. To-one and to-many links are
        /// found through the routing Find methods, so swapped links to the same reference are
        /// checked in their swapped managers. Objects without a matching link are left out of both
        /// lists.
        /// </summary>
        private static Boolean TryCheckLinks( IReadOnlyList<ReferenceObject> rootObjects, ref IReadOnlyList<ReferenceObject> masterObjects, RelationLoadSettings linkSettings, out List<ReferenceObject> loadedObjects )
        {
            var roots = masterObjects ?? rootObjects;

            var unloadedObjects = new List<ReferenceObject>( roots.Count );
            loadedObjects = new List<ReferenceObject>( roots.Count );

            if( linkSettings.Relation.IsLinkToOne )
            {
                foreach( var o in roots )
                {
                    if( o.Links.FindToOneLink( linkSettings.Relation ) is OneToOneLink link )
                    {
                        // Prototypes never take this path, so a prototype with only ids loaded
                        // falls through to the state checks below.
                        if( link.IsLinkedObjectIdsLoaded && !o.IsPrototype )
                        {
                            // Копируем сразу, иначе если загрузчику потребуется копирование ( флаг copy ), то он вызовет EnsureLoaded и ничего не загрузит вовсе.
                            if( !link.IsEmptyLinkedObjects )
                            {
                                link.CopyObjectToLink();
                                loadedObjects.Add( link.LinkedObject );
                            }
                        }
                        else if( link.IsEmptyLinkedObjects || link.State == LoadState.Loaded )
                        {
                            // For an empty link, nothing is added.
                            if( link.LinkedObject != null )
                                loadedObjects.Add( link.LinkedObject );
                        }
                        else
                        {
                            // Neither ids nor objects are available for this link, so this owner
                            // goes back to the loader as a master.
                            unloadedObjects.Add( o );
                        }
                    }
                }
            }
            else if( linkSettings.Relation.IsLinkToMany )
            {
                foreach( var o in roots )
                {
                    if( o.Links.FindToManyRelation( linkSettings.Relation ) is OneToManyLink link )
                    {
                        // Same order as the to-one branch: loaded ids come first for
                        // non-prototypes, then the empty or Loaded state, and otherwise the owner
                        // is marked for loading.
                        if( link.IsLinkedObjectIdsLoaded && !o.IsPrototype )
                        {
                            if( !link.IsEmptyLinkedObjects )
                            {
                                // Копируем сразу, иначе если загрузчику потребуется копирование ( флаг copy ), то он вызовет EnsureLoaded и ничего не загрузит вовсе.
                                link.CopyObjectToLink();
                                loadedObjects.AddRange( link.Objects );
                            }
                        }
                        else if( link.IsEmptyLinkedObjects || link.State == LoadState.Loaded )
                        {
                            // For an empty link nothing is added to the results.
                            loadedObjects.AddRange( link.Objects );
                        }
                        else
                        {
                            unloadedObjects.Add( o );
                        }
                    }
                }
            }
            else
            {
                // A relation that is neither to-one nor to-many has no link to inspect, so every
                // root is treated as unloaded and loading is left to the loader.
                unloadedObjects = roots.TakeList();
            }

            // Returns true only when no owner is left to load. An empty roots list also returns
            // true, and then nothing is loaded.
            if( unloadedObjects.Count == 0 )
                return true;

            masterObjects = unloadedObjects;

            return false;
        }
        #endregion
    }
}
