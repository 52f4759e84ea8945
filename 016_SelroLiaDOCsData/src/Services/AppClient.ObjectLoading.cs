using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Logging.Import;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

using SelroLiaDOCsService = SelroLia.DOCs.Data.Services.AppServer;

namespace SelroLia.DOCs.Data.Services
{
    public abstract partial class AppClient : ServiceClient
    {
        /// <summary> Получить перечень запросов по поиску </summary>
        /// <param name="filterFolderId">Идентификатор папки в справочнике "Настройки представлений"</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetSearchQueries))]
        public virtual List<Filter> GetSearchQueries(int filterFolderId, ClientCallContext context = null)
        {
            // Every public method here blocks the calling thread by handing its Async counterpart
            // to TaskSyncCall.Execute. The arguments are passed on in the order the Async method
            // declares them, followed by context. The AttachedTo attribute names the service
            // operation, so renaming this method does not change which operation it is bound to.
            // The context argument may be left null.
            return TaskSyncCall.Execute
            (
                this.GetSearchQueriesAsync,
                filterFolderId,
                context
            );
        }

        /// <summary> Сохранить запрос </summary>
        /// <param name="filter">Данные запроса для сохранения</param>
        [AttachedTo(nameof(SelroLiaDOCsService.SaveFilter))]
        public virtual GuidKey SaveFilter(Filter filter, ClientCallContext context = null)
        {
            // The filter is forwarded as given. The returned GuidKey comes from the server, so
            // callers should take the saved query's key from this result rather than from their
            // own copy of the filter.
            return TaskSyncCall.Execute
            (
                this.SaveFilterAsync,
                filter,
                context
            );
        }

        /// <summary> Удалить фильтр </summary>
         /// <param name="filterId">Идентификатор объекта фильтра</param>
        [AttachedTo(nameof(SelroLiaDOCsService.DeleteFilter))]
        public virtual bool DeleteFilter(int filterId, ClientCallContext context = null)
        {
            // The bool result is whatever the server operation reports and is passed back
            // unchanged.
            return TaskSyncCall.Execute
(
                this.DeleteFilterAsync,
                filterId,
                context
            );
        }

        /// <summary>
        ///     Загружает параметры фильтра событий журнала импорта данных
        /// </summary>
        [AttachedTo(nameof(SelroLiaDOCsService.GetImportDataEventFilterParameters))]
        public virtual ImportDataLogFilterParameters GetImportDataEventFilterParameters(ClientCallContext context = null)
        {
            // This uses the method group without "this." but binds the same way as the others.
            // Since the method is virtual, an override of the Async method is still the one that
            // gets called.
            return TaskSyncCall.Execute
(
                GetImportDataEventFilterParametersAsync,
                context
            );
        }

        /// <summary>
        /// Получить список доступных при установленной текущей лицензии квот
        /// </summary>
        [AttachedTo(nameof(SelroLiaDOCsService.GetAvailableProductLicenses))]
        public virtual List<AvailableProductLicense> GetAvailableProductLicenses(ClientCallContext context = null)
        {
            // The list reflects the licence currently installed on the server, so its contents can
            // change after ReloadLicenseKey.
            return TaskSyncCall.Execute
(
                this.GetAvailableProductLicensesAsync,
                context
            );
        }
        /// <summary>
        /// Получить информацию по лицензионному ключу
        /// </summary>
        [AttachedTo(nameof(SelroLiaDOCsService.GetLicenseKeyInfo))]
        public virtual LicenseKeyInfo GetLicenseKeyInfo(ClientCallContext context = null)
        {
            // No arguments are sent besides the context, so the result describes whichever licence
            // key the server holds at the moment of the call.
            return TaskSyncCall.Execute
(
                this.GetLicenseKeyInfoAsync,
                context
            );
        }

        /// <summary>
        /// Получить информацию о квотах лицензии
        /// </summary>
        [AttachedTo(nameof(SelroLiaDOCsService.GetLicenseQuotas))]
        public virtual IReadOnlyCollection<LicenseQuota> GetLicenseQuotas(ClientCallContext context = null)
        {
            // The result is read-only. Changes to quotas go through UpdateQuota and DeleteQuota,
            // not by editing this collection.
            return TaskSyncCall.Execute
(
                this.GetLicenseQuotasAsync,
                context
            );
        }

        /// <summary>
        /// Назначить пользователю квоту лицензии
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <param name="licenseId">Идентификатор квоты</param>
        /// <param name="count">Количество, которое будет иметь данный пользователь</param>
        [AttachedTo(nameof(SelroLiaDOCsService.UpdateQuota))]
        public virtual LicenseQuota UpdateQuota(int userId, LicenseId licenseId, int count, ClientCallContext context = null)
        {
            // The order is userId, licenseId, count. Both userId and count are int, so swapping
            // them still compiles but assigns the wrong value. The count is the total the user
            // will hold, not an increment. The returned LicenseQuota is the server's state after
            // the change.
            return TaskSyncCall.Execute
(
                this.UpdateQuotaAsync,
                userId,
                licenseId,
                count,
                context
            );
        }

        /// <summary>
        /// Удалить квоту у пользователя (будет применена квота по умолчанию)
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <param name="licenseId">Идентификатор квоты</param>
        [AttachedTo(nameof(SelroLiaDOCsService.DeleteQuota))]
        public virtual void DeleteQuota(int userId, LicenseId licenseId, ClientCallContext context = null)
        {
            // Nothing is returned. The documented effect is that the user falls back to the
            // default quota, and any failure can only surface from the call itself.
            TaskSyncCall.Execute
            (
                this.DeleteQuotaAsync,
                userId,
                licenseId,
                context
            );
        }

        /// <summary>
        /// Принудительно загрузить актуальную информацию о лицензии (используется для невиртуального файла лицензии)
        /// </summary>
        [AttachedTo(nameof(SelroLiaDOCsService.ReloadLicenseKey))]
        public virtual ReloadLicenseKeyResult ReloadLicenseKey(ClientCallContext context = null)
        {
            // This is a forced reload on the server, so results of earlier licence and quota calls
            // may be out of date once it returns.
            return TaskSyncCall.Execute
(
                this.ReloadLicenseKeyAsync,
                context
            );
        }
        /// <summary>
        ///     Получить объекты информационной базы на основе заданных критериев фильтрации и сортировки
        /// </summary>
        [AttachedTo(nameof(SelroLiaDOCsService.GetObjects))]
        public virtual ResponseReader<DynamicDataSet> GetObjects(int masterGroupId, ObjectLoadSettings settings, ClientCallContext context = null)
        {
            // The result is a ResponseReader over a DynamicDataSet rather than a materialised
            // list. Rows are read through the reader after this blocking call returns.
            return TaskSyncCall.Execute
            (
                this.GetObjectsAsync,
                masterGroupId,
                settings,
                context
            );
        }
        /// <summary>
        ///     Получить количество объектов информационной базы, соответствующей группе и заданным критериям фильтрации
        /// </summary>
        /// <param name="masterGroupId">Идентификатор группы логического объекта, к которому принадлежат объекты информационной базы</param>
        /// <param name="settings">Параметры загрузки, указывают фильтр для подчиненных данных, в случае, если мастер-группа является подчиненной</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetObjectsCount))]
        public virtual Int32 GetObjectsCount(int masterGroupId, ObjectLoadSettings settings, ClientCallContext context = null)
        {
            // The count uses the same masterGroupId and settings as GetObjects. Passing identical
            // settings to both keeps a count and its page of rows consistent.
            return TaskSyncCall.Execute
            (
                this.GetObjectsCountAsync,
                masterGroupId,
                settings,
                context
            );
        }
        /// <summary>
        ///     Получить объекты информационной базы на основе заданных критериев фильтрации, сортировки и дополнительных параметров
        /// </summary>
        /// <param name="masterGroupId">Идентификатор группы логического объекта, к которому принадлежат объекты информационной базы</param>
        /// <param name="objectTable">Таблица с параметрами из внешней таблицы</param>
        /// <param name="settings">Параметры загрузки</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetObjectsAdditionalParameters))]
        public virtual ResponseReader<DynamicDataSet> GetObjectsAdditionalParameters(int masterGroupId, DynamicDataTable objectTable, ObjectLoadSettings settings, ClientCallContext context = null)
        {
            // objectTable is sent to the server together with the group and settings. The rows it
            // carries feed the additional parameters of the returned objects.
            return TaskSyncCall.Execute
(
                this.GetObjectsAdditionalParametersAsync,
                masterGroupId,
                objectTable,
                settings,
                context
            );
        }
        /// <summary>
        ///     Получить версии объекта информационной базы
        /// </summary>
        /// <param name="masterGroupId">Идентификатор группы логического объекта, к которому принадлежат объекты информационной базы</param>
        /// <param name="settings">Параметры загрузки</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetObjectVersions))]
        public virtual ResponseReader<DynamicDataSet> GetObjectVersions(int masterGroupId, int objectId, int version, ObjectLoadSettings settings, ClientCallContext context = null)
        {
            // masterGroupId, objectId and version are all int and are forwarded in that order.
            // Swapping any two still compiles but queries a different object or version.
            return TaskSyncCall.Execute
(
                this.GetObjectVersionsAsync,
                masterGroupId,
                objectId,
                version,
                settings,
                context
            );
        }
        /// <summary>
        ///     Получить количество версий объекта информационной базы
        /// </summary>
        /// <param name="masterGroupId">Идентификатор группы логического объекта, к которому принадлежат объекты информационной базы</param>
        /// <param name="settings">Параметры загрузки</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetObjectVersionsCount))]
        public virtual Int32 GetObjectVersionsCount(int masterGroupId, int objectId, ObjectLoadSettings settings, ClientCallContext context = null)
        {
            // Unlike GetObjectVersions, this takes no version argument, so it counts across the
            // object's versions under the given settings.
            return TaskSyncCall.Execute
(
                this.GetObjectVersionsCountAsync,
                masterGroupId,
                objectId,
                settings,
                context
            );
        }
        /// <summary>
        /// Получить объекты базы данных, не относящиеся к сложной вложенности. Используется для режима представления "По ссылочным атрибутам"
        /// </summary>
        /// <param name="masterGroupId">Идентификатор мастер-группы</param>
        /// <param name="settings">Параметры загрузки, указывают фильтр для подчиненных данных, в случае, если мастер-группа является подчиненной</param>
        /// <param name="objectIds">Идентификаторы объектов, для которых считываются подчиненные объекты</param>
        /// <param name="inheritanceLevel">Уровень вложенности</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetSimpleHierarchyObjects))]
        public virtual ResponseReader<DynamicDataSet> GetSimpleHierarchyObjects(int masterGroupId, ObjectLoadSettings settings, List<int> objectIds, int inheritanceLevel, ClientCallContext context = null)
        {
            // objectIds are the parents whose subordinate objects are read, and inheritanceLevel
            // sets the nesting depth. The list is forwarded as given, and what the server does
            // with an empty or null list is up to the server.
            return TaskSyncCall.Execute
(
                this.GetSimpleHierarchyObjectsAsync,
                masterGroupId,
                settings,
                objectIds,
                inheritanceLevel,
                context
            );
        }
        /// <summary>
        /// Получить количество объектов базы данных, не относящиеся к сложной вложенности. Используется для режима представления "По ссылочным атрибутам"
        /// </summary>
        /// <param name="masterGroupId">Идентификатор мастер-группы</param>
        /// <param name="settings">Параметры загрузки, указывают фильтр для подчиненных данных, в случае, если мастер-группа является подчиненной</param>
        /// <param name="objectIds">Идентификаторы объектов, для которых считываются подчиненные объекты</param>
        /// <param name="inheritanceLevel">Уровень вложенности</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetSimpleHierarchyObjectsCount))]
        public virtual int GetSimpleHierarchyObjectsCount(int masterGroupId, ObjectLoadSettings settings, List<int> objectIds, int inheritanceLevel, ClientCallContext context = null)
        {
            // The arguments mirror GetSimpleHierarchyObjects. Keeping them identical makes the
            // count match the rows that call returns.
            return TaskSyncCall.Execute
(
                this.GetSimpleHierarchyObjectsCountAsync,
                masterGroupId,
                settings,
                objectIds,
                inheritanceLevel,
                context
            );
        }
        /// <summary>
        /// Получить объекты правил формирования иерархического представления объектов по атрибутам "Сложный состав" с учетом разграничения прав доступа. Используется для режима представления "Сложный состав"
        /// </summary>
        /// <param name="masterGroupId">Идентификатор мастер-группы</param>
        /// <param name="settings">Параметры загрузки, указывают фильтр для подчиненных данных, в случае, если мастер-группа является подчиненной</param>
        /// <param name="parentRecordIds">Идентификаторы объектов, для которых считываются подчиненные объекты</param>
        /// <param name="inheritanceLevel">Уровень вложенности</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetComplexHierarchyObjects))]
        public virtual ResponseReader<DynamicDataSet> GetComplexHierarchyObjects(int masterGroupId, int hierarchyGroupId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel, ClientCallContext context = null)
        {
            // masterGroupId and hierarchyGroupId are both int and sit next to each other. Their
            // order must match the Async method, because a swap is not caught at compile time.
            // Results are filtered by access rights, per the summary, so counts can differ between
            // users.
            return TaskSyncCall.Execute
(
                this.GetComplexHierarchyObjectsAsync,
                masterGroupId,
                hierarchyGroupId,
                settings,
                parentRecordIds,
                inheritanceLevel,
                context
            );
        }
        /// <summary>
        /// Получить количество объектов правил формирования иерархического представления объектов по атрибутам "Сложный состав" с учетом разграничения прав доступа. Используется для режима представления "Сложный состав"
        /// </summary>
        /// <param name="masterGroupId">Идентификатор мастер-группы</param>
        /// <param name="settings">Параметры загрузки, указывают фильтр для подчиненных данных, в случае, если мастер-группа является подчиненной</param>
        /// <param name="parentRecordIds">Идентификаторы объектов, для которых считываются подчиненные объекты</param>
        /// <param name="inheritanceLevel">Уровень вложенности</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetComplexHierarchyObjectsCount))]
        public virtual int GetComplexHierarchyObjectsCount(int masterGroupId, int hierarchyGroupId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel, ClientCallContext context = null)
        {
            // The arguments mirror GetComplexHierarchyObjects, including parentRecordIds and
            // inheritanceLevel, so that count and rows agree.
            return TaskSyncCall.Execute
(
                this.GetComplexHierarchyObjectsCountAsync,
                masterGroupId,
                hierarchyGroupId,
                settings,
                parentRecordIds,
                inheritanceLevel,
                context
            );
        }
        /// <summary>
        /// Получить объекты правил состава спецификации
        /// </summary>
        [AttachedTo(nameof(SelroLiaDOCsService.GetComplexHierarchyObjectsWithInstanceMode))]
        public virtual ResponseReader<DynamicDataSet> GetComplexHierarchyObjectsWithInstanceMode(int masterGroupId, int hierarchyGroupId, int parentInstanceId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel, ClientCallContext context = null)
        {
            // This has three leading int identifiers: masterGroupId, hierarchyGroupId and
            // parentInstanceId. Each is forwarded positionally, so their order is the only thing
            // telling them apart.
            return TaskSyncCall.Execute
(
                this.GetComplexHierarchyObjectsWithInstanceModeAsync,
                masterGroupId,
                hierarchyGroupId,
                parentInstanceId,
                settings,
                parentRecordIds,
                inheritanceLevel,
                context
            );
        }
        /// <summary>
        /// Получить количество объектов правил состава спецификации
        /// </summary>
        [AttachedTo(nameof(SelroLiaDOCsService.GetComplexHierarchyObjectsWithInstanceModeCount))]
        public virtual int GetComplexHierarchyObjectsWithInstanceModeCount(int masterGroupId, int hierarchyGroupId, int parentInstanceId, ObjectLoadSettings settings, List<int> parentRecordIds, int inheritanceLevel, ClientCallContext context = null)
        {
            // The arguments mirror GetComplexHierarchyObjectsWithInstanceMode one for one. Change
            // both methods together.
            return TaskSyncCall.Execute
(
                this.GetComplexHierarchyObjectsWithInstanceModeCountAsync,
                masterGroupId,
                hierarchyGroupId,
                parentInstanceId,
                settings,
                parentRecordIds,
                inheritanceLevel,
                context
            );
        }
        /// <summary>
        /// Получить объекты информационной базы, ссылающиеся на заданный объект информационной базы
        /// </summary>
        /// <param name="masterGroupId">Идентификатор мастер-группы, в которой попадают объекты информационной базы, по ссылкам на заданный объект</param>
        /// <param name="hierarchy">Нужно ли получение иерархии</param>
        /// <param name="settings">Параметры загрузки</param>
        /// <param name="masterIds">Идентификаторы объектов, которые указываются ссылочными атрибутами</param>
        /// <param name="linkPath">Путь атрибутов между мастер-группой и группой объектов, которые указываются ссылочными атрибутами</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetLinkedObjects))]
        public virtual ResponseReader<DynamicDataSet> GetLinkedObjects(int masterGroupId, bool hierarchy, ObjectLoadSettings settings, IReadOnlyCollection<int> masterIds, List<int> linkPath, ClientCallContext context = null)
        {
            // masterIds is read-only and linkPath is a List. Both are forwarded as given, so
            // callers should not modify linkPath while the call is running. The hierarchy flag
            // selects whether a hierarchy is returned.
            return TaskSyncCall.Execute
(
                this.GetLinkedObjectsAsync,
                masterGroupId,
                hierarchy,
                settings,
                masterIds,
                linkPath,
                context
            );
        }
        /// <summary>
        /// Получить количество объектов информационной базы, ссылающиеся на заданный объект информационной базы
        /// </summary>
        /// <param name="masterGroupId">Идентификатор мастер-группы, в которой попадают объекты информационной базы, по ссылкам на заданный объект</param>
        /// <param name="hierarchy">Нужно ли получение иерархии</param>
        /// <param name="settings">Параметры загрузки</param>
        /// <param name="masterIds">Идентификаторы объектов, которые указываются ссылочными атрибутами</param>
        /// <param name="linkPath">Путь атрибутов между мастер-группой и группой объектов, которые указываются ссылочными атрибутами</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetLinkedObjectsCount))]
        public virtual int GetLinkedObjectsCount(int masterGroupId, bool hierarchy, ObjectLoadSettings settings, IReadOnlyCollection<int> masterIds, List<int> linkPath, ClientCallContext context = null)
        {
            // The arguments mirror GetLinkedObjects so that count and rows describe the same set.
            return TaskSyncCall.Execute
(
                this.GetLinkedObjectsCountAsync,
                masterGroupId,
                hierarchy,
                settings,
                masterIds,
                linkPath,
                context
            );
        }
        /// <summary>
        /// Получить объекты информационной базы из формы, имеющие указанный ссылочный атрибут, произвольным образом (в подчиненной таблице по типу Many to Many)
        /// </summary>
         /// <param name="groupId">Идентификатор мастер-группы логического объекта</param>
        /// <param name="linkId">Идентификатор ссылочного атрибута логического объекта</param>
        /// <param name="slaveGroupId">Идентификатор группы объектов, которые "указываются" ссылочными атрибутами</param>
        /// <param name="slaveId">Идентификатор объекта, который "указывается" ссылочными атрибутами</param>
        /// <param name="settings">Параметры загрузки</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetAnyReferenceLinkMasterObjects))]
        public virtual ResponseReader<DynamicDataSet> GetAnyReferenceLinkMasterObjects(int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings, ClientCallContext context = null)
        {
            // groupId, linkId, slaveGroupId and slaveId are four consecutive ints forwarded in
            // this order. A misordered call compiles and silently queries other records.
            return TaskSyncCall.Execute
(
                this.GetAnyReferenceLinkMasterObjectsAsync,
                groupId,
                linkId,
                slaveGroupId,
                slaveId,
                settings,
                context
            );
        }
        /// <summary>
        /// Получить количество объектов информационной базы из формы по ссылочному атрибуту с указанным любым ссылочным атрибутом, произвольным образом (в подчиненной таблице по типу Many to Many)
        /// </summary>
         /// <param name="groupId">Идентификатор мастер-группы логического объекта</param>
        /// <param name="linkId">Идентификатор ссылочного атрибута логического объекта</param>
        /// <param name="slaveGroupId">Идентификатор группы объектов, которые "указываются" ссылочными атрибутами</param>
        /// <param name="slaveId">Идентификатор объекта, который "указывается" ссылочными атрибутами</param>
        /// <param name="settings">Параметры загрузки</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetAnyReferenceLinkMasterObjectsCount))]
        public virtual int GetAnyReferenceLinkMasterObjectsCount(int groupId, int linkId, int slaveGroupId, int slaveId, ObjectLoadSettings settings, ClientCallContext context = null)
        {
            // The arguments mirror GetAnyReferenceLinkMasterObjects in the same order.
            return TaskSyncCall.Execute
(
                this.GetAnyReferenceLinkMasterObjectsCountAsync,
                groupId,
                linkId,
                slaveGroupId,
                slaveId,
                settings,
                context
            );
        }
        /// <summary>
        /// Получить объекты, ссылающиеся на заданный объект информационной базы с указанием связующей таблицы
        /// </summary>
        /// <param name="masterGroupId">Идентификатор группы объектов, которые указываются ссылочными объектами</param>
        /// <param name="linkGroupId">Идентификатор группы объектов ссылочного атрибута, который ссылается на группу подчиненных объектов</param>
        /// <param name="settings">Параметры загрузки</param>
        /// <param name="masterRecordId">Идентификатор объекта, который указывается ссылочными объектами</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetLinkReferenceData))]
        public virtual ReferenceDataObjectCollection GetLinkReferenceData(int masterGroupId, int linkGroupId, DataLoadSettings settings, int masterRecordId, ClientCallContext context = null)
        {
            // This takes DataLoadSettings, not ObjectLoadSettings like the neighbouring loaders.
            // masterRecordId comes after settings, unlike the other identifiers.
            return TaskSyncCall.Execute
(
                this.GetLinkReferenceDataAsync,
                masterGroupId,
                linkGroupId,
                settings,
                masterRecordId,
                context
            );
        }
        /// <summary>
        /// Получить информацию об объекте информационной базы.
        /// </summary>
        /// <param name="groupId">Id группы логического объекта</param>
        /// <param name="objectKey">Ключ объекта информационной базы</param>
        /// <param name="settings">Параметры загрузки</param>
        /// <param name="lockObject">Признак захвата объекта</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetReferenceDataObject))]
        public virtual ReferenceDataObject GetReferenceDataObject(int groupId, GuidKey objectKey, DataLoadSettings settings, Boolean lockObject, ClientCallContext context = null)
        {
            // When lockObject is true, the object is captured as part of the load, per the
            // parameter description. Callers asking only to read should pass false.
            return TaskSyncCall.Execute
(
                this.GetReferenceDataObjectAsync,
                groupId,
                objectKey,
                settings,
                lockObject,
                context
            );
        }
        /// <summary>
        /// Получить информацию о предметах информационной базы.
        /// </summary>
        /// <param name="groupId">Id группы логического объекта</param>
        /// <param name="objectKeys">Ключи объектов информационной базы</param>
        /// <param name="settings">Параметры загрузки</param>
        /// <param name="lockObject">Признак захвата объекта</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetReferenceDataObjects))]
        public virtual Dictionary<Int32, ReferenceDataObject> GetReferenceDataObjects(Int32 groupId, GuidKey[] objectKeys, DataLoadSettings settings, Boolean lockObject, ClientCallContext context = null)
        {
            // The result is keyed by Int32 while the input is GuidKey[], so entries cannot be
            // matched back to the input by array position. lockObject applies to every key in the
            // batch.
            return TaskSyncCall.Execute
(
                this.GetReferenceDataObjectsAsync,
                groupId,
                objectKeys,
                settings,
                lockObject,
                context
            );
        }
        /// <summary>
        /// Проверить существование объекта информационной базы в группе по его глобальному идентификатору.
        /// </summary>
        /// <param name="groupId">Идентификатор группы логического объекта</param>
        /// <param name="objectKey">Глобальный идентификатор объекта информационной базы</param>
        /// <returns>Признак существования объекта информационной базы</returns>
        [AttachedTo(nameof(SelroLiaDOCsService.CheckExistsReferenceDataObject))]
        public virtual Boolean CheckExistsReferenceDataObject(Int32 groupId, GuidKey objectKey, Boolean isPrototype, ClientCallContext context = null)
        {
            // isPrototype is forwarded alongside the key and changes what is checked. The same
            // GuidKey may give different answers for true and false.
            return TaskSyncCall.Execute
(
                this.CheckExistsReferenceDataObjectAsync,
                groupId,
                objectKey,
                isPrototype,
                context
            );
        }
        /// <summary>
        /// Получить значение параметра объекта информационной базы.
        /// </summary>
        /// <param name="groupId">Id группы логического объекта</param>
        /// <param name="objectId">Id объекта информационной базы</param>
        /// <param name="parameterId">Id параметра</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetObjectParameterValue))]
        public virtual DynamicData GetObjectParameterValue(int groupId, int objectId, int loadVersion, int parameterId, ClientCallContext context = null)
        {
            // loadVersion comes between objectId and parameterId, and all three are int. The order
            // must stay exactly as the Async method declares it.
            return TaskSyncCall.Execute
            (
                this.GetObjectParameterValueAsync,
                groupId,
                objectId,
                loadVersion,
                parameterId,
                context
            );
        }
        /// <summary>
        /// Получить значения параметров объекта информационной базы.
        /// </summary>
        /// <param name="groupId">Id группы логического объекта</param>
        /// <param name="objectId">Id объекта информационной базы</param>
        /// <param name="parameterIds">Id параметров</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetObjectParameterValues))]
        public virtual Dictionary<Int32, DynamicData> GetObjectParameterValues(Int32 groupId, Int32 objectId, Int32 loadVersion, Int32[] parameterIds, ClientCallContext context = null)
        {
            // The result is keyed by Int32 and is built by the server from parameterIds. Do not
            // assume it has one entry per requested id in request order.
            return TaskSyncCall.Execute
(
                this.GetObjectParameterValuesAsync,
                groupId,
                objectId,
                loadVersion,
                parameterIds,
                context
            );
        }
        /// <summary>
        /// Получить значение параметра иерархической связи. Актуально для Сложного состава
        /// </summary>
        /// <param name="groupId">Id группы логического объекта</param>
        /// <param name="hierarchyLinkId">Id иерархической связи</param>
        /// <param name="parameterId">Id параметра</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetHierarchyLinkParameterValue))]
        public virtual DynamicData GetHierarchyLinkParameterValue(int groupId, int hierarchyLinkId, int parameterId, ClientCallContext context = null)
        {
            // This reads a value from a hierarchy link, not from an object, so hierarchyLinkId
            // takes the place that objectId holds in GetObjectParameterValue. There is no version
            // argument.
            return TaskSyncCall.Execute
(
                this.GetHierarchyLinkParameterValueAsync,
                groupId,
                hierarchyLinkId,
                parameterId,
                context
            );
        }
        /// <summary>
        /// Получить значения параметра иерархической связи. Актуально для Сложного состава
        /// </summary>
        /// <param name="groupId">Id группы логического объекта</param>
        /// <param name="hierarchyLinkId">Id иерархической связи</param>
        /// <param name="parameterIds">Ids параметров</param>
        [AttachedTo(nameof(SelroLiaDOCsService.GetHierarchyLinkParameterValues))]
        public virtual Dictionary<int, DynamicData> GetHierarchyLinkParameterValues(int groupId, int hierarchyLinkId, int[] parameterIds, ClientCallContext context = null)
        {
            // This is the batch form of GetHierarchyLinkParameterValue. As with
            // GetObjectParameterValues, the result is a dictionary keyed by int.
            return TaskSyncCall.Execute
(
                this.GetHierarchyLinkParameterValuesAsync,
                groupId,
                hierarchyLinkId,
                parameterIds,
                context
            );
        }
        /// <summary>
        /// Проверка описан ли выбранный элемент одной из выбранных связей.
        /// </summary>
        /// <param name="referenceId">Id элемента</param>
        /// <param name="objectId">Id объекта информационной базы</param>
        /// <param name="loadDeleted">Загружать ли удаленные элементы</param>
        /// <param name="relations">Список связей, которые будем проверять</param>
        /// <returns>TRUE - выбранный элемент описан одной из выбранных связей</returns>
        [AttachedTo(nameof(SelroLiaDOCsService.ObjectHasLink))]
        public virtual Boolean ObjectHasLink(int referenceId, int objectId, Boolean loadDeleted, List<Int32> relations, ClientCallContext context = null)
        {
            // relations holds Int32 identifiers. The Guid form is ObjectHasLinkGuid, and the two
            // bind to different server operations. loadDeleted decides whether deleted elements
            // count.
            return TaskSyncCall.Execute
(
                this.ObjectHasLinkAsync,
                referenceId,
                objectId,
                loadDeleted,
                relations,
                context
            );
        }
        /// <summary>
        /// Проверка описан ли выбранный элемент одной из выбранных связей.
        /// </summary>
        /// <param name="referenceId">Id элемента</param>
        /// <param name="objectId">Id объекта информационной базы</param>
        /// <param name="loadDeleted">Загружать ли удаленные элементы</param>
        /// <param name="relations">Список связей, которые будем проверять</param>
        /// <returns>TRUE - выбранный элемент описан одной из выбранных связей</returns>
        [AttachedTo(nameof(SelroLiaDOCsService.ObjectHasLinkGuid))]
        public virtual Boolean ObjectHasLinkGuid(int referenceId, int objectId, Boolean loadDeleted, List<Guid> relations, ClientCallContext context = null)
        {
            // This is the same check as ObjectHasLink, but relations holds Guid values and the
            // call is bound to ObjectHasLinkGuid.
            return TaskSyncCall.Execute
(
                this.ObjectHasLinkGuidAsync,
                referenceId,
                objectId,
                loadDeleted,
                relations,
                context
            );
        }
        /// <summary>
        /// Получить признак, являются ли объекты информационной базы родительскими объектами
        /// </summary>
        [AttachedTo(nameof(SelroLiaDOCsService.GetObjectsHasChildren))]
        public virtual DynamicDataTable GetObjectsHasChildren(Int32 groupId, ObjectLoadSettings settings, List<Int32> objectIds, ClientCallContext context = null)
        {
            // The answer comes back as a DynamicDataTable rather than a bool per id, so callers
            // read the flags from its rows.
            return TaskSyncCall.Execute
(
                this.GetObjectsHasChildrenAsync,
                groupId,
                settings,
                objectIds,
                context
            );
        }
        /// <summary>
        /// This sends the whole ReferenceDataObject to the server for the unique-index check. The
        /// result type is UniqueIndexCheckError, and the server decides how an absent conflict is
        /// represented.
        /// </summary>
        [AttachedTo(nameof(SelroLiaDOCsService.CheckUnique))]
        public virtual UniqueIndexCheckError CheckUnique(ReferenceDataObject data, ClientCallContext context = null)
        {
            // The data object is forwarded as given, following the same pattern as the other
            // wrappers.
            return TaskSyncCall.Execute
(
                this.CheckUniqueAsync,
                data,
                context
            );
        }

    }
}
