using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.MacroRunLog;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Resources;

using AppService = SelroLia.DOCs.Data.Services.AppServer;

namespace SelroLia.DOCs.Data.Services
{
    /// <exclude/>
    public abstract partial class AppClient : ServiceClient
    {

        #region GeneralMethods

        /// <summary>
        /// Возвращает возможные ошибки уникальных индексов объектов.
        /// Filter settings influence only on aliaces.
        /// </summary>
        [AttachedTo(nameof(AppService.CheckUniqueObjects))]
        public virtual List<UniqueIndexCheckError> CheckUniqueObjects(ReferenceDataObjectCollection dataObjects, ClientCallContext context = null)
        {
            // Every wrapper in this class follows the same pattern. It passes its async
            // counterpart and its own arguments to TaskSyncCall.Execute and blocks the calling
            // thread until the remote call finishes. Because each method is virtual, a derived
            // client can override the blocking form on its own, and that override does not reach
            // callers who use the async method directly.
            return TaskSyncCall.Execute(CheckUniqueObjectsAsync, dataObjects, context);
        }
        #endregion
        #region Links

        /// <summary>
        /// Возвращает объекты, находящиеся в заданном диапазоне от позиции 'from' до 'to'
        /// </summary>
        /// <param name="settings">Параметры возвращаемых данных</param>
        [AttachedTo(nameof(AppService.GetEntities))]
        public virtual ResponseReader<DynamicDataSet> GetEntities(EntityLoadSettings settings, ClientCallContext context = null)
        {
            // The result is a ResponseReader rather than a materialized set. The caller reads the
            // data set from it after the blocking call returns.
            return TaskSyncCall.Execute(GetEntitiesAsync, settings, context);
        }


        /// <summary>
        /// The count comes from a separate remote call with the same settings type as GetEntities.
        /// If the data changes between the two calls, the count and the loaded range can disagree.
        /// </summary>
        [AttachedTo(nameof(AppService.GetEntitiesCount))]
        public virtual int GetEntitiesCount(EntityLoadSettings settings, ClientCallContext context = null)
        {
            // Blocks until the server returns the number of entities that match the settings.
            return TaskSyncCall.Execute(GetEntitiesCountAsync, settings, context);
        }


        /// <summary>
        /// Loads entities linked to the given master objects. The hierarchy flag, the master ids
        /// and the path are passed through unchanged, in the same order as the async method's
        /// parameters.
        /// </summary>
        [AttachedTo(nameof(AppService.GetLinkEntities))]
        public virtual ResponseReader<DynamicDataSet> GetLinkEntities(bool hierarchy, EntityLoadSettings settings, IReadOnlyCollection<int> masterIds, List<int> path, ClientCallContext context = null)
        {
            // The argument order here must match the parameter order of GetLinkEntitiesAsync,
            // because the method group is bound by position.
            return TaskSyncCall.Execute(GetLinkEntitiesAsync, hierarchy, settings, masterIds, path, context);
        }
        #endregion

        #region Modifications

        /// <summary>
        /// Raises NotifyPlugin and hands back the handler's result. With no subscriber it returns a
        /// default ValueTask, which completes at once with a null result, so callers have to treat
        /// null as "no handler changed the data".
        /// </summary>
        protected ValueTask<PluginNotificationData> RaiseNotifyPlugin(PluginNotificationData data)
        {
            // Invoke on a multicast delegate returns only the last subscriber's ValueTask, so with
            // several handlers attached, only the last one's result reaches the caller. The
            // null-conditional operator skips the call when nothing is subscribed.
            return NotifyPlugin?.Invoke(this, data) ?? new ValueTask<PluginNotificationData>();
        }


        /// <summary>
        /// Происходит перед выполнением плагина
        /// </summary>
        public event TaskEventHandler<PluginNotificationData, PluginNotificationData> NotifyPlugin;
        #endregion

        #region Plugins

        /// <summary>
        /// Возвращает список плагинов.
        /// </summary>
        [AttachedTo(nameof(AppService.GetPlugins))]
        public virtual List<PluginInfo> GetPlugins(ClientCallContext context = null)
        {
            // Blocks until the server's plugin list arrives. Each call makes a new round trip,
            // since nothing is cached here.
            return TaskSyncCall.Execute(GetPluginsAsync, context);
        }
        #endregion

        #region ServerModuleStructure

        /// <summary>
        /// Возвращает Личный каталог пользователя.
        /// </summary>
        /// <param name="loadSettings">Параметры загрузки.</param>
        /// <returns>Личный каталог пользователя.</returns>
        [AttachedTo(nameof(AppService.GetPrivateFolder))]
        public virtual ReferenceDataObject GetPrivateFolder(int referenceId, int userId, DataLoadSettings loadSettings, ClientCallContext context = null)
        {
            // The referenceId and userId arguments come before the load settings, matching the
            // order of GetPrivateFolderAsync's parameters.
            return TaskSyncCall.Execute(GetPrivateFolderAsync, referenceId, userId, loadSettings, context);
        }


        /// <summary>
        /// Возвращает требуемые входы в структуру.
        /// </summary>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <returns>Требуемые входы.</returns>
        [AttachedTo(nameof(AppService.GetEntrancesInStructures))]
        public virtual int[] GetEntrancesInStructures(int objectId, ClientCallContext context = null)
        {
            // Returns a plain int array of structure entrances for the object.
            return TaskSyncCall.Execute(GetEntrancesInStructuresAsync, objectId, context);
        }


        /// <summary>
        /// Возвращает список слинкованных объектов, которые пользователь может увидеть в структуре.
        /// </summary>
        /// <param name="productStructureId">Идентификатор структуры.</param>
        /// <returns>Список объектов.</returns>
        [AttachedTo(nameof(AppService.GetExcludedLinks))]
        public virtual List<Guid> GetExcludedLinks(int productStructureId, ClientCallContext context = null)
        {
            // Returns link identifiers as Guids for the given product structure id.
            return TaskSyncCall.Execute(GetExcludedLinksAsync, productStructureId, context);
        }
        #endregion

        #region Tolerances

        /// <summary>
        /// Returns array of tolerances letters of group of tolerances in ascending order.
        /// </summary>
        /// <param name="group">Group of tolerances.</param>
        [AttachedTo(nameof(AppService.GetToleranceLetters))]
        public virtual List<string> GetToleranceLetters(int group, ClientCallContext context = null)
        {
            // The letters come back in the order the server supplies. The summary describes that
            // order as ascending.
            return TaskSyncCall.Execute(GetToleranceLettersAsync, group, context);
        }


        /// <summary>
        /// Returns array of tolerances digits of group of tolerances in ascending order.
        /// </summary>
        /// <param name="group">Group of tolerances.</param>
        [AttachedTo(nameof(AppService.GetToleranceDigits))]
        public virtual List<int> GetToleranceDigits(int group, ClientCallContext context = null)
        {
            // Same group argument as GetToleranceLetters, but this call returns the digits for
            // that group.
            return TaskSyncCall.Execute(GetToleranceDigitsAsync, group, context);
        }


        /// <summary>
        /// Returns array of tolerances digits of group of tolerances, which have defined dimension and letter, in ascending order.
        /// </summary>
        /// <param name="letter">Tolerance letter.</param>
        /// <param name="group">Group of tolerances.</param>
        [AttachedTo(nameof(AppService.GetToleranceDigitsInUse))]
        public virtual List<int> GetToleranceDigitsInUse(double dimension, string letter, int group, ClientCallContext context = null)
        {
            // The result depends on the nominal dimension as well as the letter and group. Both
            // the dimension (a double) and the letter are sent to the server as given.
            return TaskSyncCall.Execute(GetToleranceDigitsInUseAsync, dimension, letter, group, context);
        }


        /// <summary>
        /// Returns the values of the top and bottom deviation of the tolerance.
        /// </summary>
        /// <param name="dimension">Nominal dimension, specifying the tolerance range.</param>
        /// <param name="letter">Tolerance letter.</param>
        /// <param name="digit">Tolerance digit.</param>
        /// <param name="group">Tolerance group.</param>
        [AttachedTo(nameof(AppService.GetTolerance))]
        public virtual Tolerance GetTolerance(double dimension, string letter, int digit, int group, ClientCallContext context = null)
        {
            // All four values are forwarded in dimension, letter, digit, group order. Swapping the
            // two int arguments would still compile but would send digit and group reversed.
            return TaskSyncCall.Execute(GetToleranceAsync, dimension, letter, digit, group, context);
        }
        #endregion

        #region System Table

        /// <summary>
        /// Возвращает номер объекта в отсортированной выборке.
        /// </summary>
        /// <returns>Полученный рэнг.</returns>
        [AttachedTo(nameof(AppService.GetSelectionObjectRank))]
        public virtual int GetSelectionObjectRank(int referenceId, int objectId, string contextName, ClientCallContext context = null)
        {
            // The rank comes from the server's sorted selection, which is identified by
            // contextName within the reference.
            return TaskSyncCall.Execute(GetSelectionObjectRankAsync, referenceId, objectId, contextName, context);
        }
        #endregion
        #region Logging

        /// <summary>
        /// Возвращает данные логов.
        /// </summary>
        /// <param name="type">Тип лога.</param>
        /// <param name="settings">Параметры выборки данных лога.</param>
        [AttachedTo(nameof(AppService.GetLogs))]
        public virtual ResponseReader<DynamicDataTable> GetLogs(LogManagerType type, LogLoadSettings settings, ClientCallContext context = null)
        {
            // Log rows are returned through a ResponseReader, in the same way as entity loading.
            return TaskSyncCall.Execute(GetLogsAsync, type, settings, context);
        }


        /// <summary>
        /// Возвращает значение множественного поля записи.
        /// </summary>
        /// <param name="type">Тип лога.</param>
        /// <param name="id">Идентификатор записи лога.</param>
        /// <param name="fieldName">Название поля лога.</param>
        [AttachedTo(nameof(AppService.GetLogFieldValue))]
        public virtual DynamicData GetLogFieldValue(LogManagerType type, long id, string fieldName, ClientCallContext context = null)
        {
            // The record id is a long, unlike the int ids used elsewhere in this client.
            return TaskSyncCall.Execute(GetLogFieldValueAsync, type, id, fieldName, context);
        }


        /// <summary>
        /// Записывает в лог данные из таблицы.
        /// </summary>
        /// <param name="type">Тип лога.</param>
        /// <param name="logs">Таблица с данными лога.</param>
        [AttachedTo(nameof(AppService.WriteLogs))]
        public virtual void WriteLogs(LogManagerType type, DynamicDataTable logs, ClientCallContext context = null)
        {
            // Returns no value. Completion of the blocking call is the only signal the write
            // finished, and failures surface through TaskSyncCall.Execute.
            TaskSyncCall.Execute(WriteLogsAsync, type, logs, context);
        }


        /// <summary>
        /// Экспортирует журнал событий.
        /// </summary>
        /// <param name="exportLogSettings">Параметры экспорта журнала событий.</param>
        [AttachedTo(nameof(AppService.ExportLog))]
        public virtual void ExportLog(ExportLogEventsSettings exportLogSettings, ClientCallContext context = null)
        {
            // Returns nothing to the caller, and all export parameters travel inside the settings
            // object.
            TaskSyncCall.Execute(ExportLogAsync, exportLogSettings, context);
        }


        /// <summary>
        /// Импортирует журнал событий.
        /// </summary>
        /// <param name="importLogSettings">Параметры импорта журнала событий.</param>
        [AttachedTo(nameof(AppService.ImportLog))]
        public virtual void ImportLog(ImportLogEventsSettings importLogSettings, ClientCallContext context = null)
        {
            // Mirrors ExportLog. The import settings are forwarded unchanged, and the method
            // returns nothing.
            TaskSyncCall.Execute(ImportLogAsync, importLogSettings, context);
        }


        /// <summary>
        /// Очистка лога.
        /// </summary>
        [AttachedTo(nameof(AppService.CleanLogs))]
        public virtual void CleanLogs(LogManagerType type, LogCleanSettings settings, ClientCallContext context = null)
        {
            // Clears the log selected by type according to the settings. The call blocks until the
            // server finishes.
            TaskSyncCall.Execute(CleanLogsAsync, type, settings, context);
        }


        /// <summary>
        /// Возвращает данные таблицы со историей очистки логов.
        /// </summary>
        /// <param name="type">Тип лога.</param>
        /// <param name="settings">Параметры загрузки данных.</param>
        [AttachedTo(nameof(AppService.GetCleanLogsHistory))]
        public virtual ResponseReader<DynamicDataTable> GetCleanLogsHistory(LogManagerType type, LogLoadSettings settings, ClientCallContext context = null)
        {
            // Reads the history of previous cleanups for the given log type, with paging and
            // filtering taken from the settings.
            return TaskSyncCall.Execute(GetCleanLogsHistoryAsync, type, settings, context);
        }
        #endregion
        #region MacroRunLog
        /// <summary>
        /// Добавляет запись о событии в журнал запусков макросов.
        /// </summary>
        /// <param name="eventObject">Объект события запуска макроса.</param>
        [AttachedTo(nameof(AppService.MacroRunLogEvent))]
        public virtual void MacroRunLogEvent(MacroRunLogEventObject eventObject, ClientCallContext context = null)
        {
            // Sends one macro-run event per call and blocks until the server accepts it.
            TaskSyncCall.Execute(MacroRunLogEventAsync, eventObject, context);
        }


        /// <summary>
        /// Возвращает параметры фильтрации для журнала запусков макросов.
        /// </summary>
        [AttachedTo(nameof(AppService.GetMacroRunEventFilterParameters))]
        public virtual MacroRunLogFilterParameters GetMacroRunEventFilterParameters(ClientCallContext context = null)
        {
            // Takes only the call context and returns the filter parameters the server supplies
            // for the macro-run log.
            return TaskSyncCall.Execute(GetMacroRunEventFilterParametersAsync, context);
        }
        #endregion
        #region Parameters

        /// <summary>
        /// Выполняет сохранение либо добавление параметра.
        /// Если идентификатор параметра не задан (равен 0), то добавляется новый параметр и присваивается предложенный сервером новый идентификатор.
        /// Иначе параметр с таким идентификатором обновляется (или перезаписывается).
        /// </summary>
        /// <param name="info">Параметр.</param>
        [AttachedTo(nameof(AppService.SaveParameterInfo))]
        public virtual ParameterInfo SaveParameterInfo(ParameterInfo info, ClientCallContext context = null)
        {
            // The returned ParameterInfo is the one to use afterwards. When info had id 0, the
            // summary says the server assigns the new identifier, and that identifier appears in
            // the result.
            return TaskSyncCall.Execute(SaveParameterInfoAsync, info, context);
        }


        /// <summary>
        /// Удаление параметра с указанным идентификатором.
        /// </summary>
        /// <param name="parameterId">Идентификатор параметра для удаления.</param>
        [AttachedTo(nameof(AppService.DeleteParameterInfo))]
        public virtual void DeleteParameterInfo(int parameterId, ClientCallContext context = null)
        {
            // Deletes by identifier only and returns nothing. Whether an unknown id is an error
            // depends on the server.
            TaskSyncCall.Execute(DeleteParameterInfoAsync, parameterId, context);
        }


        /// <summary>
        /// Присваивает доп. параметр к указанной группе доп. параметров.
        /// </summary>
        /// <param name="parameterId">Идентификатор доп. параметра.</param>
        /// <param name="parameterGroupId">Идентификатор группы доп. параметров.</param>
        /// <param name="classId">Идентификатор класса, к которому относится группа доп. параметров.</param>
        [AttachedTo(nameof(AppService.AttachExtendedParameterToGroup))]
        public virtual ExtendedParameterInfo AttachExtendedParameterToGroup(int parameterId, int parameterGroupId, int classId, ClientCallContext context = null)
        {
            // The parameter, group and class ids are all ints and are forwarded in that order. A
            // swap between them would compile silently.
            return TaskSyncCall.Execute(AttachExtendedParameterToGroupAsync, parameterId, parameterGroupId, classId, context);
        }


        /// <summary>
        /// Открепляет доп. параметр от указанной группе доп. параметров.
        /// </summary>
        /// <param name="parameterId">Идентификатор доп. параметра.</param>
        /// <param name="parameterGroupId">Идентификатор группы доп. параметров.</param>
        /// <param name="classId">Идентификатор класса, к которому относится группа доп. параметров.</param>
        [AttachedTo(nameof(AppService.DetachExtendedParameterFromGroup))]
        public virtual bool DetachExtendedParameterFromGroup(int parameterId, int parameterGroupId, int classId, ClientCallContext context = null)
        {
            // Forwards the same three ids as AttachExtendedParameterToGroup, in the same order.
            // The server's result comes back as a bool.
            return TaskSyncCall.Execute(DetachExtendedParameterFromGroupAsync, parameterId, parameterGroupId, classId, context);
        }


        /// <summary>
        /// Возвращает доп. параметр по его идентификатору.
        /// </summary>
        /// <param name="parameterId">Идентификатор доп. параметра.</param>
        /// <returns>Полученный параметр.</returns>
        [AttachedTo(nameof(AppService.GetExtendedParameterInfo))]
        public virtual ExtendedParameterInfo GetExtendedParameterInfo(int parameterId, ClientCallContext context = null)
        {
            // Fetches a single extended parameter by id.
            return TaskSyncCall.Execute(GetExtendedParameterInfoAsync, parameterId, context);
        }


        /// <summary>
        /// Возвращает доп. параметр типа "Псевдоним доп. парам.", ссылающийся на доп. параметр с указанным идентификатором.
        /// </summary>
        /// <param name="aliasedParameterId">Идентификатор доп. параметра, на который ссылается собственно сам "псевдоним", информацию для которого требуется получить.</param>
        /// <returns>Полученный параметр.</returns>
        [AttachedTo(nameof(AppService.GetAliasedParameterInfo))]
        public virtual AliasedParameterInfo GetAliasedParameterInfo(int aliasedParameterId, ClientCallContext context = null)
        {
            // The id passed is that of the target parameter, not the alias itself.
            return TaskSyncCall.Execute(GetAliasedParameterInfoAsync, aliasedParameterId, context);
        }


        /// <summary>
        /// Возвращает коллекцию параметров с заданиями идентификаторами.
        /// </summary>
        /// <param name="parameterIds">Список с идентификаторами параметров, информацию о которых требуется получить.</param>
        /// <returns>Полученная коллекция параметров.</returns>
        [AttachedTo(nameof(AppService.GetExtendedParametersInfo))]
        public virtual ParameterInfoCollection GetExtendedParametersInfo(List<int> parameterIds, ClientCallContext context = null)
        {
            // Sends the id list as given, and the server builds the collection from it.
            return TaskSyncCall.Execute(GetExtendedParametersInfoAsync, parameterIds, context);
        }


        /// <summary>
        /// Возвращает коллекцию всех параметров на сервере.
        /// </summary>
        /// <returns>Полученная коллекция всех параметров.</returns>
        [AttachedTo(nameof(AppService.GetExtendedParameters))]
        public virtual ParameterInfoCollection GetExtendedParameters(ClientCallContext context = null)
        {
            // Returns the server's collection of all parameters without asking it to re-read them.
            // Use ReadExtendedParameters to force a re-read.
            return TaskSyncCall.Execute(GetExtendedParametersAsync, context);
        }


        /// <summary>
        /// Заново читает все параметры на сервере.
        /// </summary>
        /// <returns>Полученная коллекция всех прочитанных параметров.</returns>
        [AttachedTo(nameof(AppService.ReadExtendedParameters))]
        public virtual ParameterInfoCollection ReadExtendedParameters(ClientCallContext context = null)
        {
            // Asks the server to re-read every parameter and returns the freshly read collection.
            // This costs more than GetExtendedParameters.
            return TaskSyncCall.Execute(ReadExtendedParametersAsync, context);
        }


        /// <summary>
        /// Заново читает все псевдонимы на сервере.
        /// </summary>
        /// <returns>Полученная коллекция всех прочитанных псевдонимов.</returns>
        [AttachedTo(nameof(AppService.ReadExtendedParametersAliases))]
        public virtual List<ExtendedParameterReferenceLink> ReadExtendedParametersAliases(ClientCallContext context = null)
        {
            // Re-reads the aliases on the server and returns them as reference links.
            return TaskSyncCall.Execute(ReadExtendedParametersAliasesAsync, context);
        }

        #endregion
        #region Revisions

        /// <summary>
        /// Устанавливает указанную версию объекта текущей, делая предыдущую устаревшей.
        /// </summary>
        /// <param name="referenceId">Идентификатор справочника.</param>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <param name="objectVersion">Версия объекта, которую требуется сделать текущей.</param>
        /// <param name="logicalObjectGuid">Логический идентификатор объекта.</param>
        /// <param name="newRevisionName">Новое значение обозначения ревизии.</param>
        /// <param name="isLastRevision">Является ли версия объекта последней в цепочке версий.</param>
        [AttachedTo(nameof(AppService.UseObjectAsRevision))]
        public virtual void UseObjectAsRevision(
            int referenceId,
            int objectId,
            int objectVersion,
            Guid logicalObjectGuid,
            string newRevisionName,
            bool isLastRevision,
            ClientCallContext context = null)
        {
            // Seven arguments are forwarded positionally to UseObjectAsRevisionAsync. Several of
            // them share a type (three ints), so the order must stay aligned with the async
            // signature.
            TaskSyncCall.Execute(
                UseObjectAsRevisionAsync,
                referenceId,
                objectId,
                objectVersion,
                logicalObjectGuid,
                newRevisionName,
                isLastRevision,
                context);
        }


        /// <summary>
        /// Возвращает список существующих обозначений ревизий объектов.
        /// </summary>
        /// <param name="referenceId">Идентификатор справочника.</param>
        /// <param name="logicalObjectGuids">Список логических идентификаторов объектов, обозначения ревизий которых необходимо получить.</param>
        /// <param name="actualVersionsOnly">Требуется ли получить обозначения ревизий только для актуальных версий объектов.</param>
        /// <returns>Список обозначений ревизий объектов.</returns>
        [AttachedTo(nameof(AppService.GetExistingRevisionNames))]
        public virtual Dictionary<Guid, List<string>> GetExistingRevisionNames(
            int referenceId,
            List<Guid> logicalObjectGuids,
            bool actualVersionsOnly,
            ClientCallContext context = null)
        {
            // The result maps each logical object Guid to its revision names. actualVersionsOnly
            // limits the result to actual versions.
            return TaskSyncCall.Execute(GetExistingRevisionNamesAsync, referenceId, logicalObjectGuids, actualVersionsOnly, context);
        }


        /// <summary>
        /// Возвращает список логических идентификаторов объектов у которых поле "Обозначение последней ревизии" устарела.
        /// </summary>
        /// <param name="referenceId">Идентификатор справочника.</param>
        /// <param name="logicalObjectGuids">Список логических идентификаторов объектов, которые могут обновить значение поля "Обозначение последней ревизии".</param>
        /// <returns>Список логических идентификаторов объектов, у которых устаревали значения поля "Обозначение последней ревизии".</returns>
        [AttachedTo(nameof(AppService.NeedUpdateLastRevisionNames))]
        public virtual List<Guid> NeedUpdateLastRevisionNames(
            int referenceId,
            IReadOnlyCollection<Guid> logicalObjectGuids,
            ClientCallContext context = null)
        {
            // Returns the subset of the given Guids whose stored last-revision name is out of
            // date. UpdateLastRevisionNames takes the refreshed values for such objects.
            return TaskSyncCall.Execute(NeedUpdateLastRevisionNamesAsync, referenceId, logicalObjectGuids, context);
        }


        /// <summary>
        /// Выполняет обновление устаревшего значения поля "Обозначение последней ревизии"
        /// </summary>
        /// <param name="referenceId">Идентификатор справочника.</param>
        /// <param name="objectsLastRevisionNames">Словарь, содержащий пары логический идентификатор объекта и значение поля "Обозначение последней ревизии"</param>
        [AttachedTo(nameof(AppService.UpdateLastRevisionNames))]
        public virtual void UpdateLastRevisionNames(
            int referenceId,
            Dictionary<Guid, string> objectsLastRevisionNames,
            ClientCallContext context = null)
        {
            // Each dictionary key is a logical object Guid, and each value is the new
            // last-revision name to store for it.
            TaskSyncCall.Execute(UpdateLastRevisionNamesAsync, referenceId, objectsLastRevisionNames, context);
        }
        #endregion
        #region RevisionsDlgs

        /// <summary>
        /// Устанавливает актуальность ревизии объекта
        /// </summary>
        /// <param name="referenceId">Идентификатор справочника</param>
        /// <param name="objectId">Идентификатор объекта справочника</param>
        /// <param name="isActualRevision">true - актуальная</param>
        [AttachedTo(nameof(AppService.SetRevisionActuality))]
        public virtual bool SetRevisionActuality(int referenceId, int objectId, bool isActualRevision, ClientCallContext context = null)
        {
            // Returns the server's bool result. The true flag marks the revision as actual.
            return TaskSyncCall.Execute(SetRevisionActualityAsync, referenceId, objectId, isActualRevision, context);
        }


        /// <summary>
        /// Возвращает информацию о ревизии, обозначение которой должно быть изменено в соответствии с изменением обозначения последней ревизии.
        /// </summary>
        /// <param name="referenceId">Идентификатор справочника.</param>
        /// <param name="classId">Идентификатор класса.</param>
        /// <returns>Список изменений обозначений ревизий.</returns>
        [AttachedTo(nameof(AppService.GetRevisionsToRename))]
        public virtual List<RevisionNameChange> GetRevisionsToRename(int referenceId, int classId, ClientCallContext context = null)
        {
            // Pairs with RenameRevisions: the RevisionNameChange list returned here is the input
            // that call expects.
            return TaskSyncCall.Execute(GetRevisionsToRenameAsync, referenceId, classId, context);
        }


        /// <summary>
        /// Изменяет обозначение указанной ревизии в соответствии с новым значением обозначения последней ревизии.
        /// </summary>
        /// <param name="referenceId">Идентификатор справочника.</param>
        /// <param name="revisionNamesChanges">Информация об объектах, наименование которых должно быть изменено.</param>
        /// <returns>True, если выполнение успешно; False в противном случае.</returns>
        [AttachedTo(nameof(AppService.RenameRevisions))]
        public virtual bool RenameRevisions(int referenceId, List<RevisionNameChange> revisionNamesChanges, ClientCallContext context = null)
        {
            // Applies the changes and reports success as a bool instead of throwing for a rejected
            // rename.
            return TaskSyncCall.Execute(RenameRevisionsAsync, referenceId, revisionNamesChanges, context);
        }


        /// <summary>
        /// Проверяет на отсутствие в таблице объектов, заданных с использованием указанного правила обозначения ревизий.
        /// </summary>
        /// <param name="ruleGuid">Уникальный идентификатор правила обозначения ревизий.</param>
        /// <returns>список справочников, объекты которых используют правило обозначения ревизий или пустой список.</returns>
        [AttachedTo(nameof(AppService.CheckUsingRevisionNamingRule))]
        public virtual List<int> CheckUsingRevisionNamingRule(Guid ruleGuid, ClientCallContext context = null)
        {
            // An empty list means no reference's objects use the rule. Otherwise the list holds
            // the ids of the references that do.
            return TaskSyncCall.Execute(CheckUsingRevisionNamingRuleAsync, ruleGuid, context);
        }
        #endregion
        #region BatchTask

        /// <summary>
        /// Возвращает указанную задачу с сервера
        /// </summary>
        /// <param name="key">Уникальный идентификатор задачи.</param>
        /// <returns>Полученная задача</returns>
        [AttachedTo(nameof(AppService.GetServerTask))]
        public virtual ServerTask GetServerTask(GuidKey key, ClientCallContext context = null)
        {
            // Looks the task up by its GuidKey and blocks until the server returns it.
            return TaskSyncCall.Execute(GetServerTaskAsync, key, context);
        }
        #endregion
    }
}
