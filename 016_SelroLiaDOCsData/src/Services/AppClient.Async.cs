/*
 * Declares the client side of the application's remote service as abstract members of a partial
 * class derived from ServiceClient, so every body comes from a derived class. Each member carries
 * an AttachedTo attribute whose string names the remote operation, and each ends with an optional
 * ClientCallContext. Most members return a ValueTask or a ValueTask of a result. Row-heavy queries
 * wrap a ResponseReader in that ValueTask, Import returns a DuplexStreamingCall directly, and the
 * two members marked one-way return void. Many operations come in matching sets that share
 * parameter lists: a streaming query and its Count form, a single and a batch form, or a Save
 * returning a GuidKey beside a Delete taking an int id.
 */
namespace SelroLia.DOCs.Data.Services {
    
    
    public abstract partial class AppClient : SelroLia.DOCs.RPC.Services.ServiceClient {
        
        /// <summary>
        /// The attribute names the remote operation this method is bound to, so renaming the C#
        /// method is harmless but changing the string breaks the binding. Every call here takes an
        /// optional call context that defaults to null and always comes last, so new parameters
        /// must go before it.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("IsCommandAllowed")]
        public abstract System.Threading.Tasks.ValueTask<bool> IsCommandAllowedAsync(int commandId, int referenceId, int objectId, int linkId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The whole batch gets a single yes or no answer rather than one answer per object id, so
        /// the caller cannot tell from the result which id was refused.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("IsCommandAllowedForAllObjects")]
        public abstract System.Threading.Tasks.ValueTask<bool> IsCommandAllowedForAllObjectsAsync(int commandId, int referenceId, int[] objectIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The lookup key here is a string, unlike GetAccessGroupAsync, which looks a group up by
        /// its GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("FindAccessGroup")]
        public abstract System.Threading.Tasks.ValueTask<AccessGroup> FindAccessGroupAsync(string accessGroup, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// All three int filters lack defaults, so every caller passes type, reference and object
        /// ids explicitly; because they are all ints, a swapped order still compiles and shows up
        /// only in the returned List of AccessGroup.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAccessGroups")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<AccessGroup>> GetAccessGroupsAsync(int typeId, int referenceId, int objectId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a GuidKey, while DeleteAccessGroupAsync takes a plain int id, so callers need both
        /// forms of a group's identity.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAccessGroup")]
        public abstract System.Threading.Tasks.ValueTask<AccessGroup> GetAccessGroupAsync(GuidKey key, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns the group's GuidKey after the save, and callers need that key for later lookups
        /// through GetAccessGroupAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveAccessGroup")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveAccessGroupAsync(AccessGroup group, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The group is named by a plain int id here, so a caller holding only the GuidKey used by
        /// GetAccessGroupAsync needs that key's id. The bool result is the only outcome this
        /// declaration exposes.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteAccessGroup")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteAccessGroupAsync(int groupId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The options parameter defaults to None, so a call that leaves it out gets whatever the
        /// server loads for that setting. Context must be passed by name or in last position
        /// because it follows this defaulted parameter.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAccess")]
        public abstract System.Threading.Tasks.ValueTask<AccessRights> GetAccessAsync(int referenceId, int objectId, int stageId, SelroLia.DOCs.Common.AccessTypeID type, bool currentUser, bool getParentObjectId, SelroLia.DOCs.Common.AccessRightsLoadOptions options = SelroLia.DOCs.Common.AccessRightsLoadOptions.None, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        
        /// <summary>
        /// This is the batch form of GetAccessAsync. It has no stage id, and it returns a list
        /// rather than a map, so results must be matched to the requested ids from their contents,
        /// not from their positions.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAccesses")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<AccessRights>> GetAccessesAsync(int referenceId, int[] objectIds, SelroLia.DOCs.Common.AccessTypeID type, bool currentUser, bool getParentObjectId, SelroLia.DOCs.Common.AccessRightsLoadOptions options = SelroLia.DOCs.Common.AccessRightsLoadOptions.None, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        
        /// <summary>
        /// Access entries and groups travel together in one call, so a single request can both
        /// define groups and refer to them. The returned keys are a list of GuidKey values.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetAccess")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<GuidKey>> SetAccessAsync(int referenceId, int objectId, int stageId, AccessObject[] access, AccessGroup[] groups, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Completes without a result, so the caller gets no confirmation of what was cleared other
        /// than the absence of an error.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ClearAccess")]
        public abstract System.Threading.Tasks.ValueTask ClearAccessAsync(int referenceId, int objectId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The user is an explicit argument rather than the connected user, so one call can ask
        /// about any user id. The answer is a single bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("HasAdminAccess")]
        public abstract System.Threading.Tasks.ValueTask<bool> HasAdminAccessAsync(int userId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The reference is identified by a Guid here, while most other calls in this class use an
        /// int reference id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("WriteAccessesEvent")]
        public abstract System.Threading.Tasks.ValueTask WriteAccessesEventAsync(SelroLia.DOCs.Data.Logging.AccessesLog.AccessesLogEventType eventType, System.Guid referenceId, int objectId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes nothing but the optional context, so the filter parameters cannot be narrowed by
        /// the caller. The same parameterless shape recurs for the downloads, macro-run, session,
        /// stage, structure, system and import logs further down.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAccessesEventFilterParameters")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.AccessesLog.AccessesLogFilterParameters> GetAccessesEventFilterParametersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The result is a List of int, the same shape the references parameter of the next two
        /// access calls takes, so it can be passed straight on without conversion.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("FindReferencesWithExplicitAccessesForUser")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<int>> FindReferencesWithExplicitAccessesForUserAsync(int userId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// References are passed as a List rather than an array, which differs from
        /// LoadSimpleReferencesAsync; the two shapes are not interchangeable at the call site.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferencesStructureAccess")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<AccessRights>> GetReferencesStructureAccessAsync(int userId, System.Collections.Generic.List<int> references, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Has exactly the same parameters and result type as GetReferencesStructureAccessAsync;
        /// only the operation name differs, so a call made through the wrong one compiles and shows
        /// up only in the returned rights.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferencesObjectsAccess")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<AccessRights>> GetReferencesObjectsAccessAsync(int userId, System.Collections.Generic.List<int> references, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same signature as FindObjectsWithOwnerAccessAsync below. Since user and reference ids
        /// are both ints, argument order must follow the declaration: userId first, then
        /// referenceId.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("FindExplicitlyAccessedObjects")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<int>> FindExplicitlyAccessedObjectsAsync(int userId, int referenceId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The attribute string is all that separates this from FindExplicitlyAccessedObjectsAsync;
        /// when editing either, keep the method and its operation name together, because the
        /// compiler cannot catch a mix-up between the two.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("FindObjectsWithOwnerAccess")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<int>> FindObjectsWithOwnerAccessAsync(int userId, int referenceId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The result is a List rather than a dictionary keyed by object id, so nothing in the type
        /// ties an entry to a position in objectsIds; the user id comes first, then the reference
        /// id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferenceObjectsAccesses")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<AccessRights>> GetReferenceObjectsAccessesAsync(int userId, int referenceId, System.Collections.Generic.List<int> objectsIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// There is no user id parameter here, unlike the neighbouring access queries, so the
        /// result is not scoped by a user argument.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferenceObjectsOwnerAccesses")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<AccessRights>> GetReferenceObjectsOwnerAccessesAsync(System.Collections.Generic.List<int> references, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The three cache-refresh calls return no data. A caller that needs fresh access data
        /// should wait for the refresh to complete before reading.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("AccessCacheRefreshStages")]
        public abstract System.Threading.Tasks.ValueTask AccessCacheRefreshStagesAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless like the stages refresh above it; AccessCacheRefreshReferenceAsync below
        /// is the form that narrows the refresh to one reference by int id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("AccessCacheRefreshReferences")]
        public abstract System.Threading.Tasks.ValueTask AccessCacheRefreshReferencesAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The single-reference form of the refresh above. Like the other two, it returns a plain
        /// ValueTask, so awaiting it is the only way to see completion or a fault.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("AccessCacheRefreshReference")]
        public abstract System.Threading.Tasks.ValueTask AccessCacheRefreshReferenceAsync(int referenceId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes only an int reference id and returns no result. A ValueTask is meant to be awaited
        /// once, so a caller that needs the outcome awaits it directly instead of storing and
        /// re-awaiting it.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateLinkInheritedAccesses")]
        public abstract System.Threading.Tasks.ValueTask UpdateLinkInheritedAccessesAsync(int referenceId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The result is keyed by int, which lets callers look entries up directly instead of
        /// scanning a list.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("LoadSimpleReferences")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<int, SelroLia.DOCs.Common.SimpleReference>> LoadSimpleReferencesAsync(int[] referenceIDs, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Unlike LoadSimpleReferencesAsync, this takes no id filter, so each call returns the
        /// whole stage map. Dictionary keys are unique, so each int stage id appears at most once.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("LoadSimpleStages")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<int, SelroLia.DOCs.Common.SimpleStage>> LoadSimpleStagesAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// objectIDs defaults to null, so it may be left out. What the server loads when it is null
        /// is decided on the server side.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("LoadSimpleObjects")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<int, SelroLia.DOCs.Common.SimpleObject>> LoadSimpleObjectsAsync(int clientViewID, int referenceID, System.Collections.Generic.List<int> objectIDs = null, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The ApplicabilitySettingsData object is the whole input; the excluded ids come back as a
        /// List of int rather than a set, so the type does not rule out repeats.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetExcludedIds")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<int>> GetExcludedIdsAsync(ApplicabilitySettingsData applicabilitySettingsData, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes no input, so each call asks the server for its own number.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAssignmentNewNumber")]
        public abstract System.Threading.Tasks.ValueTask<int> GetAssignmentNewNumberAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The catalog calls start here: this one lists catalogs of a reference by int id, and each
        /// catalog's id is what GetCatalogFoldersAsync, SaveCatalogFolderAsync and
        /// DeleteCatalogAsync take.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferenceCatalogs")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.Catalogs.Catalog>> GetReferenceCatalogsAsync(int referenceId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the int id of one catalog; folders of several catalogs need one call each.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCatalogFolders")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.Catalogs.CatalogFolder>> GetCatalogFoldersAsync(int catalogId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The reference id travels beside the catalog object, and a GuidKey comes back, the result
        /// shape shared by most Save calls for definitions in this class.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveCatalog")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveCatalogAsync(int referenceId, SelroLia.DOCs.Data.Catalogs.Catalog catalog, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by the catalog's int id rather than by the GuidKey that SaveCatalogAsync
        /// returns; the bool result is the only outcome exposed.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteCatalog")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteCatalogAsync(int catalogId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Folder counterpart of SaveCatalogAsync: the owning catalog's int id goes first and a
        /// GuidKey comes back.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveCatalogFolder")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveCatalogFolderAsync(int catalogId, SelroLia.DOCs.Data.Catalogs.CatalogFolder folder, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes only the folder's int id, not the catalog id, and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteCatalogFolder")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteCatalogFolderAsync(int folderId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Adds and deletes travel in one request. The returned list of ints is the only result the
        /// caller gets back.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ChangeCatalogFolderObjects")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<int>> ChangeCatalogFolderObjectsAsync(int folderId, System.Collections.Generic.List<int> addObjects, System.Collections.Generic.List<int> deleteObjects, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Sends one ReferenceDataObject and receives one as the result, so the returned instance
        /// is what the caller should keep using; CreateObjectsAsync is the collection form.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CreateReferenceData")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceDataObject> CreateReferenceDataAsync(ReferenceDataObject data, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// This is the batch form of CreateReferenceDataAsync. It returns a collection, and callers
        /// should read ids from the returned objects rather than from what they sent.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CreateObjects")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceDataObjectCollection> CreateObjectsAsync(ReferenceDataObjectCollection dataObjects, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// unlockObject lets a single round trip both save and release the object. Passing false
        /// keeps the lock, and the object must later be released through UnlockReferenceDataAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateReferenceData")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceDataObject> UpdateReferenceDataAsync(int groupId, ReferenceDataObject data, DataLoadSettings settings, bool unlockObject, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A whole batch of changes travels as one ChangeObjectsData argument and comes back as one
        /// ChangeObjectsResult, so there is no per-call list of ids to match.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ChangeObjects")]
        public abstract System.Threading.Tasks.ValueTask<ChangeObjectsResult> ChangeObjectsAsync(ChangeObjectsData data, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Needs both the group id and the object id, both ints, so their order must follow the
        /// declaration; the result is a DeleteOperationResult rather than a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("RemoveReferenceData")]
        public abstract System.Threading.Tasks.ValueTask<DeleteOperationResult> RemoveReferenceDataAsync(int groupId, int objectId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Results come back keyed by int, so each object's outcome can be checked on its own
        /// rather than as one flag for the batch.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteObjects")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<int, DeleteOperationResult>> DeleteObjectsAsync(System.Collections.Generic.List<ObjectKey> objects, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes one group id and an int array of object ids, so objects locked in several groups
        /// need one call per group. No result is returned.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UnlockReferenceData")]
        public abstract System.Threading.Tasks.ValueTask UnlockReferenceDataAsync(int groupId, int[] objectIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// editableStructures limits which structures the server may touch. The returned list
        /// carries the links as saved.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveComplexHierarchyLinks")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<HierarchyLinkData>> SaveComplexHierarchyLinksAsync(int masterGroupId, HierarchyLinkData[] links, System.Collections.Generic.List<int> editableStructures, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns Guids rather than a boolean, so an empty list is the result to expect when
        /// nothing was reported.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CheckLoopingComplexHierarchyLinks")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<System.Guid>> CheckLoopingComplexHierarchyLinksAsync(int masterGroupId, System.Collections.Generic.List<CheckHierarchyLinkData> links, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parents and children are read-only collections, so the method receives them without
        /// being able to change them. isPrototypes selects the kind of object being checked.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CheckComplexHierarchyLinks")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.IReadOnlyCollection<CheckLinkResultData>> CheckComplexHierarchyLinksAsync(int masterGroupId, System.Collections.Generic.IReadOnlyCollection<int> parents, System.Collections.Generic.IReadOnlyCollection<int> children, int structureTypeId, bool isPrototypes, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The context is sent as raw bytes, so its layout is whatever the server and the reading
        /// client agree on.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetLinkContext")]
        public abstract System.Threading.Tasks.ValueTask<bool> SetLinkContextAsync(int linkId, int masterId, int slaveId, byte[] contextData, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// values is a List of Parameter for a single object of one reference; the call returns
        /// nothing, so only a fault on the awaited ValueTask signals failure.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetGlobalValues")]
        public abstract System.Threading.Tasks.ValueTask SetGlobalValuesAsync(int referenceId, int objectId, System.Collections.Generic.List<Parameter> values, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The reference, hierarchy group and object are ints while the main link is a Guid, so
        /// only the three ints can be swapped by mistake without a compile error.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetMainHierarchyLink")]
        public abstract System.Threading.Tasks.ValueTask<bool> SetMainHierarchyLinkAsync(int referenceId, int hierarchyGroupId, int objectId, System.Guid mainLinkGuid, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// up is a boolean, so a single call moves an object by one step in one direction. The
        /// returned orders reflect the objects whose positions changed.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("MoveReferenceObject")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<NewObjectOrder>> MoveReferenceObjectAsync(int groupId, int objectId, bool up, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a List of NewObjectOrder, the same type as the Move calls around it, so results
        /// from a swap and from a move can be applied in the same way.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SwapObjectOrders")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<NewObjectOrder>> SwapObjectOrdersAsync(int groupId, int firstObjectId, int secondObjectId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Moves a set of objects to a target order in one call. The returned list should be
        /// applied in place of any order values held locally.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("MoveReferenceObjects")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<NewObjectOrder>> MoveReferenceObjectsAsync(int groupId, System.Collections.Generic.List<int> objectIds, int order, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Both the source and the destination are plain ints with no group id beside them, and no
        /// result comes back.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CopyProductStructureChanges")]
        public abstract System.Threading.Tasks.ValueTask CopyProductStructureChangesAsync(int sourceId, int destinationId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The link is named by a Guid and the product structure by an int; the call returns
        /// nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("RestoreHierarchyLinkInPS")]
        public abstract System.Threading.Tasks.ValueTask RestoreHierarchyLinkInPSAsync(System.Guid linkId, int productStructureId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// contextName is a string that travels with the reference and object ids;
        /// GetSelectionObjectRankAsync takes the same three values and returns the rank as an int.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("IncreaseSelectionObjectRank")]
        public abstract System.Threading.Tasks.ValueTask IncreaseSelectionObjectRankAsync(int referenceId, int objectId, string contextName, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The structure and the replacement are ints and the hierarchy link a Guid, so the two
        /// ints must stay in declaration order: structure first, replacement last.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ReplaceProductByStructure")]
        public abstract System.Threading.Tasks.ValueTask ReplaceProductByStructureAsync(int productStructure, System.Guid hierarchyLink, int replacement, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The order is objects, reference, user, with the array first, unlike most calls here that
        /// lead with the reference id; reference and user are both ints, so a swapped pair still
        /// compiles.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetObjectsOwner")]
        public abstract System.Threading.Tasks.ValueTask SetObjectsOwnerAsync(int[] objects, int reference, int user, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns id and string pairs, so the number text is built on the server from first, step
        /// and length, and the client must not recompute it.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateTechnologyOperationNumbers")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>> UpdateTechnologyOperationNumbersAsync(System.Collections.Generic.List<int> processIds, int first, int step, int length, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Has the same shape as the operation-number update, but the ids are operation ids instead
        /// of process ids.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateTechnologyStepNumbers")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, string>>> UpdateTechnologyStepNumbersAsync(System.Collections.Generic.List<int> operationIds, int first, int step, int length, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// All inputs ride in one CopyObjectsParameters. DuplicateFileAsync takes the same
        /// parameter type but returns a single ReferenceDataObject instead of a CopyObjectsResult.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CopyObjects")]
        public abstract System.Threading.Tasks.ValueTask<CopyObjectsResult> CopyObjectsAsync(CopyObjectsParameters parameters, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The returned keys may differ from the input. Callers should trust the result instead of
        /// assuming every input object was added.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("AddWorkflowObjects")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ObjectKey>> AddWorkflowObjectsAsync(int workflowId, System.Collections.Generic.List<ObjectKey> objects, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Objects are grouped per group as GroupObjects of int, while AddWorkflowObjectsAsync
        /// takes flat ObjectKey values, so adding and removing the same set needs two different
        /// shapes.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("RemoveWorkflowObjects")]
        public abstract System.Threading.Tasks.ValueTask RemoveWorkflowObjectsAsync(int workflowId, System.Collections.Generic.List<GroupObjects<int>> objects, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes only the task id and returns a List of ObjectFlag, one entry per object the result
        /// reports.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetWorkflowWorkStage")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ObjectFlag>> SetWorkflowWorkStageAsync(int taskId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The solution is chosen by Guid, and the resolution text is sent along with it.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ApplyWorkflowSolution")]
        public abstract System.Threading.Tasks.ValueTask<ApplySolutionResult> ApplyWorkflowSolutionAsync(int taskId, System.Guid solutionGuid, string resolution, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// objectsIds is an IReadOnlyCollection of int, so any read-only collection can be passed;
        /// the four ints around it have no defaults and must be given in declaration order.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ImportFromParentStructure")]
        public abstract System.Threading.Tasks.ValueTask ImportFromParentStructureAsync(int hierarchyGroupId, System.Collections.Generic.IReadOnlyCollection<int> objectsIds, int sourceStructureId, int parentStructureId, int designContextId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The single int result is the only thing returned; the instance group, instance and
        /// source representation ids are all ints with no defaults.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ReplaceRepresentation")]
        public abstract System.Threading.Tasks.ValueTask<int> ReplaceRepresentationAsync(int instanceGroupId, int instanceId, int sourceObjectRepresentationId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes one characteristic id and returns its usages as a List of CharacteristicUsageData.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCharacteristicUsages")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<CharacteristicUsageData>> GetCharacteristicUsagesAsync(int characteristicId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// No input besides the context. GetWebConfigurationsAsync returns the same List of
        /// ClientConfiguration under another operation name.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetClientConfigurations")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ClientConfiguration>> GetClientConfigurationsAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns the same element type as GetClientConfigurationsAsync, so the two lists can be
        /// combined without conversion; only the operation name separates them.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetWebConfigurations")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ClientConfiguration>> GetWebConfigurationsAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a single ClientConfiguration rather than a list, with no input.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDefaultConfiguration")]
        public abstract System.Threading.Tasks.ValueTask<ClientConfiguration> GetDefaultConfigurationAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns no key, unlike the Save calls that hand back a GuidKey, so the configuration's
        /// Guid needed by DeleteClientConfigurationAsync has to come from the configuration data
        /// itself.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveClientConfiguration")]
        public abstract System.Threading.Tasks.ValueTask SaveClientConfigurationAsync(ClientConfiguration configuration, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Configurations are deleted by Guid rather than by an int id; the bool result is the only
        /// outcome exposed.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteClientConfiguration")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteClientConfigurationAsync(System.Guid configurationGuid, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a Stream, which the caller owns and should dispose once it has been read.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ExportClientConfigurations")]
        public abstract System.Threading.Tasks.ValueTask<System.IO.Stream> ExportClientConfigurationsAsync(System.Collections.Generic.List<System.Guid> guids, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Accepts a Stream and reads from it. The caller keeps ownership and should not close it
        /// before the call completes.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ImportClientConfigurations")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ClientConfiguration>> ImportClientConfigurationsAsync(System.IO.Stream data, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Connection parameters also feed GenerateAuthTokenAsync and RefreshAuthTokenAsync, so a
        /// change to that type affects all three calls.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("Connect")]
        public abstract System.Threading.Tasks.ValueTask<ConnectionResult> ConnectAsync(ConnectionParameters parameters, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Has no arguments, so it applies to the connection this client is already using.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("Disconnect")]
        public abstract System.Threading.Tasks.ValueTask DisconnectAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes ids in the same int array shape used by the desktop-object calls.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CloseUserConnection")]
        public abstract System.Threading.Tasks.ValueTask CloseUserConnectionAsync(int[] clientViewIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The host name or address is one string argument, so either form goes through the same
        /// parameter; the answer is a single bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("IsSameHost")]
        public abstract System.Threading.Tasks.ValueTask<bool> IsSameHostAsync(string hostNameOrAddress, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless; returns the connections as a List of ConnectionInfo.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetConnectedUsers")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ConnectionInfo>> GetConnectedUsersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// id defaults to -1 and options defaults to true. Passing -1 explicitly is the same call
        /// as leaving id out.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetClientView")]
        public abstract System.Threading.Tasks.ValueTask<ClientView> GetClientViewAsync(int id = -1, bool options = true, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// expirationDate is nullable, so null is a valid value and is sent as such. The result is
        /// a boolean rather than an exception path.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ChangePassword")]
        public abstract System.Threading.Tasks.ValueTask<bool> ChangePasswordAsync(int userId, string oldPassword, string newPassword, System.Nullable<System.DateTime> expirationDate, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Asks about one user's master password by int user id; SetMasterPasswordAsync and
        /// SetPasswordFromMasterPasswordAsync take the same user id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("IsMasterPasswordExists")]
        public abstract System.Threading.Tasks.ValueTask<bool> IsMasterPasswordExistsAsync(int userId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The master password is sent as a plain string argument beside the user id, and the bool
        /// result reports the outcome.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetMasterPassword")]
        public abstract System.Threading.Tasks.ValueTask<bool> SetMasterPasswordAsync(int userId, string masterPassword, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes only the user id: no password value is sent in this call, and the answer is a
        /// bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetPasswordFromMasterPassword")]
        public abstract System.Threading.Tasks.ValueTask<bool> SetPasswordFromMasterPasswordAsync(int userId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Maps a string to an int user id. What comes back for an unknown value is decided on the
        /// server.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetUserBySid")]
        public abstract System.Threading.Tasks.ValueTask<int> GetUserBySidAsync(string sid, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// skip defaults to null, and null is a valid value here.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetClientViews")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ClientView>> GetClientViewsAsync(int[] skip = null, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Sends a whole ClientView and returns nothing; ClientView is the type GetClientViewAsync
        /// returns, so a loaded view can be edited and passed back.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateCurrentUserOptions")]
        public abstract System.Threading.Tasks.ValueTask UpdateCurrentUserOptionsAsync(ClientView clientView, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The export is streamed in parts through a ResponseReader, so the reader must be drained
        /// and disposed by the caller.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("Export")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<ExportPartMessage>> ExportAsync(ExportMessage message, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Import is a duplex streaming call and is returned synchronously, not awaited. The caller
        /// writes ImportMessage items and reads ImportPartMessage items on the same call.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("Import")]
        public abstract SelroLia.DOCs.RPC.Client.DuplexStreamingCall<ImportMessage, ImportPartMessage> Import(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless; host names come back as a List of string.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetHosts")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<string>> GetHostsAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns an int watcher id, which is the only handle UnsubscribeAsync accepts, so keep it
        /// for as long as the subscription lives.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("Subscribe")]
        public abstract System.Threading.Tasks.ValueTask<int> SubscribeAsync(NotificationType type, ObjectKeyCollection objects, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The int watcher id is the only argument, so a subscription whose id was not kept cannot
        /// be named to this call.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("Unsubscribe")]
        public abstract System.Threading.Tasks.ValueTask UnsubscribeAsync(int watcherId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless list of ApplicationDataObject; SaveApplicationAsync and
        /// DeleteApplicationAsync below take that same type.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetApplications")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ApplicationDataObject>> GetApplicationsAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the whole object and returns nothing, so no key or id is handed back from the
        /// save.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveApplication")]
        public abstract System.Threading.Tasks.ValueTask SaveApplicationAsync(ApplicationDataObject applicationDataObject, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletion passes the whole ApplicationDataObject rather than an id, and returns no
        /// result.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteApplication")]
        public abstract System.Threading.Tasks.ValueTask DeleteApplicationAsync(ApplicationDataObject applicationDataObject, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns CompatibilityWindow entries, while SetWindowsInCompatibilityModeAsync takes a
        /// List of Guid, so the ids sent back are Guids rather than these objects.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetWindowsInCompatibilityMode")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<CompatibilityWindow>> GetWindowsInCompatibilityModeAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// ids is a List of Guid and the call returns nothing; a fault on the awaited ValueTask is
        /// the only failure signal.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetWindowsInCompatibilityMode")]
        public abstract System.Threading.Tasks.ValueTask SetWindowsInCompatibilityModeAsync(System.Collections.Generic.List<System.Guid> ids, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Sends the raw content bytes together with the auth info, so the content travels with the
        /// request.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CreateToken")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.AuthenticationService.Contract.FileAuthTokenData> CreateTokenAsync(SelroLia.DOCs.AuthenticationService.Contract.AuthInfo authInfo, byte[] content, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns AuthTokenData, the same type RefreshAuthTokenAsync returns, while
        /// CreateTokenAsync returns FileAuthTokenData built from an AuthInfo instead.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GenerateAuthToken")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.AuthenticationService.Contract.AuthTokenData> GenerateAuthTokenAsync(string clientId, ConnectionParameters parameters, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the same client id and parameters as GenerateAuthTokenAsync, and these must match
        /// the values used when the token was first issued.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("RefreshAuthToken")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.AuthenticationService.Contract.AuthTokenData> RefreshAuthTokenAsync(string refreshToken, string clientId, ConnectionParameters parameters, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// One group per call; rebuilding the indexes of several groups takes one call for each,
        /// and no result is returned.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("RecreateFullTextSearchIndicies")]
        public abstract System.Threading.Tasks.ValueTask RecreateFullTextSearchIndiciesAsync(int groupId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns an array of DataLogReference rather than a List, with no input besides the
        /// context.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferencesWithDataLogging")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.DataLog.DataLogReference[]> GetReferencesWithDataLoggingAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Event ids are long while reference ids are int. Keep the types distinct so the two
        /// cannot be swapped silently.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDataChangeEventDetail")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.DataLog.DataLogEventDetails> GetDataChangeEventDetailAsync(int referenceId, long eventId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Events are passed as an ICollection of long, so any collection type can be used, and an
        /// array of details comes back.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDataChangeEventDetails")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.DataLog.DataLogEventDetails[]> GetDataChangeEventDetailsAsync(int referenceId, System.Collections.Generic.ICollection<long> events, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// date is a nullable DateTime without a default, so a caller that means no date must pass
        /// null explicitly; the ids come back as a List of int.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSubstitutesForDesignContext")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<int>> GetSubstitutesForDesignContextAsync(int referenceId, int contextId, System.Nullable<System.DateTime> date, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// substituteIds is a List of int, the same shape ConfirmConflictChangesAsync and
        /// ApplyDesignContextChangesAsync take, so one list can be passed to any of them.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteDesignContextChanges")]
        public abstract System.Threading.Tasks.ValueTask DeleteDesignContextChangesAsync(int referenceId, System.Collections.Generic.List<int> substituteIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Each substitute id is paired with a bool in the dictionary, so a single call can treat
        /// each entry differently. date is required here, unlike in
        /// GetSubstitutesForDesignContextAsync, where it is nullable.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CopyMoveDesignContextChanges")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.DesignContexts.Events.DesignContextEvent>> CopyMoveDesignContextChangesAsync(int referenceId, System.Collections.Generic.Dictionary<int, bool> substituteIds, int contextId, System.DateTime date, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Has the same parameters as DeleteDesignContextChangesAsync; only the operation name
        /// differs, so a call through the wrong one still compiles.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ConfirmConflictChanges")]
        public abstract System.Threading.Tasks.ValueTask ConfirmConflictChangesAsync(int referenceId, System.Collections.Generic.List<int> substituteIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a Dictionary of int to int, so each key appears at most once; objectIds is a
        /// List of int and the context id is last.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CheckApplicabilityChangedInContext")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<int, int>> CheckApplicabilityChangedInContextAsync(int referenceId, System.Collections.Generic.List<int> objectIds, int contextId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// date is a plain DateTime here and must be given; the result is a List of
        /// DesignContextEvent, the type CopyMoveDesignContextChangesAsync also returns.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ApplyDesignContextChanges")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.DesignContexts.Events.DesignContextEvent>> ApplyDesignContextChangesAsync(int referenceId, System.Collections.Generic.List<int> substituteIds, System.DateTime date, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Check-out, check-in and undo all take PacketOperationInfo and return objects grouped per
        /// reference. The grouped result should replace the client's copies.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CheckOut")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<GroupObjects<ReferenceDataObject>>> CheckOutAsync(PacketOperationInfo info, CheckOutParameters checkOutParameters, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes CheckInParameters where CheckOutAsync takes CheckOutParameters; the
        /// PacketOperationInfo and the grouped result are the same.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CheckIn")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<GroupObjects<ReferenceDataObject>>> CheckInAsync(PacketOperationInfo info, CheckInParameters checkInParameters, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes only the PacketOperationInfo, with no parameters object beside it, unlike
        /// check-out and check-in.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UndoCheckOut")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<GroupObjects<ReferenceDataObject>>> UndoCheckOutAsync(PacketOperationInfo info, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// This is an extended form of RestoreRecycleBinAsync that adds a comment and a duplicates
        /// mode. Call GetDuplicateObjectsForRecycleRestoreAsync first to see the duplicates before
        /// choosing the mode.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("RestoreRecycleBinWithComment")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<GroupObjects<ReferenceDataObject>>> RestoreRecycleBinWithCommentAsync(PacketOperationInfo info, bool skipLinks, string comment, RestoreDuplicatesMode restoreDuplicatesMode, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the same PacketOperationInfo as the restore calls and returns a List of
        /// DuplicateInfo.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDuplicateObjectsForRecycleRestore")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<DuplicateInfo>> GetDuplicateObjectsForRecycleRestoreAsync(PacketOperationInfo info, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns an EmptyRecycleBinResult rather than the grouped objects the restore calls
        /// return.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("EmptyRecycleBin")]
        public abstract System.Threading.Tasks.ValueTask<EmptyRecycleBinResult> EmptyRecycleBinAsync(PacketOperationInfo info, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the same int array as GetDesktopObjectsAsync and GetDesktopObjectsCountAsync, but
        /// answers with a single bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("HasDesktopObjects")]
        public abstract System.Threading.Tasks.ValueTask<bool> HasDesktopObjectsAsync(int[] clientViewIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Rows come in a stream through a ResponseReader. Use GetDesktopObjectsCountAsync when
        /// only the number is needed.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDesktopObjects")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetDesktopObjectsAsync(int[] clientViewIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same input as GetDesktopObjectsAsync; the int comes back directly instead of through a
        /// ResponseReader, so there is nothing to drain.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDesktopObjectsCount")]
        public abstract System.Threading.Tasks.ValueTask<int> GetDesktopObjectsCountAsync(int[] clientViewIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The date bounds are nullable while the number bounds are plain ints, so leaving out a
        /// date bound is expressed as null.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetChangelists")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<Changelist>> GetChangelistsAsync(int userId, System.Nullable<System.DateTime> fromDateTime, System.Nullable<System.DateTime> toDateTime, int fromNumber, int toNumber, string hostName, ChangelistLoadType loadType, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Narrows to one object by int group and object ids; loadType is the same
        /// ChangelistLoadType that GetChangelistsAsync takes.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjectChangelists")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ObjectChangelist>> GetObjectChangelistsAsync(int groupId, int objectId, ChangelistLoadType loadType, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes one changelist id and returns its objects as a List of ChangelistObject.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetChangelistObjects")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ChangelistObject>> GetChangelistObjectsAsync(int changelistId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// label and comment are two separate strings with no defaults, so both must be passed, in
        /// that order.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("AddLabel")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<GroupObjects<ReferenceDataObject>>> AddLabelAsync(PacketOperationInfo info, string label, string comment, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The plain form of RestoreRecycleBinWithCommentAsync: only skipLinks is added to the
        /// PacketOperationInfo, and the grouped result type is the same.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("RestoreRecycleBin")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<GroupObjects<ReferenceDataObject>>> RestoreRecycleBinAsync(PacketOperationInfo info, bool skipLinks, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// withLabel is sent as a plain flag. The three purge calls differ only in the bound they
        /// add: none, a version, or an edit time.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("PurgeObjectHistory")]
        public abstract System.Threading.Tasks.ValueTask<bool> PurgeObjectHistoryAsync(PacketOperationInfo info, bool withLabel, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Adds an int version bound to PurgeObjectHistoryAsync's parameters; the bool result is
        /// the only outcome exposed.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("PurgeObjectHistoryBelowVersion")]
        public abstract System.Threading.Tasks.ValueTask<bool> PurgeObjectHistoryBelowVersionAsync(PacketOperationInfo info, bool withLabel, int version, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// editDateTime is a plain DateTime, not nullable, so this form always needs a bound; the
        /// form without one is PurgeObjectHistoryAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("PurgeObjectHistoryBelowDateTime")]
        public abstract System.Threading.Tasks.ValueTask<bool> PurgeObjectHistoryBelowDateTimeAsync(PacketOperationInfo info, bool withLabel, System.DateTime editDateTime, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a PacketOperationInfo and returns a bool, while GetErrorDesktopObjectsAsync takes
        /// no input.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ClearErrorDesktopObjects")]
        public abstract System.Threading.Tasks.ValueTask<bool> ClearErrorDesktopObjectsAsync(PacketOperationInfo info, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless; returns the objects grouped as GroupObjects of ReferenceDataObject.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetErrorDesktopObjects")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<GroupObjects<ReferenceDataObject>>> GetErrorDesktopObjectsAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The group id and a DialogType together select the ParameterGroupDialogData returned;
        /// neither has a default.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDialogData")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Dialogs.ParameterGroupDialogData> GetDialogDataAsync(int groupId, SelroLia.DOCs.Data.Dialogs.DialogType type, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns raw bytes, while GetDialogPageDataXmlAsync returns the same page as text, so
        /// choose the call by the format you need.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDialogPageData")]
        public abstract System.Threading.Tasks.ValueTask<byte[]> GetDialogPageDataAsync(int pageId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Both page ids belong to the one dialog group id given first; the call returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SwapDialogGroupPages")]
        public abstract System.Threading.Tasks.ValueTask SwapDialogGroupPagesAsync(int dialogGroupId, int page1, int page2, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes two group ids and returns nothing, so only a fault on the awaited ValueTask
        /// signals failure.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SwapDialogGroups")]
        public abstract System.Threading.Tasks.ValueTask SwapDialogGroupsAsync(int group1, int group2, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// groupId comes before pageId, the same order RemoveDialogPageFromGroupAsync uses; both
        /// are ints, so swapped arguments compile without error.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("AddDialogPageToGroup")]
        public abstract System.Threading.Tasks.ValueTask AddDialogPageToGroupAsync(int groupId, int pageId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Mirror of AddDialogPageToGroupAsync with the same int parameter order, group first and
        /// page second.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("RemoveDialogPageFromGroup")]
        public abstract System.Threading.Tasks.ValueTask RemoveDialogPageFromGroupAsync(int groupId, int pageId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a GuidKey, while DeleteDialogAsync takes a plain int id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveDialog")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveDialogAsync(SelroLia.DOCs.Data.Dialogs.Dialog dialog, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by int id; the bool result is the only outcome exposed.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteDialog")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteDialogAsync(int id, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same pattern as SaveDialogAsync for a DialogGroup, returning a GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveDialogGroup")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveDialogGroupAsync(SelroLia.DOCs.Data.Dialogs.DialogGroup group, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes a dialog group by int id and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteDialogGroup")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteDialogGroupAsync(int id, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The page object goes first and the owning groupId second, unlike the group-first order
        /// of the page-to-group calls.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveDialogPage")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveDialogPageAsync(SelroLia.DOCs.Data.Dialogs.DialogPage page, int groupId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes a page by int id alone; RemoveDialogPageFromGroupAsync is the call that takes
        /// both the group and the page id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteDialogPage")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteDialogPageAsync(int id, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The text form of GetDialogPageDataAsync for the same int page id, returning a string
        /// instead of bytes.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDialogPageDataXml")]
        public abstract System.Threading.Tasks.ValueTask<string> GetDialogPageDataXmlAsync(int pageId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Page ids are grouped under int keys. The caller disposes the returned Stream.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ExportDialogPages")]
        public abstract System.Threading.Tasks.ValueTask<System.IO.Stream> ExportDialogPagesAsync(System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> pagesId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// data is a string and the bool result reports the outcome; GetDialogPageNativeDataAsync
        /// returns the same string form for the same page id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetDialogPageNativeData")]
        public abstract System.Threading.Tasks.ValueTask<bool> SetDialogPageNativeDataAsync(int pageId, string data, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Reads back the string form that SetDialogPageNativeDataAsync takes for the same page id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDialogPageNativeData")]
        public abstract System.Threading.Tasks.ValueTask<string> GetDialogPageNativeDataAsync(int pageId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Looks the page up by Guid, not by the int page id the calls above use.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DialogPageExists")]
        public abstract System.Threading.Tasks.ValueTask<bool> DialogPageExistsAsync(System.Guid pageGuid, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a List of EncryptedParameterInfo for one certificate Guid.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CertificateInUse")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Common.Encryption.EncryptedParameterInfo>> CertificateInUseAsync(System.Guid certificateGuid, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a certificate Guid and returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CloseCertificate")]
        public abstract System.Threading.Tasks.ValueTask CloseCertificateAsync(System.Guid certificateGuid, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Sends a whole CertificateSessionItemsCollection in one call and returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ApplyCertificates")]
        public abstract System.Threading.Tasks.ValueTask ApplyCertificatesAsync(SelroLia.DOCs.Common.Encryption.CertificateSessionItemsCollection certificates, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A single boolean result covers the request, so it cannot show which of the two named
        /// keys caused a failure.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("OpenCloseSymmetricKey")]
        public abstract System.Threading.Tasks.ValueTask<bool> OpenCloseSymmetricKeyAsync(string symmkeyName, string asymmkeyName, string asymmKeyPassword, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Both passwords are plain strings, and no result is returned, so success shows only as
        /// the ValueTask completing without a fault.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("AlterAsymmetricKey")]
        public abstract System.Threading.Tasks.ValueTask AlterAsymmetricKeyAsync(string keyName, string oldPassword, string newPassword, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a tuple of two strings. The asymmetric and symmetric methods default to the
        /// values written in this declaration whenever they are not passed.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CreateKeysPair")]
        public abstract System.Threading.Tasks.ValueTask<System.Tuple<string, string>> CreateKeysPairAsync(System.Guid certificateGuid, string passwordHash, SelroLia.DOCs.Common.Encryption.AsymmEncryptionMethod asymmMethod = SelroLia.DOCs.Common.Encryption.AsymmEncryptionMethod.RSA_2048, SelroLia.DOCs.Common.Encryption.SymmEncryptionMethod symmMethod = SelroLia.DOCs.Common.Encryption.SymmEncryptionMethod.AES_256, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the same certificate Guid as CreateKeysPairAsync and returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DropKeysPair")]
        public abstract System.Threading.Tasks.ValueTask DropKeysPairAsync(System.Guid certificateGuid, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless; the bool is the whole answer.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SupportCertificates")]
        public abstract System.Threading.Tasks.ValueTask<bool> SupportCertificatesAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes an int file server id and returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetDefaultFileServer")]
        public abstract System.Threading.Tasks.ValueTask SetDefaultFileServerAsync(int fileServerId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes CopyObjectsParameters like CopyObjectsAsync but returns one ReferenceDataObject
        /// instead of a CopyObjectsResult.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DuplicateFile")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceDataObject> DuplicateFileAsync(CopyObjectsParameters parameters, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// changelistComment is a separate string after newName; both strings are required and in
        /// that order, so swapping them still compiles.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("RenameFileReferenceFolder")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceDataObject> RenameFileReferenceFolderAsync(int folderId, string newName, string changelistComment, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same shape as RenameFileReferenceFolderAsync with an int target folder id in place of
        /// the new name.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("MoveFileReferenceFolder")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceDataObject> MoveFileReferenceFolderAsync(int folderId, int newFolderId, string changelistComment, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Unlike the two folder calls before it, this one takes no changelistComment; fileId and
        /// newFolderId are both ints, so their order matters.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("MoveFileToFolder")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceDataObject> MoveFileToFolderAsync(int fileId, int newFolderId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Marked one-way and returns void, so the caller gets no completion or error signal. Do
        /// not rely on the history being updated when the method returns.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateFileDownloadHistory")]
        [SelroLia.DOCs.RPC.Services.IsOneWayOperationAttribute()]
        public abstract void UpdateFileDownloadHistory(int[] fileIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// One-way like UpdateFileDownloadHistory, so any failure is not reported back to the
        /// caller.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateFileKeyDownloadHistory")]
        [SelroLia.DOCs.RPC.Services.IsOneWayOperationAttribute()]
        public abstract void UpdateFileKeyDownloadHistory(FileKeyDownloadInfo[] fileKeys, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the master file's Guid and returns a List of LegacySlaveFileInfo.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetLegacySlaveFileInfo")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<LegacySlaveFileInfo>> GetLegacySlaveFileInfoAsync(System.Guid masterFileGuid, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns the history as a List of FileReferenceObjectVersion for one int object id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetFileReferenceObjectStorageHistory")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<FileReferenceObjectVersion>> GetFileReferenceObjectStorageHistoryAsync(int objectId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Three ints in the order object, version, storage; because all are ints, a misordered
        /// call still compiles.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateFileReferenceObjectVersionStorage")]
        public abstract System.Threading.Tasks.ValueTask UpdateFileReferenceObjectVersionStorageAsync(int objectId, int objectVersion, int storageId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a list of object ids and returns a list of ints, which is expected to be a subset
        /// of the input.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCheckedOutFileReferenceObjectsWithChangedStorage")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<int>> GetCheckedOutFileReferenceObjectsWithChangedStorageAsync(System.Collections.Generic.List<int> objectIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Event ids here are long; GetDownloadsEventDetailsAsync below takes an array of them.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDownloadsEventDetail")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.DownloadsLog.DownloadsLogEventDetails> GetDownloadsEventDetailAsync(long eventId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Batch form: a long array in, an array of DownloadsLogEventDetails out.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDownloadsEventDetails")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.DownloadsLog.DownloadsLogEventDetails[]> GetDownloadsEventDetailsAsync(long[] eventIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless like the other filter-parameter calls.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetDownloadsEventFilterParameters")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.DownloadsLog.DownloadsLogFilterParameters> GetDownloadsEventFilterParametersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes one string, the default private folder name, and returns a List of FilterFolder.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetFilterFolders")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.Search.FilterFolder>> GetFilterFoldersAsync(string defaultPrivateFolderName, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a GuidKey, while DeleteFilterFolderAsync takes an int id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveFilterFolder")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveFilterFolderAsync(SelroLia.DOCs.Data.Search.FilterFolder folder, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by int folder id and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteFilterFolder")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteFilterFolderAsync(int folderId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Lists filters by group id; GetSearchQueriesAsync returns the same Filter type from a
        /// filter folder id instead.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferenceFilters")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.Search.Filter>> GetReferenceFiltersAsync(int groupId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same result type as GetReferenceFiltersAsync, but keyed by a filter folder id rather
        /// than a group id; both are ints.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSearchQueries")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.Search.Filter>> GetSearchQueriesAsync(int filterFolderId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a GuidKey, while DeleteFilterAsync takes an int id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveFilter")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveFilterAsync(SelroLia.DOCs.Data.Search.Filter filter, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by int filter id and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteFilter")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteFilterAsync(int filterId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless like the other filter-parameter calls; returns
        /// ImportDataLogFilterParameters.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetImportDataEventFilterParameters")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.Import.ImportDataLogFilterParameters> GetImportDataEventFilterParametersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless; returns a List of AvailableProductLicense.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAvailableProductLicenses")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<AvailableProductLicense>> GetAvailableProductLicensesAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless; returns a single LicenseKeyInfo.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetLicenseKeyInfo")]
        public abstract System.Threading.Tasks.ValueTask<LicenseKeyInfo> GetLicenseKeyInfoAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns an IReadOnlyCollection, so the result offers no add or remove members to the
        /// caller.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetLicenseQuotas")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.IReadOnlyCollection<LicenseQuota>> GetLicenseQuotasAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// userId, a LicenseId and an int count, in that order; a LicenseQuota comes back.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateQuota")]
        public abstract System.Threading.Tasks.ValueTask<LicenseQuota> UpdateQuotaAsync(int userId, LicenseId licenseId, int count, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the same user and LicenseId pair as UpdateQuotaAsync, without the count, and
        /// returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteQuota")]
        public abstract System.Threading.Tasks.ValueTask DeleteQuotaAsync(int userId, LicenseId licenseId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless; returns a ReloadLicenseKeyResult.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ReloadLicenseKey")]
        public abstract System.Threading.Tasks.ValueTask<ReloadLicenseKeyResult> ReloadLicenseKeyAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The objects are streamed through a ResponseReader. The matching Count call takes the
        /// same settings, so both must be given identical settings for the count to match the rows.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjects")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetObjectsAsync(int masterGroupId, ObjectLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns the int directly, for the same master group and settings that GetObjectsAsync
        /// takes.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjectsCount")]
        public abstract System.Threading.Tasks.ValueTask<int> GetObjectsCountAsync(int masterGroupId, ObjectLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// objectTable is a DynamicDataTable sent in beside the settings; the rows come back
        /// through a ResponseReader.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjectsAdditionalParameters")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetObjectsAdditionalParametersAsync(int masterGroupId, DynamicDataTable objectTable, ObjectLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// version narrows the stream; GetObjectVersionsCountAsync has no version parameter.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjectVersions")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetObjectVersionsAsync(int masterGroupId, int objectId, int version, ObjectLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes masterGroupId, objectId and settings in that order and returns the int directly,
        /// with no ResponseReader to drain.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjectVersionsCount")]
        public abstract System.Threading.Tasks.ValueTask<int> GetObjectVersionsCountAsync(int masterGroupId, int objectId, ObjectLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// objectIds and inheritanceLevel follow the settings; GetSimpleHierarchyObjectsCountAsync
        /// takes the same four values in the same order.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSimpleHierarchyObjects")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetSimpleHierarchyObjectsAsync(int masterGroupId, ObjectLoadSettings settings, System.Collections.Generic.List<int> objectIds, int inheritanceLevel, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Count form with parameters identical to GetSimpleHierarchyObjectsAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSimpleHierarchyObjectsCount")]
        public abstract System.Threading.Tasks.ValueTask<int> GetSimpleHierarchyObjectsCountAsync(int masterGroupId, ObjectLoadSettings settings, System.Collections.Generic.List<int> objectIds, int inheritanceLevel, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// parentRecordIds and inheritanceLevel must match the ones passed to
        /// GetComplexHierarchyObjectsCountAsync for the count to agree with the rows.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetComplexHierarchyObjects")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetComplexHierarchyObjectsAsync(int masterGroupId, int hierarchyGroupId, ObjectLoadSettings settings, System.Collections.Generic.List<int> parentRecordIds, int inheritanceLevel, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Count form of GetComplexHierarchyObjectsAsync with identical parameters.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetComplexHierarchyObjectsCount")]
        public abstract System.Threading.Tasks.ValueTask<int> GetComplexHierarchyObjectsCountAsync(int masterGroupId, int hierarchyGroupId, ObjectLoadSettings settings, System.Collections.Generic.List<int> parentRecordIds, int inheritanceLevel, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// This is the instance-mode form of GetComplexHierarchyObjectsAsync and adds a parent
        /// instance id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetComplexHierarchyObjectsWithInstanceMode")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetComplexHierarchyObjectsWithInstanceModeAsync(int masterGroupId, int hierarchyGroupId, int parentInstanceId, ObjectLoadSettings settings, System.Collections.Generic.List<int> parentRecordIds, int inheritanceLevel, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Count form of the instance-mode call, with parentInstanceId in the same third position.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetComplexHierarchyObjectsWithInstanceModeCount")]
        public abstract System.Threading.Tasks.ValueTask<int> GetComplexHierarchyObjectsWithInstanceModeCountAsync(int masterGroupId, int hierarchyGroupId, int parentInstanceId, ObjectLoadSettings settings, System.Collections.Generic.List<int> parentRecordIds, int inheritanceLevel, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// masterIds is read-only and linkPath is an ordered list, so the order of the link ids
        /// matters.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetLinkedObjects")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetLinkedObjectsAsync(int masterGroupId, bool hierarchy, ObjectLoadSettings settings, System.Collections.Generic.IReadOnlyCollection<int> masterIds, System.Collections.Generic.List<int> linkPath, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Count form of GetLinkedObjectsAsync with identical parameters, including the ordered
        /// linkPath.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetLinkedObjectsCount")]
        public abstract System.Threading.Tasks.ValueTask<int> GetLinkedObjectsCountAsync(int masterGroupId, bool hierarchy, ObjectLoadSettings settings, System.Collections.Generic.IReadOnlyCollection<int> masterIds, System.Collections.Generic.List<int> linkPath, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Four ints precede the settings: group, link, slave group, slave; being all ints, they
        /// must follow declaration order.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAnyReferenceLinkMasterObjects")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetAnyReferenceLinkMasterObjectsAsync(int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Count form of GetAnyReferenceLinkMasterObjectsAsync with the same five parameters.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAnyReferenceLinkMasterObjectsCount")]
        public abstract System.Threading.Tasks.ValueTask<int> GetAnyReferenceLinkMasterObjectsCountAsync(int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// masterRecordId comes after the settings, not beside the group ids; the result is a
        /// ReferenceDataObjectCollection rather than a ResponseReader.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetLinkReferenceData")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceDataObjectCollection> GetLinkReferenceDataAsync(int masterGroupId, int linkGroupId, DataLoadSettings settings, int masterRecordId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// lockObject lets the read take a lock in the same round trip. A lock taken this way must
        /// be released later, either by UpdateReferenceDataAsync with unlockObject set or by
        /// UnlockReferenceDataAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferenceDataObject")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceDataObject> GetReferenceDataObjectAsync(int groupId, GuidKey objectKey, DataLoadSettings settings, bool lockObject, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The result is keyed by int id, so missing keys show up as absent entries rather than as
        /// nulls in a list.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferenceDataObjects")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<int, ReferenceDataObject>> GetReferenceDataObjectsAsync(int groupId, GuidKey[] objectKeys, DataLoadSettings settings, bool lockObject, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// isPrototype is a bool without a default; the object is named by GuidKey and the answer
        /// is a single bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CheckExistsReferenceDataObject")]
        public abstract System.Threading.Tasks.ValueTask<bool> CheckExistsReferenceDataObjectAsync(int groupId, GuidKey objectKey, bool isPrototype, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// loadVersion selects which version of the object is read. The result is a single
        /// DynamicData value.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjectParameterValue")]
        public abstract System.Threading.Tasks.ValueTask<DynamicData> GetObjectParameterValueAsync(int groupId, int objectId, int loadVersion, int parameterId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Keyed by int parameter id, so each id has at most one value in the result.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjectParameterValues")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<int, DynamicData>> GetObjectParameterValuesAsync(int groupId, int objectId, int loadVersion, int[] parameterIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes group, hierarchy link and parameter ids, all ints, and returns one DynamicData
        /// value.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetHierarchyLinkParameterValue")]
        public abstract System.Threading.Tasks.ValueTask<DynamicData> GetHierarchyLinkParameterValueAsync(int groupId, int hierarchyLinkId, int parameterId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Batch form of GetHierarchyLinkParameterValueAsync, keyed by int parameter id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetHierarchyLinkParameterValues")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<int, DynamicData>> GetHierarchyLinkParameterValuesAsync(int groupId, int hierarchyLinkId, int[] parameterIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// relations is a List of int; ObjectHasLinkGuidAsync takes the same list as Guids.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ObjectHasLink")]
        public abstract System.Threading.Tasks.ValueTask<bool> ObjectHasLinkAsync(int referenceId, int objectId, bool loadDeleted, System.Collections.Generic.List<int> relations, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The Guid form of ObjectHasLinkAsync, with the other parameters unchanged.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ObjectHasLinkGuid")]
        public abstract System.Threading.Tasks.ValueTask<bool> ObjectHasLinkGuidAsync(int referenceId, int objectId, bool loadDeleted, System.Collections.Generic.List<System.Guid> relations, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a DynamicDataTable directly rather than through a ResponseReader.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjectsHasChildren")]
        public abstract System.Threading.Tasks.ValueTask<DynamicDataTable> GetObjectsHasChildrenAsync(int groupId, ObjectLoadSettings settings, System.Collections.Generic.List<int> objectIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Checks one object; CheckUniqueObjectsAsync returns one error list for a whole
        /// collection.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CheckUnique")]
        public abstract System.Threading.Tasks.ValueTask<UniqueIndexCheckError> CheckUniqueAsync(ReferenceDataObject data, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a ReferenceDataObjectCollection and returns a List of UniqueIndexCheckError.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CheckUniqueObjects")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<UniqueIndexCheckError>> CheckUniqueObjectsAsync(ReferenceDataObjectCollection dataObjects, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// EntityLoadSettings is the only input besides the context; rows come back through a
        /// ResponseReader.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetEntities")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetEntitiesAsync(EntityLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Count form with the same EntityLoadSettings as GetEntitiesAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetEntitiesCount")]
        public abstract System.Threading.Tasks.ValueTask<int> GetEntitiesCountAsync(EntityLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Entity form of GetLinkedObjectsAsync: it has no master group id, and the ordered link
        /// list is named path.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetLinkEntities")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataSet>> GetLinkEntitiesAsync(bool hierarchy, EntityLoadSettings settings, System.Collections.Generic.IReadOnlyCollection<int> masterIds, System.Collections.Generic.List<int> path, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a reference id, a user id and DataLoadSettings, and returns one
        /// ReferenceDataObject.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetPrivateFolder")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceDataObject> GetPrivateFolderAsync(int referenceId, int userId, DataLoadSettings loadSettings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns an int array for one object id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetEntrancesInStructures")]
        public abstract System.Threading.Tasks.ValueTask<int[]> GetEntrancesInStructuresAsync(int objectId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a List of Guid for one int product structure id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetExcludedLinks")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<System.Guid>> GetExcludedLinksAsync(int productStructureId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Letters come back as strings for one int group.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetToleranceLetters")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<string>> GetToleranceLettersAsync(int group, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Digits come back as ints for the same int group the letters call takes.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetToleranceDigits")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<int>> GetToleranceDigitsAsync(int group, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// dimension is a double, while letter and group are a string and an int.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetToleranceDigitsInUse")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<int>> GetToleranceDigitsInUseAsync(double dimension, string letter, int group, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes dimension, letter, digit and group and returns a Tolerance; digit and group are
        /// both ints, so their order matters.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetTolerance")]
        public abstract System.Threading.Tasks.ValueTask<Tolerance> GetToleranceAsync(double dimension, string letter, int digit, int group, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the same three values as IncreaseSelectionObjectRankAsync and returns the rank as
        /// an int.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSelectionObjectRank")]
        public abstract System.Threading.Tasks.ValueTask<int> GetSelectionObjectRankAsync(int referenceId, int objectId, string contextName, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Log rows are streamed as tables through a ResponseReader, which must be disposed after
        /// reading.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetLogs")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataTable>> GetLogsAsync(SelroLia.DOCs.Data.Logging.LogManagerType type, SelroLia.DOCs.Data.Logging.LogLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The field is named by a string, so a mistyped name can only be detected on the server.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetLogFieldValue")]
        public abstract System.Threading.Tasks.ValueTask<DynamicData> GetLogFieldValueAsync(SelroLia.DOCs.Data.Logging.LogManagerType type, long id, string fieldName, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Writes a whole DynamicDataTable for one log type and returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("WriteLogs")]
        public abstract System.Threading.Tasks.ValueTask WriteLogsAsync(SelroLia.DOCs.Data.Logging.LogManagerType type, DynamicDataTable logs, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// One ExportLogEventsSettings object is the whole input.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ExportLog")]
        public abstract System.Threading.Tasks.ValueTask ExportLogAsync(SelroLia.DOCs.Data.Logging.ExportLogEventsSettings exportLogSettings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// One ImportLogEventsSettings object is the whole input; nothing is returned.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ImportLog")]
        public abstract System.Threading.Tasks.ValueTask ImportLogAsync(SelroLia.DOCs.Data.Logging.ImportLogEventsSettings importLogSettings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a LogManagerType and LogCleanSettings; GetCleanLogsHistoryAsync reads back by the
        /// same log type.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CleanLogs")]
        public abstract System.Threading.Tasks.ValueTask CleanLogsAsync(SelroLia.DOCs.Data.Logging.LogManagerType type, SelroLia.DOCs.Data.Logging.LogCleanSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same parameters as GetLogsAsync, under another operation name.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetCleanLogsHistory")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataTable>> GetCleanLogsHistoryAsync(SelroLia.DOCs.Data.Logging.LogManagerType type, SelroLia.DOCs.Data.Logging.LogLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Sends one event object and returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("MacroRunLogEvent")]
        public abstract System.Threading.Tasks.ValueTask MacroRunLogEventAsync(SelroLia.DOCs.Data.Logging.MacroRunLog.MacroRunLogEventObject eventObject, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless like the other filter-parameter calls.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetMacroRunEventFilterParameters")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.MacroRunLog.MacroRunLogFilterParameters> GetMacroRunEventFilterParametersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a ParameterInfo after the save, while DeleteParameterInfoAsync takes the int id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveParameterInfo")]
        public abstract System.Threading.Tasks.ValueTask<ParameterInfo> SaveParameterInfoAsync(ParameterInfo info, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by int parameter id and returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteParameterInfo")]
        public abstract System.Threading.Tasks.ValueTask DeleteParameterInfoAsync(int parameterId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameter, group and class ids, all ints, in that order;
        /// DetachExtendedParameterFromGroupAsync takes the same three.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("AttachExtendedParameterToGroup")]
        public abstract System.Threading.Tasks.ValueTask<ExtendedParameterInfo> AttachExtendedParameterToGroupAsync(int parameterId, int parameterGroupId, int classId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the same three ints as AttachExtendedParameterToGroupAsync and returns a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DetachExtendedParameterFromGroup")]
        public abstract System.Threading.Tasks.ValueTask<bool> DetachExtendedParameterFromGroupAsync(int parameterId, int parameterGroupId, int classId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns ExtendedParameterInfo for one parameter id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetExtendedParameterInfo")]
        public abstract System.Threading.Tasks.ValueTask<ExtendedParameterInfo> GetExtendedParameterInfoAsync(int parameterId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns AliasedParameterInfo for one aliased parameter id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAliasedParameterInfo")]
        public abstract System.Threading.Tasks.ValueTask<AliasedParameterInfo> GetAliasedParameterInfoAsync(int aliasedParameterId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A List of ids in, a ParameterInfoCollection out.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetExtendedParametersInfo")]
        public abstract System.Threading.Tasks.ValueTask<ParameterInfoCollection> GetExtendedParametersInfoAsync(System.Collections.Generic.List<int> parameterIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless, with the same return type as ReadExtendedParametersAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetExtendedParameters")]
        public abstract System.Threading.Tasks.ValueTask<ParameterInfoCollection> GetExtendedParametersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same signature as GetExtendedParametersAsync; only the operation name differs.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ReadExtendedParameters")]
        public abstract System.Threading.Tasks.ValueTask<ParameterInfoCollection> ReadExtendedParametersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless list of ExtendedParameterReferenceLink.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ReadExtendedParametersAliases")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ExtendedParameterReferenceLink>> ReadExtendedParametersAliasesAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless list of PluginInfo.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetPlugins")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.Plugins.PluginInfo>> GetPluginsAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Six values with no defaults, including a Guid and a bool; isLastRevision comes last
        /// before the context.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UseObjectAsRevision")]
        public abstract System.Threading.Tasks.ValueTask UseObjectAsRevisionAsync(int referenceId, int objectId, int objectVersion, System.Guid logicalObjectGuid, string newRevisionName, bool isLastRevision, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The result maps each logical Guid to a list of names. actualVersionsOnly narrows which
        /// versions are included.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetExistingRevisionNames")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.List<string>>> GetExistingRevisionNamesAsync(int referenceId, System.Collections.Generic.List<System.Guid> logicalObjectGuids, bool actualVersionsOnly, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Use this before UpdateLastRevisionNamesAsync to find out which logical objects need a
        /// new name.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("NeedUpdateLastRevisionNames")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<System.Guid>> NeedUpdateLastRevisionNamesAsync(int referenceId, System.Collections.Generic.IReadOnlyCollection<System.Guid> logicalObjectGuids, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A Dictionary from Guid to string, so each logical object gets at most one name per call.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateLastRevisionNames")]
        public abstract System.Threading.Tasks.ValueTask UpdateLastRevisionNamesAsync(int referenceId, System.Collections.Generic.Dictionary<System.Guid, string> objectsLastRevisionNames, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A bool in, a bool out, for one object of one reference.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetRevisionActuality")]
        public abstract System.Threading.Tasks.ValueTask<bool> SetRevisionActualityAsync(int referenceId, int objectId, bool isActualRevision, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Narrows by an int class id and returns a List of RevisionNameChange.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetRevisionsToRename")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<RevisionNameChange>> GetRevisionsToRenameAsync(int referenceId, int classId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a List of RevisionNameChange, the type GetRevisionsToRenameAsync returns, so its
        /// result can be passed straight in.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("RenameRevisions")]
        public abstract System.Threading.Tasks.ValueTask<bool> RenameRevisionsAsync(int referenceId, System.Collections.Generic.List<RevisionNameChange> revisionNamesChanges, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a rule Guid and returns a List of int.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CheckUsingRevisionNamingRule")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<int>> CheckUsingRevisionNamingRuleAsync(System.Guid ruleGuid, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Looks one server task up by GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetServerTask")]
        public abstract System.Threading.Tasks.ValueTask<ServerTask> GetServerTaskAsync(GuidKey key, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes ServerTaskLoadSettings and returns a ResponseReader of DynamicDataTable.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetServerTasks")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.RPC.Client.ResponseReader<DynamicDataTable>> GetServerTasksAsync(ServerTaskLoadSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a GuidKey, while DeleteServerTaskAsync takes an int id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveServerTask")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveServerTaskAsync(ServerTask task, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes one task by int id and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteServerTask")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteServerTaskAsync(int id, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Array form of DeleteServerTaskAsync: a single bool covers all the ids.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteServerTasks")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteServerTasksAsync(int[] ids, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless list of ServerEventHandler.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetServerEventHandlers")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ServerEventHandler>> GetServerEventHandlersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a ServerEventHandlerSaveResult rather than a key.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveServerEventHandler")]
        public abstract System.Threading.Tasks.ValueTask<ServerEventHandlerSaveResult> SaveServerEventHandlerAsync(ServerEventHandler eventHandler, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes a handler by Guid, not by an int id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteServerEventHandler")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteServerEventHandlerAsync(System.Guid eventHandler, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A List of Guid in, a Stream out; ImportServerEventHandlersAsync takes a Stream.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ExportServerEventHandlers")]
        public abstract System.Threading.Tasks.ValueTask<System.IO.Stream> ExportServerEventHandlersAsync(System.Collections.Generic.List<System.Guid> ids, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A Stream in, a List of ServerEventHandler out.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ImportServerEventHandlers")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ServerEventHandler>> ImportServerEventHandlersAsync(System.IO.Stream data, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// dateTime is a plain DateTime and must be given.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetRaisedServerEvents")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<RaisedServerEvent>> GetRaisedServerEventsAsync(System.DateTime dateTime, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless; returns a List of RaisedServerEvent.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetNewOnsetDateRaisedEvents")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<RaisedServerEvent>> GetNewOnsetDateRaisedEventsAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes one long event id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSessionEventDetail")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.SessionsLog.SessionLogEventDetails> GetSessionEventDetailAsync(long eventId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A long array in, an array of details out.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSessionEventDetails")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.SessionsLog.SessionLogEventDetails[]> GetSessionEventDetailsAsync(long[] eventIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless like the other filter-parameter calls.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSessionEventFilterParameters")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.SessionsLog.SessionLogFilterParameters> GetSessionEventFilterParametersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless list of SignatureType.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSignatureTypes")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SignatureType>> GetSignatureTypesAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Looks a type up by GuidKey; FindSignatureTypeAsync takes a string instead.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSignatureType")]
        public abstract System.Threading.Tasks.ValueTask<SignatureType> GetSignatureTypeAsync(GuidKey key, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Looks a type up by string.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("FindSignatureType")]
        public abstract System.Threading.Tasks.ValueTask<SignatureType> FindSignatureTypeAsync(string signatureType, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Adding returns a GuidKey, while EditSignatureTypeAsync returns only a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("AddSignatureType")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> AddSignatureTypeAsync(SignatureType signType, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The bool is the only outcome of the edit.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("EditSignatureType")]
        public abstract System.Threading.Tasks.ValueTask<bool> EditSignatureTypeAsync(SignatureType signType, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by an int key, while GetSignatureTypeAsync takes a GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DelSignatureType")]
        public abstract System.Threading.Tasks.ValueTask<bool> DelSignatureTypeAsync(int key, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes the same int key as DelSignatureTypeAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("IsSignatureTypeInUse")]
        public abstract System.Threading.Tasks.ValueTask<bool> IsSignatureTypeInUseAsync(int key, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a Signature rather than a key.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("AddSignature")]
        public abstract System.Threading.Tasks.ValueTask<Signature> AddSignatureAsync(Signature sign, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same shape as AddSignatureAsync: one Signature in, one out.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("EditSignature")]
        public abstract System.Threading.Tasks.ValueTask<Signature> EditSignatureAsync(Signature sign, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same one-Signature-in, one-out shape.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("UpdateDateOfSignature")]
        public abstract System.Threading.Tasks.ValueTask<Signature> UpdateDateOfSignatureAsync(Signature sign, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same one-Signature-in, one-out shape.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CreateNewVersionOfSignature")]
        public abstract System.Threading.Tasks.ValueTask<Signature> CreateNewVersionOfSignatureAsync(Signature sign, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Unlike the other signature calls, it returns a bool rather than a Signature.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DelSignature")]
        public abstract System.Threading.Tasks.ValueTask<bool> DelSignatureAsync(Signature sign, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Reference, object and version, all ints, in that order.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSignatures")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<Signature>> GetSignaturesAsync(int referenceId, int objectId, int objectVersion, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A DynamicDataSet in, a Dictionary keyed by int out.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjectsSignatures")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<int, SignatureCollection>> GetObjectsSignaturesAsync(DynamicDataSet objectTables, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// setNotActual is a bool without a default; the three ids come first.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ClearSignatures")]
        public abstract System.Threading.Tasks.ValueTask<bool> ClearSignaturesAsync(int referenceId, int objectId, int objectVersion, bool setNotActual, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The bool comes second, then the source object and version and the destination object and
        /// version, all ints, so order matters.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CopyObjectSignatures")]
        public abstract System.Threading.Tasks.ValueTask CopyObjectSignaturesAsync(int referenceId, bool clearDestSignatures, int sourceObjectId, int sourceObjectVersion, int destObjectId, int destObjectVersion, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// ids defaults to null, so it may be left out; the result is one SchemeData.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSchemes")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Stages.SchemeData> GetSchemesAsync(System.Collections.Generic.List<int> ids = null, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveScheme")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveSchemeAsync(SelroLia.DOCs.Data.Stages.Scheme scheme, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by int id and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteScheme")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteSchemeAsync(int schemeId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Lists the stages of one group id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetStages")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.Stages.Stage>> GetStagesAsync(int groupId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Looks a stage up by GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetStage")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Stages.Stage> GetStageAsync(GuidKey key, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Looks a stage up by string.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("FindStage")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Stages.Stage> FindStageAsync(string stage, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveStage")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveStageAsync(SelroLia.DOCs.Data.Stages.Stage stage, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by int id and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteStage")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteStageAsync(int stageId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// checkTransitions selects how stage transitions are checked. The result type reports the
        /// outcome for the objects passed in.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetObjectsStage")]
        public abstract System.Threading.Tasks.ValueTask<SetObjectsStageResult> SetObjectsStageAsync(System.Collections.Generic.List<GroupObjects<int>> objects, int stageId, string comment, SelroLia.DOCs.Data.Stages.TransitionCheckType checkTransitions, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns an IReadOnlyList, so entries keep their order and offer no add or remove
        /// members.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetObjectStagesHistory")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.IReadOnlyList<SelroLia.DOCs.Data.Stages.ObjectStageData>> GetObjectStagesHistoryAsync(int referenceId, int objectId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless like the other filter-parameter calls.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetStagesEventFilterParameters")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.StagesLog.StagesLogFilterParameters> GetStagesEventFilterParametersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless list of ReferenceCatalogFolder.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferenceCatalog")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<ReferenceCatalogFolder>> GetReferenceCatalogAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveReferenceCatalogFolder")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveReferenceCatalogFolderAsync(ReferenceCatalogFolder folder, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by GuidKey, like DeleteClassObjectAsync, while most Delete calls here take an
        /// int id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteReferenceCatalogFolder")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteReferenceCatalogFolderAsync(GuidKey key, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Folder and new parent, both ints, in that order.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("MoveReferenceCatalogFolder")]
        public abstract System.Threading.Tasks.ValueTask MoveReferenceCatalogFolderAsync(int folderId, int newParentFolderId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Group and folder, both ints, in that order.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("MoveReferenceCatalogItem")]
        public abstract System.Threading.Tasks.ValueTask MoveReferenceCatalogItemAsync(int groupId, int folderId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns ReferenceClassesInfo for one group id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferenceClasses")]
        public abstract System.Threading.Tasks.ValueTask<ReferenceClassesInfo> GetReferenceClassesAsync(int groupId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Sends a ClassObject and its ClassObjectChanges together and returns a GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveClassObject")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveClassObjectAsync(ClassObject classObject, ClassObjectChanges changes, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by GuidKey and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteClassObject")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteClassObjectAsync(GuidKey key, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// parameters has no default here, unlike GetReferenceDescriptionAsync, so it must be
        /// passed.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetParameterGroup")]
        public abstract System.Threading.Tasks.ValueTask<ParameterGroup> GetParameterGroupAsync(System.Guid guid, bool parameters, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Same required bool as GetParameterGroupAsync, with the group found through a parameter
        /// id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetParameterGroupByParameter")]
        public abstract System.Threading.Tasks.ValueTask<ParameterGroup> GetParameterGroupByParameterAsync(int parameterId, bool parameters, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// parameters defaults to true, so the parameters are included unless the caller passes
        /// false.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferenceDescription")]
        public abstract System.Threading.Tasks.ValueTask<ParameterGroupCollection> GetReferenceDescriptionAsync(GuidKey rootGroupKey, bool parameters = true, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// This is the batch form of GetReferenceDescriptionAsync, keyed by root GuidKey, with the
        /// same default for parameters.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetReferencesDescription")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<GuidKey, ParameterGroupCollection>> GetReferencesDescriptionAsync(System.Collections.Generic.List<GuidKey> rootGroupKeys, bool parameters = true, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// classId and folderId are nullable ints, so null is a valid value and is sent as such.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveParameterGroup")]
        public abstract System.Threading.Tasks.ValueTask<ParameterGroup> SaveParameterGroupAsync(ParameterGroup group, System.Nullable<int> classId, System.Nullable<int> folderId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by int id and returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteParameterGroup")]
        public abstract System.Threading.Tasks.ValueTask DeleteParameterGroupAsync(int groupId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a GuidKey, while DeleteIndexAsync takes two ints.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveIndex")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveIndexAsync(Index index, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Group and index ids, both ints, in that order.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteIndex")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteIndexAsync(int groupId, int indexId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// active is a bool without a default.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetReferenceActivityStatus")]
        public abstract System.Threading.Tasks.ValueTask SetReferenceActivityStatusAsync(int groupId, bool active, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a ParameterListValueCollection and returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveParameterListValues")]
        public abstract System.Threading.Tasks.ValueTask SaveParameterListValuesAsync(int parameterId, ParameterListValueCollection values, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns an int rather than a GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveEventHandler")]
        public abstract System.Threading.Tasks.ValueTask<int> SaveEventHandlerAsync(ParameterGroupEventHandler handler, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by int id and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteEventHandler")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteEventHandlerAsync(int id, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns an int, like SaveEventHandlerAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveUserEvent")]
        public abstract System.Threading.Tasks.ValueTask<int> SaveUserEventAsync(ParameterGroupEvent groupEvent, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by int id and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteUserEvent")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteUserEventAsync(int id, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A byte array for one object; GetIconsAsync is the batch form.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetIcon")]
        public abstract System.Threading.Tasks.ValueTask<byte[]> GetIconAsync(IconType type, int objectId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Icons come back keyed by object id, and ids without an icon simply have no entry.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetIcons")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<int, byte[]>> GetIconsAsync(IconType type, System.Collections.Generic.ICollection<int> objectIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// The Guid-keyed form of GetIconsAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetIconsByGuid")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.Dictionary<System.Guid, byte[]>> GetIconsByGuidAsync(IconType type, System.Collections.Generic.ICollection<System.Guid> objectGuids, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// currentUser is a bool without a default.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAccessFilters")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<AccessFilter>> GetAccessFiltersAsync(int referenceId, bool currentUser, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a List of AccessFilter and returns nothing.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveAccessFilters")]
        public abstract System.Threading.Tasks.ValueTask SaveAccessFiltersAsync(int referenceId, System.Collections.Generic.List<AccessFilter> filters, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Class and group ints, then a settings Guid.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetClassGroupSettings")]
        public abstract System.Threading.Tasks.ValueTask<ClassGroupSettings> GetClassGroupSettingsAsync(int classId, int groupId, System.Guid settingsId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Sends the whole ClassGroupSettings and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetClassGroupSettings")]
        public abstract System.Threading.Tasks.ValueTask<bool> SetClassGroupSettingsAsync(ClassGroupSettings settings, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// inherit is a nullable bool, so the call can send true, false or null.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetEventHandlersInheritance")]
        public abstract System.Threading.Tasks.ValueTask SetEventHandlersInheritanceAsync(int groupId, int classObjectId, int eventId, System.Nullable<bool> inherit, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes one group id and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("IsLinkAlreadyAssymetric")]
        public abstract System.Threading.Tasks.ValueTask<bool> IsLinkAlreadyAssymetricAsync(int groupId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a string for one group and class.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSigningParametersData")]
        public abstract System.Threading.Tasks.ValueTask<string> GetSigningParametersDataAsync(int groupId, int classId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A string in, a bool out, for the same group and class ids as the getter.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetSigningParametersData")]
        public abstract System.Threading.Tasks.ValueTask<bool> SetSigningParametersDataAsync(int groupId, int classId, string signingParametersData, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a List of TableIndex for one group id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetIndexes")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<TableIndex>> GetIndexesAsync(int groupId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes one long event id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetStructureEventDetail")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.StructureLog.StructureLogEventDetails> GetStructureEventDetailAsync(long eventId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A long array in, an array of details out.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetStructureEventDetails")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.StructureLog.StructureLogEventDetails[]> GetStructureEventDetailsAsync(long[] eventIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless like the other filter-parameter calls.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetStructureEventFilterParameters")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.StructureLog.StructureLogFilterParameters> GetStructureEventFilterParametersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a SystemLogEventFilter and returns an array, not a List.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSystemLogEvents")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.SystemLog.SystemLogEvent[]> GetSystemLogEventsAsync(SelroLia.DOCs.Data.Logging.SystemLog.SystemLogEventFilter filter, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes one long event id.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSystemLogEventDetail")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.SystemLog.SystemLogEventDetails> GetSystemLogEventDetailAsync(long eventId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A long array in, an array of details out.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSystemLogEventDetails")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.SystemLog.SystemLogEventDetails[]> GetSystemLogEventDetailsAsync(long[] eventIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Parameterless like the other filter-parameter calls.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSystemLogEventFilterParameters")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.SystemLog.SystemLogFilterParameters> GetSystemLogEventFilterParametersAsync(SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes one long event id and returns an array of UpdatesLogActionApplied.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetUpdatesLogActionsApplied")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Logging.UpdatesLog.UpdatesLogActionApplied[]> GetUpdatesLogActionsAppliedAsync(long eventId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// editDateTime is a plain DateTime, so it must be given beside the version.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("CheckIsObjectVersionActual")]
        public abstract System.Threading.Tasks.ValueTask<bool> CheckIsObjectVersionActualAsync(int groupId, int objectId, int version, System.DateTime editDateTime, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a List of ObjectVersion within one group and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteObjectsVersion")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteObjectsVersionAsync(int groupId, System.Collections.Generic.List<ObjectVersion> objectsWithVersion, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Settings are sent and also returned. search is a separate flag that is passed along with
        /// them.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetSettings")]
        public abstract System.Threading.Tasks.ValueTask<Settings> GetSettingsAsync(Settings settings, bool search, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Many string and id filters are sent together, and the server combines them.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetViews")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<Settings>> GetViewsAsync(int groupId, string interfaceName, string application, string contextName, int objectId, System.Guid folderGuid, int userId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes only a group id, without the filters that GetViewsAsync takes.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetAllViews")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<Settings>> GetAllViewsAsync(int groupId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Sends Settings and a view Guid and returns a string.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ApplyView")]
        public abstract System.Threading.Tasks.ValueTask<string> ApplyViewAsync(Settings settings, System.Guid viewId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a string for one view Guid.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetViewData")]
        public abstract System.Threading.Tasks.ValueTask<string> GetViewDataAsync(System.Guid viewId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// updateData is a flag passed along with the settings. The returned Guid identifies the
        /// saved settings for DeleteSettingsAsync.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveSettings")]
        public abstract System.Threading.Tasks.ValueTask<System.Guid> SaveSettingsAsync(Settings settings, bool updateData, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes settings by Guid and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteSettings")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteSettingsAsync(System.Guid id, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A List of users and an application string; nothing is returned.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ClearUserSettings")]
        public abstract System.Threading.Tasks.ValueTask ClearUserSettingsAsync(System.Collections.Generic.List<int> users, string application, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// clearViews is a bool without a default.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ClearReferenceUsersSettings")]
        public abstract System.Threading.Tasks.ValueTask ClearReferenceUsersSettingsAsync(int groupId, bool clearViews, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Group and user ints, then a config Guid.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ClearReferenceUserWebSettings")]
        public abstract System.Threading.Tasks.ValueTask ClearReferenceUserWebSettingsAsync(int groupId, int userId, System.Guid configId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Takes a List of PageType and returns a List of WorkingPage.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetWorkingPages")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.Dialogs.WorkingPage>> GetWorkingPagesAsync(System.Collections.Generic.List<SelroLia.DOCs.Data.Dialogs.PageType> pageTypes, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Looks a page up by GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetWorkingPage")]
        public abstract System.Threading.Tasks.ValueTask<SelroLia.DOCs.Data.Dialogs.WorkingPage> GetWorkingPageAsync(GuidKey pageKey, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a byte array; GetWorkingPageDataXmlAsync returns the text form.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetWorkingPageData")]
        public abstract System.Threading.Tasks.ValueTask<byte[]> GetWorkingPageDataAsync(int pageId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns a GuidKey.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SaveWorkingPage")]
        public abstract System.Threading.Tasks.ValueTask<GuidKey> SaveWorkingPageAsync(SelroLia.DOCs.Data.Dialogs.WorkingPage page, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Deletes by int id and answers with a bool.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("DeleteWorkingPage")]
        public abstract System.Threading.Tasks.ValueTask<bool> DeleteWorkingPageAsync(int id, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// orderChange is a relative offset, not an absolute position.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("MoveWorkingPage")]
        public abstract System.Threading.Tasks.ValueTask<bool> MoveWorkingPageAsync(int pageId, int orderChange, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A List of ids in, a Stream out; ImportWorkingPagesAsync takes a Stream.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ExportWorkingPages")]
        public abstract System.Threading.Tasks.ValueTask<System.IO.Stream> ExportWorkingPagesAsync(System.Collections.Generic.List<int> pageIds, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// A Stream in, a List of WorkingPage out.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("ImportWorkingPages")]
        public abstract System.Threading.Tasks.ValueTask<System.Collections.Generic.List<SelroLia.DOCs.Data.Dialogs.WorkingPage>> ImportWorkingPagesAsync(System.IO.Stream data, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// Returns the page data as a string.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("GetWorkingPageDataXml")]
        public abstract System.Threading.Tasks.ValueTask<string> GetWorkingPageDataXmlAsync(int pageId, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
        
        /// <summary>
        /// This is the text counterpart of GetWorkingPageDataXmlAsync, and the boolean result
        /// should be checked.
        /// </summary>
        [SelroLia.DOCs.RPC.Services.AttachedToAttribute("SetWorkingPageDataXml")]
        public abstract System.Threading.Tasks.ValueTask<bool> SetWorkingPageDataXmlAsync(int pageId, string xmlData, SelroLia.DOCs.RPC.Client.ClientCallContext context = null);
    }
}
