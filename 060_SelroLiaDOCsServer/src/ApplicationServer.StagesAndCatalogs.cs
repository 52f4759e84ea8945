namespace SelroLia.DOCs.Server
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Catalogs;
    using SelroLia.DOCs.Data.Dialogs;
    using SelroLia.DOCs.Data.Mail;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Data.Stages;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.DatabaseObjects;
    using SelroLia.DOCs.DatabaseObjects.Gateways;
    using SelroLia.DOCs.Queries;
    using SelroLia.DOCs.Server.EventServer;
#if !WebClient
    using SelroLia.DOCs.Server.Mail;
#endif

    internal partial class ApplicationServer : IApplicationServer, ILoggingData, IDisposable, IMailServer, IMailFileServer
    {
#region Stages methods

        /// <summary> Метод, получающий данные о стадии </summary>
        /// <param name="key"> Ключ стадии </param>
        /// <returns> Информация о запрошенной стадии </returns>
        public Stage GetStage(GuidKey key)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetStage), key))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    SchemeStageGateway Gateway = new SchemeStageGateway(session.Database, SessionData);
                    return Gateway.GetStage(key);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.StageGet, exception);
            }
        }

        /// <summary> Метод, находящий данные о стадии по идентификатору стадии </summary>
        /// <param name="stage"> Идентификатор стадии</param>
        /// <returns> Информация о стадии </returns>
        public Stage FindStage(string stage)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(FindStage), stage))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    SchemeStageGateway Gateway = new SchemeStageGateway(session.Database, SessionData);
                    return Gateway.FindStage(stage);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.StageFind, exception);
            }
        }

        /// <summary> Метод, сохраняющий данные о схеме </summary>
        /// <param name="scheme"> Информация о схеме </param>
        /// <returns> Ключ, идентифицирующий схему </returns>
        public GuidKey SaveScheme(Scheme scheme)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SaveScheme), scheme))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    SchemeStageGateway Gateway = new SchemeStageGateway(session.Database, SessionData);
                    return Gateway.SaveScheme(scheme, null);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.SchemeSave, exception);
            }
        }

        /// <summary> Метод, удаляющий схему из системы </summary>
        /// <param name="schemeId"> Идентификатор удаляемой схемы </param>
        /// <returns> Признак успеха </returns>
        public bool DeleteScheme(int schemeId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(DeleteScheme), schemeId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    SchemeStageGateway Gateway = new SchemeStageGateway(session.Database, SessionData);
                    return Gateway.DeleteScheme(schemeId);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.SchemeDelete, exception);
            }
        }

        /// <summary> Метод, сохраняющий данные о стадии </summary>
        /// <param name="stage"> Информация о стадии </param>
        /// <returns> Ключ, идентифицирующий стадию </returns>
        public GuidKey SaveStage(Stage stage)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SaveStage), stage))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    SchemeStageGateway Gateway = new SchemeStageGateway(session.Database, SessionData);
                    GuidKey key = Gateway.SaveStage(stage, out bool isInsert);

                    if (key != null)
                        EventServerConnection.OnStageChanged(key.Id, isInsert ? ChangeType.Insert : ChangeType.Update);
                    return key;
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.StageSave, exception);
            }
        }

        /// <summary> Метод, удаляющий стадию из системы </summary>
        /// <param name="stageId"> Идентификатор удаляемой стадии </param>
        /// <returns> Признак успеха </returns>
        public bool DeleteStage(int stageId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(DeleteStage), stageId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    SchemeStageGateway Gateway = new SchemeStageGateway(session.Database, SessionData);
                    if (Gateway.DeleteStage(stageId))
                    {
                        EventServerConnection.OnStageChanged(stageId, ChangeType.Delete);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.StageDelete, exception);
            }
        }

        /// <summary>
        /// Метод, устанавливающий стадию для заданных объектов
        /// </summary>
        /// <param name="objects"> объекты, для которых устанавливается стадия </param>
        /// <param name="stageId"> идентификатор устанавливаемой стадии </param>
        /// <param name="checkTransitions"> необходимость проверки переходов между стадиями </param>
        /// <returns> список ошибочных объектов </returns>
        public List<ObjectKey> SetObjectsStage(List<GroupObjects<int>> objects, int stageId, TransitionCheckType checkTransitions)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof (SetObjectsStage), objects, stageId, checkTransitions))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    SchemeStageGateway Gateway = new SchemeStageGateway(session.Database, SessionData);
                    List<ObjectKey> failures = Gateway.SetObjectsStage(objects, stageId, checkTransitions, true /*Уведомление работы и прочие оповещения*/);
                    return failures;
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.StageObjectsSet, exception);
            }
        }

        /// <summary> Метод, вычитывающий настройки класса для группы </summary>
        /// <param name="classId"> Идентификатор класса </param>
        /// <param name="groupId"> Идентификатор группы </param>
        /// <remarks> Если параметр groupId равен 0, то настроки берутся для классификатора в целом </remarks>
        public ClassGroupSettings GetClassGroupSettings(int classId, int groupId, Guid settignsId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetClassGroupSettings), classId, groupId, settignsId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    ClassesGateway Gateway = new ClassesGateway(session.Database, SessionData);
                    return Gateway.GetClassGroupSettings(classId, groupId, settignsId);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.ClassGroupSettingsGet, exception);
            }
        }

        /// <summary> Метод, устанавливающий настройки класса для группы </summary>
        /// <param name="settings"> Информация о настроках класса для группы </param>
        /// <returns> Признак успешного выполнения метода </returns>
        public bool SetClassGroupSettings(ClassGroupSettings settings)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SetClassGroupSettings), settings))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    ClassesGateway Gateway = new ClassesGateway(session.Database, SessionData);
                    return Gateway.SetClassGroupSettings(settings);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.ClassGroupSettingsSet, exception);
            }
        }
#endregion

#region Catalog methods

        /// <summary> Метод, получающий описания каталогов </summary>
        /// <param name="referenceId"> Идентификатор справочника (0 - вычитать для всех) </param>
        /// <returns> Массив описаний каталогов </returns>
        public List<Catalog> GetReferenceCatalogs(int referenceId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetReferenceCatalogs), referenceId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    CatalogsGateway gateway = new CatalogsGateway(session.Database, SessionData);
                    return gateway.GetReferenceCatalogs(referenceId, false).Values.ToList();
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.CatalogsGet, exception);
            }
        }

        /// <summary> Метод, получающий описания папок заданного каталога </summary>
        /// <param name="catalogId"> Идентификатор каталога </param>
        /// <returns> Массив описаний папок каталога </returns>
        public List<CatalogFolder> GetCatalogFolders(int catalogId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetCatalogFolders), catalogId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    CatalogsGateway gateway = new CatalogsGateway(session.Database, SessionData);
                    return gateway.GetCatalogFolders(catalogId, false);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.CatalogFoldersGet, exception);
            }
        }

        /// <summary> Метод, сохраняющий описание каталога </summary>
        /// <param name="referenceId"> Идентификатор справочника </param>
        /// <param name="catalog"> Описание каталога </param>
        /// <returns> Ключ, идентифицирующий каталог </returns>
        public GuidKey SaveCatalog(int referenceId, Catalog catalog)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SaveCatalog), referenceId, catalog))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    CatalogsGateway gateway = new CatalogsGateway(session.Database, SessionData);
                    return gateway.SaveCatalog(referenceId, catalog, null);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.CatalogsSave, exception);
            }
        }

        /// <summary>
        /// Удаление каталога
        /// </summary>
        /// <param name="catalogId">
        ///  Идентификатор каталога
        /// </param>
        /// <returns>
        /// Признак успешного удаления
        /// </returns>
        public bool DeleteCatalog(int catalogId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(DeleteCatalog), catalogId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    CatalogsGateway gateway = new CatalogsGateway(session.Database, SessionData);
                    return gateway.DeleteCatalog(catalogId);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.CatalogsDelete, exception);
            }
        }

        /// <summary> Метод, сохраняющий описание папки каталога в системе </summary>
        /// <param name="catalogId"> Идентификатор каталога </param>
        /// <param name="folder"> Описание папки каталога </param>
        /// <returns> Ключ, идентифицирующий папку </returns>
        public GuidKey SaveCatalogFolder(int catalogId, CatalogFolder folder)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SaveCatalogFolder), catalogId, folder))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    CatalogsGateway gateway = new CatalogsGateway(session.Database, SessionData);
                    return gateway.SaveFolder(catalogId, folder, null);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.CatalogFolderSave, exception);
            }
        }

        /// <summary>
        /// Метод, удаляющий папку каталогов
        /// </summary>
        /// <param name="folderId"> Идентификатор удаляемой папки </param>
        /// <returns> Признак успеха </returns>
        public bool DeleteCatalogFolder(int folderId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(DeleteCatalogFolder), folderId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    CatalogsGateway gateway = new CatalogsGateway(session.Database, SessionData);
                    return gateway.DeleteFolder(folderId);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.CatalogFolderDelete, exception);
            }
        }

        /// <summary>
        /// Изменение объектов в папке каталога
        /// Имеющиеся в addObjects, но не имеющиеся в папке объекты добавляются в папку
        /// Имеющиеся в папке и имеющиеся в deleteObjects объекты удаляются из папки
        /// Объекты можно добавлять как в папку, так и в подчиненные прямо объекты (объекты нельзя перемещать из папки в подчиненные объекты)
        /// </summary>
        /// <param name="folderId"> Идентификатор папки </param>
        /// <param name="addObjects"> Добавить объекты </param>
        /// <param name="deleteObjects"> Удалить объекты </param>
        public void ChangeCatalogFolderObjects(int folderId, List<int> addObjects, List<int> deleteObjects)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(ChangeCatalogFolderObjects), folderId, addObjects, deleteObjects))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    CatalogsGateway gateway = new CatalogsGateway(session.Database, SessionData);
                    gateway.ChangeFolderObjects(folderId, addObjects, deleteObjects);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.CatalogFolderSetObjects, exception);
            }
        }

        /// <summary>
        /// Метод, устанавливающий контекст связи
        /// </summary>
        /// <param name="linkId"> Идентификатор связи </param>
        /// <param name="masterId"> Идентификатор главного объекта </param>
        /// <param name="slaveId"> Идентификатор подчиненного объекта </param>
        /// <param name="context"> Данные контекста </param>
        /// <returns> Признак успеха </returns>
        public bool SetLinkContext(int linkId, int masterId, int slaveId, byte[] context)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SetLinkContext), linkId, masterId, slaveId, context))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    ReferenceGateway gateway = new ReferenceGateway(session.Database, linkId, SessionData);
                    return gateway.SetLinkContext(linkId, masterId, slaveId, context);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.LinkContextSet, exception);
            }
        }
#endregion

    #region Filters methods

        /// <summary>
        /// Метод, Возвращающий список фильтров в папках запросов по-умолчанию, правах объектов и прав папок запросов на текущем клиенте
        /// </summary>
        /// <returns>
        /// Список фильтров поиска по хранилищу
        /// </returns>
        public List<FilterFolder> GetFilterFolders(string defaultPrivateFolderName)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetFilterFolders), defaultPrivateFolderName))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    FiltersGateway Gateway = new FiltersGateway(session.Database, SessionData);
                    return Gateway.GetFolders(defaultPrivateFolderName);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.FilterFoldersGet, exception);
            }
        }

        /// <summary>
        /// Метод, сохраняющий папку запросов
        /// </summary>
        /// <param name="folder">
        /// Папка запросов
        /// </param>
        /// <returns>
        /// Ключ, идентифицирующий папку
        /// </returns>
        public GuidKey SaveFilterFolder(FilterFolder folder)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SaveFilterFolder), folder))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    FiltersGateway Gateway = new FiltersGateway(session.Database, SessionData);
                    return Gateway.SaveFolder(folder);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.FilterFolderSave, exception);
            }
        }

        /// <summary>
        /// Метод, удаляющий папку запросов
        /// </summary>
        /// <param name="folderId">
        /// Идентификатор папки запросов
        /// </param>
        /// <returns>
        /// Удалось ли удалить
        /// </returns>
        public bool DeleteFilterFolder(int folderId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(DeleteFilterFolder), folderId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    FiltersGateway Gateway = new FiltersGateway(session.Database, SessionData);
                    return Gateway.DeleteFolder(folderId);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.FilterFolderDelete, exception);
            }
        }

        /// <summary>
        /// Метод, Возвращающий список фильтров поиска по хранилищу, сопоставленных ссылкам справок, с проверкой прав, объектов
        /// </summary>
        /// <param name="groupId">
        /// Идентификатор группы ссылок (0 - все)
        /// </param>
        /// <returns>
        /// Список фильтров поиска по хранилищу, сопоставленных ссылкам справок
        /// </returns>
        public List<Filter> GetReferenceFilters(int groupId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetReferenceFilters), groupId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    FiltersGateway Gateway = new FiltersGateway(session.Database, SessionData);
                    return Gateway.GetFilters(groupId);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.FiltersGet, exception);
            }
        }

        /// <summary>
        /// Метод, Возвращающий запросы, в папках поиска с проверкой прав, объектов
        /// </summary>
        /// <param name="filterFolderId">
        ///  Идентификатор папки запросов
        /// </param>
        /// <returns>
        /// Запросы
        /// </returns>
        public List<Filter> GetSearchQueries(int filterFolderId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetSearchQueries), filterFolderId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    FiltersGateway Gateway = new FiltersGateway(session.Database, SessionData);
                    return Gateway.GetFilters(new[] { filterFolderId });
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.SearchQueriesGet, exception);
            }
        }

        /// <summary>
        /// Метод, сохраняющий фильтр
        /// </summary>
        /// <param name="filter">
        /// Фильтр
        /// </param>
        /// <returns>
        /// Ключ, идентифицирующий фильтр
        /// </returns>
        public GuidKey SaveFilter(Filter filter)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SaveFilter), filter))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    FiltersGateway Gateway = new FiltersGateway(session.Database, SessionData);
                    return Gateway.SaveFilter(filter);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.FilterSave, exception);
            }
        }

        /// <summary>
        /// Метод, удаляющий фильтр
        /// </summary>
        /// <param name="filterId">
        /// Идентификатор фильтра
        /// </param>
        /// <returns>
        /// Удалось ли удалить
        /// </returns>
        public bool DeleteFilter(int filterId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(DeleteFilter), filterId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    FiltersGateway Gateway = new FiltersGateway(session.Database, SessionData);
                    return Gateway.DeleteFilter(filterId);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.FilterDelete, exception);
            }
        }
#endregion

#region Working pages

        /// <summary>
        /// Метод вычитывает рабочие страницы указанных типов
        /// </summary>
        /// <param name="pageTypes">
        /// Массив типов страниц
        /// </param>
        /// <returns>
        /// Список рабочих страниц
        /// </returns>
        public List<WorkingPage> GetWorkingPages(List<PageType> pageTypes)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetWorkingPages)))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    WorkingPagesGateway Gateway = new WorkingPagesGateway(session.Database, SessionData);
                    return Gateway.GetPages(pageTypes, true, false, null, true);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.WorkingPagesGet, exception);
            }
        }

        /// <summary>
        /// Метод вычитывает рабочую страницу по ключу
        /// </summary>
        /// <param name="pageKey">
        /// Ключ страницы
        /// </param>
        /// <returns>
        /// Описание рабочей страницы
        /// </returns>
        public WorkingPage GetWorkingPage(GuidKey pageKey)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetWorkingPage), pageKey))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    WorkingPagesGateway Gateway = new WorkingPagesGateway(session.Database, SessionData);
                    return Gateway.GetPage(pageKey);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.WorkingPageGet, exception);
            }
        }

        public byte[] GetWorkingPageData(int pageId)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(GetWorkingPageData), pageId))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    WorkingPagesGateway Gateway = new WorkingPagesGateway(session.Database, SessionData);
                    return Gateway.GetPageData(pageId);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.WorkingPageDataGet, exception);
            }
        }

        /// <summary>
        /// Метод сохраняет рабочую страницу
        /// </summary>
        /// <param name="page">
        /// Описание рабочей страницы
        /// </param>
        /// <returns>
        /// Ключ, идентифицирующий страницу
        /// </returns>
        public GuidKey SaveWorkingPage(WorkingPage page)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SaveWorkingPage), page))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    WorkingPagesGateway Gateway = new WorkingPagesGateway(session.Database, SessionData);
                    return Gateway.SavePage(page);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.WorkingPagesSave, exception);
            }
        }

        /// <summary>
        /// Метод удаляет рабочую страницу
        /// </summary>
        /// <param name="id">
        /// Идентификатор страницы
        /// </param>
        /// <returns>
        /// Признак успешного удаления
        /// </returns>
        public bool DeleteWorkingPage(int id)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(DeleteWorkingPage), id))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {                    
                    WorkingPagesGateway Gateway = new WorkingPagesGateway(session.Database, SessionData);
                    return Gateway.DeletePage(id);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.WorkingPageDelete, exception);
            }
        }

        /// <summary>
        /// Метод изменяет положение рабочей страницы на указанную величину
        /// </summary>
        /// <param name="pageId">
        /// Идентификатор страницы
        /// </param>
        /// <param name="orderChange">
        /// Величина изменения положения
        /// </param>
        /// <returns>
        /// Признак успешного перемещения
        /// </returns>
        public bool MoveWorkingPage(int pageId, int orderChange)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(MoveWorkingPage), pageId, orderChange))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    WorkingPagesGateway Gateway = new WorkingPagesGateway(session.Database, SessionData);
                    return Gateway.MovePage(pageId, orderChange);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.WorkingPageMove, exception);
            }
        }

        /// <summary>
        /// Экспорт рабочих страниц со всей зависимостью
        /// </summary>
        /// <param name="pageIds">
        /// Идентификаторы страниц
        /// </param>
        /// <returns>
        /// Данные для экспорта
        /// </returns>
        public byte[] ExportWorkingPages(List<int> pageIds)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(ExportWorkingPages), pageIds))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    WorkingPagesGateway gateway = new WorkingPagesGateway(session.Database, SessionData);
                    return gateway.Export(pageIds);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.WorkingPageExport, exception);
            }
        }

        /// <summary>
        /// Импорт рабочих страниц из специальный данных для импорта
        /// </summary>
        /// <param name="data">
        /// Данные для импорта
        /// </param>
        /// <returns>
        /// Импортированные рабочие страницы
        /// </returns>
        public List<WorkingPage> ImportWorkingPages(byte[] data)
        {
            try
            {
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(ImportWorkingPages), data))
                using (DatabaseSession databaseSession = new DatabaseSession(session.Database))
                {
                    WorkingPagesGateway gateway = new WorkingPagesGateway(session.Database, SessionData);
                    return gateway.Import(data);
                }
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.WorkingPageImport, exception);
            }
        }
#endregion

#region Объекты

        /// <summary>
        /// Сохранение объектов
        /// </summary>
        /// <param name="saveInfo">
        /// Сохраняемые объекты
        /// </param>
        /// <returns>
        /// Сохранённые объекты
        /// </returns>
        public ObjectSaveResult SaveObjects(ObjectSaveInfo saveInfo)
        {
            try
            {
                ObjectSaveResult result = new ObjectSaveResult();
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData.ClientViewId, nameof(SaveObjects), saveInfo))
                using (var databaseSession = new DatabaseSession(session.Database, "SaveObjects", false))
                {
                    foreach (ReferenceDataObject dataObject in saveInfo.Objects)
                    {
                        ReferenceGateway gateway = new ReferenceGateway(session.Database, dataObject.GroupId, SessionData);
                        if (dataObject.Key.Id > 0)
                        {
                            gateway.UpdateRecord(dataObject, null, true, null);
                        }
                        else
                        {
                            gateway.AddRecord(dataObject, null, null);
                        }
                        dataObject.ClearParameters();
                        result.Objects.Add(dataObject);
                    }
                    databaseSession.Commit();
                }
                return result;
            }
            catch (FaultException fault)
            {
                Fault.LogError(fault);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(InernalError.ObjectsSave, exception);
            }
        }
        #endregion
    }
}
