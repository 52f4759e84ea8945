using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;
using SelroLia.DOCs.DatabaseObjects.Import;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Провайдер для выполнения операций с иерархической ссылкой.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// Для управляющей группы не найдена группа иерархии.
    /// </exception>
    public class ComplexHierarchyReferenceGateway : Gateway
    {
        /// <summary>
        /// The CTE alias constants are internal so that the query builders sharing this gateway
        /// emit the same table and column aliases. Renaming one changes the generated SQL for every
        /// one of those callers.
        /// </summary>
        internal const string CteTableName = "Recursive";
        internal const string CteRecursiveHierarchy = "RecursiveHierarchy";
        internal const string CteHierarchy = "Hierarchy";
        internal const string CteFieldPK = "PK";
        internal const string CteFieldID = "ID";
        internal const string CteFieldPath = "ctePath";
        internal const string CteLevel = "Level";

        /// <summary>
        /// Избегать ли циклов.
        /// </summary>
        public static bool AvoidCycles { get; set; }

        /// <summary>
        /// Возможно ли использование не рекурсивных запросов.
        /// </summary>
        internal bool AllowedNonRecursionQueries { get; private set; }

        /// <summary>
        /// Поддержка зашифрованных данных.
        /// </summary>
        private bool _encryptionSupported = true;

        /// <summary>
        /// Создает провайдер для доступа к данным из группы иерархической ссылки на сервере.
        /// </summary>
        /// <param name="masterGroupId"><see cref="ParameterGroup.Key"/> управляющей группы иерархии, содержащей данные для иерархической
        /// ссылки.</param>
        /// <param name="hierarchyGroupId"><see cref="ParameterGroup.Key"/> группы иерархии, содержащей хранящиеся ссылки.</param>
        /// <param name="database">Подключение.</param>
        /// <param name="session"><see cref="ClientSessionData"/> активного клиентского соединения.</param>
        /// <exception cref="InvalidOperationException">Одна из групп не найдена.</exception>
        /// <remarks>
        /// Конструктор загружает группы <see cref="HierarchyGroup"/> и <see cref="MasterGroup"/>
        /// </remarks>
        public ComplexHierarchyReferenceGateway(Int32 masterGroupId, Int32 hierarchyGroupId, DatabaseGateway database, ClientSessionData session) : base (database, session)
        {
            // The groups are loaded through a gateway that shares this connection and session. An
            // unknown key yields null, which is rejected below.
            var parameterGroupsGateway = new ParameterGroupsGateway(this);

            MasterGroup = parameterGroupsGateway.GetParameterGroup(masterGroupId, true);
            HierarchyGroup = parameterGroupsGateway.GetParameterGroup(hierarchyGroupId, true, true, true);

            // Both groups are required. Every query method dereferences MasterGroup and
            // HierarchyGroup without checking them again.
            if (MasterGroup == null || HierarchyGroup == null)
            {
                throw new InvalidOperationException();
            }

            AccessGateway = new AccessGateway(this);

            // This must run after MasterGroup is assigned, because the check reads it.
            InitializeAllowedNonRecursionQueries();
        }

        /// <summary>
        /// Создает провайдер для доступа к данным из группы иерархической ссылки на сервере.
        /// </summary>
        /// <param name="masterGroupId"><see cref="Guid"/> управляющей группы иерархии, содержащей данные для иерархической
        /// ссылки.</param>
        /// <param name="database">Подключение.</param>
        /// <param name="session"><see cref="ClientSessionData"/> активного клиентского соединения.</param>
        /// <exception cref="InvalidOperationException">Одна из групп не найдена.</exception>
        /// <remarks>
        /// Конструктор загружает группы <see cref="HierarchyGroup"/> и <see cref="MasterGroup"/>
        /// </remarks>
        public ComplexHierarchyReferenceGateway(Guid masterGroupId, DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(this);

            // Only the direct child groups of the master group are read. The first one of
            // hierarchy type becomes the hierarchy group, so if several exist, the order returned
            // here decides which one is used.
            var childGroups = parameterGroupsGateway.GetParameterGroupTree(new GuidKey(0, masterGroupId), LoadChildParameterGroupsMode.None, false, true);
            MasterGroup = parameterGroupsGateway.GetParameterGroup(masterGroupId, true);
            var hierarchyGroup = childGroups.FirstOrDefault(g => g.GroupType == ParameterGroupType.HierarchyTable);
            HierarchyGroup = hierarchyGroup != null
                ? parameterGroupsGateway.GetParameterGroup(hierarchyGroup.Key.Guid, true, true, true, true)
                : null;

            // A missing master group, or a master group without a hierarchy-type child, ends
            // construction here.
            if (MasterGroup == null || HierarchyGroup == null)
            {
                throw new InvalidOperationException();
            }

            AccessGateway = new AccessGateway(this);

            InitializeAllowedNonRecursionQueries();
        }

        /// <summary>
        /// Создает провайдер для доступа к данным из иерархической ссылки на сервере.
        /// </summary>
        /// <param name="masterGroup"><see cref="ParameterGroup"/> иерархии ссылок.</param>
        /// <param name="database">Подключение.</param>
        /// <param name="session"><see cref="ClientSessionData"/> активного клиентского соединения.</param>
        public ComplexHierarchyReferenceGateway(ParameterGroup masterGroup, DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
            AccessGateway = new AccessGateway(this);

            // Initialize throws InvalidOperationException when no hierarchy group is found for the
            // master group.
            Initialize(masterGroup);
            InitializeAllowedNonRecursionQueries();
        }

        /// <summary>
        /// Создает провайдер для иерархической ссылки.
        /// </summary>
        /// <param name="gateway">Другой объект <see cref="Gateway"/>.</param>
        /// <param name="masterGroup"><see cref="ParameterGroup"/> иерархии ссылок.</param>
        public ComplexHierarchyReferenceGateway(Gateway gateway, ParameterGroup masterGroup) : base(gateway)
        {
            AccessGateway = new AccessGateway(this);
            Initialize(masterGroup);
            InitializeAllowedNonRecursionQueries();
        }

        /// <summary>
        /// Создает провайдер для иерархической ссылки.
        /// </summary>
        /// <param name="gateway">Другой объект <see cref="Gateway"/>.</param>
        /// <param name="masterGroup"><see cref="ParameterGroup"/> иерархии ссылок.</param>
        /// <param name="hierarchyGroup">Группа ссылок иерархии.</param>
        public ComplexHierarchyReferenceGateway(Gateway gateway, ParameterGroup masterGroup, ParameterGroup hierarchyGroup) : base(gateway)
        {
            // Neither group is checked for null here. The caller is responsible for supplying a
            // matching pair.
            MasterGroup = masterGroup;
            HierarchyGroup = hierarchyGroup;
            AccessGateway = new AccessGateway(this);
            InitializeAllowedNonRecursionQueries();
        }

        /// <summary>
        /// Non-recursive queries are allowed only on MSSQL, and only when the reader confirms the
        /// master group supports them. On every other server this flag stays false.
        /// </summary>
        private void InitializeAllowedNonRecursionQueries()
        {
            AllowedNonRecursionQueries = DatabaseServer == DatabaseServerType.SqlServer && SelroLia.DOCs.DatabaseObjects.Gateways.Readers.BaseReferenceDataReader.CanExecuteNonRecursionQueries(MasterGroup, true);
        }

        private void Initialize(ParameterGroup masterGroup)
        {
            MasterGroup = masterGroup;
            // The hierarchy group is looked up by the master group's numeric id. A null result
            // throws immediately instead of leaving the gateway half-initialized.
            HierarchyGroup = new ParameterGroupsGateway(this).GetHierarchyGroup(MasterGroup.Key.Id, true) ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Провайдер для получения доступа.
        /// </summary>
        protected internal AccessGateway AccessGateway { get; }

        /// <summary>
        /// Управляющая группа иерархии.
        /// </summary>
        public ParameterGroup MasterGroup { get; private set; }

        /// <summary>
        /// Группа иерархии, хранящая ссылки.
        /// </summary>
        public ParameterGroup HierarchyGroup { get; private set; }

        #region Запросы

        /// <summary>
        /// Получить ссылки.
        /// </summary>
        /// <param name="links">Дополнительные условия для ограничения ссылок.</param>
        /// <param name="loadUserParameters">Указывает, необходимо ли в выборку включать пользовательские параметры.</param>
        /// <returns>Список ссылок.</returns>
        public List<HierarchyLinkData> GetLinks(ICollection<HierarchyLinkData> links, bool loadUserParameters = true)
        {
            return LinksReader.GetLinks(this, links, loadUserParameters);
        }

        /// <summary>
        ///  Получить ссылки.
        /// </summary>
        /// <param name="objects">Выбранные объекты.</param>
        /// <param name="relation">Необходимые ссылки для выбранных объектов.</param>
        /// <returns>Список ссылок.</returns>
        public ICollection<HierarchyLinkData> GetLinks(ICollection<int> objects, LinksRelation relation)
        {
            // This overload always reads links non-recursively and includes user parameters.
            return GetLinks(objects, relation, false);
        }

        /// <summary>
        /// Получить ссылки.
        /// </summary>
        /// <param name="objects">Выбранные объекты.</param>
        /// <param name="relation">Необходимые ссылки для выбранных объектов.</param>
        /// <param name="loadUserParameters">Указывает, необходимо ли в выборку включать пользовательские параметры.</param>
        /// <param name="recursive">Получить ссылки рекурсивно.</param>
        /// <returns>Список ссылок.</returns>
        public ICollection<HierarchyLinkData> GetLinks(ICollection<int> objects, LinksRelation relation, bool recursive, bool loadUserParameters = true)
        {
            return LinksReader.GetLinks(this, objects, relation, recursive, loadUserParameters);
        }

        /// <summary>
        /// Получает идентификаторы всех ссылок на указанный объекты. Объект может быть и родителем и потомком.
        /// </summary>
        /// <param name="objects">Идентификаторы объектов, для которых необходимо получить ссылки.</param>
        /// <param name="relation">Указывает, нужно ли получать только ссылки между объектами, только родителей или только детей объектов.</param>
        /// <param name="recursive">Указывает, нужно ли получать ссылки только непосредственно на каждый объект или же учитывать ссылки на то, что вложено в объекты.</param>
        /// <returns>Идентификаторы всех ссылок на указанные объекты.</returns>
        public IReadOnlyCollection<Int32> GetLinksIds(ICollection<Int32> objects, LinksRelation relation, Boolean recursive)
        {
            return LinksReader.GetLinksIds(this, objects, relation, recursive);
        }

        /// <summary>
        /// Типы запроса ссылок
        /// </summary>
        public enum LinksRelation
        {
            /// <summary>
            /// Все ссылки между объектами
            /// </summary>
            Between,

            /// <summary>
            /// Все ссылки объектов как наследников
            /// </summary>  
            Parents,

            /// <summary>
            /// Все ссылки объектов как родителей
            /// </summary>
            Children,
        }

        /// <summary>
        /// Добавить дополнительные условия при получении таблицы ссылок
        /// </summary>
        /// <param name="terms">Условия запроса.</param>
        /// <param name="tableAlias">Псевдоним запроса.</param>
        internal void AddAdditionalTerms(TermBlock terms, String tableAlias)
        {
            // This overload always excludes deleted objects and applies no product structure
            // filter (id 0).
            AddAdditionalTerms(terms, tableAlias, DeletedLoadSettings.NotLoad);
        }

        #endregion

        /// <summary>
        /// Базовые системные поля: the columns of a hierarchy link that the link reader and writer handle, in the order they are read.
        /// </summary>
        public static readonly SystemFields[] DefaultSystemFields =
        {
            SystemFields.Id,
            SystemFields.ParentId,
            SystemFields.Guid,
            SystemFields.ObjectId,
            SystemFields.Version,
            SystemFields.ClientViewId,
            SystemFields.Deleted,
            SystemFields.IsMain,
            SystemFields.AuthorId,
            SystemFields.CreationDate,
            SystemFields.EditorId,
            SystemFields.EditDate,
            SystemFields.OnBehalfOf,
            SystemFields.CredentialId
        };

        /// <summary>
        /// Добавить дополнительные условия при получении таблицы ссылок
        /// </summary>
        /// <param name="terms">Условия запроса.</param>
        /// <param name="tableAlias">Псевдоним запроса.</param>
        /// <param name="deleted">Как обрабатывать удаленные объекты.</param>
        /// <param name="productStructureId">Id структуры изделия.</param>
        internal void AddAdditionalTerms(TermBlock terms, String tableAlias, DeletedLoadSettings deleted, Int32 productStructureId = 0)
        {
            ReferenceHierarchyTermsBuilder.AddAdditionalTerms(this, terms, tableAlias, deleted, productStructureId);
        }

        internal void AddHierarchyTerms(SelectQueryBuilder query, Int32 objectId, Int32 inheritanceLevel)
        {
            ReferenceHierarchyTermsBuilder.AddHierarchyTerms(this, query, objectId, inheritanceLevel);
        }

        /// <summary>
        /// Сохранить ссылки.
        /// </summary>
        /// <param name="links">Ссылки <see cref="List{T}"/>, которые необходимо сохранить.</param>
        /// <param name="getResult">Вернуть результат.</param>
        /// <param name="changeStructureTypes">Необходимо ли изменять типы сохраняемых структур при переносе.</param>
        /// <param name="importContext"><see cref="ImportContext"/> если выполняем импорт Product Structure с параметром UpdateObjects равным <see langword="true"/></param>
        /// <param name="editableStructures"><see cref="List{T}"/> Список доступных для редактирования идентификаторов структур</param>
        /// <param name="dataCache">Данные кэша объектов типового справочника.</param>
        /// <returns>Cохраненные ссылки или null.</returns>
        public List<HierarchyLinkData> SaveLinks(
            ICollection<HierarchyLinkData> links,
            bool getResult = false,
            bool changeStructureTypes = true,
            ImportContext importContext = null,
            List<Int32> editableStructures = null,
            ReferenceDataCache dataCache = null)
        {
            return SaveBuilder.SaveLinks(this, links, getResult, changeStructureTypes, importContext, editableStructures, dataCache);
        }

        #region CheckLinks
        /// <summary>
        /// Проверка была ли циклическая ссылка при перемещении объекта-папки.
        /// </summary>
        /// <param name="links">Ссылки иерархии, которые требуется проверить.</param>
        /// <returns>Список Guid циклических ссылок.</returns>
        public List<Guid> CheckLooping(List<CheckHierarchyLinkData> links)
        {
            return LoopingChecker.Check(this, links);
        }

        /// <summary>
        /// Возвращает ссылки с указанным набором родителей и детей, а также информацию о самих родителях и детях.
        /// </summary>
        /// <param name="parents">Идентификаторы родительских объектов.</param>
        /// <param name="children">Идентификаторы добавляемых объектов.</param>
        /// <param name="structureTypeId">Идентификатор типа структуры. 0 - любая структура.</param>
        /// <param name="isPrototypes">Является ли проект прототипом.</param>
        public IReadOnlyCollection<CheckLinkResultData> CheckLinks(IReadOnlyCollection<Int32> parents, IReadOnlyCollection<Int32> children, Int32 structureTypeId = 0, Boolean isPrototypes = true)
        {
            return CheckLinkReader.CheckLinks(this, parents, children, structureTypeId, isPrototypes);
        }
        #endregion

        #region Методы установки связи.

        /// <summary>
        /// Изменить основную ссылку
        /// </summary>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <param name="mainLinkGuid">Глобальный идентификатор новой основной ссылки.</param>
        /// <param name="checkAccess">Проверять ли права доступа</param>
        /// <returns>Вернет <see langword="true"/> - основная ссылка успешно изменена, иначе - <see langword="false"/></returns>
        public Boolean ChangePrimaryLink(Int32 objectId, Guid mainLinkGuid, Boolean checkAccess = true)
        {
            return PrimaryLinkBuilder.ChangePrimaryLink(this, objectId, mainLinkGuid, checkAccess);
        }

        /// <summary>
        /// Массовое изменение основных ссылок
        /// </summary>
        /// <param name="defaultPrimaryLinks">Словарь, где <see cref="Int32"/> идентификатор объекта, <see cref="HierarchyLinkData" /> - основная ссылка</param>
        /// <param name="checkAccess">Проверять ли права доступа</param>
        /// <returns>Результат изменения основных ссылок.</returns>
        public Dictionary<Int32, HierarchyLinkData> ChangePrimaryLinks(Dictionary<Int32, HierarchyLinkData> defaultPrimaryLinks, Boolean checkAccess = true)
        {
            return PrimaryLinkBuilder.ChangePrimaryLinks(this, defaultPrimaryLinks, checkAccess);
        }

        /// <summary>
        /// Устанавливает одну из ссылок объекта основной.
        /// </summary>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <param name="links">Связи в иерархии с указанием входа объекта в связь. Одна из этих связей будет установлена основной.</param>
        /// <param name="checkAccess">Проверять ли права доступа</param>
        /// <returns>Результат выполнения.</returns>
        public Boolean SetDefaultPrimaryLink(Int32 objectId, List<HierarchyLinkData> links, Boolean checkAccess = true)
        {
            return PrimaryLinkBuilder.SetDefaultPrimaryLink(this, objectId, links, checkAccess);
        }
        #endregion

        #region Прочее

        /// <summary>
        /// Определяет наличие дочерних объектов и подпапок для заданных объектов.
        /// </summary>
        /// <param name="objects">Словарь, в котором для объекта с указанным идентификатором требуется определить наличие дочерних объектов.</param>
        public void SetChildrenCount(IDictionary<Int32, ReferenceDataObject> objects)
        {
            // An empty dictionary issues no query.
            if (objects.Count == 0)
            {
                return;
            }

            List<Int32> folderClasses = null;
            List<Int32> classes;

            // For groups with classes, only objects whose class is a folder class are examined. If
            // the group defines no folder classes at all, the method returns and the flags of
            // every object stay as they were.
            if (MasterGroup.SupportsClasses)
            {
                folderClasses = new ClassesGateway(this).GetFolderClasses(MasterGroup.Key.Id);

                if (folderClasses.Count > 0)
                {
                    // Objects of non-folder classes are skipped, so their HasChildren and
                    // HasSubfolders keep their previous values.
                    classes = objects.Where(x => folderClasses.Contains(x.Value.ClassId)).Select(x => x.Key).ToList();
                }
                else
                {
                    return;
                }
            }
            else
            {
                classes = objects.Keys.ToList();
            }

            // Nothing to query when no object passed the folder-class filter.
            if (classes.IsNullOrEmpty())
            {
                return;
            }

            // The ids are sent in chunks no larger than MaxRowsPerInsert, which bounds the size of
            // the IN list in each query. For example, 2500 ids with a limit of 1000 run as three
            // queries of 1000, 1000 and 500.
            foreach (IReadOnlyList<Int32> offsetIds in classes.SplitBySegments(Database.Features.MaxRowsPerInsert))
            {
                // Each row holds one parent id (column 0) with the number of its links (column 1).
                // A parent with no links returns no row, so its flags are not reset to false.
                SelectQueryBuilder query = SelectQueryBuilder
                    .Create(HierarchyGroup, CteHierarchy, Database)
                    .AddField(CteHierarchy, SystemFields.ParentId)
                    .AddField(SysFunc.Count(Field("children", SystemFields.Id)))
                    .WithOneOfTerm(CteHierarchy, SystemFields.ParentId, offsetIds)
                    .AddGroup(CteHierarchy, SystemFields.ParentId);
                query.EncryptionSupported = EncryptionSupported;
                // The inner join drops links whose child row no longer exists in the master group
                // table, so those links are not counted as children.
                query.AddJoin(MasterGroup, "children", JoinType.Inner)
                     .On.AddTerm("children", SystemFields.Id, OperationType.Equal, CteHierarchy, SystemFields.Id);

                // folderClasses is non-null only when the group supports classes, because the
                // method returned earlier otherwise. So column 2 exists exactly when the read at
                // the bottom of the loop expects it.
                if (folderClasses != null)
                {
                    // The left join keeps every child row. COUNT over subfolders.Id counts only
                    // the children whose class is a folder class, and gives 0 when none match.
                    Join join = query.AddJoin(MasterGroup, "subfolders", JoinType.LeftOuter);
                    join.On.AddTerm("subfolders", SystemFields.Guid, OperationType.Equal, "children", SystemFields.Guid);
                    join.On.AddOneOfTerm("subfolders", SystemFields.ClassId, folderClasses);
                    query.AddField(SysFunc.Count(Field("subfolders", SystemFields.Id)));
                }

                // The extra terms are added after the joins and apply to the hierarchy alias. By
                // default they exclude deleted objects.
                AddAdditionalTerms(query.Where, CteHierarchy);

                using (var reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var id = reader.GetInt32(0);
                        // The indexer cannot miss here, because every grouped ParentId comes from
                        // offsetIds, which are keys of objects.
                        var refObject = objects[id];
                        refObject.HasChildren = reader.GetInt32(1) > 0;
                        if (MasterGroup.SupportsClasses)
                        {
                            // Column 2 is read only under the same condition that added it to the
                            // select list.
                            refObject.HasSubfolders = reader.GetInt32(2) > 0;
                        }
                    }
                }
            }
        }

        #endregion

        #region EncryptionSupported

        /// <summary>
        /// Поддержка зашифрованных данных.
        /// </summary>
        public override bool EncryptionSupported
        {
            get
            {
                return _encryptionSupported;
            }

            set
            {
                _encryptionSupported = value;
            }
        }

        /// <summary>
        /// Перечитывает настройки приложения.
        /// </summary>
        /// <param name="assembly">Сборка, настройки которой читаются.</param>
        public static void ReloadAppConfiguration(Assembly assembly = null)
        {
            // A missing setting gives false. A null assembly is passed straight to the helper.
            AvoidCycles = new ConfigurationManagerHelper(assembly).GetBoolSetting(nameof(AvoidCycles), false);
        }

        #endregion EncryptionSupported

        #region Override

        /// <summary>
        /// Возвращает строковое представление для текущего объекта.
        /// </summary>
        /// <returns>Строковое представление текущего объекта.</returns>
        public override String ToString()
        {
            // The string shows the hierarchy group, not the master group.
            return string.Format("HierarchyGateway: {0}", HierarchyGroup);
        }

        #endregion Override
    }
}
