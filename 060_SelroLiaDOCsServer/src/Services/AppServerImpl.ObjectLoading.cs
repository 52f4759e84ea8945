/*
 * Serves client RPC calls for one client session: filter folders and saved filters, download and
 * import log queries, license keys and quotas, and loading of reference objects with their
 * versions, hierarchies and links. Every method opens a DatabaseClientMethodSession from
 * SessionData and the call context, and the filter and log methods also open a DatabaseSession
 * over its database. The work is then handed to a gateway, a reader or LicenseManager.
 * Non-streaming methods compute their result synchronously inside those using blocks and wrap the
 * finished value in a ValueTask, so the sessions are disposed before the caller sees it. Streaming
 * methods await AppManager sends of a reader into the ResponseWriter inside the same blocks, so
 * reader and sessions stay open until the last data set is written. Each count method builds the
 * same reader as its loading counterpart, with settings.CloneForCounting() or, for
 * GetObjectsCount, CountOnlyMode, and counts through ReadCount().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging.DownloadsLog;
using SelroLia.DOCs.Data.Logging.Import;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Licenses;
using SelroLia.DOCs.Server.Services.App;

namespace SelroLia.DOCs.Server.Services
{
    /// <summary> Обеспечивает выполнение запросов клиентов на сервере. </summary>
    /// <remarks>
    /// Экземпляр <see cref="AppServerImpl"/> создается для каждого нового сеанса клиента. <br/>
    /// Следует помнить, что набор открытых методов этого класса определяет интерфейс протокола, следовательно, нельзя
    /// изменять сигнатуру методов и добавлять новые без крайней необходимости. <br/>
    /// Для сохранения гибкости, при разработке принималось условие, чтобы все аргументы и результирующие значения
    /// были типа <see cref="byte"/>[] либо <see cref="object"/>. Для обеспечения системы типизации, предлагается
    /// помещать внутрь массива байтов сериализованный объект определенного типа.
    /// </remarks>
    internal sealed partial class AppServerImpl : SelroLia.DOCs.Data.Services.AppServer, IDisposable
    {
        #region public method GetDownloadsEventDetails

        /// <summary>
        /// Only administrators may read download log details, and the access check runs before any
        /// session is opened. The reader gets the event ids exactly as passed, and its array is
        /// returned already computed. Reading therefore finishes while the method session, the
        /// database session and the reader are all still open, and they are disposed in reverse
        /// order of creation right after.
        /// </summary>
        public override ValueTask<DownloadsLogEventDetails[]> GetDownloadsEventDetails(long[] eventIds, ServerCallContext context)
        {
            LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (var dbSession = new DatabaseSession(session.Database))
            using (var filesDownloadLogReader = new FilesDownloadLogReader(session.Database, SessionData))
            {
                return new ValueTask<DownloadsLogEventDetails[]>(filesDownloadLogReader.GetDownloadsEventDetail(eventIds));
            }
        }

        #endregion

        #region public method GetDownloadsEventFilterParameters

        /// <summary>
        /// Administrator access is required, as for the details call, and the same
        /// FilesDownloadLogReader type, here named gateway, supplies the values a client needs to
        /// build a download log filter.
        /// </summary>
        public override ValueTask<DownloadsLogFilterParameters> GetDownloadsEventFilterParameters(ServerCallContext context)
        {
            LogAccessValidator.ValidateAdministratorAccess(SessionData.Access.IsAdministrator);

            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (var dbSession = new DatabaseSession(session.Database))
            using (var gateway = new FilesDownloadLogReader(session.Database, SessionData))
            {
                return new ValueTask<DownloadsLogFilterParameters>(gateway.GetDownloadsEventFilterParameters());
            }
        }

        #endregion

        #region public method GetFilterFolders

        /// <summary> Возвращает плоский список папок фильтров с определенным id папки по умолчанию. </summary>
        /// <param name="defaultPrivateFolderName"> Имя для папки по умолчанию. </param>
        /// <param name="context"> Контекст вызова. </param>
        public override ValueTask<List<FilterFolder>> GetFilterFolders(string defaultPrivateFolderName, ServerCallContext context)
        {
            // FiltersGateway receives SessionData together with the database, so what it returns
            // depends on the calling session; defaultPrivateFolderName is passed to it unchanged
            // for naming the default folder.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (var dbSession = new DatabaseSession(session.Database))
            {
                FiltersGateway gateway = new FiltersGateway(session.Database, SessionData);
                return new ValueTask<List<FilterFolder>>(gateway.GetFolders(defaultPrivateFolderName));
            }
        }

        #endregion

        #region public method SaveFilterFolder

        /// <summary> Добавляет папку фильтра с учетом AccessControl. </summary>
        public override ValueTask<GuidKey> SaveFilterFolder(FilterFolder folder, ServerCallContext context)
        {
            // The folder is saved through a gateway built per call with the session data, and the
            // key the gateway produces is returned to the client as a GuidKey.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (var dbSession = new DatabaseSession(session.Database))
            {
                FiltersGateway gateway = new FiltersGateway(session.Database, SessionData);
                return new ValueTask<GuidKey>(gateway.SaveFolder(folder));
            }
        }

        #endregion

        #region public method DeleteFilterFolder

        /// <summary> Удаляет папку фильтра с учетом AccessControl. </summary>
        public override ValueTask<bool> DeleteFilterFolder(Int32 folderId, ServerCallContext context)
        {
            // The bool produced by the gateway's DeleteFolder for the given folder id is returned
            // to the client unchanged.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (var dbSession = new DatabaseSession(session.Database))
            {
                FiltersGateway gateway = new FiltersGateway(session.Database, SessionData);
                return new ValueTask<bool>(gateway.DeleteFolder(folderId));
            }
        }

        #endregion

        #region public method GetReferenceFilters

        /// <summary> Возвращает все фильтры для одного справочника. </summary>
        /// <param name="groupId"> Id справочника, к которому отностятся возвращаемые фильтры. </param>
        /// <param name="context"> Контекст вызова. </param>
        public override ValueTask<List<Filter>> GetReferenceFilters(int groupId, ServerCallContext context)
        {
            // Filters of one reference are selected by groupId through the int-taking overload of
            // the gateway's GetFilters.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (var dbSession = new DatabaseSession(session.Database))
            {
                FiltersGateway gateway = new FiltersGateway(session.Database, SessionData);
                return new ValueTask<List<Filter>>(gateway.GetFilters(groupId));
            }
        }

        /// <summary> Возвращает все фильтры для папки фильтров. </summary>
        /// <param name="filterFolderId"> Id папки фильтров. </param>
        /// <param name="context"> Контекст вызова. </param>
        public override ValueTask<List<Filter>> GetSearchQueries(int filterFolderId, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (var dbSession = new DatabaseSession(session.Database))
            {
                FiltersGateway gateway = new FiltersGateway(session.Database, SessionData);
                // The cast to IEnumerable<int> makes the call bind to the GetFilters overload that
                // takes a sequence of folder ids, not the int overload used by
                // GetReferenceFilters; the one-element array means that overload sees exactly one
                // folder id.
                return new ValueTask<List<Filter>>(gateway.GetFilters((IEnumerable<int>)new[] { filterFolderId }));
            }
        }

        #endregion

        #region public method SaveFilter

        /// <summary> Сохраняет фильтр с учетом AccessControl. </summary>
        /// <param name="filter"> Сохраняемый фильтр. </param>
        /// <param name="context"> Контекст вызова. </param>
        public override ValueTask<GuidKey> SaveFilter(Filter filter, ServerCallContext context)
        {
            // The GuidKey returned comes from the gateway's SaveFilter, built per call the same
            // way as for folders, so the session data takes part in the save.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (var dbSession = new DatabaseSession(session.Database))
            {
                FiltersGateway gateway = new FiltersGateway(session.Database, SessionData);
                return new ValueTask<GuidKey>(gateway.SaveFilter(filter));
            }
        }

        #endregion

        #region public method DeleteFilter

        /// <summary> Удаляет фильтр. </summary>
        /// <param name="filterId"> Id удаляемого фильтра. </param>
        /// <param name="context"> Контекст вызова. </param>
        public override ValueTask<bool> DeleteFilter(Int32 filterId, ServerCallContext context)
        {
            // The filter is deleted by filterId, and the gateway's bool result is passed back as
            // is.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (var dbSession = new DatabaseSession(session.Database))
            {
                FiltersGateway gateway = new FiltersGateway(session.Database, SessionData);
                return new ValueTask<bool>(gateway.DeleteFilter(filterId));
            }
        }

        #endregion

        #region public method GetImportDataEventFilterParameters

        /// <summary>
        /// The ImportDataLogGateway is created after both sessions and disposed before them; it
        /// supplies the filter parameters for the import log.
        /// </summary>
        public override ValueTask<ImportDataLogFilterParameters> GetImportDataEventFilterParameters(ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (var dbSession = new DatabaseSession(session.Database))
            using (var gateway = new ImportDataLogGateway(session.Database, SessionData))
            {
                return new ValueTask<ImportDataLogFilterParameters>(gateway.GetLoggedEventFilterParameters());
            }
        }

        #endregion

        #region public method GetAvailableProductLicenses

        /// <summary> Запрашивает перечень доступных лицензий. </summary>
        public override ValueTask<List<AvailableProductLicense>> GetAvailableProductLicenses(ServerCallContext context)
        {
            // License queries open only the method session, with no DatabaseSession, and read from
            // LicenseManager without passing it the database; the session is held just for the
            // duration of the call.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
                return new ValueTask<List<AvailableProductLicense>>(LicenseManager.GetAvailableProductLicenses());
        }

        #endregion

        #region public method GetLicenseKeyInfo

        /// <summary> Запрашивает информацию об используемом ключе SelroLia DOCs. </summary>
        public override ValueTask<LicenseKeyInfo> GetLicenseKeyInfo(ServerCallContext context)
        {
            // LicenseManager's description of the key in use is computed and wrapped while the
            // method session is open.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
                return new ValueTask<LicenseKeyInfo>(LicenseManager.GetLicenseKeyInfo());
        }

        #endregion

        #region public method GetLicenseQuotas

        /// <summary> Запрашивает список квот на использование лицензий SelroLia DOCs для пользователей. </summary>
        public override ValueTask<IReadOnlyCollection<LicenseQuota>> GetLicenseQuotas(ServerCallContext context)
        {
            // The quota collection is returned as LicenseManager provides it, typed as read-only
            // for the caller.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
                return new ValueTask<IReadOnlyCollection<LicenseQuota>>(LicenseManager.GetQuotas());
        }

        #endregion

        #region public method UpdateQuota

        /// <summary> Обновляет количество лицензий, выделенных указанному пользователю. Возвращает обновленную
        /// запись. </summary>
        /// <param name="userId"> Id пользователя. </param>
        /// <param name="licenseId"> Id лицензии. </param>
        /// <param name="count"> Количество лицензий. </param>
        /// <param name="context"> Контекст вызова. </param>
        public override ValueTask<LicenseQuota> UpdateQuota(int userId, LicenseId licenseId, int count, ServerCallContext context)
        {
            // Unlike the read-only license calls, the update hands LicenseManager the session's
            // database and SessionData, so the change goes through this client's method session;
            // the record returned is the quota after the update.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
                return new ValueTask<LicenseQuota>(LicenseManager.UpdateQuota(userId, licenseId, count, session.Database, SessionData));
        }

        #endregion

        #region public method DeleteQuota

        /// <summary> Удаляет запись из списка квот. </summary>
        /// <param name="userId"> Id пользователя. </param>
        /// <param name="licenseId"> Id лицензии. </param>
        /// <param name="context"> Контекст вызова. </param>
        public override ValueTask DeleteQuota(int userId, LicenseId licenseId, ServerCallContext context)
        {
            // As with UpdateQuota, the database and session data are passed to LicenseManager, and
            // the deletion completes before the method session is disposed.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
                LicenseManager.DeleteQuota(userId, licenseId, session.Database, SessionData);

            // A default ValueTask is already completed, so the client sees the call as finished as
            // soon as the synchronous deletion above has returned.
            return default;
        }

        #endregion

        #region public method ReloadLicenseKey

        /// <summary> Перезагружает ключ лицензии в SelroLia DOCs Server. </summary>
        public override ValueTask<ReloadLicenseKeyResult> ReloadLicenseKey(ServerCallContext context)
        {
            // Only SessionData goes to LicenseManager here, without the database; the returned
            // object reports the outcome of the reload.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
                return new ValueTask<ReloadLicenseKeyResult>(LicenseManager.ReloadLicenseKey(SessionData));
        }

        #endregion

        #region public method GetObjects

        /// <summary> Выполняет загрузку списка объектов справочника. </summary>
        public override async ValueTask GetObjects(int masterGroupId, ObjectLoadSettings settings, ResponseWriter<DynamicDataSet> response, ServerCallContext context)
        {
            // Profiler request data with the reference id and settings is attached to the method
            // session before the reader is created.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                session.SetProfilerRequestData(new MethodParameters
                {
                    ReferenceId = masterGroupId,
                    Settings = settings,
                });
                // ReadersFactory chooses the reader from masterGroupId and settings and gets a
                // context made from the session and SessionData. The send is awaited inside both
                // using blocks, so the reader is disposed only after every data set has been
                // written to response.
                using (ReferenceObjectReader reader = ReadersFactory.CreateReader(masterGroupId, settings, session.CreateContext(SessionData)))
                {
                    await AppManager.Send(reader, response).ConfigureAwait(false);
                }
            }
        }

        #endregion

        #region public method GetObjectsCount

        /// <summary> Выполняет загрузку количества объектов справочника. </summary>
        public override ValueTask<Int32> GetObjectsCount(int masterGroupId, ObjectLoadSettings settings, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                session.SetProfilerRequestData(new MethodParameters
                {
                    ReferenceId = masterGroupId,
                    Settings = settings,
                });
                using (ReferenceObjectReader reader = ReadersFactory.CreateReader(masterGroupId, settings, session.CreateContext(SessionData)))
                {
                    // Counting is switched on the reader itself through CountOnlyMode, set before
                    // ReadCount, while settings are passed unchanged rather than through
                    // CloneForCounting as in the other count methods.
                    reader.CountOnlyMode = true;

                    return new ValueTask<Int32>(reader.ReadCount());
                }
            }
        }

        #endregion

        #region public method GetObjectsAdditionalParameters

        /// <summary> Выполняет загрузку дополнительных параметров объектов справочника. </summary>
        public override async ValueTask GetObjectsAdditionalParameters(int masterGroupId, DynamicDataTable objectTable, ObjectLoadSettings settings, ResponseWriter<DynamicDataSet> response, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                // The profiler record also lists the requested parameter ids with zeros dropped:
                // settings.Parameters with ids 5, 0 and 7 gives the array [5, 7].
                session.SetProfilerRequestData(new MethodParameters
                {
                    ReferenceId = masterGroupId,
                    Settings = settings,
                    Parameters = settings.Parameters
                        .Where(x => x.ParameterId != 0)
                        .Select(x => x.ParameterId)
                        .ToArray(),
                });
                // BuildSegmentedReaders turns the given object table into a list of readers, all
                // sharing the single context created here from the session.
                IReadOnlyList<ObjectsAdditionalParametersReader> readers = ObjectsAdditionalParametersReader.BuildSegmentedReaders(masterGroupId, objectTable, settings, session.CreateContext(SessionData));

                // Readers are sent strictly one after another in list order, each awaited before
                // the next, so the client receives the segments in that order, and an empty list
                // writes nothing. The using declaration disposes each reader at the end of its own
                // iteration, right after its send.
                for (Int32 i = 0; i < readers.Count; ++i)
                {
                    using ObjectsAdditionalParametersReader reader = readers[i];
                    await AppManager.Send(reader, response).ConfigureAwait(false);
                }
            }
        }

        #endregion

        #region public method GetObjectVersions

        /// <summary>
        /// The versions of one object are streamed. The requested version number is the last
        /// constructor argument of VersionsReader, and no profiler data is attached in this method.
        /// </summary>
        public override async ValueTask GetObjectVersions(int masterGroupId, int objectId, int version, ObjectLoadSettings settings, ResponseWriter<DynamicDataSet> response, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (VersionsReader reader = new VersionsReader(masterGroupId, objectId, settings, session.CreateContext(SessionData), version))
            {
                await AppManager.Send(reader, response).ConfigureAwait(false);
            }
        }

        #endregion

        #region public method GetObjectVersionsCount

        /// <summary>
        /// The count builds the same VersionsReader, but from settings.CloneForCounting() and with
        /// the constant -1 in the version position, since this call takes no version argument.
        /// </summary>
        public override ValueTask<Int32> GetObjectVersionsCount(int masterGroupId, int objectId, ObjectLoadSettings settings, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (VersionsReader reader = new VersionsReader(masterGroupId, objectId, settings.CloneForCounting(), session.CreateContext(SessionData), -1))
            {
                return new ValueTask<Int32>(reader.ReadCount());
            }
        }

        #endregion

        #region public method GetSimpleHierarchyObjects

        /// <summary>
        /// Получает данные иерархического справочника, для него не нужен hierarchyGroupId.
        /// Для него важны: masterGroupId, parentIds и inheritanceLevel.
        /// </summary>
        public override async ValueTask GetSimpleHierarchyObjects(
            int masterGroupId,
            ObjectLoadSettings settings,
            List<int> objectIds,
            int inheritanceLevel,
            ResponseWriter<DynamicDataSet> response,
            ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            {
                session.SetProfilerRequestData(new MethodParameters
                {
                    ReferenceId = masterGroupId,
                    Settings = settings,
                });
                // The reader is initialised with the inheritance level and the object ids before
                // it is sent. Its argument order is level first, ids second, unlike
                // ComplexHierarchyReader.
                using (SimpleHierarchyReader reader = new SimpleHierarchyReader(masterGroupId, settings, session.CreateContext(SessionData)))
                {
                    reader.Initialize(inheritanceLevel, objectIds);
                    await AppManager.Send(reader, response).ConfigureAwait(false);
                }
            }
        }

        #endregion

        #region public method GetSimpleHierarchyObjectsCount

        public override ValueTask<Int32> GetSimpleHierarchyObjectsCount(
            int masterGroupId,
            ObjectLoadSettings settings,
            List<int> objectIds,
            int inheritanceLevel,
            ServerCallContext context)
        {
            // Cloned counting settings are used, with the same Initialize arguments as the loading
            // call, so both calls start from the same level and ids; no profiler data is attached.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (SimpleHierarchyReader reader = new SimpleHierarchyReader(masterGroupId, settings.CloneForCounting(), session.CreateContext(SessionData)))
            {
                reader.Initialize(inheritanceLevel, objectIds);
                return new ValueTask<Int32>(reader.ReadCount());
            }
        }

        #endregion

        #region public method GetComplexHierarchyObjects

        /// <summary>
        /// Получает данные иерархического справочника, для него нужны hierarchyGroupId,
        /// для него важны: hierarchyGroupId, parentIds и inheritanceLevel.
        /// </summary>
        public override async ValueTask GetComplexHierarchyObjects(
            int masterGroupId,
            int hierarchyGroupId,
            ObjectLoadSettings settings,
            List<int> parentRecordIds,
            int inheritanceLevel,
            ResponseWriter<DynamicDataSet> response,
            ServerCallContext context)
        {
            // Here the reader is created before the profiler data is attached, the reverse of the
            // simple hierarchy method. Its Initialize takes hierarchyGroupId, the parent record
            // ids and the inheritance level, in that order, and runs before the send.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (ComplexHierarchyReader reader = new ComplexHierarchyReader(masterGroupId, settings, session.CreateContext(SessionData)))
            {
                session.SetProfilerRequestData(new MethodParameters
                {
                    ReferenceId = masterGroupId,
                    Settings = settings,
                });
                reader.Initialize(hierarchyGroupId, parentRecordIds, inheritanceLevel);
                await AppManager.Send(reader, response).ConfigureAwait(false);
            }
        }

        #endregion

        #region public method GetComplexHierarchyObjectsCount

        public override ValueTask<Int32> GetComplexHierarchyObjectsCount(
            int masterGroupId,
            int hierarchyGroupId,
            ObjectLoadSettings settings,
            List<int> parentRecordIds,
            int inheritanceLevel,
            ServerCallContext context)
        {
            // The count mirrors the loader with CloneForCounting settings and the same Initialize
            // arguments, and records no profiler data.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (ComplexHierarchyReader reader = new ComplexHierarchyReader(masterGroupId, settings.CloneForCounting(), session.CreateContext(SessionData)))
            {
                reader.Initialize(hierarchyGroupId, parentRecordIds, inheritanceLevel);
                return new ValueTask<Int32>(reader.ReadCount());
            }
        }

        #endregion

        #region public method GetComplexHierarchyObjectsWithInstanceMode

        /// <summary>
        /// Получает данные иерархического справочника в режиме разворачивания собственной иерархии.
        /// Для него нужны: hierarchyGroupId, parentInstanceId,
        /// Также рассчитываются: parentIds и inheritanceLevel.
        /// </summary>
        public override async ValueTask GetComplexHierarchyObjectsWithInstanceMode(
            int masterGroupId,
            int hierarchyGroupId,
            int parentInstanceId,
            ObjectLoadSettings settings,
            List<int> parentRecordIds,
            int inheritanceLevel,
            ResponseWriter<DynamicDataSet> response,
            ServerCallContext context)
        {
            // parentInstanceId goes only to the constructor of the instance-mode reader; the
            // remaining arguments go to Initialize as in the plain complex loader.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (ComplexHierarchyReaderWithInstanceMode reader = new ComplexHierarchyReaderWithInstanceMode(masterGroupId, parentInstanceId, settings, session.CreateContext(SessionData)))
            {
                // After the profiler data is set, the reader is initialised through a cast to
                // ComplexHierarchyReader, which makes the call resolve against that type's
                // three-argument Initialize signature, so a same-named member declared only on the
                // derived reader is not picked.
                session.SetProfilerRequestData(new MethodParameters
                {
                    ReferenceId = masterGroupId,
                    Settings = settings,
                });
                ((ComplexHierarchyReader)reader).Initialize(hierarchyGroupId, parentRecordIds, inheritanceLevel);
                await AppManager.Send(reader, response).ConfigureAwait(false);
            }
        }

        #endregion

        #region public method GetComplexHierarchyObjectsWithInstanceModeCount

        public override ValueTask<Int32> GetComplexHierarchyObjectsWithInstanceModeCount(
            int masterGroupId,
            int hierarchyGroupId,
            int parentInstanceId,
            ObjectLoadSettings settings,
            List<int> parentRecordIds,
            int inheritanceLevel,
            ServerCallContext context)
        {
            // The count uses the same construction and cast as the loader, with CloneForCounting
            // settings.
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (ComplexHierarchyReaderWithInstanceMode reader = new ComplexHierarchyReaderWithInstanceMode(masterGroupId, parentInstanceId, settings.CloneForCounting(), session.CreateContext(SessionData)))
            {
                ((ComplexHierarchyReader)reader).Initialize(hierarchyGroupId, parentRecordIds, inheritanceLevel);
                return new ValueTask<Int32>(reader.ReadCount());
            }
        }

        #endregion

        #region public method GetLinkedObjects

        /// <summary> Выполняет загрузку списка связанных объектов. </summary>
        public override async ValueTask GetLinkedObjects(int masterGroupId, bool hierarchy, ObjectLoadSettings settings, IReadOnlyCollection<int> masterIds, List<int> linkPath, ResponseWriter<DynamicDataSet> response, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (LinkReader reader = new LinkReader(masterGroupId, linkPath, masterIds, settings, session.CreateContext(SessionData)))
            {
                // The first link path element, with its sign removed by Math.Abs, is looked up as
                // a parameter group; an empty linkPath throws at this index before anything is
                // written.
                var group = reader.GroupsGateway.GetParameterGroup(Math.Abs(linkPath[0]), false, false, true);
                // The profiler group ids are the end of the link that is not masterGroupId,
                // followed by the group key id. With masterGroupId 10 and a group from master 10
                // to slave 20 with key 3, the array is [20, 3]; if the group's master is 30 and
                // its slave 10, it is [30, 3].
                session.SetProfilerRequestData(new MethodParameters
                {
                    ReferenceId = masterGroupId,
                    ParameterGroupIds = new[]
                    {
                        group.MasterGroupId == masterGroupId
                            ? group.SlaveGroupId
                            : group.MasterGroupId,
                        group.Key.Id
                    },
                    Settings = settings,
                });
                // GetLinks runs first. The pattern { RowCount: 0 } matches only a non-null table
                // with no rows, which ends the call with nothing written, while a null result
                // continues to the sends below.
                DynamicDataTable resultData = reader.GetLinks();
                if (resultData is { RowCount: 0 })
                    return;

                // Flat link data is sent only when hierarchy is false and UseSuperHierarchy is not
                // set, after a Reset of the reader that GetLinks has just used. If
                // SendWithCheckData returns false, nothing more is written.
                if (!hierarchy && !settings.Flags.HasFlag(AdditionalFlags.UseSuperHierarchy))
                {
                    reader.Reset();
                    if (!await AppManager.SendWithCheckData(reader, response).ConfigureAwait(false))
                        return;
                }

                // Hierarchy links are sent when either hierarchy or settings.LoadHierarchy is
                // true, so both sends can happen. With hierarchy false, the flag unset and
                // LoadHierarchy true, flat data comes first and hierarchy data second, while
                // hierarchy true gives hierarchy data only. The hierarchy reader is created after
                // another Reset and disposed right after its send.
                if (hierarchy || settings.LoadHierarchy)
                {
                    reader.Reset();
                    using (var hierarchyLinksReader = reader.CreateHierarchyLinkReader())
                    {
                        if (!await AppManager.SendWithCheckData(hierarchyLinksReader, response).ConfigureAwait(false))
                            return;
                    }
                }

                // A null GetLinks result has no link table to add, so the call ends after the
                // sends above.
                if (resultData == null)
                    return;

                // Otherwise the table from GetLinks is written last, wrapped in a data set under
                // the link data table name, after any reader data.
                var data = new DynamicDataSet(SystemDataSetTables.LinkDataTable, new List<DynamicDataTable> { resultData });
                await response.WriteAsync(data).ConfigureAwait(false);
            }
        }

        #endregion

        #region public method GetLinkedObjectsCount

        /// <summary> Выполняет загрузку количества связанных объектов. </summary>
        public override ValueTask<Int32> GetLinkedObjectsCount(int masterGroupId, bool hierarchy, ObjectLoadSettings settings, IReadOnlyCollection<int> masterIds, List<int> linkPath, ServerCallContext context)
        {
            using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(SessionData, context))
            using (LinkReader reader = new LinkReader(masterGroupId, linkPath, masterIds, settings.CloneForCounting(), session.CreateContext(SessionData)))
            {
                // For non-hierarchical counts GetAnyLinksReferences is checked first. A non-null
                // empty collection returns 0 without calling ReadCount, a non-empty one resets the
                // reader and then counts, and null counts without a Reset.
                if (!hierarchy)
                {
                    IReadOnlyCollection<Int32> links = reader.GetAnyLinksReferences();
                    if (links is { Count: 0 })
                        return new ValueTask<Int32>(0);

                    if (links != null)
                        reader.Reset();
                }

                // Hierarchical counts, and every non-hierarchical case not answered above, are
                // taken from the reader's ReadCount with the cloned counting settings.
                return new ValueTask<Int32>(reader.ReadCount());
            }
        }

        #endregion
    }
}
