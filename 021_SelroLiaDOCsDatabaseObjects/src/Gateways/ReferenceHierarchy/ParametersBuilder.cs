using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
    /// <summary>
    /// Предоставляет методы построения параметров запроса на запись и чтение для справочников иерархий связей.
    /// </summary>
    static class ParametersBuilder
    {
        #region Параметры запроса

        /// <summary>
        /// Устанавливает параметры системных полей в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="link">Значения записи справочника.</param>
        /// <param name="addedLinks">Множество идентификаторов добавленных связей.</param>
        /// <param name="importContext">Параметры импортируемых данных.</param>
        /// <param name="skipAddingDesctopParameters">Признак необходимости пропуска добавления параметров "Элемент добавлен На рабочем столе" и 
        /// "Исходная клиентская вьюха", которые дупликтируют системные параметры "Deleted" и "Local" в связях.</param>
        public static bool SetQueryParameters(
            ComplexHierarchyReferenceGateway gateway, 
            FieldValuesQueryBuilder query, 
            HierarchyLinkData link, 
            HashSet<Guid> addedLinks, 
            ImportContext importContext,
            bool skipAddingDesctopParameters = false)
        {
            // Only inserts get the last-operation date. For an update the value passed on is null,
            // so the previous LastDate stays.
            bool updateLastOperationInfo = query is InsertQueryBuilder; // При обновлении записи "LastDate" и "LastCommand" не устанавливаем.

            FillSystemParameters(gateway, query, link, importContext);

            // When the caller skips desktop parameters, Deleted and Local are not set at all, so
            // the existing column values stay.
            if (!skipAddingDesctopParameters)
            {
                FillDesktopParameters(gateway, query, link, addedLinks);
            }

            // Structure columns exist only in the nomenclature hierarchy, so they are written only
            // for that group.
            if (gateway.HierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
            {
                FillNomenclatureHierarchyParameters(query, link);
            }

            if (gateway.HierarchyGroup.SupportsStructureTypes)
            {
                FillStructureTypeParameters(query, link);
            }

            // Revision auto-selection columns are present only when the group supports both
            // revisions and configuration settings.
            if (gateway.HierarchyGroup.SupportsRevisions && gateway.HierarchyGroup.SupportsConfigurationSettings)
            {
                FillAutoSelectRevisionsParameters(query, link);
            }

            if (gateway.HierarchyGroup.SupportsDesignContexts)
            {
                FillDesignContextParameters(query, link);
            }

            if (gateway.HierarchyGroup.SupportsActivityDates)
            {
                FillActivityDatesParameters(query, link);
            }

            // This uses the local clock, not the gateway's date provider used for the system
            // dates, so LastDate and the creation and edit dates can differ slightly.
            DateTime? lastDate = updateLastOperationInfo ? DateTime.Now : (DateTime?)null;

            return UserParametersWriter.SetFieldValues(gateway, query, gateway.HierarchyGroup, link.Parameters, lastDate, importContext);
        }

        /// <summary>
        /// Устанавливает системные параметры в запросе на запись записи справочника в соответствии со значениями связи.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="link">Значения записи справочника.</param>
        /// <param name="importContext">Параметры импортируемых данных.</param>
        private static void FillSystemParameters(
            ComplexHierarchyReferenceGateway gateway, FieldValuesQueryBuilder query, HierarchyLinkData link, ImportContext importContext)
        {
            bool insert = query is InsertQueryBuilder;
            // This is checked before any field is added, so that the primary key value is created
            // first when the group allows it.
            bool canCreatePrimaryKeyValue = QueryFieldValuesManager.CanCreatePrimaryKeyValue(gateway.HierarchyGroup, query);

            var now = gateway.ObjectActionDateTimeProvider.GetDateTimeNow();
            int userId = gateway.UserId;
            var database = gateway.Database;
            string tableName = gateway.HierarchyGroup.TableName;
            // In convert mode the author and editor are not defaulted to the current user, so a 0
            // taken from the source stays 0.
            bool fillUsers = importContext == null || !importContext.IsConvertMode;
            // When the import asks for versions and dates to be sent, the link's own creation
            // date, edit date and IsMain flag are written instead of the current time, and this
            // holds on update too.
            bool sendVersionAndDates = importContext != null && importContext.SendVersionAndDates;

            if (canCreatePrimaryKeyValue)
            {
                QueryFieldValuesManager.CreatePrimaryKeyValue(query, gateway.HierarchyGroup.TableName, SystemFields.Id);
            }

            // The default system field list decides which columns are set. A field that has no
            // case here is not written by this method.
            foreach (var systemField in ComplexHierarchyReferenceGateway.DefaultSystemFields)
            {
                switch (systemField)
                {
                    case SystemFields.Id:
                        if (!insert)
                        {
                            continue;
                        }

                        // The new link identifier comes from the hierarchy group's generator and
                        // is written back into link.Id, so after the insert the caller's object
                        // carries the same identifier that was stored.
                        link.Id = HierarchyRecordsIdGenerator.GetNewLinkId(gateway.HierarchyGroup, gateway);
                        query.SetFieldValue(SystemFields.Id, link.Id);
                        continue;

                    case SystemFields.ObjectId:
                        if (!insert)
                        {
                            continue;
                        }

                        query.SetFieldValue(SystemFields.ObjectId, link.ObjectId);
                        continue;

                    case SystemFields.Version:
                        query.SetFieldValue(SystemFields.Version, link.Version);
                        continue;

                    case SystemFields.Guid:
                        if (!insert)
                        {
                            continue;
                        }

                        // A Guid the caller already set is kept as is. Only Guid.Empty gets a new
                        // value, so a link that arrives with its Guid keeps it across the insert.
                        if (link.Guid == Guid.Empty)
                        {
                            link.Guid = Guid.NewGuid();
                        }

                        query.SetFieldValue(SystemFields.Guid, query.Escape(link.Guid));
                        continue;

                    case SystemFields.ParentId:
                        if (!insert)
                        {
                            continue;
                        }

                        query.SetFieldValue(SystemFields.ParentId, link.ParentId);
                        continue;

                    case SystemFields.AuthorId:
                        if (!insert)
                        {
                            continue;
                        }

                        // The current user becomes the author only when none is set and the write
                        // is not a conversion. An author the caller set explicitly is kept.
                        if (link.AuthorId == 0 && fillUsers)
                        {
                            link.AuthorId = userId;
                        }

                        query.SetFieldValue(SystemFields.AuthorId, link.AuthorId);
                        continue;

                    case SystemFields.CreationDate:
                        // An imported creation date is written even on update. Without import data
                        // the creation date is set only on insert and then left alone.
                        if (sendVersionAndDates)
                        {
                            query.SetFieldValue(SystemFields.CreationDate, query.Escape(link.CreationDate));
                            continue;
                        }

                        if (!insert)
                        {
                            continue;
                        }

                        // The link object receives the same timestamp that goes into the query, so
                        // it matches the stored row without a reread.
                        link.CreationDate = now;
                        query.SetFieldValue(SystemFields.CreationDate, query.Escape(now));
                        continue;

                    case SystemFields.EditorId:
                        // The editor is defaulted on every write, not only on insert. A nonzero
                        // EditorId on the link is kept.
                        if (link.EditorId == 0 && fillUsers)
                        {
                            link.EditorId = userId;
                        }

                        query.SetFieldValue(SystemFields.EditorId, link.EditorId);
                        continue;

                    case SystemFields.EditDate:
                        // An imported edit date takes precedence. Otherwise the edit date is
                        // refreshed on every write, insert or update alike.
                        if (sendVersionAndDates)
                        {
                            query.SetFieldValue(SystemFields.EditDate, query.Escape(link.EditDate));
                            continue;
                        }

                        link.EditDate = now;
                        query.SetFieldValue(SystemFields.EditDate, query.Escape(now));
                        continue;

                    case SystemFields.OnBehalfOf:
                        // The column is filled only on insert and only when the table has it. A
                        // table without the column gets no value here, which keeps the statement
                        // valid for it.
                        if (!_columnsCache.CheckColumnExists(database, tableName, SystemFields.OnBehalfOf, true) || !insert)
                        {
                            continue;
                        }

                        // On a single-link insert the on-behalf-of user is always reset to 0, on
                        // the link object as well as in the query.
                        link.OnBehalfOf = 0;
                        query.SetFieldValue(SystemFields.OnBehalfOf, 0);
                        continue;

                    case SystemFields.CredentialId:
                        if (!_columnsCache.CheckColumnExists(database, tableName, SystemFields.CredentialId, true) || !insert)
                        {
                            continue;
                        }

                        // On a single-link insert the credential is always reset to 0, on the link
                        // object as well as in the query.
                        link.CredentialId = 0;
                        query.SetFieldValue(SystemFields.CredentialId, 0);
                        continue;

                    case SystemFields.DesignContextId:
                        query.SetFieldValue(SystemFields.DesignContextId, query.Escape(link.DesignContextId));
                        continue;

                    case SystemFields.SubstitutedLinkId:
                        query.SetFieldValue(SystemFields.SubstitutedLinkId, query.Escape(link.SubstitutedLinkId));
                        continue;

                    case SystemFields.DeletedInDesignContext:
                        // DeletedInDesignContext is cast to bool and stored as 1 or 0.
                        query.SetFieldValue(SystemFields.DeletedInDesignContext, (bool)link.DeletedInDesignContext ? 1 : 0);
                        continue;

                    case SystemFields.ConflictWithSubstitutedLink:
                        query.SetFieldValue(SystemFields.ConflictWithSubstitutedLink, query.Escape(link.ConflictWithSubstitutedLink));
                        continue;

                    case SystemFields.IsMain:
                        // IsMain is written only when the import sends versions and dates.
                        // Otherwise the column keeps its database or default value.
                        if (sendVersionAndDates)
                        {
                            query.SetFieldValue(SystemFields.IsMain, (bool)link.IsMain ? 1 : 0);
                        }

                        continue;
                }
            }
        }

        /// <summary>
        /// Определяет параметры системных полей в запросе на запись сведений справочника со значениями связи иерархии на рабочем столе.
        /// Параметр <see cref="SystemFields.Deleted"/> устанавливается в значение 1, 
        /// если связь не является добавленной на экран (<see cref="ExistingLinkChecker.IsAddedLink(HashSet{Guid}, HierarchyLinkData)"/>), иначе в 0. 
        /// Параметр <see cref="SystemFields.Local"/> устанавливается в идентификатор клиентского представления,
        /// если связь является добавленной на экран, иначе в 0.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="link">Связь справочника.</param>
        /// <param name="addedLinks">Множество идентификаторов добавленных связей.</param>
        private static void FillDesktopParameters(ComplexHierarchyReferenceGateway gateway, FieldValuesQueryBuilder query, HierarchyLinkData link, HashSet<Guid> addedLinks)
        {
            // Desktop values belong to a desktop; elsewhere a link is written live (Deleted 0, Local 0).
            if (!ExistingLinkChecker.WorksOnDesktop(gateway))
                return;

            // A link on the added set is visible (Deleted 0) and is tied to this client view
            // through Local. Any other link is hidden (Deleted 1) with Local 0.
            if (ExistingLinkChecker.IsAddedLink(addedLinks, link))
            {
                query.SetFieldValue(SystemFields.Deleted, 0);
                query.SetFieldValue(SystemFields.Local, gateway.ClientViewId);
            }
            else
            {
                query.SetFieldValue(SystemFields.Deleted, 1);
                query.SetFieldValue(SystemFields.Local, 0);
            }
        }

        /// <summary>
        /// Определяет параметры системных полей в запросе на запись сведений справочника со значениями связей иерархии на рабочем столе.
        /// Параметр <see cref="SystemFields.Deleted"/> устанавливается в значение 1, 
        /// если связь не является добавленной на экран (<see cref="ExistingLinkChecker.IsAddedLink(HashSet{Guid}, HierarchyLinkData)"/>), иначе в 0. 
        /// Параметр <see cref="SystemFields.Local"/> устанавливается в идентификатор клиентского представления,
        /// если связь является добавленной на экран, иначе в 0.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="links">Связи справочника.</param>
        /// <param name="addedLinks">Множество идентификаторов добавленных связей.</param>
        private static void FillDesktopParameters(ComplexHierarchyReferenceGateway gateway, FieldValuesQueryBuilder query, List<HierarchyLinkData> links, HashSet<Guid> addedLinks)
        {
            // Desktop values belong to a desktop; elsewhere a link is written live (Deleted 0, Local 0).
            if (!ExistingLinkChecker.WorksOnDesktop(gateway))
                return;

            if (links.IsNullOrEmpty())
            {
                query.SetFieldOneValues(SystemFields.Deleted, 1, links.Count);
                query.SetFieldOneValues(SystemFields.Local, 0, links.Count);
            }
            else
            {
                // Each link appends its own Deleted and Local pair, so the values line up row for
                // row with the other columns of the batch.
                foreach (HierarchyLinkData link in links)
                {
                    if (ExistingLinkChecker.IsAddedLink(addedLinks, link))
                    {
                        query.SetFieldValue(SystemFields.Deleted, 0);
                        query.SetFieldValue(SystemFields.Local, gateway.ClientViewId);
                    }
                    else
                    {
                        query.SetFieldValue(SystemFields.Deleted, 1);
                        query.SetFieldValue(SystemFields.Local, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Устанавливает системные параметры типа вхождения в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="link">Связь справочника.</param>
        private static void FillStructureTypeParameters(FieldValuesQueryBuilder query, HierarchyLinkData link)
        {
            query.SetFieldValue(SystemFields.StructureType, link.StructureTypeId);
        }

        /// <summary>
        /// Устанавливает системные параметры типа вхождения в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="links">Связи справочника.</param>
        private static void FillStructureTypeParameters(FieldValuesQueryBuilder query, List<HierarchyLinkData> links)
        {
            query.SetFieldValues(SystemFields.StructureType, links.Select(l => l.StructureTypeId));
        }

        /// <summary>
        /// Устанавливает системные параметры иерархии просмотра номенклатуры в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="link">Связь справочника.</param>
        private static void FillNomenclatureHierarchyParameters(FieldValuesQueryBuilder query, HierarchyLinkData link)
        {
            // A structure value of 0 or less is not written, and the column keeps its database
            // default.
            if (link.ProductStructure > 0)
            {
                query.SetFieldValue(SystemFields.ObjectStructure, link.ProductStructure);
            }

            if (link.InsertedProductStructure > 0)
            {
                query.SetFieldValue(SystemFields.InsertedObjectStructure, link.InsertedProductStructure);
            }
        }

        /// <summary>
        /// Устанавливает системные параметры иерархии просмотра номенклатуры в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="links">Связи справочника.</param>
        private static void FillNomenclatureHierarchyParameters(FieldValuesQueryBuilder query, List<HierarchyLinkData> links)
        {
            // The whole column is written as soon as any link has a positive value. In that case
            // links with 0 still contribute their 0 so that rows stay aligned.
            if (links.Any(l => l.ProductStructure > 0))
            {
                query.SetFieldValues(SystemFields.ObjectStructure, links.Select(l => l.ProductStructure));
            }

            if (links.Any(l => l.InsertedProductStructure > 0))
            {
                query.SetFieldValues(SystemFields.InsertedObjectStructure, links.Select(l => l.InsertedProductStructure));
            }
        }

        /// <summary>
        /// Определяет параметры системных полей в запросе на запись сведений справочника, связанные с автоподбором ревизий.
        /// </summary>
        /// <param name="link">Связь иерархии.</param>
        /// <param name="query">Запрос на запись данных справочника.</param>
        private static void FillAutoSelectRevisionsParameters(FieldValuesQueryBuilder query, HierarchyLinkData link)
        {
            // AutoSelectRevision is cast to bool before the conversion, and the flag is stored as
            // 1 or 0.
            query.SetFieldValue(SystemFields.AutoSelectRevision, (bool)link.AutoSelectRevision ? 1 : 0);
            query.SetFieldValue<SystemFields>(SystemFields.LogicalObjectGuid, query.Escape(link.LogicalObjectGuid));
        }

        /// <summary>
        /// Определяет параметры системных полей в запросе на запись сведений справочника, связанные с автоподбором ревизий.
        /// </summary>
        /// <param name="links">Связи иерархии.</param>
        /// <param name="query">Запрос на запись данных справочника.</param>
        private static void FillAutoSelectRevisionsParameters(FieldValuesQueryBuilder query, List<HierarchyLinkData> links)
        {
            query.SetFieldValues(SystemFields.AutoSelectRevision, links.Select(l => (bool)l.AutoSelectRevision ? 1 : 0));
            query.SetFieldValues(SystemFields.LogicalObjectGuid, links.Select(l => query.Escape(l.LogicalObjectGuid)));
        }

        /// <summary>
        /// Устанавливает параметры системных полей, связанных с контекстами проектирования, в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="link">Связь справочника.</param>
        private static void FillDesignContextParameters(FieldValuesQueryBuilder query, HierarchyLinkData link)
        {
            query.SetFieldValue(SystemFields.DesignContextId, query.Escape(link.DesignContextId));
            query.SetFieldValue(SystemFields.SubstitutedLinkId, query.Escape(link.SubstitutedLinkId));
            query.SetFieldValue(SystemFields.DeletedInDesignContext, (bool)link.DeletedInDesignContext ? 1 : 0);
            query.SetFieldValue(SystemFields.ConflictWithSubstitutedLink, query.Escape(link.ConflictWithSubstitutedLink));
        }

        /// <summary>
        /// Устанавливает параметры системных полей, связанных с контекстами проектирования, в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="links">Связи справочника.</param>
        private static void FillDesignContextParameters(
            FieldValuesQueryBuilder query,
            List<HierarchyLinkData> links,
            bool skipAddingOriginalParameters = false)
        {

            query.SetFieldValues(SystemFields.DesignContextId, links.Select(l => query.Escape(l.DesignContextId)));
            // When the original-link parameters are skipped, SubstitutedLinkId and
            // ConflictWithSubstitutedLink are left out of the query entirely, not written as empty
            // values.
            if (skipAddingOriginalParameters == false)
                query.SetFieldValues(SystemFields.SubstitutedLinkId, links.Select(l => query.Escape(l.SubstitutedLinkId)));
            query.SetFieldValues(SystemFields.DeletedInDesignContext, links.Select(l => (bool)l.DeletedInDesignContext ? 1 : 0));
            if (skipAddingOriginalParameters == false)
                query.SetFieldValues(SystemFields.ConflictWithSubstitutedLink, links.Select(l => query.Escape(l.ConflictWithSubstitutedLink)));
        }

        /// <summary>
        /// Устанавливает системные параметры интервала действия в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="link">Связь справочника.</param>
        private static void FillActivityDatesParameters(FieldValuesQueryBuilder query, HierarchyLinkData link)
        {
            var valuesManager = query.Database.ValuesManager;
            var startDate = link.StartDate;
            var endDate = link.EndDate;
            bool isPostgreSqlDatabase = query.DatabaseServer == DatabaseServerType.PostgreSql;

            // A missing start date becomes the database minimum date. It is written back to the
            // link, so the link then reports that minimum instead of null.
            if (!startDate.HasValue)
            {
                startDate = DatabaseValuesManager.DefaultMinDateTime;
                link.StartDate = startDate;
            }

            // PostgreSQL takes the date through EscapeDateTime, while other servers use the
            // query's own escaping.
            var escapedValue = isPostgreSqlDatabase ? PostgreSqlExtensions.EscapeDateTime(startDate) : query.Escape(startDate, ParameterTypeId.DateTime);
            query.SetFieldValue(SystemFields.StartDate, escapedValue);

            // A missing end date is stored as the escaped database maximum, but the link keeps
            // null. The start date is the one that gets filled in on the link.
            if (!endDate.HasValue)
            {
                query.SetFieldValue(SystemFields.EndDate, valuesManager.DateTimeMaxEscapedValue);
            }
            else
            {
                escapedValue = isPostgreSqlDatabase ? PostgreSqlExtensions.EscapeDateTime(endDate) : query.Escape(endDate, ParameterTypeId.DateTime);
                query.SetFieldValue(SystemFields.EndDate, escapedValue);
            }
        }

        /// <summary>
        /// Устанавливает системные параметры интервала действия в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="links">Связи справочника.</param>
        private static void FillActivityDatesParameters(FieldValuesQueryBuilder query, List<HierarchyLinkData> links)
        {
            var valuesManager = query.Database.ValuesManager;
            var isPostgreSqlDatabase = query.DatabaseServer == DatabaseServerType.PostgreSql;

            // Each link appends one start value and one end value in turn, which keeps both
            // columns aligned with the batch rows.
            foreach (var link in links)
            {
                var startDate = link.StartDate;
                var endDate = link.EndDate;

                if (!startDate.HasValue)
                {
                    startDate = DatabaseValuesManager.DefaultMinDateTime;
                    link.StartDate = startDate;
                }

                var escapedValue = isPostgreSqlDatabase ? PostgreSqlExtensions.EscapeDateTime(startDate) : query.Escape(startDate, ParameterTypeId.DateTime);
                query.SetFieldValue(SystemFields.StartDate, escapedValue);

                if (!endDate.HasValue)
                {
                    query.SetFieldValue(SystemFields.EndDate, valuesManager.DateTimeMaxEscapedValue);
                }
                else
                {
                    escapedValue = isPostgreSqlDatabase ? PostgreSqlExtensions.EscapeDateTime(endDate) : query.Escape(endDate, ParameterTypeId.DateTime);
                    query.SetFieldValue(SystemFields.EndDate, escapedValue);
                }
            }
        }

        #endregion

        #region Параметры запроса на запись

        /// <summary>
        /// Устанавливает параметры системных полей в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="links">Значения записей справочника.</param>
        /// <param name="addedLinks">Множество идентификаторов добавленных связей.</param>
        /// <param name="importContext">Параметры импортируемых данных.</param>
        public static void SetQueryParameters(
            ComplexHierarchyReferenceGateway gateway, 
            FieldValuesQueryBuilder query, 
            List<HierarchyLinkData> links, 
            HashSet<Guid> addedLinks, 
            ImportContext importContext)
        {
            bool updateLastOperationInfo = query is InsertQueryBuilder; // При обновлении записи "LastDate" и "LastCommand" не устанавливаем.

            FillSystemParameters(gateway, query, links, importContext);

            FillDesktopParameters(gateway, query, links, addedLinks);
            
            if (gateway.HierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
            {
                FillNomenclatureHierarchyParameters(query, links);
            }

            if (gateway.HierarchyGroup.SupportsStructureTypes)
            {
                FillStructureTypeParameters(query, links);
            }

            if (gateway.HierarchyGroup.SupportsRevisions && gateway.HierarchyGroup.SupportsConfigurationSettings)
            {
                FillAutoSelectRevisionsParameters(query, links);
            }

            if (gateway.HierarchyGroup.SupportsDesignContexts)
            {
                FillDesignContextParameters(query, links);
            }

            if (gateway.HierarchyGroup.SupportsActivityDates)
            {
                FillActivityDatesParameters(query, links);
            }

            DateTime now = DateTime.Now;
            // One captured time serves every link, so all rows of a batch share the same LastDate.
            // On update the function is null and LastDate is not set.
            Func<HierarchyLinkData, DateTime> lastDateFunction = updateLastOperationInfo ? (l => now) : (Func<HierarchyLinkData, DateTime>)null;

            UserParametersWriter.SetFieldValues(gateway, query, gateway.HierarchyGroup, links, l => l.Parameters, lastDateFunction, importContext);
        }

        /// <summary>
        /// Устанавливает параметры системных полей в запросе на запись записей справочника в соответствии с его значениями.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="links">Значения записей справочника.</param>
        /// <param name="addedLinks">Множество идентификаторов добавленных связей.</param>
        /// <param name="importContext">Параметры импортируемых данных.</param>
        public static void SetQueryParametersForCopy(
            ComplexHierarchyReferenceGateway gateway, 
            FieldValuesQueryBuilder query, 
            List<HierarchyLinkData> links, 
            HashSet<Guid> addedLinks,
            ImportContext importContext)
        {
            // For a copy the link identifier and Guid are not regenerated, desktop flags are not
            // set and structure types are not written. The last-operation date is also left unset
            // because null is passed below.
            FillSystemParameters(gateway, query, links, importContext, true);
            if (gateway.HierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
            {
                FillNomenclatureHierarchyParameters(query, links);
            }

            if (gateway.HierarchyGroup.SupportsRevisions && gateway.HierarchyGroup.SupportsConfigurationSettings)
            {
                FillAutoSelectRevisionsParameters(query, links);
            }

            if (gateway.HierarchyGroup.SupportsDesignContexts)
            {
                // A copy writes only the design context and the deleted-in-context flag. The
                // substituted link and the conflict columns are left out.
                FillDesignContextParameters(query, links, true);
            }

            if (gateway.HierarchyGroup.SupportsActivityDates)
            {
                FillActivityDatesParameters(query, links);
            }

            UserParametersWriter.SetFieldValues(gateway, query, gateway.HierarchyGroup, links, l => l.Parameters, null, importContext);
        }

        /// <summary>
        /// Устанавливает системные параметры в запросе на запись записей справочника в соответствии с его значениями в списке.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос на запись.</param>
        /// <param name="links">Значения записей справочника.</param>
        /// <param name="importContext">Параметры импортируемых данных.</param>
        private static void FillSystemParameters(
            ComplexHierarchyReferenceGateway gateway, FieldValuesQueryBuilder query, List<HierarchyLinkData> links, ImportContext importContext,
            bool skipAddingIdAndGuidParameters = false)
        {
            bool insert = query is InsertQueryBuilder;
            bool canCreatePrimaryKeyValue = QueryFieldValuesManager.CanCreatePrimaryKeyValue(gateway.HierarchyGroup, query);

            var now = gateway.ObjectActionDateTimeProvider.GetDateTimeNow();
            int userId = gateway.UserId;
            var database = gateway.Database;
            string tableName = gateway.HierarchyGroup.TableName;
            bool sendVersionAndDates = importContext != null && importContext.SendVersionAndDates;

            if (canCreatePrimaryKeyValue)
            {
                // One key value is created per link, so the key column has as many values as the
                // other columns have rows.
                QueryFieldValuesManager.CreatePrimaryKeyValues(query, gateway.HierarchyGroup.TableName, SystemFields.Id, links.Count);
            }

            foreach (var systemField in ComplexHierarchyReferenceGateway.DefaultSystemFields)
            {
                switch (systemField)
                {
                    case SystemFields.Id:
                        if (!insert || skipAddingIdAndGuidParameters)
                        {
                            continue;
                        }

                        // The selector runs only when the query enumerates the sequence. It
                        // assigns a fresh identifier to each link and writes it back into l.Id, so
                        // the links hold their stored identifiers only after SetFieldValues has
                        // consumed the sequence.
                        query.SetFieldValues(SystemFields.Id, 
                            links.Select(l =>
                            {
                                l.Id = HierarchyRecordsIdGenerator.GetNewLinkId(gateway.HierarchyGroup, gateway);
                                return l.Id;
                            }));
                            
                        continue;

                    case SystemFields.ObjectId:
                        if (!insert)
                        {
                            continue;
                        }

                        query.SetFieldValues(SystemFields.ObjectId, links.Select(l => l.ObjectId));
                        continue;

                    case SystemFields.Version:
                        query.SetFieldValues(SystemFields.Version, links.Select(l => l.Version));
                        continue;

                    case SystemFields.Guid:
                        if (!insert || skipAddingIdAndGuidParameters)
                        {
                            continue;
                        }

                        // The selector is deferred in the same way. An empty Guid on a link is
                        // replaced by a new one, and the value is written back to the link before
                        // it is escaped for the query.
                        query.SetFieldValues(SystemFields.Guid, 
                            links.Select(l =>
                            {
                                if (l.Guid == Guid.Empty)
                                {
                                    l.Guid = Guid.NewGuid();
                                }

                                return query.Escape(l.Guid);
                            }));
                            
                        continue;

                    case SystemFields.ParentId:
                        if (!insert)
                        {
                            continue;
                        }

                        query.SetFieldValues(SystemFields.ParentId, links.Select(l => l.ParentId));
                        continue;

                    case SystemFields.AuthorId:
                        if (!insert)
                        {
                            continue;
                        }

                        // In the batch path the author of every link is the current user, whatever
                        // AuthorId each link carries.
                        query.SetFieldValues(SystemFields.AuthorId, links.Select(l => userId));
                        continue;

                    case SystemFields.CreationDate:
                        {
                            if (sendVersionAndDates)
                            {
                                query.SetFieldValues(SystemFields.CreationDate, links.Select(l => query.Escape(l.CreationDate)));
                                continue;
                            }

                            if (!insert)
                            {
                                continue;
                            }

                            // The timestamp is escaped once and shared, so every row of a batch
                            // gets the same creation date.
                            var value = query.Escape(now);
                            query.SetFieldValues(SystemFields.CreationDate, links.Select(l => value));
                            continue;
                        }

                    case SystemFields.EditorId: 
                        // In the batch path the editor of every link is the current user.
                        query.SetFieldValues(SystemFields.EditorId, links.Select(l => userId));
                        continue;

                    case SystemFields.EditDate:
                        {
                            if (sendVersionAndDates)
                            {
                                query.SetFieldValues(SystemFields.EditDate, links.Select(l => query.Escape(l.EditDate)));
                                continue;
                            }

                            // One escaped timestamp is shared by all rows, so a batch has a single
                            // edit date.
                            var value = query.Escape(now);
                            query.SetFieldValues(SystemFields.EditDate, links.Select(l => value));
                            continue;
                        }
                        

                    case SystemFields.OnBehalfOf:
                        {
                            if (!insert || !SystemFieldExists(database, tableName, SystemFields.OnBehalfOf)) continue;
                            // A link whose OnBehalfOf equals the current user is stored with 0, so
                            // acting on one's own behalf never gets a delegating user recorded.
                            // For example, with userId 5, OnBehalfOf 5 is stored as 0 and
                            // OnBehalfOf 7 is stored as 7.
                            query.SetFieldValues(SystemFields.OnBehalfOf, links.Select(l => l.OnBehalfOf != userId ? l.OnBehalfOf : 0));
                            continue;
                        }

                    case SystemFields.CredentialId:
                        {
                            if (!insert || !SystemFieldExists(database, tableName, SystemFields.CredentialId)) continue;
                            // The credential is tested against OnBehalfOf, not against
                            // CredentialId. It is kept only when the link acts for another user,
                            // so with userId 5 and OnBehalfOf 5 the stored credential is 0
                            // whatever the link holds.
                            query.SetFieldValues(SystemFields.CredentialId, links.Select(l => l.OnBehalfOf != userId ? l.CredentialId : 0));
                            continue;
                        }

                    case SystemFields.IsMain:
                        {
                            if (sendVersionAndDates)
                            {
                                query.SetFieldValues(SystemFields.IsMain, links.Select(l => (bool)l.IsMain ? 1 : 0));
                            }

                            continue;
                        }
                }
            }
        }

        /// <summary>
        /// Добавляет запись пользовательских полей запроса на выполнения системных полей иерархической ссылки номерклатуры.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос, в параметры полей записи которого будут добавлены параметры системных полей для
        /// иерархической ссылки номерклатуры.</param>
        /// <param name="addAlias">Признак необходимости добавления псевдонима системного поля.</param>
        public static void AddNomenclatureSystemFields(ComplexHierarchyReferenceGateway gateway, SelectQueryBuilder query, bool addAlias = false)
        {
            // Structure columns, including the translator, are read only for the nomenclature
            // hierarchy, which matches where they are written.
            if (gateway.HierarchyGroup.Key.Guid == SystemParameterGroups.NomenclatureHierarchy)
            {
                if (addAlias)
                {
                    query.AddField(gateway.HierarchyGroup, SystemFields.ObjectStructure, addAlias);
                    query.AddField(gateway.HierarchyGroup, SystemFields.InsertedObjectStructure, addAlias);
                    query.AddField(gateway.HierarchyGroup, SystemFields.StructureTranslator, addAlias);
                }
                else
                {
                    query.AddField(SystemFields.ObjectStructure);
                    query.AddField(SystemFields.InsertedObjectStructure);
                    query.AddField(SystemFields.StructureTranslator);
                }
            }
        }

        /// <summary>
        /// Добавляет запись пользовательских полей запроса на выполнения системных полей связей сложной иерархии.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос, в параметры полей записи которого будут добавлены параметры системных полей для
        /// иерархического справочника.</param>
        /// <param name="addAlias">Признак необходимости добавления псевдонима системного поля.</param>
        public static void AddComplexHierarchyLinkSystemFields(ComplexHierarchyReferenceGateway gateway, SelectQueryBuilder query, bool addAlias = false)
        {
            if (gateway.HierarchyGroup.SupportsStructureTypes)
            {
                if (addAlias)
                {
                    query.AddField(gateway.HierarchyGroup, SystemFields.StructureType, addAlias);
                }
                else
                {
                    query.AddField(SystemFields.StructureType);
                }
            }
        }

        /// <summary>
        /// Добавляет запись пользовательских полей запроса на выполнения системных полей автоподбора ревизий.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос, в параметры полей записи которого будут добавлены параметры системных полей для
        /// иерархического справочника.</param>
        /// <param name="addAlias">Признак необходимости добавления псевдонима системного поля.</param>
        public static void AddRevisionsSystemFields(ComplexHierarchyReferenceGateway gateway, SelectQueryBuilder query, bool addAlias = false)
        {
            // The read condition matches the write condition, so both revision columns are either
            // read and written together or not at all.
            if (gateway.HierarchyGroup.SupportsRevisions && gateway.HierarchyGroup.SupportsConfigurationSettings)
            {
                if (addAlias)
                {
                    query.AddField(gateway.HierarchyGroup, SystemFields.AutoSelectRevision, addAlias);
                    query.AddField(gateway.HierarchyGroup, SystemFields.LogicalObjectGuid, addAlias);
                }
                else
                {
                    query.AddField(SystemFields.AutoSelectRevision);
                    query.AddField(SystemFields.LogicalObjectGuid);
                }
            }
        }

        /// <summary>
        /// Добавляет запись пользовательских полей запроса на выполнения системных полей, связанных с контекстами проектирования.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос, в параметры полей записи которого будут добавлены параметры системных полей для
        /// иерархического справочника.</param>
        /// <param name="addAlias">Признак необходимости добавления псевдонима системного поля.</param>
        public static void AddDesignContextSystemFields(ComplexHierarchyReferenceGateway gateway, SelectQueryBuilder query, bool addAlias = false)
        {
            if (!gateway.HierarchyGroup.SupportsDesignContexts)
            {
                return;
            }

            var hierarchyGroup = gateway.HierarchyGroup;

            if (addAlias)
            {
                query.AddField(hierarchyGroup, SystemFields.DesignContextId, addAlias);
                query.AddField(hierarchyGroup, SystemFields.SubstitutedLinkId, addAlias);
                query.AddField(hierarchyGroup, SystemFields.DeletedInDesignContext, addAlias);
                query.AddField(hierarchyGroup, SystemFields.ConflictWithSubstitutedLink, addAlias);
            }
            else
            {
                query.AddField(SystemFields.DesignContextId);
                query.AddField(SystemFields.SubstitutedLinkId);
                query.AddField(SystemFields.DeletedInDesignContext);
                query.AddField(SystemFields.ConflictWithSubstitutedLink);
            }
        }

        /// <summary>
        /// Добавляет запись пользовательских полей запроса на выполнения системных полей интервала действия.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос, в параметры полей записи которого будут добавлены параметры системных полей для
        /// иерархического справочника.</param>
        /// <param name="addAlias">Признак необходимости добавления псевдонима системного поля.</param>
        public static void AddActivityDatesSystemFields(ComplexHierarchyReferenceGateway gateway, SelectQueryBuilder query, bool addAlias = false)
        {
            if (!gateway.HierarchyGroup.SupportsActivityDates)
            {
                return;
            }

            var hierarchyGroup = gateway.HierarchyGroup;
            // Используем "псевдо"-псевдоним для полей.
            string pseudoAlias = query.Alias(hierarchyGroup);
            var systemFunctions = query.Database.SystemFunctions;
            var valuesManager = query.Database.ValuesManager;

            if (addAlias)
            {
                string lowerBoundOriginal = query.Field(pseudoAlias, SystemFields.StartDate);
                string upperBoundOriginal = query.Field(pseudoAlias, SystemFields.EndDate);

                // The stored sentinels are turned back into NULL when read. The minimum start
                // reads as no start and the maximum end reads as no end, which mirrors the
                // defaults applied on write.
                string lowerBoundConverted = systemFunctions.NullIf(lowerBoundOriginal, valuesManager.DateTimeMinValue);
                string upperBoundConverted = systemFunctions.NullIf(upperBoundOriginal, valuesManager.DateTimeMaxValue);

                query.AddValueField(lowerBoundConverted, pseudoAlias.Alias(SystemFields.StartDate));
                query.AddValueField(upperBoundConverted, pseudoAlias.Alias(SystemFields.EndDate));
            }
            else
            {
                string lowerBoundOriginal = query.Field(SystemFields.StartDate);
                string upperBoundOriginal = query.Field(SystemFields.EndDate);

                string lowerBoundConverted = systemFunctions.NullIf(lowerBoundOriginal, valuesManager.DateTimeMinValue);
                string upperBoundConverted = systemFunctions.NullIf(upperBoundOriginal, valuesManager.DateTimeMaxValue);

                // Without an alias, each converted expression is exposed under the plain column
                // name so that readers still map it to the date field.
                query.AddValueField(lowerBoundConverted, lowerBoundOriginal);
                query.AddValueField(upperBoundConverted, upperBoundOriginal);
            }
        }

        /// <summary>
        /// Проверяет существование системного поля в таблице базы данных.
        /// </summary>
        /// <param name="database">Сведения о подключении к базе данных.</param>
        /// <param name="tableName">Наименование таблице базы данных.</param>
        /// <param name="systemField">Значение системного поля.</param>
        /// <returns>Признак существования системного поля.</returns>
        public static bool SystemFieldExists(DatabaseGateway database, string tableName, SystemFields systemField)
        {
            // Only these columns are checked against the live table, since they may be missing
            // from older tables. Every other system field is assumed to exist.
            switch (systemField)
            {
                case SystemFields.OnBehalfOf:
                case SystemFields.CredentialId:
                case SystemFields.DynamicLinkOperationInitiator:

                    // The lookup goes through the shared column cache, so each table and column
                    // pair is asked of the database once and reused after that.
                    return _columnsCache.CheckColumnExists(database, tableName, systemField, true);

                default:

                    return true;
            }
        }

        /// <summary>
        /// Добавляет в запрос константу-заглушку системного поля для таблицы, не содержащей указанного поля.
        /// </summary>
        /// <param name="parameterGroup">Описание группы параметров.</param>
        /// <param name="query">Запрос на выборку данных.</param>
        /// <param name="systemField">Системное поле.</param>
        /// <param name="addAlias">Признак того, что нужно добавить псевдоним.</param>
        public static void AddSystemFieldSubstitute(ParameterGroup parameterGroup, SelectQueryBuilder query, SystemFields systemField, bool addAlias)
        {
            // The constant 0 is added under the field's name, so the row shape stays the same
            // whether or not the table has the column.
            query.AddValueField(0, query.Field(null, parameterGroup, systemField, addAlias), true);
        }

        /// <summary>
        /// Устанавливает параметры полей записи пользовательского справочника в запрос.
        /// </summary>
        /// <param name="gateway">Шлюз данных, через который выполняется операция в базе данных.</param>
        /// <param name="query">Запрос.</param>
        /// <param name="addAlias">Признак необходимости добавления псевдонимов полей записи.</param>
        /// <param name="loadUserParameters">Признак необходимости добавления пользовательских данных (true)
        /// или только данных системных полей (false).</param>
        public static void AddFields(ComplexHierarchyReferenceGateway gateway, SelectQueryBuilder query, bool addAlias = false, bool loadUserParameters = true)
        {
            var database = gateway.Database;
            var masterGroup = gateway.MasterGroup;
            string masterTableName = masterGroup.TableName;
            var group = gateway.HierarchyGroup;
            string tableName = group.TableName;

            if (addAlias)
            {
                foreach (var systemField in ComplexHierarchyReferenceGateway.DefaultSystemFields)
                {
                    // A column missing from the hierarchy table is replaced by a 0 placeholder, so
                    // the reader gets a value for every default system field.
                    if (SystemFieldExists(database, tableName, systemField))
                    {
                        query.AddField(group, systemField, addAlias);
                    }
                    else
                    {
                        AddSystemFieldSubstitute(group, query, systemField, addAlias);
                    }
                }

                // These are added after the default system fields and before user parameters. The
                // reader relies on the same field order in both branches.
                AddNomenclatureSystemFields(gateway, query, addAlias);

                AddComplexHierarchyLinkSystemFields(gateway, query, addAlias);

                AddRevisionsSystemFields(gateway, query, addAlias);

                AddActivityDatesSystemFields(gateway, query, addAlias);

                AddDesignContextSystemFields(gateway, query, addAlias);

                if (loadUserParameters)
                {
                    // User parameters come last and are added only when requested, so a query for
                    // system fields alone is smaller.
                    foreach (var parameter in gateway.HierarchyGroup.Parameters)
                    {
                        query.AddField(gateway.HierarchyGroup, parameter, addAlias);
                    }
                }
            }
            else
            {
                foreach (var systemField in ComplexHierarchyReferenceGateway.DefaultSystemFields)
                {
                    // Without an alias, column existence is checked against the master group's
                    // table and the placeholder is named after the master group.
                    if (SystemFieldExists(database, masterTableName, systemField))
                    {
                        query.AddField(systemField);
                    }
                    else
                    {
                        AddSystemFieldSubstitute(masterGroup, query, systemField, addAlias);
                    }
                }

                AddNomenclatureSystemFields(gateway, query, addAlias);

                AddComplexHierarchyLinkSystemFields(gateway, query, addAlias);

                AddRevisionsSystemFields(gateway, query, addAlias);

                AddActivityDatesSystemFields(gateway, query, addAlias);

                AddDesignContextSystemFields(gateway, query, addAlias);

                if (loadUserParameters)
                {
                    foreach (var parameter in gateway.HierarchyGroup.Parameters)
                    {
                        query.AddField(parameter);
                    }
                }
            }
        }

        /// <summary>
        /// Shared instance used for all column-existence checks in this class.
        /// </summary>
        private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

        #endregion
    }
}
