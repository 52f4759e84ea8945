/*
 * Exposes a range of service operations as members that return plain results rather than tasks.
 * The operations cover reference classes, class objects, parameter groups, indexes, event handlers
 * and user events, icons, access filters, signing data, structure, system and updates logs, object
 * versions, and view settings. Every member is a one-line expression body. It hands the matching
 * Async method of this partial class, its own arguments in declared order, and the optional
 * ClientCallContext to TaskSyncCall.Execute, then returns what that call yields. Each member is
 * virtual and carries an AttachedTo attribute whose string equals the member's own name. No state
 * is held here.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Logging.StructureLog;
using SelroLia.DOCs.Data.Logging.SystemLog;
using SelroLia.DOCs.Data.Logging.UpdatesLog;

namespace SelroLia.DOCs.Data.Services
{
    public abstract partial class AppClient : ServiceClient
    {
        /// <summary>
        /// groupId goes straight to GetReferenceClassesAsync with no check in this member, so any
        /// rule on its range or existence is applied only further down the call.
        /// </summary>
        [AttachedTo("GetReferenceClasses")]
        public virtual ReferenceClassesInfo GetReferenceClasses(int groupId, ClientCallContext context = null) => TaskSyncCall.Execute(GetReferenceClassesAsync, groupId, context);

        /// <summary>
        /// classObject and changes are forwarded as a pair in this order, and the GuidKey result
        /// comes back from the Async call through TaskSyncCall.Execute unchanged by this wrapper.
        /// </summary>
        [AttachedTo("SaveClassObject")]
        public virtual GuidKey SaveClassObject(ClassObject classObject, ClassObjectChanges changes, ClientCallContext context = null) => TaskSyncCall.Execute(SaveClassObjectAsync, classObject, changes, context);

        /// <summary>
        /// The bool result is whatever DeleteClassObjectAsync yields; this member adds no handling
        /// of its own for a key that does not exist.
        /// </summary>
        [AttachedTo("DeleteClassObject")]
        public virtual bool DeleteClassObject(GuidKey key, ClientCallContext context = null) => TaskSyncCall.Execute(DeleteClassObjectAsync, key, context);

        /// <summary>
        /// Получение группы.
        /// </summary>
        /// <param name="guid">Идентификатор.</param>
        /// <param name="parameters">Флаг необходимости получения параметров группы.</param>
        [AttachedTo("GetParameterGroup")]
        public virtual ParameterGroup GetParameterGroup(Guid guid, bool parameters, ClientCallContext context = null) => TaskSyncCall.Execute(GetParameterGroupAsync, guid, parameters, context);

        // Получение первой попавшейся по идентификатору параметра группы.
        [AttachedTo("GetParameterGroupByParameter")]
        public virtual ParameterGroup GetParameterGroupByParameter(int parameterId, bool parameters, ClientCallContext context = null) => TaskSyncCall.Execute(GetParameterGroupByParameterAsync, parameterId, parameters, context);

        /// <summary>
        /// parameters defaults to true, so omitting it asks for parameters too. C# binds default
        /// values from the static type at the call site, so an override with a different default
        /// would behave differently depending on the declared type of the variable used.
        /// </summary>
        [AttachedTo("GetReferenceDescription")]
        public virtual ParameterGroupCollection GetReferenceDescription(GuidKey rootGroupKey, bool parameters = true, ClientCallContext context = null) => TaskSyncCall.Execute(GetReferenceDescriptionAsync, rootGroupKey, parameters, context);

        /// <summary>
        /// Like GetReferenceDescription, parameters defaults to true. All root keys go in one call
        /// rather than one call per key.
        /// </summary>
        [AttachedTo("GetReferencesDescription")]
        public virtual Dictionary<GuidKey, ParameterGroupCollection> GetReferencesDescription(List<GuidKey> rootGroupKeys, bool parameters = true, ClientCallContext context = null) => TaskSyncCall.Execute(GetReferencesDescriptionAsync, rootGroupKeys, parameters, context);

        /// <summary>
        /// Сохранение группы.
        /// </summary>
        /// <param name="group">Изменяемая группа.</param>
        /// <param name="classId">Идентификатор изменяемого класса.</param>
        /// <param name="folderId">Идентификатор родительской группы для создаваемой группы.</param>
        [AttachedTo("SaveParameterGroup")]
        public virtual ParameterGroup SaveParameterGroup(ParameterGroup group, int? classId, int? folderId, ClientCallContext context = null) => TaskSyncCall.Execute(SaveParameterGroupAsync, group, classId, folderId, context);

        /// <summary>
        /// Удаление группы.
        /// </summary>
        /// <param name="groupId">Идентификатор удаляемой группы.</param>
        [AttachedTo("DeleteParameterGroup")]
        public virtual void DeleteParameterGroup(int groupId, ClientCallContext context = null) => TaskSyncCall.Execute(DeleteParameterGroupAsync, groupId, context);

        /// <summary>
        /// Saving takes only the Index object and returns a GuidKey, while DeleteIndex below needs
        /// both groupId and indexId as numeric ids.
        /// </summary>
        [AttachedTo("SaveIndex")]
        public virtual GuidKey SaveIndex(Index index, ClientCallContext context = null) => TaskSyncCall.Execute(SaveIndexAsync, index, context);

        /// <summary>
        /// Удаление индекса по идентификатору.
        /// </summary>
        /// <param name="groupId">Идентификатор группы.</param>
        /// <param name="indexId">Идентификатор индекса.</param>
        [AttachedTo("DeleteIndex")]
        public virtual bool DeleteIndex(int groupId, int indexId, ClientCallContext context = null) => TaskSyncCall.Execute(DeleteIndexAsync, groupId, indexId, context);

        /// <summary>
        /// The active flag is forwarded as given, so this one member serves both values of the flag
        /// for the same groupId.
        /// </summary>
        [AttachedTo("SetReferenceActivityStatus")]
        public virtual void SetReferenceActivityStatus(int groupId, bool active, ClientCallContext context = null) => TaskSyncCall.Execute(SetReferenceActivityStatusAsync, groupId, active, context);

        /// <summary>
        /// parameterId and the values collection travel together in one call; nothing here checks
        /// the collection for null or emptiness before forwarding.
        /// </summary>
        [AttachedTo("SaveParameterListValues")]
        public virtual void SaveParameterListValues(int parameterId, ParameterListValueCollection values, ClientCallContext context = null) => TaskSyncCall.Execute(SaveParameterListValuesAsync, parameterId, values, context);

        /// <summary>
        /// Returns the int produced by SaveEventHandlerAsync; DeleteEventHandler below takes a
        /// plain int id rather than the handler object.
        /// </summary>
        [AttachedTo("SaveEventHandler")]
        public virtual int SaveEventHandler(ParameterGroupEventHandler handler, ClientCallContext context = null) => TaskSyncCall.Execute(SaveEventHandlerAsync, handler, context);

        [AttachedTo("DeleteEventHandler")]
        public virtual bool DeleteEventHandler(int id, ClientCallContext context = null) => TaskSyncCall.Execute(DeleteEventHandlerAsync, id, context);

        /// <summary>
        /// Same shape as SaveEventHandler: an object goes in and an int comes back, with
        /// DeleteUserEvent below taking a plain int id.
        /// </summary>
        [AttachedTo("SaveUserEvent")]
        public virtual int SaveUserEvent(ParameterGroupEvent groupEvent, ClientCallContext context = null) => TaskSyncCall.Execute(SaveUserEventAsync, groupEvent, context);

        [AttachedTo("DeleteUserEvent")]
        public virtual bool DeleteUserEvent(int id, ClientCallContext context = null) => TaskSyncCall.Execute(DeleteUserEventAsync, id, context);

        /// <summary>
        /// Returns the bytes for a single objectId of the given IconType, while the two members
        /// below fetch many icons in one call.
        /// </summary>
        [AttachedTo("GetIcon")]
        public virtual byte[] GetIcon(IconType type, int objectId, ClientCallContext context = null) => TaskSyncCall.Execute(GetIconAsync, type, objectId, context);

        /// <summary>
        /// The ids are taken as any ICollection of int, and the result is a dictionary keyed by
        /// int, one call for the whole set.
        /// </summary>
        [AttachedTo("GetIcons")]
        public virtual Dictionary<int, byte[]> GetIcons(IconType type, ICollection<int> objectIds, ClientCallContext context = null) => TaskSyncCall.Execute(GetIconsAsync, type, objectIds, context);

        /// <summary>
        /// Same batch form as GetIcons but with Guid ids in and a Guid-keyed dictionary out.
        /// </summary>
        [AttachedTo("GetIconsByGuid")]
        public virtual Dictionary<Guid, byte[]> GetIconsByGuid(IconType type, ICollection<Guid> objectGuids, ClientCallContext context = null) => TaskSyncCall.Execute(GetIconsByGuidAsync, type, objectGuids, context);

        /// <summary>
        /// currentUser is a plain flag forwarded with referenceId; which filters it selects is
        /// decided by GetAccessFiltersAsync.
        /// </summary>
        [AttachedTo("GetAccessFilters")]
        public virtual List<AccessFilter> GetAccessFilters(int referenceId, bool currentUser, ClientCallContext context = null) => TaskSyncCall.Execute(GetAccessFiltersAsync, referenceId, currentUser, context);

        /// <summary>
        /// The whole filter list for referenceId is sent in a single call and nothing is returned.
        /// </summary>
        [AttachedTo("SaveAccessFilters")]
        public virtual void SaveAccessFilters(int referenceId, List<AccessFilter> filters, ClientCallContext context = null) => TaskSyncCall.Execute(SaveAccessFiltersAsync, referenceId, filters, context);

        /// <summary>
        /// Argument order is classId, groupId, settingsId, which is class first, the reverse of the
        /// signing-data members below. Both leading ids are int, so swapping them still compiles.
        /// </summary>
        [AttachedTo("GetClassGroupSettings")]
        public virtual ClassGroupSettings GetClassGroupSettings(int classId, int groupId, Guid settingsId, ClientCallContext context = null) => TaskSyncCall.Execute(GetClassGroupSettingsAsync, classId, groupId, settingsId, context);

        [AttachedTo("SetClassGroupSettings")]
        public virtual bool SetClassGroupSettings(ClassGroupSettings settings, ClientCallContext context = null) => TaskSyncCall.Execute(SetClassGroupSettingsAsync, settings, context);

        /// <summary>
        /// inherit is a nullable bool, so three states, true, false and null, reach
        /// SetEventHandlersInheritanceAsync unchanged, along with three int ids whose order must
        /// match.
        /// </summary>
        [AttachedTo("SetEventHandlersInheritance")]
        public virtual void SetEventHandlersInheritance(int groupId, int classObjectId, int eventId, bool? inherit, ClientCallContext context = null) => TaskSyncCall.Execute(SetEventHandlersInheritanceAsync, groupId, classObjectId, eventId, inherit, context);

        /// <summary>
        /// Only groupId is sent; the bool answer comes entirely from IsLinkAlreadyAssymetricAsync.
        /// </summary>
        [AttachedTo("IsLinkAlreadyAssymetric")]
        public virtual bool IsLinkAlreadyAssymetric(int groupId, ClientCallContext context = null) => TaskSyncCall.Execute(IsLinkAlreadyAssymetricAsync, groupId, context);

        /// <summary>
        /// Keyed by groupId then classId, returning the data as a string; SetSigningParametersData
        /// takes the same two ids in the same order plus that string.
        /// </summary>
        [AttachedTo("GetSigningParametersData")]
        public virtual string GetSigningParametersData(int groupId, int classId, ClientCallContext context = null) => TaskSyncCall.Execute(GetSigningParametersDataAsync, groupId, classId, context);

        /// <summary>
        /// Returns a bool from SetSigningParametersDataAsync; the string is forwarded without any
        /// check for null or emptiness here.
        /// </summary>
        [AttachedTo("SetSigningParametersData")]
        public virtual bool SetSigningParametersData(int groupId, int classId, string signingParametersData, ClientCallContext context = null) => TaskSyncCall.Execute(SetSigningParametersDataAsync, groupId, classId, signingParametersData, context);

        /// <summary>
        /// Получить список индексов для таблицы по идентификатору таблицы
        /// </summary>
        /// <param name="groupId">Идентификатор таблицы</param>
        /// <returns>Коллекция индексов для таблицы</returns>
        [AttachedTo("GetIndexes")]
        public virtual List<TableIndex> GetIndexes(int groupId, ClientCallContext context = null) => TaskSyncCall.Execute(GetIndexesAsync, groupId, context);

        /// <summary>
        /// Takes one long event id and returns one details object, while GetStructureEventDetails
        /// below takes an array and returns an array.
        /// </summary>
        [AttachedTo("GetStructureEventDetail")]
        public virtual StructureLogEventDetails GetStructureEventDetail(long eventId, ClientCallContext context = null) => TaskSyncCall.Execute(GetStructureEventDetailAsync, eventId, context);

        [AttachedTo("GetStructureEventDetails")]
        public virtual StructureLogEventDetails[] GetStructureEventDetails(long[] eventIds, ClientCallContext context = null) => TaskSyncCall.Execute(GetStructureEventDetailsAsync, eventIds, context);

        /// <summary>
        /// Takes nothing but the optional context, so TaskSyncCall.Execute receives just the Async
        /// method and context.
        /// </summary>
        [AttachedTo("GetStructureEventFilterParameters")]
        public virtual StructureLogFilterParameters GetStructureEventFilterParameters(ClientCallContext context = null) => TaskSyncCall.Execute(GetStructureEventFilterParametersAsync, context);

        /// <summary>
        /// The filter object is passed whole, and the array returned is produced by
        /// GetSystemLogEventsAsync, not built here.
        /// </summary>
        [AttachedTo("GetSystemLogEvents")]
        public virtual SystemLogEvent[] GetSystemLogEvents(SystemLogEventFilter filter, ClientCallContext context = null) => TaskSyncCall.Execute(GetSystemLogEventsAsync, filter, context);

        [AttachedTo("GetSystemLogEventDetail")]
        public virtual SystemLogEventDetails GetSystemLogEventDetail(long eventId, ClientCallContext context = null) => TaskSyncCall.Execute(GetSystemLogEventDetailAsync, eventId, context);

        /// <summary>
        /// Batch form of GetSystemLogEventDetail: an array of long ids in and an array of details
        /// out.
        /// </summary>
        [AttachedTo("GetSystemLogEventDetails")]
        public virtual SystemLogEventDetails[] GetSystemLogEventDetails(long[] eventIds, ClientCallContext context = null) => TaskSyncCall.Execute(GetSystemLogEventDetailsAsync, eventIds, context);

        [AttachedTo("GetSystemLogEventFilterParameters")]
        public virtual SystemLogFilterParameters GetSystemLogEventFilterParameters(ClientCallContext context = null) => TaskSyncCall.Execute(GetSystemLogEventFilterParametersAsync, context);

        /// <summary>
        /// Takes a single long eventId and returns an array of applied actions for it.
        /// </summary>
        [AttachedTo("GetUpdatesLogActionsApplied")]
        public virtual UpdatesLogActionApplied[] GetUpdatesLogActionsApplied(long eventId, ClientCallContext context = null) => TaskSyncCall.Execute(GetUpdatesLogActionsAppliedAsync, eventId, context);

        /// <summary>
        /// Four values are forwarded in the order groupId, objectId, version, editDateTime. All
        /// three ids are int, so a wrong order would still compile.
        /// </summary>
        [AttachedTo("CheckIsObjectVersionActual")]
        public virtual bool CheckIsObjectVersionActual(int groupId, int objectId, int version, DateTime editDateTime, ClientCallContext context = null) => TaskSyncCall.Execute(CheckIsObjectVersionActualAsync, groupId, objectId, version, editDateTime, context);

        /// <summary>
        /// groupId and the list of ObjectVersion items are sent together, so all listed versions go
        /// in one call.
        /// </summary>
        [AttachedTo("DeleteObjectsVersion")]
        public virtual bool DeleteObjectsVersion(int groupId, List<ObjectVersion> objectsWithVersion, ClientCallContext context = null) => TaskSyncCall.Execute(DeleteObjectsVersionAsync, groupId, objectsWithVersion, context);

        /// <summary>
        /// A Settings object goes in with the search flag, and the Settings returned is whatever
        /// GetSettingsAsync gives back.
        /// </summary>
        [AttachedTo("GetSettings")]
        public virtual Settings GetSettings(Settings settings, bool search, ClientCallContext context = null) => TaskSyncCall.Execute(GetSettingsAsync, settings, search, context);

        /// <summary>
        /// Seven lookup values plus context are forwarded positionally. groupId, objectId and
        /// userId are all int, and interfaceName, application and contextName are all string, so a
        /// mix-up in order compiles silently.
        /// </summary>
        [AttachedTo("GetViews")]
        public virtual List<Settings> GetViews(int groupId, string interfaceName, string application, string contextName, int objectId, Guid folderGuid, int userId, ClientCallContext context = null) => TaskSyncCall.Execute(GetViewsAsync, groupId, interfaceName, application, contextName, objectId, folderGuid, userId, context);

        /// <summary>
        /// Takes only groupId, while GetViews also takes interface, application, context, object,
        /// folder and user values.
        /// </summary>
        [AttachedTo("GetAllViews")]
        public virtual List<Settings> GetAllViews(int groupId, ClientCallContext context = null) => TaskSyncCall.Execute(GetAllViewsAsync, groupId, context);

        /// <summary>
        /// A Settings object and a view Guid go in, and a string comes back from ApplyViewAsync.
        /// </summary>
        [AttachedTo("ApplyView")]
        public virtual string ApplyView(Settings settings, Guid viewId, ClientCallContext context = null) => TaskSyncCall.Execute(ApplyViewAsync, settings, viewId, context);

        [AttachedTo("GetViewData")]
        public virtual string GetViewData(Guid viewId, ClientCallContext context = null) => TaskSyncCall.Execute(GetViewDataAsync, viewId, context);

        /// <summary>
        /// updateData is forwarded as given, and the Guid returned comes from SaveSettingsAsync.
        /// </summary>
        [AttachedTo("SaveSettings")]
        public virtual Guid SaveSettings(Settings settings, bool updateData, ClientCallContext context = null) => TaskSyncCall.Execute(SaveSettingsAsync, settings, updateData, context);
    }
}
