/*
 * Exposes blocking versions of the app-service calls for permissions, access groups, access
 * caches, references, catalogs and reference object data. Each member forwards its arguments
 * unchanged and in their declared order to the matching ...Async method of this class through
 * TaskSyncCall.Execute, and hands back whatever that call yields. The members share no state and
 * need no call order among themselves. The AttachedTo attribute ties each member to a server
 * method name produced by nameof; both using aliases point at the same AppServer type, so the
 * split between them only groups the members. The class is abstract and every member virtual, so a
 * derived client can replace any single call.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Resources;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

using AccessesService = SelroLia.DOCs.Data.Services.AppServer;
using ReferencesService = SelroLia.DOCs.Data.Services.AppServer;

namespace SelroLia.DOCs.Data.Services
{
	// Класс клиента для вызова методов DOCs.App-сервиса
	public abstract partial class AppClient : ServiceClient
	{
		/*
		* Методы разрешений
		*/

		[AttachedTo(nameof(AccessesService.IsCommandAllowed))]
		public virtual bool IsCommandAllowed(int commandId, int referenceId, int objectId, int linkId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int, int, int, ClientCallContext, bool>(IsCommandAllowedAsync, commandId, referenceId, objectId, linkId, context);

		/// <summary>
		/// Checks a whole array of objects at once and yields a single bool. The generic type list
		/// of Execute mirrors the parameter order of IsCommandAllowedForAllObjectsAsync, with the
		/// result type last.
		/// </summary>
		[AttachedTo(nameof(AccessesService.IsCommandAllowedForAllObjects))]
		public virtual bool IsCommandAllowedForAllObjects(int commandId, int referenceId, int[] objectIds, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int, int[], ClientCallContext, bool>(IsCommandAllowedForAllObjectsAsync, commandId, referenceId, objectIds, context);

		/// <summary>
		/// Looks the group up by a string value rather than by key or id. The string is passed on
		/// as is, null included.
		/// </summary>
		[AttachedTo(nameof(AccessesService.FindAccessGroup))]
		public virtual AccessGroup FindAccessGroup(string accessGroup, ClientCallContext context = null)
			=> TaskSyncCall.Execute<string, ClientCallContext, AccessGroup>(FindAccessGroupAsync, accessGroup, context);

		/// <summary>
		/// The typeId, referenceId and objectId values reach GetAccessGroupsAsync in that order.
		/// The last generic argument, List&lt;AccessGroup&gt;, is the type the caller gets back.
		/// </summary>
		[AttachedTo(nameof(AccessesService.GetAccessGroups))]
		public virtual List<AccessGroup> GetAccessGroups(int typeId, int referenceId, int objectId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int, int, ClientCallContext, List<AccessGroup>>(GetAccessGroupsAsync, typeId, referenceId, objectId, context);

		/// <summary>
		/// Takes a GuidKey, while DeleteAccessGroup below takes an int id. Each form is passed
		/// straight through without conversion.
		/// </summary>
		[AttachedTo(nameof(AccessesService.GetAccessGroup))]
		public virtual AccessGroup GetAccessGroup(GuidKey key, ClientCallContext context = null)
			=> TaskSyncCall.Execute<GuidKey, ClientCallContext, AccessGroup>(GetAccessGroupAsync, key, context);

		/// <summary>
		/// Yields a GuidKey, which is the same type GetAccessGroup accepts. The group object is
		/// handed over as it is.
		/// </summary>
		[AttachedTo(nameof(AccessesService.SaveAccessGroup))]
		public virtual GuidKey SaveAccessGroup(AccessGroup group, ClientCallContext context = null)
			=> TaskSyncCall.Execute<AccessGroup, ClientCallContext, GuidKey>(SaveAccessGroupAsync, group, context);

		/// <summary>
		/// The bool result comes directly from DeleteAccessGroupAsync.
		/// </summary>
		[AttachedTo(nameof(AccessesService.DeleteAccessGroup))]
		public virtual bool DeleteAccessGroup(int groupId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, ClientCallContext, bool>(DeleteAccessGroupAsync, groupId, context);

		/// <summary>
		/// Uses eight generic type arguments: seven inputs, then AccessRights as the result. The
		/// options parameter defaults to AccessRightsLoadOptions.None, so callers that omit it send
		/// None. Adding a parameter means changing the signature, the type list and the argument
		/// list together; otherwise the delegate no longer fits GetAccessAsync.
		/// </summary>
		[AttachedTo(nameof(AccessesService.GetAccess))]
		public virtual AccessRights GetAccess(int referenceId, int objectId, int stageId, AccessTypeID type, bool currentUser, bool getParentObjectId, AccessRightsLoadOptions options = AccessRightsLoadOptions.None, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int, int, AccessTypeID, bool, bool, AccessRightsLoadOptions, ClientCallContext, AccessRights>(GetAccessAsync, referenceId, objectId, stageId, type, currentUser, getParentObjectId, options, context);

		/// <summary>
		/// Batch form of GetAccess. It takes an objectIds array and no stageId, but keeps the same
		/// trailing flags and the same None default for options.
		/// </summary>
		[AttachedTo(nameof(AccessesService.GetAccesses))]
		public virtual List<AccessRights> GetAccesses(int referenceId, int[] objectIds, AccessTypeID type, bool currentUser, bool getParentObjectId, AccessRightsLoadOptions options = AccessRightsLoadOptions.None, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int[], AccessTypeID, bool, bool, AccessRightsLoadOptions, ClientCallContext, List<AccessRights>>(GetAccessesAsync, referenceId, objectIds, type, currentUser, getParentObjectId, options, context);

		/// <summary>
		/// Both the access array and the groups array go to SetAccessAsync in one call. The result
		/// is a List&lt;GuidKey&gt;.
		/// </summary>
		[AttachedTo(nameof(AccessesService.SetAccess))]
		public virtual List<GuidKey> SetAccess(int referenceId, int objectId, int stageId, AccessObject[] access, AccessGroup[] groups, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int, int, AccessObject[], AccessGroup[], ClientCallContext, List<GuidKey>>(SetAccessAsync, referenceId, objectId, stageId, access, groups, context);

		/// <summary>
		/// Execute is given only input type arguments here, with no result type, so nothing comes
		/// back to the caller.
		/// </summary>
		[AttachedTo(nameof(AccessesService.ClearAccess))]
		public virtual void ClearAccess(int referenceId, int objectId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int, ClientCallContext>(ClearAccessAsync, referenceId, objectId, context);

		/// <summary>
		/// The userId is forwarded as the only input besides the context.
		/// </summary>
		[AttachedTo(nameof(AccessesService.HasAdminAccess))]
		public virtual bool HasAdminAccess(int userId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, ClientCallContext, bool>(HasAdminAccessAsync, userId, context);

		/// <summary>
		/// Here referenceId is a Guid, unlike the int referenceId used by the other members of this
		/// class. It is forwarded with eventType and objectId in that order.
		/// </summary>
		[AttachedTo(nameof(AccessesService.WriteAccessesEvent))]
		public virtual void WriteAccessesEvent(AccessesLogEventType eventType, Guid referenceId, int objectId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<AccessesLogEventType, Guid, int, ClientCallContext>(WriteAccessesEventAsync, eventType, referenceId, objectId, context);

		/// <summary>
		/// Has no input besides the context, so the type list holds only ClientCallContext and the
		/// result type.
		/// </summary>
		[AttachedTo(nameof(AccessesService.GetAccessesEventFilterParameters))]
		public virtual AccessesLogFilterParameters GetAccessesEventFilterParameters(ClientCallContext context = null)
			=> TaskSyncCall.Execute<ClientCallContext, AccessesLogFilterParameters>(GetAccessesEventFilterParametersAsync, context);

		/// <summary>
		/// Yields a List&lt;int&gt; from FindReferencesWithExplicitAccessesForUserAsync for the
		/// given userId.
		/// </summary>
		[AttachedTo(nameof(AccessesService.FindReferencesWithExplicitAccessesForUser))]
		public virtual List<int> FindReferencesWithExplicitAccessesForUser(int userId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, ClientCallContext, List<int>>(FindReferencesWithExplicitAccessesForUserAsync, userId, context);

		/// <summary>
		/// The references list is passed by reference as given. The result is one list of
		/// AccessRights.
		/// </summary>
		[AttachedTo(nameof(AccessesService.GetReferencesStructureAccess))]
		public virtual List<AccessRights> GetReferencesStructureAccess(int userId, List<int> references, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, List<int>, ClientCallContext, List<AccessRights>>(GetReferencesStructureAccessAsync, userId, references, context);

		/// <summary>
		/// Has the same signature shape as GetReferencesStructureAccess but targets
		/// GetReferencesObjectsAccessAsync. Keep the two delegates distinct when editing.
		/// </summary>
		[AttachedTo(nameof(AccessesService.GetReferencesObjectsAccess))]
		public virtual List<AccessRights> GetReferencesObjectsAccess(int userId, List<int> references, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, List<int>, ClientCallContext, List<AccessRights>>(GetReferencesObjectsAccessAsync, userId, references, context);

		/// <summary>
		/// Argument order is userId, then referenceId. Both are ints, so swapping them would still
		/// compile.
		/// </summary>
		[AttachedTo(nameof(AccessesService.FindExplicitlyAccessedObjects))]
		public virtual List<int> FindExplicitlyAccessedObjects(int userId, int referenceId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int, ClientCallContext, List<int>>(FindExplicitlyAccessedObjectsAsync, userId, referenceId, context);

		/// <summary>
		/// Has the same int, int order as FindExplicitlyAccessedObjects, and the same
		/// compile-silent risk if the two are swapped.
		/// </summary>
		[AttachedTo(nameof(AccessesService.FindObjectsWithOwnerAccess))]
		public virtual List<int> FindObjectsWithOwnerAccess(int userId, int referenceId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int, ClientCallContext, List<int>>(FindObjectsWithOwnerAccessAsync, userId, referenceId, context);

		/// <summary>
		/// The objectsIds list follows userId and referenceId. The result is a
		/// List&lt;AccessRights&gt;.
		/// </summary>
		[AttachedTo(nameof(AccessesService.GetReferenceObjectsAccesses))]
		public virtual List<AccessRights> GetReferenceObjectsAccesses(int userId, int referenceId, List<int> objectsIds, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int, List<int>, ClientCallContext, List<AccessRights>>(GetReferenceObjectsAccessesAsync, userId, referenceId, objectsIds, context);

		/// <summary>
		/// Takes only a list of references and no userId, unlike the neighbouring access queries.
		/// </summary>
		[AttachedTo(nameof(AccessesService.GetReferenceObjectsOwnerAccesses))]
		public virtual List<AccessRights> GetReferenceObjectsOwnerAccesses(List<int> references, ClientCallContext context = null)
			=> TaskSyncCall.Execute<List<int>, ClientCallContext, List<AccessRights>>(GetReferenceObjectsOwnerAccessesAsync, references, context);

		/// <summary>
		/// Takes no data input, so Execute is called with ClientCallContext as its sole type
		/// argument.
		/// </summary>
		[AttachedTo(nameof(AccessesService.AccessCacheRefreshStages))]
		public virtual void AccessCacheRefreshStages(ClientCallContext context = null)
			=> TaskSyncCall.Execute<ClientCallContext>(AccessCacheRefreshStagesAsync, context);

		/// <summary>
		/// Shares its shape with AccessCacheRefreshStages but targets
		/// AccessCacheRefreshReferencesAsync.
		/// </summary>
		[AttachedTo(nameof(AccessesService.AccessCacheRefreshReferences))]
		public virtual void AccessCacheRefreshReferences(ClientCallContext context = null)
			=> TaskSyncCall.Execute<ClientCallContext>(AccessCacheRefreshReferencesAsync, context);

		/// <summary>
		/// Single-reference form of AccessCacheRefreshReferences, taking the int referenceId as its
		/// only input.
		/// </summary>
		[AttachedTo(nameof(AccessesService.AccessCacheRefreshReference))]
		public virtual void AccessCacheRefreshReference(int referenceId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, ClientCallContext>(AccessCacheRefreshReferenceAsync, referenceId, context);

		/// <summary>
		/// The referenceId is forwarded and nothing is returned.
		/// </summary>
		[AttachedTo(nameof(AccessesService.UpdateLinkInheritedAccesses))]
		public virtual void UpdateLinkInheritedAccesses(int referenceId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, ClientCallContext>(UpdateLinkInheritedAccessesAsync, referenceId, context);

		/*
		* Методы доступа к справочникам и объектам
		*/
		[AttachedTo(nameof(ReferencesService.LoadSimpleReferences))]
		public virtual Dictionary<int, SimpleReference> LoadSimpleReferences(int[] referenceIDs, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int[], ClientCallContext, Dictionary<int, SimpleReference>>(LoadSimpleReferencesAsync, referenceIDs, context);

		/// <summary>
		/// Takes no input beyond the context and yields a dictionary keyed by int.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.LoadSimpleStages))]
		public virtual Dictionary<int, SimpleStage> LoadSimpleStages(ClientCallContext context = null)
			=> TaskSyncCall.Execute<ClientCallContext, Dictionary<int, SimpleStage>>(LoadSimpleStagesAsync, context);

		/// <summary>
		/// The objectIDs parameter defaults to null and is forwarded as null when omitted. How null
		/// is treated is up to LoadSimpleObjectsAsync.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.LoadSimpleObjects))]
		public virtual Dictionary<int, SimpleObject> LoadSimpleObjects(int clientViewID, int referenceID, List<int> objectIDs = null, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, int, List<int>, ClientCallContext, Dictionary<int, SimpleObject>>(LoadSimpleObjectsAsync, clientViewID, referenceID, objectIDs, context);

		/// <summary>
		/// The ApplicabilitySettingsData object is passed through unchanged. The excluded ids come
		/// back as a List&lt;int&gt;.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.GetExcludedIds))]
		public virtual List<int> GetExcludedIds(ApplicabilitySettingsData applicabilitySettingsData, ClientCallContext context = null)
			=> TaskSyncCall.Execute<ApplicabilitySettingsData, ClientCallContext, List<int>>(GetExcludedIdsAsync, applicabilitySettingsData, context);

		/// <summary>
		/// Has no input besides the context. The int result is whatever GetAssignmentNewNumberAsync
		/// yields.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.GetAssignmentNewNumber))]
		public virtual int GetAssignmentNewNumber(ClientCallContext context = null)
			=> TaskSyncCall.Execute<ClientCallContext, int>(GetAssignmentNewNumberAsync, context);

		/// <summary>
		/// Fully qualifies the Catalog type to pick the SelroLia.DOCs.Data.Catalogs version.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.GetReferenceCatalogs))]
		public virtual List<SelroLia.DOCs.Data.Catalogs.Catalog> GetReferenceCatalogs(int referenceId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, ClientCallContext, List<SelroLia.DOCs.Data.Catalogs.Catalog>>(GetReferenceCatalogsAsync, referenceId, context);

		/// <summary>
		/// Uses the same fully qualified Catalogs namespace as GetReferenceCatalogs, here for
		/// CatalogFolder, in both the return type and the type list.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.GetCatalogFolders))]
		public virtual List<SelroLia.DOCs.Data.Catalogs.CatalogFolder> GetCatalogFolders(int catalogId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, ClientCallContext, List<SelroLia.DOCs.Data.Catalogs.CatalogFolder>>(GetCatalogFoldersAsync, catalogId, context);

		/// <summary>
		/// The referenceId comes before the catalog, matching the type list int, Catalog. The
		/// result is the GuidKey from SaveCatalogAsync.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.SaveCatalog))]
		public virtual GuidKey SaveCatalog(int referenceId, SelroLia.DOCs.Data.Catalogs.Catalog catalog, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, SelroLia.DOCs.Data.Catalogs.Catalog, ClientCallContext, GuidKey>(SaveCatalogAsync, referenceId, catalog, context);

		/// <summary>
		/// Deletes by int catalogId and yields the bool from DeleteCatalogAsync.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.DeleteCatalog))]
		public virtual bool DeleteCatalog(int catalogId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, ClientCallContext, bool>(DeleteCatalogAsync, catalogId, context);

		/// <summary>
		/// Mirrors SaveCatalog: the parent catalogId comes first, then the folder object, and the
		/// result is a GuidKey.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.SaveCatalogFolder))]
		public virtual GuidKey SaveCatalogFolder(int catalogId, SelroLia.DOCs.Data.Catalogs.CatalogFolder folder, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, SelroLia.DOCs.Data.Catalogs.CatalogFolder, ClientCallContext, GuidKey>(SaveCatalogFolderAsync, catalogId, folder, context);

		/// <summary>
		/// Deletes by int folderId and yields the bool from DeleteCatalogFolderAsync.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.DeleteCatalogFolder))]
		public virtual bool DeleteCatalogFolder(int folderId, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, ClientCallContext, bool>(DeleteCatalogFolderAsync, folderId, context);

		/// <summary>
		/// The addObjects and deleteObjects lists share the type List&lt;int&gt;. Their order in
		/// the argument list must match ChangeCatalogFolderObjectsAsync, since a swap would compile
		/// unnoticed.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.ChangeCatalogFolderObjects))]
		public virtual List<int> ChangeCatalogFolderObjects(int folderId, List<int> addObjects, List<int> deleteObjects, ClientCallContext context = null)
			=> TaskSyncCall.Execute<int, List<int>, List<int>, ClientCallContext, List<int>>(ChangeCatalogFolderObjectsAsync, folderId, addObjects, deleteObjects, context);

        /*
		 * Методы работы с данными объекта справочника
		 */

        [AttachedTo(nameof(ReferencesService.CreateReferenceData))]
        public virtual ReferenceDataObject CreateReferenceData(ReferenceDataObject data, ClientCallContext context = null)
            => TaskSyncCall.Execute<ReferenceDataObject, ClientCallContext, ReferenceDataObject>(CreateReferenceDataAsync, data, context);

        /// <summary>
        /// Takes a collection in and returns a collection of the same type, as typed by the last
        /// generic argument.
        /// </summary>
        [AttachedTo(nameof(ReferencesService.CreateObjects))]
        public virtual ReferenceDataObjectCollection CreateObjects(ReferenceDataObjectCollection dataObjects, ClientCallContext context = null)
            => TaskSyncCall.Execute<ReferenceDataObjectCollection, ClientCallContext, ReferenceDataObjectCollection>(CreateObjectsAsync, dataObjects, context);

        /// <summary>
        /// Argument order is groupId, data, settings, unlockObject. The type list repeats this
        /// order with ReferenceDataObject as the result.
        /// </summary>
        [AttachedTo(nameof(ReferencesService.UpdateReferenceData))]
        public virtual ReferenceDataObject UpdateReferenceData(int groupId, ReferenceDataObject data, DataLoadSettings settings, bool unlockObject, ClientCallContext context = null)
            => TaskSyncCall.Execute<int, ReferenceDataObject, DataLoadSettings, bool, ClientCallContext, ReferenceDataObject>(UpdateReferenceDataAsync, groupId, data, settings, unlockObject, context);

        /// <summary>
        /// The whole change request travels as one ChangeObjectsData value. The result is a
        /// ChangeObjectsResult.
        /// </summary>
        [AttachedTo(nameof(ReferencesService.ChangeObjects))]
        public virtual ChangeObjectsResult ChangeObjects(ChangeObjectsData data, ClientCallContext context = null)
            => TaskSyncCall.Execute<ChangeObjectsData, ClientCallContext, ChangeObjectsResult>(ChangeObjectsAsync, data, context);

		/// <summary>
		/// Argument order is groupId, then objectId. Both are ints, so the compiler would not catch
		/// a swap. The result is a DeleteOperationResult.
		/// </summary>
		[AttachedTo(nameof(ReferencesService.RemoveReferenceData))]
        public virtual DeleteOperationResult RemoveReferenceData(int groupId, int objectId, ClientCallContext context = null)
            => TaskSyncCall.Execute<int, int, ClientCallContext, DeleteOperationResult>(RemoveReferenceDataAsync, groupId, objectId, context);
    }
}
