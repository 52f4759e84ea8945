using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    public sealed class ImportInstanceObjectAction : ImportObjectAction
    {
        private const string _rootInstancesDataTableName = "RootIsntancesData";
        private const string _instancesPathListsTableName = "InstancesPathLists";
        private const string _notRootInstancesDataTableName = "NotRootIsntancesData";
        private const string _recursiveInstancePathsTableName = "RecursiveInstancePaths";

        private const string _instanceListIdFieldName = "ListId";
        private const string _instanceStepIdFieldName = "StepId";
        private const string _instanceHierarchyLinkGuidFieldName = "HierarchyLinkGuid";
        private const string _instanceObjectGuidFieldName = "ImportedObjectGuid";

        private const string _rootSourceObjectIdFieldName = "SourceObjectId";
        private const string _instanceIdFieldName = "InstanceId";

        // Поле рекурсивной таблицы инстансов, хранящее объекты источников, пути которых необходимо построить.
        private const string _recursiveInstancePathsSourceObjectIdFieldName = "SourceObjectId";

        private ParameterGroupsGateway _parameterGroupsGateway;
        private ParameterGroup _linkToHierarchy;
        private ParameterGroup _linkToObject;
        private ParameterGroup _sourceGroup;
        private string _mainGroupAlias;
        private string _instanceGuidFieldName;
        private string _linkToHierarchyAlias;
        private readonly bool _useCte = true;

        public ImportInstanceObjectAction(ImportContext context, ReferenceGateway referenceGateway, ImportGateway importGateway)
        : base(context, referenceGateway, importGateway)
        {
            // алгоритм работы с CTE обгоняет по скорости MySQL, возвращая вложенные запросы в FROM.
            _useCte = !(this.Database.DatabaseServer == DatabaseServerType.MySql);
        }

        private ParameterGroup Group => ReferenceGateway.Group;

        private DatabaseGateway Database => ReferenceGateway.Database;

        /// <summary>
        /// Lazily created and cached for the lifetime of this action.
        /// </summary>
        private ParameterGroupsGateway ParameterGroupsGateway
        {
            get
            {
                if (_parameterGroupsGateway != null)
                    return _parameterGroupsGateway;

                _parameterGroupsGateway = new ParameterGroupsGateway(ReferenceGateway);
                return _parameterGroupsGateway;
            }
        }

        /// <summary>
        /// Cached after the first load. A null result is not cached and is requested again on the
        /// next access.
        /// </summary>
        private ParameterGroup LinkToHierarchy
        {
            get
            {
                if (_linkToHierarchy != null)
                    return _linkToHierarchy;

                int linkToHierarchyId = Group.ObjectsInstancesData.LinkToHierarchyID;
                _linkToHierarchy = ParameterGroupsGateway.GetParameterGroup(linkToHierarchyId, true);
                return _linkToHierarchy;
            }
        }

        private ParameterGroup LinkToObject
        {
            get
            {
                if (_linkToObject != null)
                    return _linkToObject;

                int linkToObjectId = Group.ObjectsInstancesData.LinkToObjectID;
                _linkToObject = ParameterGroupsGateway.GetParameterGroup(linkToObjectId, true);
                return _linkToObject;
            }
        }

        private ParameterGroup SourceGroup
        {
            get
            {
                if (_sourceGroup != null)
                    return _sourceGroup;

                int sourceGroupId = Group.ObjectsInstancesData.MasterReferenceID;
                _sourceGroup = ParameterGroupsGateway.GetParameterGroup(sourceGroupId, true);
                return _sourceGroup;
            }
        }

        /// <summary>
        /// An empty alias is treated as not yet built and is rebuilt.
        /// </summary>
        private string MainGroupAlias
        {
            get
            {
                if (_mainGroupAlias.IsNotNullOrEmpty())
                    return _mainGroupAlias;

                _mainGroupAlias = AliasBuilder.BuildForGroup(Group);
                return _mainGroupAlias;
            }
        }

        private string InstanceGuidFieldName
        {
            get
            {
                if (_instanceGuidFieldName.IsNotNullOrEmpty())
                    return _instanceGuidFieldName;

                _instanceGuidFieldName = ImportGateway.Field(_instanceObjectGuidFieldName);
                return _instanceGuidFieldName;
            }
        }

        private string LinkToHierarchyAlias
        {
            get
            {
                if (_linkToHierarchyAlias.IsNotNullOrEmpty())
                    return _linkToHierarchyAlias;

                _linkToHierarchyAlias = AliasBuilder.BuildForGroup(LinkToHierarchy);
                return _linkToHierarchyAlias;
            }
        }

        internal override bool TryAddNewTempObject(List<TempImportObject> newObjects, TempImportObject tempObject)
        {
            if (!ReferenceGateway.Group.IsObjectsInstancesImpl)
            {
                newObjects.Add(tempObject);
                return true;
            }

            // For instance groups, new objects are never created this way. The object is marked
            // skipped and false is returned.
            tempObject.Skip = true;
            return false;
        }

        protected override bool ReadExistingDBObjectsInfoQueryData(DbDataReader reader, int defaultParameterIndex,
            Dictionary<object, ReferenceDataObjectDbInfo> existingDbObjects)
        {
            //
            // Ситуации, когда объектов источников - несколько, и для идентификации объекта-инстанса используется объект источник
            // не учитываются, никаких доработок не требуется.
            //
            Guid objectGuid = reader.GetGuid(2);
            // A row whose GUID is not among the imported objects may still belong to one of them.
            // The imported GUID column carried by the row is tried next.
            if (!existingDbObjects.TryGetValue(objectGuid, out ReferenceDataObjectDbInfo objectDb))
            {
                // При обращении к вышестоящему уровню иерархии, в базе данных нет связи с объектом-инстансом.
                // Осуществляем проверку при помощи наследуемого GUID-а. 
                int objectGuidFieldIndex = reader.GetFieldIndex(_instanceObjectGuidFieldName);
                Guid childObjectGuid;
                // The constant column may come back as a string or as a Guid depending on how the
                // server returns it. An empty string or any other type means the row matches no
                // imported object.
                if (reader.GetValue(objectGuidFieldIndex) is string asString)
                {
                    if (asString.IsNullOrEmpty())
                        return false;

                    childObjectGuid = new Guid(asString);
                }
                else if (reader.GetValue(objectGuidFieldIndex) is Guid asGuid)
                {
                    childObjectGuid = asGuid;
                }
                else
                    return false;

                if (!existingDbObjects.TryGetValue(childObjectGuid, out objectDb))
                    return false;

                // The imported entry takes the database GUID so that later steps address the
                // existing instance, not the GUID from the file.
                objectDb.ObjectGuid = objectGuid;
            }

            ReadObjectMainData(reader, defaultParameterIndex, objectDb);
            return true;
        }

        protected override SelectQueryBuilder BuildExistingDBObjectsInfoQuery(IReadOnlyList<ReferenceDataObject> importedObjects,
            ParameterInfo defaultParameter)
        {
            
            // The LinkToObject, LinkToHierarchy and SourceGroup getters read
            // Group.ObjectsInstancesData, so the load must happen before those getters are first
            // used below.
            if (Group.IsObjectsInstancesImpl)
            {
                ParameterGroupsGateway.LoadObjectsInstancesData(Group);
            }

            int sourceLinkId = Context.FindOldObject(LinkToObject.Key.Guid);
            int sourceGroupId = Context.FindOldObject(SourceGroup.Key.Guid);

            // Объекты источники и объекты-инстансы, не измененные при импорте, находятся в БД.
            // Запрос на проверку существования можно построить при помощи GUID-ов, полученных из файлов импорта.
            // Подобным образом можно построить запрос и для инстансов подверженных изменениям, но
            // т.к. объектов инстансов, чьи ссылки на источники не соответствуют файлу импорта становится много, 
            // то продолжать работать через GUID-ы, нельзя.

            // Собираем отдельно инстансы объектов первого уровня иерархии и создаем на них отдельный запрос,
            // т.к. первая пачка данных, ссылающихся непосредственно не имеют родительского объекта-инстанса,
            // и не будет работать алгоритм построения OR(to_link_GUID, parent.to_link_GUID, ...).
            // Описание построения для запроса для вложенных инстансов ниже. 
            var rootInstancesGuidMap = new List<(Guid ObjectGuid, int SourceObjectId)>();
            var notRootInstancesGuidMap = new List<(Guid ObjectGuid, int SourceObjectId, List<(int StepIndex, Guid HierarchyLinkGuid)> Path)>();
            foreach (ReferenceDataObject importedObject in importedObjects)
            {
                // Если пустой путь вложенности (GUID-ы ссылок иерархии), то объект-инстанст является для 1 ого уровня вложенности.
                if (importedObject.InstanceObjectHierarchyLinksPath.IsNullOrEmpty())
                {
                    Guid childObjectGuid = importedObject.Key.Guid;
                    List<int> sourceLinkIds = importedObject.GetLinks(sourceLinkId);
                    // A first-level instance is identified by exactly one source object. With no
                    // source link, or with several, the object is left out of the query and cannot
                    // be matched.
                    if (sourceLinkIds is not {Count: 1})
                        continue;

                    int oldSourceObjectId = sourceLinkIds[0];
                    int newSourceObjectId = Context.FindNewObject(oldSourceObjectId, sourceGroupId, ImportedObjectType.Object);
                    // If the source object was itself imported and got a new id, the new id is
                    // used, because the database holds links to that id. Otherwise the old id
                    // stays. For example, old 15 mapped to new 42 gives 42, and no mapping (0)
                    // gives 15.
                    int soureObjectId = newSourceObjectId > 0 ? newSourceObjectId : oldSourceObjectId; 
                    rootInstancesGuidMap.Add((ObjectGuid: childObjectGuid, SourceObjectId: soureObjectId));
                    continue;
                }

                var importedObjectGuid = importedObject.Key;

                // Инстансы второго и более уровней в иерархии строятся через рекурсивный запрос,
                // использующий ID объекта второго уровня иерархии для поиска связи с которой можно начать рекурсивный запрос.
                var path = new List<(int StepIndex, Guid HierarchyLinkGuid)>();
                for (int idx = 0; idx < importedObject.InstanceObjectHierarchyLinksPath.Count; ++idx)
                {
                    Guid hierarchyLinkGuid = importedObject.InstanceObjectHierarchyLinksPath[idx];
                    // Steps are numbered from 1 because the recursive part starts with StepId = 1
                    // and moves forward by one. A path of three link GUIDs becomes steps 1, 2, 3.
                    path.Add((StepIndex: idx + 1, HierarchyLinkGuid: hierarchyLinkGuid));
                }
                // The imported object's Id serves as the path list id. It ties the row in
                // NotRootIsntancesData to its step rows in InstancesPathLists, so it must be
                // unique within one batch.
                notRootInstancesGuidMap.Add((ObjectGuid: importedObjectGuid.Guid, SourceObjectId: importedObjectGuid.Id, Path: path));
            }

            // Создаем запрос для проверки наличия объектов инстансов по их объектам источникам
            // для инстансов первого уровня иерархии.
            SelectQueryBuilder query = BuildRootInstancesMainQuery(rootInstancesGuidMap, defaultParameter);
            // Строим части запроса для объектов для объектов-инстансов вложенного уровня.
            query = BuildNotRootInstancesPart(notRootInstancesGuidMap, defaultParameter, query);
            return query;
        }

        /// <summary>
        /// Построение запроса для механизма проверки существования объектов-инстансов, определяемых только объектами источниками.
        /// </summary>
        private SelectQueryBuilder BuildRootInstancesMainQuery(
            List<(Guid ObjectGuid, int SourceObjectId)> rootInstancesGuidMap,
            ParameterInfo defaultParameter)
        {
            // With no first-level instances this returns null, and BuildNotRootInstancesPart then
            // makes its own query the main one. If both lists are empty, the result is null.
            if (rootInstancesGuidMap.IsNullOrEmpty())
                return null;

            string rootInstancesDataTableName = ImportGateway.Table(_rootInstancesDataTableName, true);
            string sourceObjectFieldName = ImportGateway.Field(_rootSourceObjectIdFieldName);

            string masterGroupAlias = AliasBuilder.BuildForGroup(LinkToObject);
            SelectQueryBuilder query = BuildCommonMainQuery(defaultParameter).AddField(rootInstancesDataTableName, InstanceGuidFieldName);
            // Налагаем требуемую фильтрацию и поля объекта-инстанса.
            ReferenceGateway.AddAdditionalTerms(Group, MainGroupAlias, query, query.Where, Group.SupportsDesktop, AccessRightsMode.Enabled, DeletedLoadSettings.NotLoad, null);

            // Соединяем таблицу со ссылкой на объект источник.
            var linkToObjectNames = InstancesGateway.AddJoinToInstanceLink(LinkToObject, masterGroupAlias, Group, query, MainGroupAlias, JoinType.Inner, true, null);
            LinkSystemFields masterIdField = linkToObjectNames.ReversedLink;
            masterGroupAlias = linkToObjectNames.Join.Alias;
            // Если задана ссылка на иерархию, то соединяем таблицу и с ней.
            string hierarchyGroupAlias = LinkToHierarchyAlias;
            var hierarchyNames = InstancesGateway.AddJoinToInstanceLink(LinkToHierarchy, hierarchyGroupAlias, Group, query, MainGroupAlias, JoinType.LeftOuter, false, null);
            LinkSystemFields hierarchyField = hierarchyNames.ReversedLink;
            hierarchyGroupAlias = hierarchyNames.Join.Alias;

            // Устанавливаем поведение в случае, если ссылки на иерархии нет.
            query.WithTerm(hierarchyGroupAlias, hierarchyField, OperationType.Is, Database.ValuesManager.NullValueString);

            // Присоединяемся к данным, полученных ранее, чтобы узнать уже существующие экземпляры объектов.
            Join tempTableJoin = query.AddTemporaryTableJoin(rootInstancesDataTableName, rootInstancesDataTableName, JoinType.Inner);
            // Для каждой пары guid единственного объекта источника и guid объекта-инстанств 
            // делается join, чтобы получить существующие id объектов-инстенсов.
            tempTableJoin.On.AddBlock(LogicalOperatorType.And, string.Empty, string.Empty)
                .AddTerm(MainGroupAlias, SystemFields.ObjectGuid, OperationType.Equal, rootInstancesDataTableName, InstanceGuidFieldName)
                .AddTerm(masterGroupAlias, masterIdField, OperationType.Equal, rootInstancesDataTableName, sourceObjectFieldName);

            // Заполняем временную таблицу данными из файла импорта.
            var rootServicePropertiesQuery = ConstantSelectQueryBuilder.Create(rootInstancesDataTableName, Database
                , rootInstancesGuidMap.Count, _useCte);

            foreach (var pair in rootInstancesGuidMap)
            {
                rootServicePropertiesQuery.SetFieldValue(InstanceGuidFieldName, rootServicePropertiesQuery.Escape(pair.ObjectGuid));
                // Пути ведут к напрямую связанному объекту и к нему подключается запрос средствами фильтрации.
                rootServicePropertiesQuery.SetFieldValue(sourceObjectFieldName, pair.SourceObjectId);
            }

            query.CreateRecursiveQuery(rootInstancesDataTableName)
                .AddField(InstanceGuidFieldName)
                .AddField(sourceObjectFieldName)
                .RecursiveUnion.AddSelectQuery(rootServicePropertiesQuery);

            return query;
        }

        /// <summary>
        /// Построение запроса для механизма проверки существования объектов-инстансов, определяемых объектами источниками и спсиком родительских объектов-инстансов.
        /// </summary>
        private SelectQueryBuilder BuildNotRootInstancesPart(
            List<(Guid ObjectGuid, int SourceObjectId, List<(int StepIndex, Guid HierarchyLinkGuid)> Path)> notRootInstancesGuidMap,
            ParameterInfo defaultParameter,
            SelectQueryBuilder mainQuery)
        {
            if (notRootInstancesGuidMap.IsNullOrEmpty())
                return mainQuery;

            // Для рекурсивной функции инстансов необходимо использование CTE таблиц.
            // Для каждой пары объект-источник и путь (ссылки на объекты иерархий) создается временная таблица с данными.
            string notRootInstancesDataTableName = ImportGateway.Table(_notRootInstancesDataTableName, true);
            string recursiveInstancePathsTableName = ImportGateway.Table(_recursiveInstancePathsTableName, true);
            string instancesPathListsTableName = ImportGateway.Table(_instancesPathListsTableName, true);

            string instanceIdFieldName = ImportGateway.Field(_instanceIdFieldName);
            string instanceListIdFieldName = ImportGateway.Field(_instanceListIdFieldName);
            string sourceObjectFieldName = ImportGateway.Field(_recursiveInstancePathsSourceObjectIdFieldName);
            string instanceStepIdFieldName = ImportGateway.Field(_instanceStepIdFieldName);
            string instanceHierarchyLinkGuidFieldName = ImportGateway.Field(_instanceHierarchyLinkGuidFieldName);

            // Во временной таблице хранятся данные, чьи пути ведут к напрямую связанному объекту.
            // Его данные с условиями фильтрации объявляются отдельным запросом.
            const string directlyReferencedObjectAlias = "foundInstances";

            // Основной запрос для возвращения данных и через него будет продолжена генерация других запросов.
            SelectQueryBuilder firstQuery = BuildCommonMainQuery(defaultParameter).AddField(notRootInstancesDataTableName, InstanceGuidFieldName);
            
            // Объявляем часть запроса для рекурсивных ссылок.
            // В текущем запросе реализована функция фильтрации путей по спискам ссылок инстансов.
            // Ссылка id списка есть у каждого инстанса, который находится в том же пути. 
            // Для дальнейшего использования мы обзовем поле как-то и объединим все части путей средствами UNION ALL.
            SelectQueryBuilder instancesPathListsQuery = SelectQueryBuilder
                .Create(recursiveInstancePathsTableName, recursiveInstancePathsTableName, Database, false, true)
                .AddField(recursiveInstancePathsTableName, instanceListIdFieldName)
                .AddField(recursiveInstancePathsTableName, sourceObjectFieldName);
            // This subquery returns the largest step of the path list currently being examined.
            SelectQueryBuilder queryMaxStep = SelectQueryBuilder
                .Create(instancesPathListsTableName, instancesPathListsTableName, Database, false, true)
                .AddValueField(Database.SystemFunctions.Max(instancesPathListsQuery.Field(instancesPathListsTableName, instanceStepIdFieldName)), string.Empty, false)
                .WithTerm(instancesPathListsTableName, instanceListIdFieldName, OperationType.Equal, recursiveInstancePathsTableName, instanceListIdFieldName);
            // Условия фильтрации возьмем из таблицы, содержащие сведения об инстансах на первом уровне (временно, чтобы в дальнейшем перезаписать).
            instancesPathListsQuery.WithOneOfTerm(instancesPathListsQuery.Field(recursiveInstancePathsTableName, instanceStepIdFieldName), queryMaxStep);
            // Соединяем с данными, полученными ранее, чтобы узнать уже существующие экземпляры объектов.
            firstQuery.AddJoinQuery(instancesPathListsQuery, directlyReferencedObjectAlias, JoinType.Inner).On
                .AddTerm(directlyReferencedObjectAlias, sourceObjectFieldName, OperationType.Equal, MainGroupAlias, SystemFields.ObjectId);
            // Присоединяемся к временной таблице с данными, полученными напрямую из файла импорта.
            firstQuery.AddTemporaryTableJoin(notRootInstancesDataTableName, notRootInstancesDataTableName, JoinType.Inner).On
                .AddTerm(notRootInstancesDataTableName, instanceIdFieldName, OperationType.Equal, directlyReferencedObjectAlias, instanceListIdFieldName);

            // Добавляем к уже существующему запросу UNION или создаем его при необходимости
            if (mainQuery == null)
            {
                mainQuery = firstQuery;
            }
            else
            {
                // UNION ALL keeps every row, including duplicates. Each row is later resolved to
                // its own imported object by GUID.
                mainQuery.All = true;
                mainQuery.AddUnion(true).AddSelectQuery(firstQuery);
            }
            
            // Пути для вложенных инстансов сохраняются во второй временной таблице с определением уровня инстанса, к которому она относится.
            // Данные первого уровня только как "начало" пути.
            var propertiesQuery = ConstantSelectQueryBuilder.Create(notRootInstancesDataTableName, Database, notRootInstancesGuidMap.Count, _useCte);
            // One row is created per step across all paths. For example, two objects with paths of
            // 2 and 3 links give 5 rows.
            var itemsQuery = ConstantSelectQueryBuilder.Create(instancesPathListsTableName, Database
                , notRootInstancesGuidMap.SelectMany(x => x.Path).Count(), _useCte);
            foreach (var pair in notRootInstancesGuidMap)
            {
                int pathId = pair.SourceObjectId;
                propertiesQuery.SetFieldValue(InstanceGuidFieldName, propertiesQuery.Escape(pair.ObjectGuid));
                propertiesQuery.SetFieldValue(instanceIdFieldName, pathId);

                foreach (var step in pair.Path)
                {
                    itemsQuery.SetFieldValue(instanceListIdFieldName, pathId);
                    itemsQuery.SetFieldValue(instanceStepIdFieldName, step.StepIndex);
                    itemsQuery.SetFieldValue(instanceHierarchyLinkGuidFieldName, itemsQuery.Escape(step.HierarchyLinkGuid));
                }
            }

            // The constant tables are declared before the recursive paths table because that table
            // reads InstancesPathLists.
            mainQuery.CreateRecursiveQuery(notRootInstancesDataTableName)
                .AddField(InstanceGuidFieldName)
                .AddField(instanceIdFieldName)
                .RecursiveUnion.AddSelectQuery(propertiesQuery);

            mainQuery.CreateRecursiveQuery(instancesPathListsTableName)
                .AddField(instanceListIdFieldName)
                .AddField(instanceStepIdFieldName)
                .AddField(instanceHierarchyLinkGuidFieldName)
                .RecursiveUnion.AddSelectQuery(itemsQuery);
            
            // Основная рекурсивная функция, обходящая иерархии производственной структуры.
            CTEQueryBuilder recursiveInstancePathsCTE = mainQuery.CreateRecursiveQuery(recursiveInstancePathsTableName);
            AddRecursiveInstancePaths(recursiveInstancePathsTableName, recursiveInstancePathsCTE, instancesPathListsTableName);

            return mainQuery;
        }

        private SelectQueryBuilder BuildCommonMainQuery(ParameterInfo defaultParameter)
        {
            return SelectQueryBuilder.Create(Group, MainGroupAlias, Database).WithNoLock()
                .AddField(MainGroupAlias, SystemFields.ObjectId)
                .AddField(MainGroupAlias, SystemFields.CreationDate)
                .AddField(MainGroupAlias, SystemFields.ObjectGuid)
                .AddField(MainGroupAlias, SystemFields.EditDate)
                .AddField(MainGroupAlias, SystemFields.ClassId)
                .AddFieldIf(defaultParameter != null, MainGroupAlias, defaultParameter?.FieldName);
        }
        
        private void AddRecursiveInstancePaths(string cteName, CTEQueryBuilder recursiveInstancePathsCTE, string instancesPathListsTableName)
        {
            // Определяем, в каком направлении мы ходим по ссылкам.
            // Это нужно, чтобы не делать хитрые соединения для определения, в какую сторону внешний ключ.
            var relationGateway = new ComplexHierarchyReferenceGateway(this.ImportGateway, SourceGroup);
            // This is assigned in the branch below before AddCommonJoins is called. The local
            // function captures it, so it must not be called earlier.
            LinkSystemFields hierarchyField;
            var hierarchyGroup = relationGateway.HierarchyGroup;

            var group = ReferenceGateway.Group;
            var database = ImportGateway.Database;
            string instanceListIdFieldName = ImportGateway.Field(_instanceListIdFieldName);
            string sourceObjectFieldName = ImportGateway.Field(_rootSourceObjectIdFieldName);
            string instanceStepIdFieldName = ImportGateway.Field(_instanceStepIdFieldName);
            string hierarchyGroupAlias = AliasBuilder.BuildForGroup(hierarchyGroup);
            string sourceGroupAlias = AliasBuilder.BuildForGroup(group);
            string instanceHierarchyLinkGuidFieldName = ImportGateway.Field(_instanceHierarchyLinkGuidFieldName);

            void AddCommonJoins(SelectQueryBuilder query)
            {
                // Соединение с таблицей путей спсиков ссылок.
                query.AddJoin(hierarchyGroup, hierarchyGroupAlias, JoinType.Inner).On
                    .AddTerm(instancesPathListsTableName, instanceHierarchyLinkGuidFieldName, OperationType.Equal, hierarchyGroupAlias, SystemFields.ObjectGuid);

                // Соединение с таблицей ссылок иерархий.
                query.AddJoin(LinkToHierarchy, LinkToHierarchyAlias, JoinType.Inner).On
                    .AddTerm(LinkToHierarchyAlias, hierarchyField, OperationType.Equal, hierarchyGroupAlias, SystemFields.Id);
            }

            // Тут в целом по аналогии с CalculatedMembersManager.LoadMembersHierarchy
            LinkSystemFields newLinkField;
            // The direction comes from which side of the hierarchy link points to the instance
            // group. It decides which link column leads to the next object and which one joins to
            // the hierarchy object.
            if (LinkToHierarchy.MasterGroupId != group.Key.Id)
            {
                // Спускаемся к объектам потомкам.
                newLinkField = LinkSystemFields.MasterID;
                hierarchyField = LinkSystemFields.SlaveID;
            }
            else
            {
                // Обходим иерархираю, поднимаясь к родительским объектам.
                newLinkField = LinkSystemFields.SlaveID;
                hierarchyField = LinkSystemFields.MasterID;
            }

            recursiveInstancePathsCTE
                .AddField(instanceListIdFieldName)
                .AddField(sourceObjectFieldName)
                .AddField(instanceStepIdFieldName);

            // The anchor part takes step 1 of every path and starts from the object that the first
            // hierarchy link points to.
            SelectQueryBuilder recursiveInitial = SelectQueryBuilder
                .Create(instancesPathListsTableName, instancesPathListsTableName, database, false, true)
                .AddField(instancesPathListsTableName, instanceListIdFieldName, instanceListIdFieldName)
                .AddField(LinkToHierarchyAlias, newLinkField, sourceObjectFieldName)
                .AddField(instancesPathListsTableName, instanceStepIdFieldName, instanceStepIdFieldName)
                // Инициализация начала с первого шага пути.
                .WithTerm(instancesPathListsTableName, instanceStepIdFieldName, OperationType.Equal, 1);

            // Теперь надо эту рекурсивную схему запустить...
            AddCommonJoins(recursiveInitial);
            // UNION ALL is used so that rows are not merged between iterations; different lists
            // are told apart by ListId.
            recursiveInitial.All = true;
            Union union = recursiveInitial.AddUnion(true);

            SelectQueryBuilder mainQuery = SelectQueryBuilder
                .Create(instancesPathListsTableName, instancesPathListsTableName, database, false, true)
                .AddField(cteName, instanceListIdFieldName, instanceListIdFieldName)
                .AddField(sourceGroupAlias, SystemFields.ObjectId, sourceObjectFieldName)
                .AddField(instancesPathListsTableName, instanceStepIdFieldName, instanceStepIdFieldName);

            // Выполняем условный join обращения к следующему уровню (или завершим рекурсию по условию).
            Join tempTableJoin = mainQuery.AddTemporaryTableJoin(cteName, cteName, JoinType.Inner);
            string tempTableAlias = tempTableJoin.Alias;
            tempTableJoin.On.AddTerm(instancesPathListsTableName, instanceListIdFieldName, OperationType.Equal, tempTableAlias, instanceListIdFieldName);
            // Each iteration joins only the step numbered one above the previous row in the same
            // list. When a path runs out of steps, no row joins and the recursion for that list
            // stops.
            tempTableJoin.On.AddTerm(instancesPathListsTableName, instanceStepIdFieldName, OperationType.Equal, mainQuery.Field(tempTableAlias, instanceStepIdFieldName) + " + 1");

            AddCommonJoins(mainQuery);
            Join join = mainQuery.AddJoin(group, sourceGroupAlias, JoinType.Inner);
            // Теперь присоединим таблицу к ссылке на предка.
            join.On.AddTerm(sourceGroupAlias, SystemFields.ObjectId, OperationType.Equal, LinkToHierarchyAlias, newLinkField);
            // Продолжаем рекурсию обратным вызовом.
            join.On.AddTerm(sourceGroupAlias, SystemFields.ParentId, OperationType.Equal, cteName, sourceObjectFieldName);

            union.AddSelectQuery(mainQuery);
          
            // The recursive body is attached through the union of the anchor query, so the anchor
            // must be added last, after its union is filled.
            recursiveInstancePathsCTE.RecursiveUnion.AddSelectQuery(recursiveInitial);
        }
    }
}
