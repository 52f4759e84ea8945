/*
 * Copies reference objects from an old source database into a destination parameter group. Run
 * sets up the gateways, the legacy group mappings and the ComareRefrence query builder. It then
 * either turns old master parameters into list values, or reads rows through DbDataReader and
 * builds each into a ReferenceDataObject with parameters, links, class, stage and signatures,
 * skipping objects already in the destination. New objects are written in pages of
 * WriteCollectionPageSize through ImportGateway, and the complex hierarchy links gathered while
 * reading are saved afterwards. All helpers share _context, the _oldID counter, the hierarchy and
 * link caches and the progress fields, so they need Run to have set these up first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.Legacy;
using static SelroLia.DOCs.Converter.Legacy.LegacyClasses;
using static SelroLia.DOCs.Converter.Legacy.LegacyGroups;
using static SelroLia.DOCs.Converter.Legacy.LegacyObjects;
using static SelroLia.DOCs.Converter.Legacy.LegacyParameters;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Converter.Properties;
using SelroLia.DOCs.Converter.ReportObjects;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Objects;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Import.RelationalDatabase;
using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.Converter.Actions
{
    internal partial class ImportRefrenceObjectsAction : SetupAction
    {
        #region Конструкторы

        /// <summary>
        /// Index of the current write page. SaveHierarchy and Run reset it to 0 and advance it
        /// after each page, and ImportObjectsProcess multiplies it by the page size to report
        /// overall progress.
        /// </summary>
        protected int _importPageNumber;
        /// <summary>
        /// When false, FindDestinationObject returns null without querying, so every source row is
        /// treated as a new object.
        /// </summary>
        protected bool SearchExistingObjects;
        /// <summary>
        /// Parent id handed to ComareRefrence and PrepareQueries when the queries for the source
        /// group are built.
        /// </summary>
        protected int _parentId;
        /// <summary>
        /// _isTP and _tpIdList drive the document id filter. While _isTP is false and the list
        /// exists, PrepareDataObject collects qualifying old document ids into _tpIdList. When
        /// _isTP is true, ImportObjectsToDictionary restricts the select to those ids through a
        /// temporary table. Both branches require a non-null _tpIdList.
        /// </summary>
        protected bool _isTP;
        protected List<int> _tpIdList;

        #region Вычисление общего колличества объектов во временном файле
        /// <summary>
        ///  Номер текущей страницы при получении сообщений сервера об ограничении объема записываемых данных за 1 вызов
        /// </summary>
        protected int subCounter { get; set; }

        /// <summary>
        /// Total shown in progress messages when RaiseMessage is called with a zero total. Setting
        /// it to 0 and calling RaiseMessage(0, 0) ends a phase on the progress display.
        /// </summary>
        protected int subTotalCount { get; set; }

        /// <summary>
        /// Caption sent with every progress message. Each phase replaces it with a formatted
        /// resource string before it starts reporting.
        /// </summary>
        protected string subCaptionMessage { get; set; }
        #endregion

        /// <summary>
        /// Connection data of the old database. Each reading method opens its own SQL gateway from
        /// its server, database, user name and password rather than reusing one connection.
        /// </summary>
        protected DatabaseGateway _sourceDatabase;

        protected int _sourceRefrenceID;
        /// <summary>
        /// Caption placed into the ImportObjectsMessage text returned by ToString.
        /// </summary>
        protected string _caption;

        /// <summary>
        /// Import context shared with other actions. It maps old objects and classes to new ids,
        /// records objects already imported, and collects legacy links for later resolution.
        /// </summary>
        protected ImportContext _context;

        /// <summary>
        /// Old group GUID. Together with _destinationGroupGuid it selects the legacy group in Run,
        /// and the constructor uses it to decide whether lookups go through legacy objects.
        /// </summary>
        protected Guid _sourceGroupGuid;

        /// <summary> 
        /// Стадии и жизненный цикл. Шлюз для работы со стадиями жизненного цикла базы данных.
        /// </summary>
        private SchemeStageGateway schemeStageGateway;

        /// <summary>
        /// Стадии и жизненый цикл. Данные схем ЖЦ
        /// </summary>
        private SchemeData schemeData;

        /// <summary>
        /// Набор методов для сравнения объектов 
        /// </summary>
        protected ComareRefrence comareRefrence;


        #region Свойства для работы со старым набором групп
        protected string SourceServerName { get; set; }

        protected string SourceDatabaseName { get; set; }

        protected string SourceUserLogin { get; set; }

        protected string SourceUserPassword { get; set; }
        #endregion

        /// <summary>
        /// Gateway to the destination parameter groups, created in Run or RunByObject. Class and
        /// link group lookups depend on it, so it must be set before any of them is called.
        /// </summary>
        protected ParameterGroupsGateway _groupsGateway;

        /// <summary>
        /// Counter that supplies ids for rows that carry no old integer id. It starts at 1 and is
        /// shared by all readers of this instance, so substitute ids keep growing for the whole
        /// run.
        /// </summary>
        protected int _oldID = 1;
        /// <summary>
        /// When true, source objects are matched to destination objects through the legacy object
        /// table instead of by the source GUID itself. FindNewObject can switch it on during a run
        /// once the context already knows a source GUID.
        /// </summary>
        protected bool findObjectstTroughLegacy;
        private bool _objectAccess;

        /// <summary>
        /// Cache for TryGetReplacedParameter. For each source group description it holds the
        /// lower-cased query field names of parameters whose shown group is remapped to another
        /// group.
        /// </summary>
        private Dictionary<GroupDocs11, Dictionary<string, ParameterDocs11>> _replacedLinkParameters = new Dictionary<GroupDocs11, Dictionary<string, ParameterDocs11>>();
        /// <summary>
        /// Hierarchy links that AddToHierarcy collects while rows are read. SaveHierarchy resolves
        /// their ids through the context and writes them only after the objects themselves exist.
        /// </summary>
        private Dictionary<IntKey, GuidLinkInfo> _hierarchyLinks = new Dictionary<IntKey, GuidLinkInfo>();

        /// <summary>
        /// Legacy collections for creating import links
        /// </summary>
        public LegacyGroups _legacyGroups;

        /// <summary>
        /// Current legacy group
        /// </summary>
        public LegacyGroup _legacyGroup;

        /// <summary>
        /// Сигнатуры. Типы.
        /// </summary>
        private List<SignatureType> signatureTypes;

        /// <summary>
        /// Список классов которые нужно исключить из импорта
        /// </summary>
        protected Dictionary<int, List<ClassDocs11>> excludeClasses = new Dictionary<int, List<ClassDocs11>>();

        /// <summary>
        /// Running number used for both halves of the key of each new hierarchy link, so that every
        /// stored link gets its own dictionary entry.
        /// </summary>
        private int _hierarcyCounter = 0;
        protected Guid _destinationGroupGuid;

        /// <summary>
        /// Only stores the arguments and chooses the lookup mode; no database is touched until Run.
        /// Legacy lookups are switched on when OldGroupsGuid requires them for the source group,
        /// when more than one destination is requested, or when the group is marked to use legacy
        /// objects. Progress starts at counter 1 and total 0 with no caption.
        /// </summary>
        public ImportRefrenceObjectsAction(DatabaseGateway sourceDatabase, int sourceRefrence, Guid sourceGroupGuid,
            string caption, ImportContext context, bool objectAccess, Guid destinationGroupGuid, int multiDestination)
        {
            _sourceDatabase = sourceDatabase;
            _context = context;

            _sourceRefrenceID = sourceRefrence;
            _caption = caption;
            _sourceGroupGuid = sourceGroupGuid;
            this._objectAccess = objectAccess;
            this._destinationGroupGuid = destinationGroupGuid;
            findObjectstTroughLegacy = OldGroupsGuid.FindObjectstTroughLegacy(sourceGroupGuid);

            if (multiDestination > 1)
            {
                findObjectstTroughLegacy = true;
            }

            if (!findObjectstTroughLegacy)
                if (OldGroupsGuid.UseLegacyObjects(sourceGroupGuid))
                    findObjectstTroughLegacy = true;

            subCounter = 1;
            subTotalCount = 0;
            subCaptionMessage = null;
        }

        #endregion
        #region Перекрыть интерфейс

        #region ToString

        /// <summary>
        /// Action title built from the ImportObjectsMessage resource and the caption given to the
        /// constructor.
        /// </summary>
        public override string ToString()
        {
            return string.Format(Properties.Resources.ImportObjectsMessage, _caption);
        }

        #endregion

        #endregion

        #region Обработка

        #region Инициализация объекта

        #region Создание запросов

        /// <summary>
        /// Delegates to comareRefrence, so it can only be called after Run or RunByObject has
        /// created it.
        /// </summary>
        private int GetNodeTypeRefrenceId() { return comareRefrence.GetNodeTypeRefrenceId; }

        #endregion


        #region Создание объекта ReferenceDataObject

        #region Загрузка объектов

        #region Размер страницы записи в Collection ком. AddRefrenceData
        /// <summary>
        /// Размер страницы для заполнения файла данных для ком. AddRefrenceData
        /// </summary>
        public static int WriteCollectionPageSize { get { return 200; } }
        #endregion


        /// <summary>
        /// Возвращает количество объектов источника в старой базе данных.
        /// </summary>
        /// <returns>Количество объектов</returns>
        private int GetObjectsCount(GroupDocs11 parPlaces)
        {
            // Opens a new OldDatabase wrapper on every call. Callers use it only when the group
            // description has no stored ObjectsCount.
            OldDatabase oldDatabase = new OldDatabase(_sourceDatabase);
            return oldDatabase.GetObjectsCount(parPlaces);
        }

        /// <summary>
        /// Resolves the id of a hierarchy end from its GUID. An object created in this import
        /// returns its new id negated, so 57 becomes -57. An object known from the old side returns
        /// its id unchanged. If the context knows neither, the id passed in is returned as it is.
        /// </summary>
        public int GetContextId(int id, Guid guid)
        {
            int objectID = _context.FindNewObject(guid);
            if (objectID != 0)
            {
                return (-Math.Abs((int)objectID));
            }

            objectID = _context.FindOldObject(guid);
            if (objectID != 0)
            {
                return (int)objectID;
            }

            return id;
        }

        /// <summary>
        /// Does nothing unless the master group has a complex hierarchy. It must run after the
        /// objects are imported, because GetContextId looks up their new ids in the context. Links
        /// with an empty parent GUID are skipped, and a link is sent only when both ends resolve to
        /// non-zero ids.
        /// </summary>
        protected virtual void SaveHierarchy(ReferenceGateway referenceGateway, ParameterGroupCollection groups)
        {
            var group = groups.GetMasterGroup();
            if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
            {
                subTotalCount = 0;
                RaiseMessage(0, 0);
                subCaptionMessage = string.Format(Properties.Resources.CreateComplexHierarchy, group.Caption) + Properties.Resources.CountMessage;
                var importGateway = new ImportGateway(referenceGateway.Database, DefaultSession);
                var links = new List<HierarchyLinkData>();
                int count = _hierarchyLinks.Count();

                _importPageNumber = 0;
                // Page count used for progress. For example, 450 links give 450 / 200 + 1 = 3
                // pages, written after the 200th and 400th entries and then for the remaining 50.
                int pageCount = count > 0 ? (count / WriteCollectionPageSize) + 1 : 0;
                subTotalCount = pageCount;
                count = 0;
                foreach (var item in _hierarchyLinks)
                {
                    // The count includes skipped links, so a page boundary comes every 200 entries
                    // read, not every 200 links collected.
                    count++;
                    if (item.Value.ParentGuid == Guid.Empty)
                        continue;
                    item.Value.Link.ObjectId = GetContextId(item.Value.Link.ObjectId, item.Value.Guid);
                    item.Value.Link.ParentId = GetContextId(item.Value.Link.ParentId, item.Value.ParentGuid);
                    if (item.Value.Link.ObjectId != 0 && item.Value.Link.ParentId != 0)
                        links.Add(item.Value.Link);
                    if (count >= WriteCollectionPageSize)
                    {
                        subCounter = count;//Конец страницы данных
                        importGateway.ImportComplexHierarchyLinks(referenceGateway.Group, links, _context);
                        count = 0;
                        _importPageNumber++;
                        links.Clear();
                        RaiseMessage(pageCount, _importPageNumber);
                    }
                }

                // Sends the last partial page left over after the loop.
                if (links.Count() > 0)
                {
                    importGateway.ImportComplexHierarchyLinks(referenceGateway.Group, links, _context);
                    links.Clear();
                    _importPageNumber++;
                    RaiseMessage(pageCount, _importPageNumber);
                }

                // Resets the total and reports zero progress to close the hierarchy phase on the
                // display.
                subTotalCount = 0;
                RaiseMessage(0, 0);
            }
        }


        /// <summary>
        /// A row whose id equals its parent id is not recorded. Each recorded link is stored
        /// together with its own GUID and its parent's GUID, which SaveHierarchy later turns into
        /// ids.
        /// </summary>
        protected virtual void AddToHierarcy(int Id, int parentId, Guid guid, Guid parentGuid, List<Parameter> parameters, int countParameterID)
        {
            countParameterID = 0;
            if (((int)Id) != ((int)parentId))
            {
                var link = new HierarchyLinkData();
                if (parameters != null)
                {
                    // The given parameters are copied into the link so that they are written
                    // together with it.
                    link.Parameters.AddRange(parameters);
                }
                link.ParentId = parentId;
                link.ObjectId = Id;
                Parameter parametr = null;
                var key = new IntKey();
                _hierarcyCounter++;
                if (countParameterID != 0)
                {
                    key.Set(Id, parentId);
                    parametr = link.Parameters.FirstOrDefault(p => p.ParameterId == countParameterID);
                }
                else
                {
                    key.Set(_hierarcyCounter, _hierarcyCounter);
                }

                GuidLinkInfo existingLink;
                if (countParameterID != 0 && _hierarchyLinks.TryGetValue(key, out existingLink))
                {
                    if (parametr != null)
                    {
                        Parameter existingParameter = existingLink.Link.Parameters.FirstOrDefault(p => p.ParameterId == countParameterID);
                        if (existingParameter != null)
                            existingParameter.Value = (double)existingParameter.Value + (double)parametr.Value;
                    }
                }
                else
                {
                    _hierarchyLinks.Add(key, new GuidLinkInfo(guid, parentGuid, link));
                }
            }
        }

        /// <summary>
        ///Добавляем в очередь сообщений данные о ходе выполнения операции
        /// </summary>
        public virtual void RaiseMessage(int TotalCount, int Counter)
        {
            // Zero arguments fall back to stored state: a total of 0 takes subTotalCount, and a
            // counter of 0 takes subCounter and then increments it. When both end up 0, the cursor
            // is set back to default, which is how phases signal that they have finished. Example:
            // RaiseMessage(0, 0) with subTotalCount 0 and subCounter 0 resets the cursor and
            // leaves subCounter at 1.
            var args = new SubActionEventArgs(this);
            args.TotalCount = TotalCount == 0 ? subTotalCount : TotalCount;
            args.Counter = Counter == 0 ? (subCounter++) : Counter;
            if (args.TotalCount == 0 && args.Counter == 0)
                args.Cursor = Cursors.Default;

            args.MessageCaption = subCaptionMessage;
            OnRunning(args);
        }

        /// <summary>
        /// Поиск типа сигнатуры по GUID
        /// </summary>
        /// <param name="signatureGuid">Guid типа сигнатуры</param>
        /// <returns>Тип сигнатуры</returns>
        private SignatureType FindSignatureType(Guid signatureGuid)
        {
            // Linear search of the loaded signature types by GUID that returns null when none
            // matches. It requires signatureTypes to have been loaded from the destination first.
            SignatureType signatureType = null;
            foreach (var item in signatureTypes)
            {
                if (item.Key.Guid == signatureGuid)
                    return item;
            }
            return signatureType;
        }


        /// <summary>
        /// Определяем Id судебного объекта по значению GUID
        /// </summary>
        /// <param name="OldClassGuid">Guid класса</param>
        /// <returns>Id класса</returns>
        protected virtual int GetNewClassID(ReferenceClassesInfo classes, Guid OldClassGuid, LegacyGroup legacyGroup)
        {
            // Maps an old class GUID to a destination class id through the legacy class table. It
            // returns -1 when the legacy class is marked to be skipped, or when its destination
            // class appears in any excludeClasses list. It returns 0 when there is no legacy
            // mapping or no destination class with the mapped GUID, and the positive destination
            // id otherwise. An ArgumentNullException during the lookup also yields 0.
            int classID = 0;
            try
            {
                LegacyClass legacyClass = _legacyGroups.legacyClasses.FindClass(legacyGroup.NewGuid, OldClassGuid, legacyGroup.OldGuid);
                if (legacyClass != null)
                {
                    if (SourceImport.Skip(legacyClass.import))
                        return -1;

                    ClassObject cls = classes.Classes.Find(delegate (ClassObject ClassObject)
                    {
                        return ClassObject.Key.Guid == legacyClass.destinationClassGUID;
                    });

                    if (cls != null)
                    {
                        classID = cls.Key.Id;
                        if (excludeClasses != null)
                        {
                            foreach (var item in excludeClasses)
                            {
                                foreach (var excludedClass in item.Value)
                                {
                                    if (excludedClass.legacyClass.destinationClassGUID == cls.Key.Guid)
                                        return -1;
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException)
            {
                classID = 0;
            }
            return classID;
        }

        /// <summary>
        /// Определяем Id судебного объекта по значению СТАРОГО Id 
        /// </summary>
        /// <param name="OldClassId">Старый Id класса</param>
        /// <returns>Id класса</returns>

        protected virtual int GetNewClassID(ReferenceClassesInfo classes, int OldClassId, LegacyGroup legacyGroup)
        {
            // Follows the same rules as the GUID overload, but finds the legacy class by its old
            // integer id. PrepareDataObject calls this overload with the ClassId read from the
            // row.
            int classID = 0;
            try
            {
                LegacyClass legacyClass = _legacyGroups.legacyClasses.FindClass(legacyGroup.NewGuid, OldClassId, legacyGroup.OldGuid);
                if (legacyClass != null)
                {
                    if (SourceImport.Skip(legacyClass.import))
                        return -1;

                        ClassObject cls = classes.Classes.Find(delegate (ClassObject ClassObject)
                        {
                            return ClassObject.Key.Guid == legacyClass.destinationClassGUID;
                        });

                    if (cls != null)
                    {
                        classID = cls.Key.Id;
                        if (excludeClasses != null)
                        {
                            foreach (var item in excludeClasses)
                            {
                                foreach (var excludedClass in item.Value)
                                {
                                    if (excludedClass.legacyClass.destinationClassGUID == cls.Key.Guid)
                                        return -1;
                                }
                            }
                        }
                    }
                }
            }
            catch (ArgumentNullException)
            {
                classID = 0;
            }
            return classID;
        }

        /// <summary>
        /// Определяем Id класса по значению GUID
        /// </summary>
        /// <param name="guid">Guid класса</param>
        /// <returns>Id класса</returns>
        protected int GetClassID(ParameterGroupCollection groups, ParameterGroupsGateway groupsGateway, Guid guid, Guid GroupGuid)
        {
            // Reads the class list of the group with GroupGuid from the gateway on every call,
            // then returns the id of the class with the given GUID, or 0. groups.Find must find
            // the group, because its key is read without a check.
            int classID = 0;
            ClassesGateway clg = new ClassesGateway(groupsGateway);

            ReferenceClassesInfo classes = clg.GetReferenceClasses(groups.Find(GroupGuid).Key.Id, true, false);
            try
            {
                ClassObject cls = classes.Classes.Find(delegate (ClassObject ClassObject)
                {
                    return ClassObject.Key.Guid == guid;
                });

                if (cls != null)
                {
                    classID = cls.Key.Id;
                }
            }
            catch (ArgumentNullException)
            {
                classID = 0;
            }
            return classID;
        }

        /// <summary>
        /// Определяем максимального Id 
        /// </summary>
        /// <returns>Id класса</returns>
        protected virtual int GetMaxOldID(Guid sourceGroupGuid)
        {
            // Opens a new OldDatabase wrapper on each call and asks it for the largest old id in
            // the source group.
            OldDatabase oldDatabase = new OldDatabase(_sourceDatabase);
            return oldDatabase.GetMaxOldID(sourceGroupGuid);
        }


        /// <summary>
        /// Получить описание группы старой базы по ключу 
        /// </summary>
        /// <param name="key">Ключ группы</param>
        protected GroupDocs11 GetOldGroup(GuidKey key)
        {
            // Delegates to comareRefrence, which exists only after Run or RunByObject has created
            // it.
            return comareRefrence.GetOldGroup(key);
        }

        protected string GetOldTableName(Guid sourceGroupGuid)
        {
            return comareRefrence.GetOldTableName(sourceGroupGuid);
        }

        /// <summary>
        ///  Определить старый Id группы
        /// </summary>
        /// <param name="sourceGroupGuid">Guid группы</param>
        /// <returns>ID группы</returns>
        protected int GetOldGroupID(Guid sourceGroupGuid)
        {
            // A legacy group with a non-zero OldId answers directly. Otherwise the old group
            // description is read, its legacy entry is inserted into _legacyGroups, and its
            // ParTableID is returned. The result is 0 when neither source knows the group.
            // FindNewList must yield at least one entry, because First throws on an empty
            // sequence.
            var lgs = _legacyGroups.FindNewList(sourceGroupGuid).First();
            if (lgs != null && lgs.OldId != 0)
            {
                return lgs.OldId;
            }

            GroupDocs11 parPlaces = GetOldGroup(new GuidKey(0, sourceGroupGuid));

            if (parPlaces != null)
            {
                _legacyGroups.Insert(parPlaces.ObjID);
                return parPlaces.ParTableID;
            }

            return 0;
        }

        /// <summary>
        /// Получить описание параметра по Id 
        /// </summary>
        /// <param name="groups">коллекция параметров новой базы</param>
        /// <param name="parameterId">Id параметра</param>
        protected ParameterGroup GetParameterGroup(ParameterGroupCollection groups, int parameterId)
        {
            // Delegates to the static ComareRefrence.GetParameterGroup. PrepareDataObject uses it
            // to decide whether a p_ column belongs to a known group.
            return ComareRefrence.GetParameterGroup(groups, parameterId);
        }

        /// <summary>
        /// Получить описание параметра по Guid 
        /// </summary>
        /// <param name="groups">коллекция параметров новой базы</param>
        /// <param name="parameterGuid">Id параметра</param>
        protected ParameterInfo GetParameter(ParameterGroupCollection groups, Guid parameterGuid)
        {
            return comareRefrence.GetParameter(groups, parameterGuid);
        }

        protected Guid GetNewParameterGuid(LegacyGroup sourceGroup, Guid parameterGuid)
        {
            return comareRefrence.GetNewParameterGuid(sourceGroup, parameterGuid);
        }

        /// <summary>
        /// Получить описание параметра с учетом имени группы и ее id 
        /// </summary>
        /// <param name="groups">коллекция параметров новой базы</param>
        /// <param name="sourceGroup">Группа</param>
        /// <param name="parameterGuid">Guid параметра</param>
        protected ParameterInfo GetParameter(ParameterGroupCollection groups, LegacyGroup sourceGroup, Guid parameterGuid)
        {
            return comareRefrence.GetParameter(groups, sourceGroup, parameterGuid);
        }

        /// <summary>
        /// Получить описание параметра с учетом имени группы и ее id 
        /// </summary>
        /// <param name="groups">коллекция параметров новой базы</param>
        /// <param name="sourceGroup">Группа</param>
        /// <param name="name">имя параметра в группе</param>
        protected ParameterInfo GetParameter(ParameterGroupCollection groups, LegacyGroup sourceGroup, string name)
        {
            return comareRefrence.GetParameter(groups, sourceGroup, name);
        }
        /// <summary>
        /// Получить Id параметра по Guid 
        /// </summary>
        /// <param name="groups">коллекция параметров новой базы</param>
        /// <param name="parameterGuid">Id параметра</param>
        protected int GetParameterID(ParameterGroupCollection groups, Guid parameterGuid)
        {
            // Each GetParameterID overload resolves through the matching GetParameter overload and
            // returns 0 when no parameter is found, so 0 means missing rather than a real id.
            int parameterId = 0;
            ParameterInfo parameter = GetParameter(groups, parameterGuid);
            if (parameter != null)
            {
                parameterId = parameter.Key.Id;
            }
            return parameterId;
        }

        /// <summary>
        /// Получить Id параметра с учетом имени группы и ее id 
        /// </summary>
        /// <param name="groups">коллекция параметров новой базы</param>
        /// <param name="sourceGroup">Группа</param>
        /// <param name="parameterGuid">Guid параметра</param>
        protected int GetParameterID(ParameterGroupCollection groups, LegacyGroup sourceGroup, Guid parameterGuid)
        {
            int parameterId = 0;
            ParameterInfo parameter = GetParameter(groups, sourceGroup, parameterGuid);
            if (parameter != null)
            {
                parameterId = parameter.Key.Id;
            }
            return parameterId;
        }

        /// <summary>
        /// Получить Id параметра с учетом имени группы и ее id 
        /// </summary>
        /// <param name="groups">коллекция параметров новой базы</param>
        /// <param name="sourceGroup">Группа</param>
        /// <param name="name">имя параметра в группе</param>
        protected int GetParameterID(ParameterGroupCollection groups, LegacyGroup sourceGroup, string name)
        {
            int parameterId = 0;
            ParameterInfo parameter = GetParameter(groups, sourceGroup, name);
            if (parameter != null)
            {
                parameterId = parameter.Key.Id;
            }
            return parameterId;
        }

        /// <summary>
        /// Получить Id объекта по Guid 
        /// </summary>
        /// <param name="dataObjects">список объектов</param>
        /// <param name="guid">уникальный идентификатор объекта</param>
        protected virtual GuidKey GetObjectIDByGUID(List<ReferenceDataObject> dataObjects, Guid guid)
        {
            // Returns the key of the first object with the GUID, or a key with id 0 and an empty
            // GUID when no object matches.
            try
            {
                var referenceDataObject = dataObjects.Find(delegate (ReferenceDataObject ReferenceDataObject)
                {
                    return ReferenceDataObject.Key.Guid == guid;
                });
                if (referenceDataObject != null)
                {
                    return referenceDataObject.Key;
                }
            }
            catch (ArgumentNullException)
            {
            }

            return new GuidKey(0, Guid.Empty);
        }
        #endregion

        #endregion

        #endregion

        #region Выполнить задачу
        #region Создание запросов
        /// <summary>
        /// Определить запросы к старой базе данных с учетом совместимости с оболочным исполнением
        /// </summary>
        /// <param name="sourceGroup">Группа</param>
        /// <param name="groups">Группы параметров</param>
        protected virtual GroupDocs11 PrepareQueries(LegacyGroup sourceGroup, int hasParameter, ReferenceGateway referenceGateway, ParameterGroupCollection groups, int parentId)
        {
            // Convenience overload that always builds the queries recursively.
            return PrepareQueries(sourceGroup, hasParameter, referenceGateway, groups, true, parentId);
        }
            /// <summary>
            /// Определить запросы к старой базе данных с учетом совместимости с оболочным исполнением
            /// </summary>
            /// <param name="sourceGroup">Группа</param>
            /// <param name="groups">Группы параметров</param>
            protected virtual GroupDocs11 PrepareQueries(LegacyGroup sourceGroup, int hasParameter, ReferenceGateway referenceGateway, ParameterGroupCollection groups, bool recursive, int parentId)
        {
            // The extra false flag is the one RunImportParameterListValues sets to true when it
            // builds queries for list conversion.
            return comareRefrence.PrepareQueries(sourceGroup, hasParameter, referenceGateway, groups, recursive, false, parentId);
        }

        #endregion
        /// <summary>
        /// Загрузка сигнатур
        /// </summary>
        /// <param name="ParPlaces">Источник</param>
        /// <param name="dataObject">Объект</param>
        /// <param name="Signatures">Сигнатуры по Id объектов</param>
        protected void ImportSignature(LegacyGroup SourceGroup, GroupDocs11 ParPlaces, ReferenceDataObject dataObject, Dictionary<int, List<Signature>> Signatures)
        {
            // Runs the signature query of a linked group on its own connection. When the query
            // takes a parameter, {0} is filled with the owner's id, or with 0 when there is no
            // owner. Each row becomes a Signature. Without an owner, the object_id column decides
            // which object a signature belongs to, and the signatures are grouped by that id in
            // Signatures so that ImportObjectsToDictionary can attach them later.
            using (SqlDatabaseGateway TemporaryDatabaseGateway = DatabaseGateway.CreateSqlGateway(
                            _sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
            {
                using (DatabaseSession TemporaryDatabaseSession = new DatabaseSession(TemporaryDatabaseGateway))
                {
                    #region Создать запрос
                    string sqlQuery = "";
                    if (ParPlaces.hasQueryParameter == 1)
                    {
                        int priorId = 0;
                        if (dataObject != null)
                        {
                            priorId = dataObject.Key.Id;
                        }
                        sqlQuery = String.Format(ParPlaces.SelectQuery, priorId);
                    }
                    else
                    {
                        sqlQuery = ParPlaces.SelectQuery;
                    }
                    #endregion

                    #region Получить список типов свойств из справочника свойств
                    using (DbDataReader Refsreader = TemporaryDatabaseSession.Database.ExecuteReader(sqlQuery))
                    {
                        while (Refsreader.Read())
                        {
                            Data.Signature signature = new Data.Signature();
                            signature.Key = 0;

                            #region Проверка сигнатуры на правильность
                            // Owner fields are filled first so that an object_id column in the row
                            // can still override ObjectId.
                            if (dataObject != null)
                            {
                                signature.ObjectId = dataObject.Key.Id;
                                signature.ReferenceId = dataObject.GroupId;
                                signature.ObjectVersion = dataObject.Version;
                            }
                            #endregion

                            for (int j = 0; j < Refsreader.FieldCount; j++)
                            {
                                // Если не Null значение
                                if (!Refsreader.IsDBNull(j))
                                {
                                    // Column names are compared in lower case. Unknown columns are
                                    // ignored, and a null value leaves the field at its default.
                                    switch (Refsreader.GetName(j).ToLower())
                                    {
                                        case "signatureid":
                                            signature.TypeId = Refsreader.GetInt32(j);
                                            break;
                                        case "object_id":
                                            signature.ObjectId = Refsreader.GetInt32(j);
                                            break;
                                        case "signaturedate":
                                            signature.Date = Refsreader.GetDateTime(j);
                                            break;
                                        case "signatureuser":
                                            signature.UserId = Refsreader.GetInt32(j);
                                            break;
                                        case "signaturetext":
                                            signature.Resolution = Refsreader.GetString(j);
                                            break;
                                        case "signed":
                                            if (!Refsreader.IsDBNull(j))
                                            {
                                                signature.State = (SignatureState)Refsreader.GetInt32(j);
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }

                            // A signature goes to the owner, to the dictionary, or to both when
                            // both are given.
                            if (dataObject != null) dataObject.AddSignature(signature);
                            if (Signatures != null)
                            {
                                List<Signature> list;
                                if (!Signatures.TryGetValue(signature.ObjectId, out list))
                                {
                                    list = new List<Signature>();
                                    Signatures.Add(signature.ObjectId, list);
                                }
                                list.Add(signature);
                            }
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Загрузка параметров объекта
        /// </summary>
        /// <param name="referenceGateway">Главный шлюз для работы со справочниками</param>
        /// <param name="groups">Группа параметров</param>
        /// <returns>Признак, что объект нужно импортировать</returns>
        protected virtual bool PrepareDataObject(out ReferenceDataObject createddataObject, Guid guid, GroupDocs11 ParPlaces, LegacyGroup SourceGroup, DbDataReader Refsreader, ReferenceGateway referenceGateway, ParameterGroupCollection groups, ReferenceDataObject dataObject, ReferenceClassesInfo classes, int NewGroupId, int defaultGroupclassID, int OldGroupID, ParameterGroup PG, Dictionary<Guid, ParameterGroup> classUsedGroups)
        {
            // Builds a new object from the current reader row. It returns false only when
            // GetNewClassID rejects the class, and the caller then drops the row. guid is the
            // destination GUID chosen by the caller; when it is empty, the guidpk column, a link
            // column or a fresh GUID supplies one. classUsedGroups, when given, collects the
            // non-system parameter groups whose values appear in the row, so the object's class
            // can be extended with them.
            createddataObject = new ReferenceDataObject();
            int priorId = 0;
            DateTime datacreating = new DateTime();
            DateTime datachanges = new DateTime();
            int authorid = 0;
            int editorId = 0;
            int MasterId = 0;
            int stageId = 0;
            int orderID = 0;
            int statusID = 0;

            for (int j = 0; j < Refsreader.FieldCount; j++)
            {
                // Если не Null значение
                if (!Refsreader.IsDBNull(j))
                {
                    // Columns are matched by lower-case name and read only when not null, so
                    // missing values keep their defaults of 0 or the default DateTime.
                    String genFld = Refsreader.GetName(j).ToLower();
                    switch (genFld)
                    {
                        case "guidpk":
                            // A GUID chosen by the caller takes precedence over the row's own
                            // guidpk.
                            if (guid == Guid.Empty)
                                guid = Refsreader.GetGuid(j);
                            break;
                        case "refrencepk":
                            priorId = Refsreader.GetInt32(j);
                            break;
                        case "pn_s_parentid":
                            createddataObject.ParentId = Refsreader.GetInt32(j);
                            break;
                        case "pn_s_classid":
                            createddataObject.ClassId = Refsreader.GetInt32(j);
                            break;
                        case "pn_s_authorid":
                            authorid = Refsreader.GetInt32(j);
                            break;
                        case "pn_s_editorid":
                            editorId = Refsreader.GetInt32(j);
                            break;
                        case "pn_s_creationdate":
                            datacreating = Refsreader.GetDateTime(j);
                            break;
                        case "pn_s_editdate":
                            datachanges = Refsreader.GetDateTime(j);
                            break;
                        case "mster_refrence_id":
                            MasterId = Refsreader.GetInt32(j);
                            break;
                        case "pn_s_stageid":
                            stageId = Refsreader.GetInt32(j);
                            break;
                        case "pn_s_order":
                            orderID = Refsreader.GetInt32(j);
                            break;
                        case "status_x_link_guid"://Жизненный цикл.
                            // Lifecycle stages are mapped only when Run has loaded stage schemes
                            // for a group that supports stages; otherwise this column is ignored.
                            // The old stage GUID is translated by OldObjectsGuid.CompareStageGuid,
                            // and the matching stage id is negated like other new ids.
                            if (schemeStageGateway == null)
                                break;

                            var stage = schemeData.Stages.FirstOrDefault(st => st.Key.Guid == OldObjectsGuid.CompareStageGuid(Refsreader.GetGuid(j)));
                            if (stage != null)
                            {
                                statusID = -stage.Key.Id;
                            }
                            break;
                        default:
                            break;
                    }
                    // A p_ column carries a parameter id after the prefix, so "p_123" gives
                    // paramKey -123. The suffix must be an integer, or Convert.ToInt32 throws. A
                    // zero id is used only when FieldMap maps the column to a system field, and
                    // the value is stored only if some parameter group holds that id.
                    if (genFld.StartsWith("p_"))
                    {//Параметры у объекта.
                        int paramKey = -Convert.ToInt32(genFld.Remove(0, 2));

                        FieldMap.NewFieldInfo newField = FieldMap.FindOrDefaultNewField(genFld);

                        //Не системный атрибут но совпал по коду 
                        if (paramKey != 0 || newField.FieldType != SystemFields.None)
                        {
                            //Получаем группу к которой относиться параметра
                            ParameterGroup parameterGroup = GetParameterGroup(groups, Math.Abs(paramKey));

                            if (parameterGroup != null)
                            {
                                //устанавливаем значение параметра в зависимости от типа. параметра
                                newField.SetFieldValue(createddataObject, paramKey, Refsreader.GetValue(j));

                                // Reference-type groups are never added to the class's groups, and
                                // each other group is added only once per row.
                                if (classUsedGroups != null)
                                    // Если объект считается пустым на строке выше и имеет только нули в системных полях, которые в него не добавляются.
                                    // хоть и идут дефолтными при создании пустого объекта, то связанную с ним группу не добавляем.
                                    // И соответственно не добавляем классу в ChildGroups через Changes.AddedParameterGroup.
                                    // ChildObjectClasses добавляется далее, т.к. классы вноситься из других групп.
                                    if (parameterGroup.GroupType != ParameterGroupType.Reference)//Flex-73576 2) Не добавляю к классу системные группы
                                        if (!classUsedGroups.ContainsKey(parameterGroup.Key.Guid))
                                            classUsedGroups.Add(parameterGroup.Key.Guid, parameterGroup);
                            }
                        }
                    }
                    else if (genFld.StartsWith("lin_x_"))
                    {//Связи у объекта.
                        // A row with link columns needs a GUID before its links can be registered,
                        // so one is generated here if the row has none yet.
                        if (guid == Guid.Empty)
                            guid = Guid.NewGuid();

                        // The id follows the six-character prefix, so "lin_x_42" gives link group
                        // 42, and its links are registered under -42.
                        int linkParameterGroupId = Convert.ToInt32(genFld.Remove(0, 6));
                        var parameterGroup = groups.Find(linkParameterGroupId);
                        if (parameterGroup != null)
                            if (classUsedGroups != null)
                                // Если объект считается пустым на строке выше и имеет только нули в системных полях, которые в него не добавляются.
                                // хоть и идут дефолтными при создании пустого объекта, то связанную с ним группу не добавляем.
                                // И соответственно не добавляем классу в ChildGroups через Changes.AddedParameterGroup.
                                // ChildObjectClasses добавляется далее, т.к. классы вноситься из других групп.
                                if (parameterGroup.GroupType != ParameterGroupType.Reference)//Flex-73576 2) Не добавляю к классу системные группы
                                    if (!classUsedGroups.ContainsKey(parameterGroup.Key.Guid))
                                        classUsedGroups.Add(parameterGroup.Key.Guid, parameterGroup);

                        // Links are recorded only when the source group's own destination group
                        // exists and is not itself a link group.
                        var sourceMasterParameterGroup = groups.Find(SourceGroup.NewGuid);
                        if (sourceMasterParameterGroup != null)
                        {
                            if (!sourceMasterParameterGroup.IsLink)
                            {
                                // Non-empty GUID values are always registered in the context's
                                // legacy links for later resolution. Non-zero integer values are
                                // registered the same way when the column belongs to a remapped
                                // parameter, and are otherwise added directly to the object as a
                                // link.
                                if (Refsreader.GetFieldType(j) == typeof (Guid))
                                {
                                    Guid guidValue = Refsreader.GetGuid(j);
                                    if (guidValue != Guid.Empty)
                                    {
                                        ParameterDocs11 parameterDocs11;
                                        if (TryGetReplacedParameter(ParPlaces, genFld, out parameterDocs11))
                                        {
                                            _context.LegacyLinks.RegisterLink(
                                                parameterDocs11.shownGroupGuid,
                                                OldGroupsGuid.RemapLink(parameterDocs11.shownGroupGuid), guid,
                                                -linkParameterGroupId, guidValue);
                                        }
                                        else
                                        {
                                            _context.LegacyLinks.RegisterLink(guid, -linkParameterGroupId, guidValue);
                                        }
                                    }
                                }
                                else
                                {
                                    int value = Refsreader.GetInt32(j);
                                    if (value != 0)
                                    {
                                        ParameterDocs11 parameterDocs11;
                                        if (TryGetReplacedParameter(ParPlaces, genFld, out parameterDocs11))
                                        {
                                            _context.LegacyLinks.RegisterLink(
                                                parameterDocs11.shownGroupGuid,
                                                OldGroupsGuid.RemapLink(parameterDocs11.shownGroupGuid), guid,
                                                -linkParameterGroupId, value);
                                        }
                                        else
                                        {
                                            createddataObject.AddLink(-linkParameterGroupId, value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // New group and class ids are stored negated, so group 15 becomes -15, as elsewhere in
            // this class.
            createddataObject.GroupId = -NewGroupId;
            if (guid == Guid.Empty)
                guid = Guid.NewGuid();
            // Rows with no old id get the next value of _oldID, which is post-incremented as in
            // the other readers, so ids stay unique within one run.
            if (priorId == 0)
                priorId = _oldID++;
            createddataObject.Key = new GuidKey(priorId, guid);
            createddataObject.CreationDate = datacreating;
            createddataObject.EditDate = datachanges;
            createddataObject.AuthorId = authorid;
            createddataObject.EditorId = editorId;
            createddataObject.MasterId = MasterId;

            // A lifecycle stage found through status_x_link_guid overrides the plain pn_s_stageid
            // value.
            createddataObject.StageId = (statusID != 0 ? statusID : stageId);
            createddataObject.Order = orderID;

            // Classes apply only to groups that support them; all others get ClassId 0. A row with
            // no class takes the source table id as its old class id before mapping.
            if (PG.SupportsClasses)
            {
                if (createddataObject.ClassId == 0)
                    createddataObject.ClassId = ParPlaces.ParTableID;
                else
                {//временный код для импорта ТП
                    // While _isTP is false and the list exists, old ids of rows with class 401
                    // from the documents group mapped onto itself are collected, each once, for
                    // the filter in ImportObjectsToDictionary.
                    if (!_isTP && _tpIdList != null)
                    {
                        if (createddataObject.ClassId == 401)
                        {
                            if (priorId > 0 && SourceGroup.OldGuid == SystemParameterGroups.Documents && SourceGroup.NewGuid == SystemParameterGroups.Documents && SourceGroup.ParentGuid == SystemParameterGroups.Documents)
                            {
                                if (!_tpIdList.Contains(priorId))
                                    _tpIdList.Add(priorId);
                            }
                        }
                    }
                }

                // Class mapping runs in this order. A result of -1 drops the object, and a
                // positive legacy mapping is negated. Otherwise the context's new id for the old
                // class is negated, and if that is also 0, the group's default class id, already
                // negative, is used. Example: old class 7 mapped to new class 12 gives ClassId
                // -12.
                int newClassId = GetNewClassID(classes, createddataObject.ClassId, SourceGroup);
                if (newClassId == -1) return false;
                createddataObject.ClassId = newClassId > 0 ? -newClassId : -_context.FindNewObject(createddataObject.ClassId, OldGroupID, ImportedObjectType.Class);

                if (createddataObject.ClassId == 0)
                    createddataObject.ClassId = defaultGroupclassID;
            }
            else
            {
                createddataObject.ClassId = 0;
            }

            return true;
        }

        /// <summary>
        /// Загрузка объекта
        /// </summary>
        /// <param name="referenceGateway">Главный шлюз для работы со справочниками</param>
        /// <param name="groups">Группа параметров</param>
        /// <returns>Cписок объектов</returns>
        protected virtual List<ReferenceDataObject> ImportObject(
            LegacyGroup SourceGroup, GroupDocs11 ParPlaces, ReferenceDataObject dataObject, ReferenceGateway referenceGateway, ParameterGroupCollection groups, ReferenceClassesInfo classes, DataLoadSettings loadSettings)
        {
            // Older recursive loader. At the top level, where dataObject is null, a placeholder
            // owner carries only the group id, and rows are returned as new objects. At lower
            // levels the query runs for the owner's id, and each row is attached to the owner as a
            // nested object or a link instead of being returned. It returns an empty list when the
            // destination group is missing.
            var objects = new List<ReferenceDataObject>();

            bool firstlevel = false;
            if (dataObject == null)
            {
                dataObject = new ReferenceDataObject();
                dataObject.GroupId = -groups.Find(SourceGroup.NewGuid).Key.Id;
                firstlevel = true;
            }

            int g_defaultGroupclassID = 0;
            // Default class for rows without a mapped class: the first non-abstract class of the
            // group, otherwise any class of the group, negated. It is 0 when the group has no
            // classes.
            if (classes.Classes.Count > 0)
            {
                ClassObject g_classObjectDefault = null;
                g_classObjectDefault = classes.Classes.FirstOrDefault(g => g.GroupId == (-dataObject.GroupId) && !g.Abstract);
                if (g_classObjectDefault == null)
                {
                    g_classObjectDefault = classes.Classes.FirstOrDefault(g => g.GroupId == (-dataObject.GroupId));
                }

                g_defaultGroupclassID = (g_classObjectDefault == null ? 0 : -g_classObjectDefault.Key.Id);
            }

            int OldGroupID = GetOldGroupID(SourceGroup.OldGuid);

            var PG = groups.Find(SourceGroup.NewGuid);
            if (PG == null)
            {
                return objects;
            }

            ParameterGroup linkParameterGroup = null;
            if (PG.IsLink)
            {
                // For link groups the slave group is loaded, so that its GUID can be used when
                // links are registered.
                linkParameterGroup = _groupsGateway.GetParameterGroup(PG.SlaveGroupId, true);
            }

            int NewGroupId = PG.Key.Id;

            #region Подключиться к старой базе данных
            using (SqlDatabaseGateway TemporaryDatabaseGateway = DatabaseGateway.CreateSqlGateway(
                            _sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
            {
                using (DatabaseSession TemporaryDatabaseSession = new DatabaseSession(TemporaryDatabaseGateway))
                {
                    #region Создать запрос

                    string sqlQuery = "";
                    subCaptionMessage = string.Format(Properties.Resources.QueryExecution, ParPlaces.Caption) + Properties.Resources.CountMessage;
                    // Shows the query phase as step 1 of 1.
                    RaiseMessage(1, 1);

                    if (ParPlaces.hasQueryParameter == 1)
                    {
                        int priorId = 0;
                        if (dataObject != null)
                        {
                            priorId = dataObject.Key.Id;
                        }

                        sqlQuery = String.Format(ParPlaces.SelectQuery, priorId);
                    }
                    else
                    {
                        sqlQuery = ParPlaces.SelectQuery;
                    }
                    #endregion

                    #region Получить список типов свойств из справочника свойств
                    using (DbDataReader Refsreader = TemporaryDatabaseSession.Database.ExecuteReader(sqlQuery))
                    {
                        // The guidPk and refrencePK ordinals are located once per query, and the
                        // scan stops as soon as both are found; -1 means the column is absent.
                        if (Refsreader.HasRows)
                        {
                            int guidOrdinal = -1, idOrdinal = -1;
                            for (int j = 0; j < Refsreader.FieldCount; j++)
                            {
                                if (Refsreader.IsField(j, "guidPk"))
                                {
                                    guidOrdinal = j;
                                    if (idOrdinal >= 0)
                                        break;
                                }
                                else if (Refsreader.GetName(j).ToLower() == "refrencepk")
                                {
                                    idOrdinal = j;
                                    if (guidOrdinal >= 0)
                                        break;
                                }
                            }

                            // The source object count is recorded on the legacy group before rows
                            // are read. It comes from the group description, or is counted in the
                            // old database when the description holds 0.
                            SourceGroup.SourceObjectCount = ParPlaces.ObjectsCount == 0 ? GetObjectsCount(ParPlaces) : ParPlaces.ObjectsCount;
                            _legacyGroups.Update(SourceGroup);

                            while (Refsreader.Read())
                            {
                                ReferenceDataObject rdo = null;
                                int id = 0;

                                // Если есть список объектов по конкретной группе, то проверяенм, является ли он полным, если нет, то также запрашиваем данные из объеданения.
                                if (firstlevel && guidOrdinal >= 0 && Refsreader.GetName(guidOrdinal).ToLower() == "guidpk" && !Refsreader.IsDBNull(guidOrdinal))
                                {
                                    // Only top-level rows with a non-null guidPk are looked up in
                                    // the destination.
                                    rdo = FindDestinationObject(referenceGateway, loadSettings, Refsreader.GetGuid(guidOrdinal));
                                    if (!Refsreader.IsDBNull(idOrdinal))
                                        id = Refsreader.GetInt32(idOrdinal);

                                    // _oldID is post-incremented here as in PrepareDataObject,
                                    // so ids from the two places do not coincide.
                                    if (id == 0)
                                        id = _oldID++;
                                }

                                // An object that already exists in the destination is registered
                                // in the context once, under its old id and the negated group id,
                                // and is not created again.
                                if (rdo != null)
                                {
                                    if (_context.FindNewObject(id, -(int)NewGroupId, ImportedObjectType.Object) == 0)
                                    {
                                        _context.RegisterCompleteImportedObject(new GuidKey(id, rdo.Key.Guid), -(int)NewGroupId, rdo.Key.Id, ImportedObjectType.Object);
                                    }
                                    continue;
                                }

                                ReferenceDataObject createddataObject;
                                if (PrepareDataObject(out createddataObject, Guid.Empty, ParPlaces, SourceGroup, Refsreader, referenceGateway, groups, dataObject, classes, NewGroupId, g_defaultGroupclassID, OldGroupID, PG, null))
                                {
                                    if (createddataObject != null)
                                    {
                                        // A result of -1 from SetObjectAdditionalParameters drops
                                        // the row.
                                        if (SetObjectAdditionalParameters(Refsreader, SourceGroup, ParPlaces, referenceGateway, groups, objects, createddataObject, classes, NewGroupId, g_defaultGroupclassID, OldGroupID, PG, true) == -1)
                                            continue;
                                        #region Получить данные подключений
                                        // Each linked group is read recursively with the new
                                        // object as its owner. Signature groups (table type 39 or
                                        // the document signatures group) are attached to the
                                        // object instead.
                                        if (ParPlaces.hasManyGroups > 0)
                                        {
                                            foreach (GroupDocs11 linked in ParPlaces.LinkedParPlacesInfo)
                                            {
                                                if (linked.TableType == 39 || linked.ObjID.OldGuid == OldGroupsGuid.DocSignatures)
                                                {
                                                    ImportSignature(linked.ObjID, linked, createddataObject, null);
                                                    continue;
                                                }

                                                objects.AddRange(ImportObject(linked.ObjID, linked, createddataObject, referenceGateway, groups, classes, loadSettings));
                                            }
                                        }
                                        #endregion
                                        // Only top-level objects go into the returned list; nested
                                        // objects travel inside their owner.
                                        if (firstlevel)
                                        {
                                            objects.Add(createddataObject);
                                        }
                                        else if (NewGroupId != 0 && ((int)createddataObject.Key.Id) != 0)
                                        {
                                            if (PG.IsLink)
                                            {
                                                if (PG.LinkType == LinkType.ManyToMany)
                                                {
                                                    // Many-to-many rows add an any-reference link only
                                                    // when the linked class key or object key is
                                                    // negative. Other link types register a legacy link
                                                    // from the owner's GUID to the row's GUID through
                                                    // the slave group.
                                                    int classKey = dataObject.LinkedObjectClassId;
                                                    int objectKey = dataObject.LinkedObjectId;
                                                    if (classKey < 0 || objectKey < 0)
                                                        dataObject.AddAnyReferenceLink(-NewGroupId, classKey, objectKey);
                                                }
                                                else
                                                    _context.LegacyLinks.RegisterLink(Guid.Empty, OldGroupsGuid.RemapLink(linkParameterGroup.Key.Guid), dataObject.Key.Guid, -NewGroupId, createddataObject.Key.Guid);
                                            }
                                            else
                                            {
                                                AddLinkedObject(dataObject, createddataObject);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    #endregion
                }
            }
            #endregion

            return objects;
        }


        /// <summary>
        /// Returns the first object with the GUID, or null.
        /// </summary>
        protected virtual ReferenceDataObject FindNewObject(List<ReferenceDataObject> existingObjects, Guid newObjectGuid)
        {
            return existingObjects.Find(new Predicate<ReferenceDataObject>(
                delegate (ReferenceDataObject ReferenceDataObject)
                {
                    return (ReferenceDataObject.Key.Guid == newObjectGuid);
                }));
        }

        /// <summary>
        ///  Получить Id объекта в новой БД 
        /// </summary>
        /// <param name="legacyGroup">Группа импортируемых объектов</param>
        /// <param name="OldKey">Старый Ключ</param>
        /// <returns>Guid объекта в новой БД </returns>
        protected virtual Guid FindNewGuid(LegacyGroup legacyGroup, GuidKey OldKey)
        {
            // Without legacy lookups, the source GUID is kept as the destination GUID. With them,
            // the imported-object table is searched by GUID and then by old id, and Guid.Empty is
            // returned when neither search finds the object.
            if (!findObjectstTroughLegacy)
            {
                return OldKey.Guid;
            }

            var legacyObject = legacyGroup.importedObjects.FindSourceObject(OldKey.Guid);
            if (legacyObject == null)
            {
                legacyObject = legacyGroup.importedObjects.FindSourceObject(OldKey.Id);
            }
            else
            {
                return legacyObject.destinaitionObjectGUID;
            }

            if (legacyObject == null)
            {
                return Guid.Empty;
            }
            else
            {
                return legacyObject.destinaitionObjectGUID;
            }
        }

        /// <summary>
        ///  Получить информацию о наличии импортируемого объекта  
        /// </summary>
        /// <param name="legacyGroup">Группа импортируемых объектов</param>
        /// <param name="OldKey">Старый Ключ</param>
        /// <returns>Guid объекта в новой БД </returns>
        protected virtual LegacyObject FindNewObject(LegacyGroup legacyGroup, GuidKey OldKey)
        {
            // Without legacy lookups, a GUID the context already knows switches legacy lookups on
            // for the rest of this instance. Otherwise a mapping of the GUID to itself is
            // returned, so the object counts as matched to its own GUID. With legacy lookups, the
            // table is searched by GUID and then by old id, and null means no mapping.
            if (!findObjectstTroughLegacy)
            {
                if (_context.FindNewObject(OldKey.Guid) != 0)
                {
                    findObjectstTroughLegacy = true;
                }
                else
                {
                    return new LegacyObject(OldKey.Guid, legacyGroup.OldGuid,
                        (int)OldKey.Id, legacyGroup.NewGuid, OldKey.Guid, SourceImport.auto, 0);
                }
            }

            var legacyObject = legacyGroup.importedObjects.FindSourceObject(OldKey.Guid);
            if (legacyObject == null)
            {
                return legacyGroup.importedObjects.FindSourceObject(OldKey.Id);
            }

            return legacyObject;
        }

        /// <summary>
        /// The dictionary for a group description is built once and then cached. It includes only
        /// parameters that have a query field name and whose shown group GUID is changed by
        /// OldGroupsGuid.RemapLink. Entries are keyed by lower-cased name, and the first one is
        /// kept on duplicates. fieldName is looked up as given, so callers must pass it in lower
        /// case.
        /// </summary>
        protected bool TryGetReplacedParameter(GroupDocs11 parPlaces, string fieldName, out ParameterDocs11 parameter)
        {
            Dictionary<string, ParameterDocs11> dictionary;
            if (!_replacedLinkParameters.TryGetValue(parPlaces, out dictionary))
            {
                dictionary = new Dictionary<string, ParameterDocs11>();
                foreach (var param in parPlaces.GetAllParameters(true))
                {
                    if (param.shownGroupGuid != OldGroupsGuid.RemapLink(param.shownGroupGuid) && !string.IsNullOrEmpty(param.QueryFieldName))
                    {
                        string key = param.QueryFieldName.ToLower();
                        if (key != string.Empty && !dictionary.ContainsKey(key))
                            dictionary.Add(key, param);
                    }
                }
                _replacedLinkParameters.Add(parPlaces, dictionary);
            }
            return dictionary.TryGetValue(fieldName, out parameter);
        }

        /// <summary>
        /// Reads every row of one query into objects grouped by MasterId; for example, rows with
        /// MasterId 0, 0 and 5 give two lists. Rows already in the destination are registered and
        /// skipped, and rows rejected by PrepareDataObject or SetObjectAdditionalParameters are
        /// left out. For hierarchical groups, the classes used are extended with parent-child
        /// relations and with the groups that carry values.
        /// </summary>
        protected virtual Dictionary<int, List<ReferenceDataObject>> CreateObjects(DbDataReader Refsreader, LegacyGroup SourceGroup,
            GroupDocs11 ParPlaces, ReferenceGateway referenceGateway, ParameterGroupCollection groups,
            ReferenceClassesInfo classes, int NewGroupId, int defaultGroupclassID, int OldGroupID,
            ParameterGroup PG, bool raiseMessage, DataLoadSettings loadSettings)
        {
            var master = new Dictionary<int, List<ReferenceDataObject>>();

            var classesByDataObjectId = new Dictionary<int, ClassObject>();
            var classUsedGroups = new Dictionary<Guid, ParameterGroup>();

            var current = new List<ReferenceDataObject>();

            // FindNewObject and the legacy mapping insert below both need importedObjects, so it
            // is created here when the legacy group has none.
            if (SourceGroup.importedObjects == null)
            {
                //Пересоздать класс со списком импортированных объектов
                SourceGroup.importedObjects = new LegacyObjects(referenceGateway.Database,
                     SourceGroup.OldGuid,
                    SourceGroup.NewGuid);
            }

            int guidOrdinal = -1, idOrdinal = -1;
            for (int j = 0; j < Refsreader.FieldCount; j++)
            {
                if (Refsreader.IsField(j, "guidPK"))
                {
                    guidOrdinal = j;
                    if (idOrdinal >= 0)
                        break;
                }
                else if (Refsreader.IsField(j, "refrencePK"))
                {
                    idOrdinal = j;
                    if (guidOrdinal >= 0)
                        break;
                }
            }

            // The legacy group is given its destination id and object count and is stored before
            // reading starts.
            if (SourceGroup.NewId == 0)
                SourceGroup.NewId = NewGroupId;
            SourceGroup.SourceObjectCount = ParPlaces.ObjectsCount == 0 ? GetObjectsCount(ParPlaces) : ParPlaces.ObjectsCount;
            _legacyGroups.Update(SourceGroup);

            // Progress counts from 0 for this query, and RaiseMessage increments it for each row.
            subCounter = 0;
            while (Refsreader.Read())
            {
                if (raiseMessage)
                {
                    // Per-row progress is shown only when a total has already been set.
                    if (subTotalCount > 0)
                    {
                        subCaptionMessage = String.Format(Properties.Resources.ReadObjectsMessage, ParPlaces.Caption)
                            + Properties.Resources.CountMessage;
                        RaiseMessage(SourceGroup.SourceObjectCount, 0);
                    }
                }

                // classUsedGroups holds data for one row only, so it is cleared before each row.
                if (classUsedGroups != null)
                    classUsedGroups.Clear();

                Guid sourceGuid = Guid.Empty;
                ReferenceDataObject dataObject = null;
                int priorId = 0;
                LegacyObject legacyObject = null;
                // nextGuid starts as a fresh GUID and is replaced by the row's guidPK when
                // present. Rows without guidPK keep an empty sourceGuid, and PrepareDataObject
                // then finds or creates their GUID.
                Guid nextGuid = Guid.NewGuid();
                if (guidOrdinal >= 0 && Refsreader.IsField(guidOrdinal, "guidPK") && !Refsreader.IsDBNull(guidOrdinal))
                {

                    //Считываем ключевые поля из прочитанной записи
                    if (idOrdinal >= 0 && !Refsreader.IsDBNull(idOrdinal))
                        priorId = Refsreader.GetInt32(idOrdinal);

                    if (priorId == 0)
                        priorId = _oldID++;

                    nextGuid = Refsreader.GetGuid(guidOrdinal);

                    sourceGuid = nextGuid;
                    // Only reference-type groups look for an existing destination object. A legacy
                    // mapping decides which GUID is searched; without one, the source GUID itself
                    // is searched. If nothing is found, the object gets a new GUID in legacy mode
                    // and keeps the source GUID otherwise.
                    if (PG.GroupType == ParameterGroupType.Reference)
                    {
                        legacyObject = FindNewObject(SourceGroup, new GuidKey(priorId, Refsreader.GetGuid(guidOrdinal)));
                        sourceGuid = ((legacyObject == null) ? Guid.Empty : (Guid)legacyObject.destinaitionObjectGUID);

                        //Проверяем наличие объекта - если ранее импортирован, то пропускаем его
                        if (sourceGuid != Guid.Empty)
                        {
                            dataObject = FindDestinationObject(referenceGateway, loadSettings, sourceGuid);
                        }
                        else
                        {
                            if (dataObject == null)
                                dataObject = FindDestinationObject(referenceGateway, loadSettings, nextGuid);

                            if (dataObject == null)
                                sourceGuid = sourceGuid == Guid.Empty && findObjectstTroughLegacy ? Guid.NewGuid() : nextGuid;
                            else
                                sourceGuid = dataObject.Key.Guid;
                        }
                    }
                }

                // An existing destination object is registered in the context once, under its old
                // id, and is never rebuilt.
                if (dataObject != null)
                {//данные ранее уже были загружены и не нуждаются в новом создании
                    if (_context.FindNewObject(priorId, -(int)NewGroupId, ImportedObjectType.Object) == 0)
                    {
                        _context.RegisterCompleteImportedObject(new GuidKey(priorId, dataObject.Key.Guid), -(int)NewGroupId, dataObject.Key.Id, ImportedObjectType.Object);
                    }
                    continue;
                }

                ReferenceDataObject createddataObject = null;
                if (PrepareDataObject(out createddataObject, sourceGuid, ParPlaces, SourceGroup, Refsreader, referenceGateway, groups, null, classes, NewGroupId, defaultGroupclassID, OldGroupID, PG, classUsedGroups))
                {
                    if (createddataObject != null)
                    {
                        // Only a result of 0 adds the object to the output.
                        if (SetObjectAdditionalParameters(Refsreader, SourceGroup, ParPlaces, referenceGateway, groups, current, createddataObject, classes, NewGroupId, defaultGroupclassID, OldGroupID, PG, raiseMessage) == 0)
                        {
                            List<ReferenceDataObject> list;
                            if (!master.TryGetValue(createddataObject.MasterId, out list))
                            {
                                list = new List<ReferenceDataObject>();
                                list.Add(createddataObject);
                                master.Add(createddataObject.MasterId, list);
                            }
                            else
                            {
                                list.Add(createddataObject);
                            }

                            // Class structure is updated only for hierarchical groups or rows that
                            // carried group values. Only objects whose ClassId is below -1 and
                            // that have not been handled yet are processed.
                            if (PG.HierarchyType == ParameterGroupHierarchyType.Simple || PG.HierarchyType == ParameterGroupHierarchyType.Complex || classUsedGroups.Count > 0)
                            {
                                if ((int)createddataObject.ClassId < -1 && !classesByDataObjectId.ContainsKey(createddataObject.Key.Id))
                                {
                                    var classObject = classes.Classes.Find(delegate (ClassObject ClassObject) { return ClassObject.Key.Id == Math.Abs((int)createddataObject.ClassId); });
                                    if (classObject != null)
                                    {
                                        if (PG.HierarchyType == ParameterGroupHierarchyType.Simple || PG.HierarchyType == ParameterGroupHierarchyType.Complex)
                                        {
                                            classesByDataObjectId.Add(createddataObject.Key.Id, classObject);

                                            ClassObject parentClassObject;
                                            // The parent's class is found through ParentId, or
                                            // through MasterId when there is no parent, and only
                                            // if the parent row was read earlier in this query.
                                            // The parent's class then gets this class as an
                                            // allowed child.
                                            if (classesByDataObjectId.TryGetValue(createddataObject.ParentId != 0 ? createddataObject.ParentId : createddataObject.MasterId, out parentClassObject))
                                            {
                                                AddClassParentObjectClass(classObject, parentClassObject);
                                            }
                                        }

                                        foreach (Guid groupGuid in classUsedGroups.Keys)
                                        {
                                            AddClassGroup(classObject, groupGuid);
                                        }
                                    }
                                }
                            }
                        }

                        // When legacy lookups gave the object a GUID other than its source GUID,
                        // the pair is stored in the imported-object table for table reference
                        // groups, so later lookups find the same destination object.
                        if (sourceGuid != nextGuid && findObjectstTroughLegacy)
                        {
                            //Сохраняем в соответствии как связь GUID импортируемого объекта с его уже существующим. 

                            if (PG.IsTable && (PG.GroupType == ParameterGroupType.Reference) )
                                legacyObject = SourceGroup.importedObjects.Insert(new LegacyObject(
                                     nextGuid, SourceGroup.OldGuid,
                                    priorId, SourceGroup.NewGuid, sourceGuid, SourceImport.auto, 0));
                        }

                        // current feeds SetObjectAdditionalParameters, which runs before this add.
                        // A parent's GUID is therefore found only when the parent row came
                        // earlier; otherwise the link gets an empty parent GUID and SaveHierarchy
                        // skips it.
                        if (PG.HierarchyType == ParameterGroupHierarchyType.Complex)
                        {
                            current.Add(createddataObject);
                        }
                    }
                }
            }
            return master;
        }

        /// <summary>
        /// Hook for extra per-row work. ImportObject drops the object on -1, and CreateObjects
        /// keeps only objects that return 0. Here it only records hierarchy links for complex
        /// hierarchies, looking the parent up among the objects already read.
        /// </summary>
        protected virtual int SetObjectAdditionalParameters(DbDataReader Refsreader, LegacyGroup SourceGroup, GroupDocs11 ParPlaces, ReferenceGateway referenceGateway, ParameterGroupCollection groups, List<ReferenceDataObject> dataObjects, ReferenceDataObject dataObject, ReferenceClassesInfo classes, int NewGroupId, int defaultGroupclassID, int OldGroupID, ParameterGroup PG, bool raiseMessage)
        {
            if (PG.HierarchyType == ParameterGroupHierarchyType.Complex)
            {
                Guid parenetGuid = Guid.Empty;
                var parent = dataObjects.FirstOrDefault(r => r.Key.Id == dataObject.ParentId);
                if (parent != null)
                {
                    parenetGuid = parent.Key.Guid;
                }
                AddToHierarcy(dataObject.Key.Id, dataObject.ParentId, dataObject.Key.Guid, parenetGuid, null, 0);
            }
            return 0;
        }


        #region Загрузка подчиненных объектов

        /// <summary>
        /// Загрузка объектов - устаревший способ
        /// </summary>
        /// <param name="referenceGateway">Главный шлюз для работы со справочниками</param>
        /// <param name="SourceGroup">Группа параметров о импорте</param>
        /// <param name="ParPlaces">Источник с параметрами импорта</param>
        /// <param name="groups">Группа параметров</param>
        /// <returns>Cписок объектов</returns>
        protected virtual List<ReferenceDataObject> ImportObjects(LegacyGroup SourceGroup, GroupDocs11 ParPlaces, ReferenceGateway referenceGateway, ParameterGroupCollection groups, bool raiseMessage, DataLoadSettings loadSettings)
        {
            // Flattens the MasterId groups into a single list in dictionary order.
            return ImportObjectsToDictionary(SourceGroup, ParPlaces, referenceGateway, groups, raiseMessage, loadSettings)
                .Values.SelectMany(list => list).ToList();
        }

        /// <summary>
        /// Chooses the default class for rows with no mapped class. For the structural units source
        /// group one particular class GUID is tried first; for others, the first non-abstract
        /// class. Either way, any class of the group is the fallback. The id is negated, and 0
        /// means the group has no class.
        /// </summary>
        protected int GetDefauitClass(ParameterGroup group, ReferenceClassesInfo classes, Guid checkGuid)
        {
            int g_defaultGroupclassID = 0;
            if (classes.Classes.Count > 0)
            {
                ClassObject g_classObjectDefault = null;
                if (checkGuid == OldGroupsGuid.StructuralUnits)//Только для подразделений, в которых есть сломанные классы.
                {
                    g_classObjectDefault = classes.Classes.FirstOrDefault(g => g.GroupId == group.Key.Id && g.Key.Guid == Guid.Parse("9ed09a3b-8a54-403a-81a8-e9a182231da2"));
                }
                else
                {
                    g_classObjectDefault = classes.Classes.FirstOrDefault(g => g.GroupId == group.Key.Id && !g.Abstract);
                }
                if (g_classObjectDefault == null)
                {
                    g_classObjectDefault = classes.Classes.FirstOrDefault(g => g.GroupId == group.Key.Id);
                }

                if (g_classObjectDefault == null)
                    g_defaultGroupclassID = 0;
                else
                    g_defaultGroupclassID = -(int)g_classObjectDefault.Key.Id;
            }

            return g_defaultGroupclassID;
        }


        /// <summary>
        /// Reads one source group and its linked groups into objects keyed by MasterId. With a CTE
        /// query, each of its rows supplies an id for the parameterised select, and all results are
        /// merged; otherwise a single select runs, optionally with the document id filter. Linked
        /// groups are then read recursively, and each owner is matched to linked objects whose
        /// MasterId equals its old id.
        /// </summary>
        Dictionary<int, List<ReferenceDataObject>> ImportObjectsToDictionary(LegacyGroup SourceGroup, GroupDocs11 ParPlaces, ReferenceGateway referenceGateway, ParameterGroupCollection groups, bool raiseMessage, DataLoadSettings loadSettings)
        {
            int OldGroupID = GetOldGroupID(SourceGroup.OldGuid);

            var masterParameterGroup = groups.Find(SourceGroup.NewGuid);
            if (masterParameterGroup == null)
            {
                return null;
            }

            var NewGroupId = masterParameterGroup.Key.Id;
            var classes = new ClassesGateway(_groupsGateway).GetReferenceClasses(NewGroupId, true, false);
            int g_defaultGroupclassID = GetDefauitClass(masterParameterGroup, classes, SourceGroup.OldGuid);
            var result = new Dictionary<int, List<ReferenceDataObject>>();

                // Each row of the CTE query opens its own connection for the select. Results are
                // merged with Dictionary.Add, so the same MasterId coming from two selects throws
                // ArgumentException.
                if (!string.IsNullOrEmpty(ParPlaces.CTEQuery))//Есть запрос, для реквизитов и групп объектов, получить элементы сразу со всех уровней
                {
                    #region Подключиться к старой базе данных
                    using (SqlDatabaseGateway TemporaryDatabaseGateway = DatabaseGateway.CreateSqlGateway(
                                    _sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
                    {
                        using (DatabaseSession TemporaryDatabaseSession = new DatabaseSession(TemporaryDatabaseGateway))
                        {
                            #region Создать запрос
                            string sqlQuery = "";
                            if (raiseMessage)
                            {
                                subCaptionMessage = string.Format(Properties.Resources.ReadObjectsMessage, ParPlaces.Caption) + Properties.Resources.CountMessage;
                                RaiseMessage(1, 1);
                            }

                            #endregion

                            #region Получить список типов свойств из справочника свойств
                            using (DbDataReader fullReader = TemporaryDatabaseSession.Database.ExecuteReader(ParPlaces.CTEQuery))
                            {
                                while (fullReader.Read())
                                {
                                    if (ParPlaces.hasQueryParameter != 0)
                                    {
                                        // The first column of each CTE row must be an integer; it
                                        // fills {0} in the select.
                                        sqlQuery = String.Format(ParPlaces.SelectQuery, fullReader.GetInt32(0));
                                    }
                                    else
                                    {
                                        sqlQuery = ParPlaces.SelectQuery;
                                    }

                                    using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(
                                        _sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
                                    {
                                        using (DatabaseSession session = new DatabaseSession(gateway))
                                        {

                                            using (DbDataReader Refsreader = session.Database.ExecuteReader(sqlQuery))
                                            {
                                                if (Refsreader.HasRows)
                                                {
                                                    SourceGroup.SourceObjectCount = ParPlaces.ObjectsCount == 0 ? GetObjectsCount(ParPlaces) : ParPlaces.ObjectsCount;
                                                    _legacyGroups.Update(SourceGroup);
                                                    var d = CreateObjects(Refsreader, SourceGroup, ParPlaces, referenceGateway, groups, classes, NewGroupId, g_defaultGroupclassID, OldGroupID, masterParameterGroup, raiseMessage, loadSettings);
                                                    foreach (var item in d)
                                                    {
                                                        result.Add(item.Key, item.Value);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                    }

                    #endregion
                }
                else
                {
                    using (var gateway = DatabaseGateway.CreateSqlGateway(
                        _sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
                    {
                        using (var session = new DatabaseSession(gateway))
                        {
                            string sqlQuery = ParPlaces.SelectQuery;

                            string tpTableName = null;
                            try
                            {
                                // The collected ids go into a session temporary table whose name
                                // contains a fresh GUID. An empty list gets a single 0, so the
                                // table always holds at least one row.
                                if (_isTP && _tpIdList != null)
                                {//Сотрудники с привязкой к ТП. для временного варианта импорта ТП
                                    tpTableName = string.Format("#TP_IDList_{0:N}", Guid.NewGuid());
                                    gateway.ExecuteNonQuery(string.Format("CREATE TABLE {0}(ID int)", tpTableName));
                                    if (_tpIdList.Count == 0)
                                        _tpIdList.Add(0);
                                    // Inserts are sent in batches of at most 100 statements; for
                                    // example, 250 ids take three calls of 100, 100 and 50.
                                    for (int i = 0; i < _tpIdList.Count;)
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        for (int j = 0; j < 100 && i < _tpIdList.Count; i++, j++)
                                        {
                                            sb.Append("INSERT INTO ").Append(tpTableName).Append(" (ID) VALUES (").Append(_tpIdList[i]).AppendLine(");");
                                        }
                                        gateway.ExecuteNonQuery(sb.ToString());
                                    }

                                    // The first listed table found in the query supplies the alias
                                    // after it, and the filter is applied to that alias's DOCID.
                                    // Example: "FROM [TPSTEPS_2010] s WHERE x = 1" gains " AND
                                    // s.DOCID IN (SELECT ID FROM #TP_IDList_...)". The filter goes
                                    // before ORDER BY when that follows WHERE, and a query without
                                    // WHERE is left unchanged. Either way, the search stops at the
                                    // first table found.
                                    foreach (var tpTableKey in TP_Tables_2010)
                                    {
                                        string s = GetNextWord(sqlQuery, tpTableKey);
                                        if (s != string.Empty)
                                        {
                                            var whereIndex = sqlQuery.IndexOf("WHERE ", 0, StringComparison.CurrentCultureIgnoreCase);
                                            if (whereIndex > 0)
                                            {

                                                string str = " AND " + s + ".DOCID IN (SELECT ID FROM " + tpTableName + ")";
                                                var ind = sqlQuery.IndexOf("ORDER BY ", whereIndex, StringComparison.CurrentCultureIgnoreCase);
                                                if (ind < 0)
                                                    sqlQuery = sqlQuery + str;
                                                else
                                                    sqlQuery = sqlQuery.Insert(ind, str + "\n");
                                                break;
                                            }
                                            break;
                                        }
                                    }
                                }

                                if (raiseMessage)
                                {
                                    subCaptionMessage = string.Format(Properties.Resources.ReadObjectsMessage, ParPlaces.Caption) + Properties.Resources.CountMessage;
                                    RaiseMessage(1, 1);
                                }

                                using (DbDataReader Refsreader = session.Database.ExecuteReader(sqlQuery))
                                {
                                    if (Refsreader.HasRows)
                                    {
                                        result = CreateObjects(Refsreader, SourceGroup, ParPlaces, referenceGateway, groups, classes, NewGroupId,
                                            g_defaultGroupclassID, OldGroupID, masterParameterGroup, raiseMessage, loadSettings);
                                    }
                                }
                            }
                            finally
                            {
                                // The finally block drops the temporary table even when reading
                                // throws.
                                if (tpTableName != null)
                                {
                                    gateway.ExecuteNonQuery(string.Format("DROP TABLE {0}", tpTableName));
                                }
                            }
                        }
                    }
                }

                #region Получить данные подключений
                if (ParPlaces.hasManyGroups > 0)
                {
                    foreach (GroupDocs11 linked in ParPlaces.LinkedParPlacesInfo)
                    {
                        // Linked groups that are marked to be skipped, or excluded by
                        // OldGroupsGuid, are not read.
                        if (SourceImport.Skip(linked.ObjID.Import))
                            continue;
                        if (OldGroupsGuid.ExcludeFromImport(linked.ObjID.OldGuid))
                            continue;

                        // A signature group is loaded once for all objects, and its signatures are
                        // attached by object id to every object already read.
                        if (linked.TableType == 39 || linked.ObjID.OldGuid == OldGroupsGuid.DocSignatures)
                        {//Сигнатуры
                            Dictionary<int, List<Data.Signature>> Signatures = new Dictionary<int, List<Data.Signature>>();
                            ImportSignature(linked.ObjID, linked, null, Signatures);
                            subCaptionMessage = String.Format(Properties.Resources.RegisterObjectLiks, ParPlaces.Caption, linked.Caption)
                                + Properties.Resources.CountMessage;
                            int count = Signatures.Count();
                            int counter = 1;
                            if (Signatures.Count() > 0)
                            {
                                #region записываем добавленные иерархические связи
                                foreach (var item in result.Values)
                                {
                                    if (raiseMessage)
                                    {
                                        RaiseMessage(count, counter++);
                                    }

                                    foreach (var dataObject in item)
                                    {
                                        List<Data.Signature> list;
                                        if (Signatures.TryGetValue(dataObject.Key.Id, out list))
                                        {
                                            foreach (var signature in list)
                                            {
                                                dataObject.AddSignature(signature);
                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                        }
                        else
                        {
                            #region Загрузить объекты. Возвращает список объектов.
                            // Linked objects come back grouped by MasterId, so each owner receives
                            // the objects whose MasterId equals its old id.
                            var objects = ImportObjectsToDictionary(linked.ObjID, linked, referenceGateway, groups, true, loadSettings);

                            ParameterGroup linkParameterGroup = groups.Find(linked.ObjID.NewGuid);

                            ParameterGroup linkGroup = null;
                            if (linkParameterGroup != null && linkParameterGroup.IsLink)
                            {
                                linkGroup = _groupsGateway.GetParameterGroup(linkParameterGroup.SlaveGroupId, true);
                            }

                            subCaptionMessage = String.Format(Properties.Resources.RegisterObjectLiks, ParPlaces.Caption, linked.Caption)
                                + Properties.Resources.CountMessage;
                            // Progress here counts the MasterId groups of the owner result, one
                            // step per group.
                            int count = result.Count();
                            int counter = 1;
                            if (objects != null && objects.Count() > 0)
                            {
                                #region записываем добавленные иерархические связи
                                foreach (var item in result.Values)
                                {
                                    if (raiseMessage)
                                    {
                                        RaiseMessage(count, counter++);
                                    }

                                    foreach (var ownerObject in item)
                                    {
                                        List<ReferenceDataObject> value;
                                        if (objects.TryGetValue(ownerObject.Key.Id, out value))
                                        {
                                            foreach (var linkedObject in value)
                                            {
                                                if (linkParameterGroup != null && linkParameterGroup.IsLink)
                                                {
                                                    // Same link rules as ImportObject. Many-to-many adds
                                                    // an any-reference link when a key is negative, and
                                                    // other link groups register a legacy link by GUIDs
                                                    // through the slave group. Ordinary groups add the
                                                    // object as a nested linked object.
                                                    if (linkParameterGroup.LinkType == LinkType.ManyToMany)
                                                    {
                                                        int classKey = linkedObject.LinkedObjectClassId;
                                                        int objectKey = linkedObject.LinkedObjectId;
                                                        if (classKey < 0 || objectKey < 0)
                                                            ownerObject.AddAnyReferenceLink(-Math.Abs(linkParameterGroup.Key.Id), classKey, objectKey);
                                                    }
                                                    else if (linkedObject.GroupId != 0 && ((int)linkedObject.Key.Id) != 0)
                                                    {
                                                        _context.LegacyLinks.RegisterLink(Guid.Empty, OldGroupsGuid.RemapLink(linkGroup.Key.Guid), ownerObject.Key.Guid, linkedObject.GroupId, linkedObject.Key.Guid);
                                                    }
                                                }
                                                else
                                                {
                                                    if (linkedObject.GroupId != 0)
                                                    {
                                                        if (!string.IsNullOrEmpty(linkedObject.ToString()) || linkedObject.ToString() != "0")
                                                            AddLinkedObject(ownerObject, linkedObject);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }
                    }
                }
                #endregion

            return result;
        }


        /// <summary>
        /// Besides nesting the object, registers the owner's GUID in the legacy links when the
        /// nested object's GUID is already registered there.
        /// </summary>
        protected virtual void AddLinkedObject(ReferenceDataObject dataObject, ReferenceDataObject LinkeddataObject)
        {
            dataObject.AddLinkedObject(LinkeddataObject.GroupId, LinkeddataObject);

            if (_context.LegacyLinks.Exists(LinkeddataObject.Key.Guid))
            {
                _context.LegacyLinks.Register(dataObject.Key.Guid);
            }
        }

        #endregion

        /// <summary>
        /// Builds recursive queries and imports through ImportObject. The duplicate GUID check may
        /// show a dialog and throws if the user cancels. Returns null when no queries could be
        /// built.
        /// </summary>
        protected virtual List<ReferenceDataObject> RunImportRefrenceObject(
            LegacyGroup SourceGroup, DatabaseSession DestinationDatabaseSession,
            ReferenceGateway referenceGateway, ParameterGroupCollection groups,
            ParameterGroupsGateway groupsGateway, ReferenceClassesInfo classes, DataLoadSettings loadSettings)
        {
            //Описываем структурный параметр корневой записи
            GroupDocs11 parPlaces = PrepareQueries(SourceGroup, 0, referenceGateway, groups, _parentId);

            if (parPlaces != null)
            {
                CheckCheckDuplicateGUIDsUI(parPlaces);//Для некоторых сущностей(Например Вид покрытий ТП). Гуиды дублируются на различных уровнях вложенности.

                subTotalCount = parPlaces.ObjectsCount;

                subCaptionMessage = String.Format(Properties.Resources.ReadObjectsMessage, parPlaces.Caption)
                           + Properties.Resources.CountMessage;

                return ImportObject(SourceGroup, parPlaces, null, referenceGateway, groups, classes, loadSettings);
            }
            return null;
        }

        /// <summary>
        /// Builds non-recursive queries and imports through ImportObjectsToDictionary, which walks
        /// the linked groups itself.
        /// </summary>
        protected virtual List<ReferenceDataObject> RunImportRefrenceObjects(
            LegacyGroup SourceGroup, DatabaseSession DestinationDatabaseSession,
            ReferenceGateway referenceGateway, ParameterGroupCollection groups,
            ParameterGroupsGateway groupsGateway, DataLoadSettings loadSettings, int parentId)
        {
            //Описываем структурный параметр корневой записи
            GroupDocs11 parPlaces = PrepareQueries(SourceGroup, 0, referenceGateway, groups, false, parentId);

            if (parPlaces != null)
            {
                CheckCheckDuplicateGUIDsUI(parPlaces);//Для некоторых сущностей(Например Вид покрытий ТП). Гуиды дублируются на различных уровнях вложенности.
                subTotalCount = parPlaces.ObjectsCount;

                return ImportObjects(SourceGroup, parPlaces, referenceGateway, groups, true, loadSettings);
            }
            return null;
        }

        #endregion

        #endregion


        protected void LoadContext()
        {
        }


        protected void SaveContext()
        {
        }

        protected void Load(DatabaseSession DestinationDatabaseSession)
        {
        }

        /// <summary>
        /// Sets up the same state as Run and imports through the older ImportObject path, but only
        /// for an active master group. Stage schemes are not loaded here, so lifecycle columns are
        /// ignored.
        /// </summary>
        protected void RunByObject(DatabaseSession destinationDatabaseSession)
        {
            LoadContext();

            // A session is opened only when the database has none yet.
            if (destinationDatabaseSession.Database.SessionCount == 0)
            {
                destinationDatabaseSession.Database.BeginSession();
            }

            _groupsGateway = new ParameterGroupsGateway(
                  destinationDatabaseSession.Database, DefaultSession);

            _legacyGroups = new LegacyGroups(destinationDatabaseSession);
            _legacyGroups.Load();
            _legacyGroup = _legacyGroups.FindNew(_sourceGroupGuid, _destinationGroupGuid);
            comareRefrence = new ComareRefrence(_legacyGroup, _sourceDatabase, destinationDatabaseSession.Database, _legacyGroups, false, _parentId);


            GuidKey newKey = new GuidKey(_context.FindNewObject(_legacyGroup.NewGuid), _legacyGroup.NewGuid);
            ParameterGroupCollection groups =
                _groupsGateway.GetParameterGroupTree(newKey, LoadChildParameterGroupsMode.None, true, true);

            ReferenceGateway gateway = new ReferenceGateway(_groupsGateway, groups.GetMasterGroup());

            SignatureTypeGateway signatureTypeGateway = new SignatureTypeGateway(destinationDatabaseSession.Database,
                DefaultSession);

            signatureTypes = signatureTypeGateway.GetSignatureTypes();

            var loadSettings = GetDefaultLoadSettings(groups);

            if (gateway == null)
                return;
            if (groups.GetMasterGroup().ActivityStatus == GroupActivityStatus.Normal)
            {
                var classes = new ClassesGateway(_groupsGateway).GetReferenceClasses(groups.Find(_legacyGroup.NewGuid).Key.Id, true, false);

                RunImportRefrenceObject(_legacyGroup, destinationDatabaseSession, gateway, groups, _groupsGateway, classes, loadSettings);
            }
        }

        /// <summary>
        /// List conversion path: builds queries with the list-conversion flag set, then reads the
        /// rows through ImportToParameterList.
        /// </summary>
        private List<ReferenceDataObject> RunImportParameterListValues(LegacyGroup SourceGroup, DatabaseSession DestinationDatabaseSession,
                    ReferenceGateway referenceGateway, ParameterGroupCollection groups,
                    ParameterGroupsGateway groupsGateway, string showPamameterName)
        {
            //Описываем структурный параметр корневой записи
            GroupDocs11 parPlaces = comareRefrence.PrepareQueries(SourceGroup, 0, referenceGateway, groups, false, true, 0);

            return ImportToParameterList(SourceGroup, parPlaces, showPamameterName);
        }

        /// <summary>
        /// Reads rows into lightweight objects that hold only a key and, when present, the shown
        /// value as a parameter with id 0. The shown value column is named "g_" plus the table id,
        /// "_p" and the lower-cased name; for example, table 15 and name "Name" give "g_15_pname".
        /// </summary>
        private List<ReferenceDataObject> ImportToParameterList(LegacyGroup SourceGroup, GroupDocs11 ParPlaces, string showParameterName)
        {
            var objects = new List<ReferenceDataObject>();

            #region Подключиться к старой базе данных
            using (SqlDatabaseGateway TemporaryDatabaseGateway = DatabaseGateway.CreateSqlGateway(
                            _sourceDatabase.ServerName, _sourceDatabase.DatabaseName, _sourceDatabase.UserName, _sourceDatabase.Password))
            {
                using (DatabaseSession TemporaryDatabaseSession = new DatabaseSession(TemporaryDatabaseGateway))
                {
                    #region Создать запрос
                    String sqlQuery = "";
                    sqlQuery = ParPlaces.SelectQuery;
                    #endregion

                    subCaptionMessage = String.Format(Properties.Resources.ReadObjectsMessage, ParPlaces.Caption)
                                                    + Properties.Resources.CountMessage;
                    RaiseMessage(1, 1);

                    #region Получить список типов свойств из справочника свойств
                    using (DbDataReader Refsreader = TemporaryDatabaseSession.Database.ExecuteReader(sqlQuery))
                    {
                        while (Refsreader.Read())
                        {
                            ReferenceDataObject newDataObject = new ReferenceDataObject();

                            int priorId = 0;
                            Guid guidKey = Guid.Empty;

                            string shortString = "g_" + ParPlaces.ParTableID.ToString() + "_p" + showParameterName.ToLower();
                            for (int j = 0; j < Refsreader.FieldCount; j++)
                            {
                                // Если не Null значение
                                if (!Refsreader.IsDBNull(j))
                                {
                                    String genFld = Refsreader.GetName(j).ToLower();
                                    if (genFld == "guidpk")
                                    {
                                        if (guidKey == Guid.Empty)
                                            guidKey = Refsreader.GetGuid(j);
                                    }
                                    else if (genFld == "refrencepk")
                                    {
                                        priorId = Refsreader.GetInt32(j);
                                    }
                                    else if (genFld == shortString)
                                    {
                                        newDataObject.Parameters.Add(new Parameter(0, Refsreader.GetString(j)));
                                    }
                                }
                            }

                            if (guidKey == Guid.Empty)
                                guidKey = Guid.NewGuid();

                            // Unlike the other readers, this one increments _oldID before using
                            // it, so with _oldID at 1 the first substitute id is 2.
                            if (priorId == 0)
                            {
                                _oldID++;
                                priorId = _oldID;
                            }

                            // For the two NFC object type groups every id is lowered by one, so an
                            // id of 10 is stored as 9.
                            if (SourceGroup.OldGuid == OldGroupsGuid.NFCObjectType || SourceGroup.OldGuid == OldGroupsGuid.NFCObjectTypeLink)//Флекс должен быт уникальным ключом для таблицы связи по нескольких группам15665.
                                priorId--;//9213, 9214

                            newDataObject.Key = new GuidKey(priorId, guidKey);
                            objects.Add(newDataObject);
                        }
                    }

                    #endregion
                }
            }
            #endregion

            return objects;
        }

        /// <summary>
        /// Adds list values for imported objects that are missing from the parameter's list, and
        /// returns true only when any were saved. An object counts as present when an existing
        /// value has its GUID as key or its old id as value. Objects without a shown value
        /// (parameter id 0) are skipped. Saved values are also appended to the in-memory list, so
        /// later calls do not add them again.
        /// </summary>
        private bool SetParameterListObjects(ParameterInfo parameter, List<ReferenceDataObject> importedDataObjects, ParametersGateway parametersGateway)
        {
            if (parameter.ListType == ParameterValueListType.None)
            {//вроде как некуда значения вносить  
                return false;
            }

            List<UpdatedParameterListValue> listValues = new List<UpdatedParameterListValue>(importedDataObjects.Count);
            foreach (var ro in importedDataObjects)
            {
                ParameterListValue listValue = null;
                if (parameter.ListValues != null)
                {
                    listValue = ((List<ParameterListValue>)parameter.ListValues).Find(
                         delegate (ParameterListValue p)
                         { return p.Key == ro.Key.Guid || p.Value == ro.Key.Id.ToString(); });
                }

                var par = ro.Parameters.Find(p => p.ParameterId == 0);//Parameter.ColumnId.
                if (listValue == null && par != null)
                {//Нет записи в списке значений. Добавить
                    var value = new UpdatedParameterListValue();
                    value.Key = ro.Key.Guid;
                    // Value holds the old id as text, which is what the existing-value match above
                    // compares against.
                    value.Value = ro.Key.Id.ToString(); //Привязка записи к параметру списка и к значению в таблице объекта
                    value.Name = par.Value.ToString(); //Name  отображаемое поле
                    listValues.Add(value);
                }
            }

            if (listValues.Count > 0)
            {
                #region Сохранить данные
                parametersGateway.SaveListValues(parameter, listValues, _context);

                if (parameter.ListValues == null)
                {
                    parameter.ListValues = new ParameterListValueCollection();
                }

                ((List<ParameterListValue>)parameter.ListValues).AddRange(listValues.Cast<ParameterListValue>());
                #endregion
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches the destination group for an object with this GUID, but only when
        /// SearchExistingObjects is set. The search term is placed on the shared loadSettings for
        /// this query only and is cleared afterwards, so later loads with the same settings are
        /// unfiltered. Returns the first match or null.
        /// </summary>
        protected ReferenceDataObject FindDestinationObject(ReferenceGateway referenceGateway, DataLoadSettings loadSettings, Guid guid)
        {
            if (!SearchExistingObjects)
                return null;

            loadSettings.SearchTerms = new TermGroup(TermGroupItemType.Default);
            loadSettings.SearchTerms.AddTerm(referenceGateway.Group.Key.Id, SystemFields.ObjectId, OperationType.Equal, guid);
            var objects = referenceGateway.GetReferenceData(loadSettings, 0, 0, false);
            loadSettings.SearchTerms = null;

            if (objects != null && objects.Count > 0)
                return objects[0];

            return null;
        }
        /// <summary>
        /// Forces a full garbage collection once the base run has finished.
        /// </summary>
        public override void Run()
        {
            base.Run();
            GC.Collect();
        }

        /// <summary>
        /// Gateways, legacy groups and ComareRefrence must exist before any query is prepared.
        /// Stage schemes must be loaded before rows are read, and the hierarchy is saved only after
        /// all objects are written. A legacy group marked to be skipped ends the run here.
        /// </summary>
        protected override void Run(DatabaseSession destinationDatabaseSession)
        {
            if (destinationDatabaseSession.Database.SessionCount == 0)
            {
                destinationDatabaseSession.Database.BeginSession();
            }

            LoadContext();

            _groupsGateway = new ParameterGroupsGateway(destinationDatabaseSession.Database, DefaultSession);

            _legacyGroups = new LegacyGroups(destinationDatabaseSession);
            _legacyGroups.Load();
            _legacyGroup = _legacyGroups.FindNew(_sourceGroupGuid, _destinationGroupGuid);

            comareRefrence = new ComareRefrence(_legacyGroup, _sourceDatabase, destinationDatabaseSession.Database, _legacyGroups, false, _parentId);

            if (SourceImport.Skip(_legacyGroup.Import))//Не импортируем
                return;

            GuidKey newKey = new GuidKey(_context.FindNewObject(_legacyGroup.NewGuid), _legacyGroup.NewGuid);

            ParameterGroupCollection groups =
                _groupsGateway.GetParameterGroupTree(newKey, LoadChildParameterGroupsMode.None, true, true);

            ReferenceGateway gateway = new ReferenceGateway(_groupsGateway, groups.GetMasterGroup());
            SignatureTypeGateway signatureTypeGateway = new SignatureTypeGateway(destinationDatabaseSession.Database, DefaultSession);
            OldDatabase oldDatabase = new OldDatabase(_sourceDatabase);

            // List conversion happens only when the group is set to convert, OldGroupsGuid allows
            // it, and the old database confirms the data fits. Each master parameter mapped to an
            // existing destination parameter gets the imported rows as list values, and no objects
            // are created.
            if (_legacyGroup.Import == SourceImport.convertToList && OldGroupsGuid.ConvertibleToList(_legacyGroup.OldGuid) && oldDatabase.IsValidToListConversion(_legacyGroup, _legacyGroups.legacyParameters))
            {//Конвертируем основные в список.
                var gatewayParameters = new ParametersGateway(gateway);
                foreach (var item in oldDatabase.GetMasterParametersGuid(_legacyGroup.OldId))
                {
                    var legacyParameters = _legacyGroups.legacyParameters.FindParameters(item);
                    foreach (LegacyParameter x1 in legacyParameters)
                    {
                        ParameterInfo parameter = gatewayParameters.GetNotCachedParameter(x1.destinationParameterGUID);

                        if (parameter != null)
                        {
                            var result = RunImportParameterListValues(_legacyGroup, destinationDatabaseSession, gateway, groups, _groupsGateway, oldDatabase.GetShownParamererName(item));
                            subTotalCount = 0;
                            RaiseMessage(0, 0);
                            if (result.Count > 0)
                            {
                                SetParameterListObjects(parameter, result, gatewayParameters);
                            }
                        }
                    }
                }
            }
            else
            {
                signatureTypes = signatureTypeGateway.GetSignatureTypes();

                if (groups != null && groups.Count > 0)
                {
                    var loadSettings = GetDefaultLoadSettings(groups);

                    if (gateway == null)
                        return;
                    if (groups.GetMasterGroup().ActivityStatus == GroupActivityStatus.Normal)
                    {
                        // Stage schemes are loaded only for groups that support stages. A non-null
                        // schemeStageGateway is what lets PrepareDataObject map lifecycle columns.
                        if (groups.GetMasterGroup().SupportsStages)
                        {
                            schemeStageGateway = new SchemeStageGateway(destinationDatabaseSession.Database, DefaultSession);
                            schemeData = schemeStageGateway.GetSchemes(null);
                        }

                        var importedDataObjects = RunImportRefrenceObjects(_legacyGroup, destinationDatabaseSession, gateway, groups
                            , _groupsGateway, loadSettings, _parentId);
                        if (importedDataObjects == null)
                            return;
                        // In legacy mode, or when several sources feed the same group, keys are
                        // reset with SetZeroKeys and parent ids set to 0 on all imported objects,
                        // except for the documents group.
                        if (findObjectstTroughLegacy || _legacyGroups.IsMultiSource(_legacyGroup.NewGuid, _legacyGroup.ParentGuid))
                        {
                            //===REDMINE_63241 При множественном создаваемые объекты Id = 0

                            if (_legacyGroup.OldGuid != SystemParameterGroups.Documents)
                            {
                                foreach (var importedDataObject in importedDataObjects)
                                {
                                    importedDataObject.SetZeroKeys();
                                    importedDataObject.ParentId = 0;
                                }
                            }
                        }

                        subCaptionMessage = String.Format(Properties.Resources.CreateObjectsMessage
                            , groups.GetMasterGroup().Caption)
                            + Properties.Resources.CountMessage;

                        subTotalCount = 0;
                        RaiseMessage(0, 0);

                        var fData = new List<ReferenceDataObject>(WriteCollectionPageSize);

                        if (importedDataObjects.Count > 0)
                        {
                            subTotalCount = importedDataObjects.Count;
                            ImportGateway importGateway = new ImportGateway(gateway);
                            // Progress within a page comes back through ImportObjectsProcess.
                            importGateway.ObjectsProcess += ImportObjectsProcess;
                            var classes = new ClassesGateway(_groupsGateway).GetReferenceClasses(groups.Find(_legacyGroup.NewGuid).Key.Id, true, false);
                            int k = 0;
                            _importPageNumber = 0;
                            // Objects whose GUID the context already knows are left out, and k
                            // counts only the queued ones. Each page of 200 queued objects is
                            // written synchronously through TaskSyncCall and then cleared; for
                            // example, 450 new objects are written as 200, 200 and 50.
                            foreach (var importedDataObject in importedDataObjects)
                            {
                                if (_context.FindNewObject(importedDataObject.Key.Guid) == 0)
                                {
                                    k++;
                                    fData.Add(importedDataObject);
                                }

                                if (k == WriteCollectionPageSize)
                                {
                                    subCounter = k;                     //Конец страницы данных
                                    SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(importGateway.ImportObjects(fData, gateway, _context, null, classes));

                                    k = 0;
                                    _importPageNumber++;

                                    fData.Clear();
                                }
                            }

                            if (fData.Count() > 0)
                            {
                                SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(importGateway.ImportObjects(fData, gateway, _context, null, classes));

                                fData.Clear();
                                _importPageNumber++;
                            }

                            subTotalCount = 0;
                            RaiseMessage(0, 0);

                            SaveHierarchy(gateway, groups);

                            SaveContext();
                        }
                    }    
                }
            }
        }


        /// <summary>
        /// Turns progress within a page into overall progress; for example, page 2 with 35 objects
        /// done reports 2 * 200 + 35 = 435 of subTotalCount.
        /// </summary>
        public virtual void ImportObjectsProcess(int TotalCount, int Counter)
        {
            RaiseMessage(subTotalCount, _importPageNumber * WriteCollectionPageSize + Counter);
        }

        /// <summary>
        /// Returns the first column that the reader's IsField test matches to name, or -1.
        /// </summary>
        protected int GetOrdinal(DbDataReader refsreader, string name)
        {
            for (int j = 0; j < refsreader.FieldCount; j++)
            {
                if (refsreader.IsField(j, name))
                {
                    return j;
                }
            }

            return -1;
        }

        /// <summary>
        /// When the class does not yet have the group, saves the addition and then rereads the
        /// class's groups from the destination. The in-memory list is cleared first, so it ends up
        /// showing what was stored.
        /// </summary>
        private void AddClassGroup(ClassObject classObject, Guid groupGuid)
        {
            if (!classObject.ParameterGroups.Contains(groupGuid))
            {
                var resultClassInfo = new ReferenceClassesInfo();
                ClassesGateway classesGateway = new ClassesGateway(_groupsGateway);
                ClassObjectChanges changes = new ClassObjectChanges(classObject);
                changes.AddedParameterGroups.Add(groupGuid);
                classesGateway.SaveClassObjectChanges(classObject, changes);

                var loadedClassIds = new List<int>();
                resultClassInfo.Classes.Add(classObject);
                loadedClassIds.Add((int)classObject.Key.Id);
                classObject.ParameterGroups.Clear();

                classesGateway.ReadClassGroups(resultClassInfo.Classes, loadedClassIds);
            }
        }

        /// <summary>
        /// When the parent class does not yet allow this class as a child, saves that change and
        /// then rereads the children of both classes.
        /// </summary>
        private void AddClassParentObjectClass(ClassObject classObject, ClassObject parentClassObject)
        {
            if (!parentClassObject.ChildObjectClasses.Contains(classObject.Key.Guid))
            {
                var resultClassInfo = new ReferenceClassesInfo();
                ClassesGateway classesGateway = new ClassesGateway(_groupsGateway);
                ClassObjectChanges changes = new ClassObjectChanges(parentClassObject);
                changes.AddedChildObjectClasses.Add(classObject.Key.Guid);
                classesGateway.SaveClassObjectChanges(parentClassObject, changes);

                var loadedClassIds = new List<int>();
                resultClassInfo.Classes.Add(classObject);
                loadedClassIds.Add((int)classObject.Key.Id);
                resultClassInfo.Classes.Add(parentClassObject);
                loadedClassIds.Add((int)parentClassObject.Key.Id);
                classesGateway.ReadClassChildren(resultClassInfo.Classes, loadedClassIds);
            }
        }

        /// <summary>
        /// The load settings request every parameter of the master group and only objects in the
        /// Normal state. FindDestinationObject adds its search term to them for each lookup.
        /// </summary>
        protected DataLoadSettings GetDefaultLoadSettings(ParameterGroupCollection groups)
        {
            DataLoadSettings loadSettings = new DataLoadSettings();
            foreach (ParameterInfo parameter in groups.GetMasterGroup().Parameters)
            {
                loadSettings.LoadParameters.Parameters.Add(parameter.Key.Id);
            }
            loadSettings.States.Add(ReferenceDataObject.States.Normal);

            return loadSettings;
        }

        /// <summary>
        /// Same settings, built from a single group's parameters.
        /// </summary>
        protected DataLoadSettings GetDefaultLoadSettings(ParameterGroup group)
        {
            DataLoadSettings loadSettings = new DataLoadSettings();
            foreach (ParameterInfo parameter in group.Parameters)
            {
                loadSettings.LoadParameters.Parameters.Add(parameter.Key.Id);
            }
            loadSettings.States.Add(ReferenceDataObject.States.Normal);

            return loadSettings;
        }

        /// <summary>
        /// Shows the duplicate GUID report, if there is one. Cancel aborts the import by throwing
        /// with the report. OK runs the check again with check set to 1 and then repeats the whole
        /// dialog, so it keeps asking until the report comes back empty or the user cancels.
        /// </summary>
        public void CheckCheckDuplicateGUIDsUI(GroupDocs11 parplaces)
        {
            string result = CheckCheckDuplicateGUIDs(parplaces, true, 0);
            if (result != string.Empty)
            {
                result = string.Format(Properties.Resources.NotUniqueidentifierExists, parplaces.Caption) + "\r\n" + result ;
                DialogResult dialogResult = MessageBox.Show(result + "\r\n" + Properties.Resources.ChangeSourceDatabase, Properties.Resources.CheckSimilarObjects.ToString(), MessageBoxButtons.OKCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);

                if (dialogResult == DialogResult.Cancel)
                {
                    throw (new Exception(result));
                }
                else if (dialogResult == DialogResult.OK)
                {
                    CheckCheckDuplicateGUIDs(parplaces, true, 1);
                    CheckCheckDuplicateGUIDsUI(parplaces);
                }
            }
        }

        /// <summary>
        /// Concatenates the old database's reports for the group's own table and, when recursive,
        /// for every other real table among its subgroups. An empty string means nothing was
        /// reported, and check is passed through unchanged.
        /// </summary>
        public string CheckCheckDuplicateGUIDs(GroupDocs11 parplaces, bool recursive, int check)
        {
            string result = string.Empty;
            OldDatabase oldDatabase = new OldDatabase(_sourceDatabase);
            result += oldDatabase.CheckGuid(parplaces.ParTableID, check);

            if (recursive)
            {
                foreach (var item in parplaces.GetAllGroups(false))
                {
                    if (item.ParTableID != parplaces.ParTableID && item.IsRealTable())
                    {
                        result += oldDatabase.CheckGuid(item.ParTableID, check);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the word after keyWord, matched case-insensitively; for example, in "FROM [T] t
        /// WHERE", the keyword "[T]" gives "t". The word must be followed by a space; otherwise, or
        /// when the keyword is absent, the result is empty.
        /// </summary>
        string GetNextWord(string text, string keyWord)
        {
            string result = string.Empty;
            var tableIndex = text.IndexOf(keyWord, 0, StringComparison.CurrentCultureIgnoreCase);
            if (tableIndex >= 0)
            {
                var ind = text.IndexOf(' ', tableIndex + keyWord.Length);
                if (ind >= 0)
                {
                    var buf = text.Substring(ind).TrimStart();
                    var ind2 = buf.IndexOf(' ');
                    if (ind2 > 0)
                    {
                        result = buf.Substring(0, ind2);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Bracketed table names searched in the select by the document id filter. When several
        /// appear, their order here decides which table supplies the alias.
        /// </summary>
        static readonly string[] TP_Tables_2010 = new[] {
            "[TECHNOLOGICALPROCESSES_2010]", "[TECHNOLOGICALPROCESSDATA_2010]"
            , "[TPOPERATIONS_2010]", "[TPSTEPS_2010]", "[TPMATERIALS_2010]", "[TPEQUIPMENT_2010]", "[TPSURFACES_2010]", "[TPMANUALS_2010]", "[TPCONDITIONS_2010]", "[TPCOVERS_2010]", "[TPADDPARAMETERS_2010]"
            , "[TPOPERATIONMATERIALS_2010]", "[TPOPERATIONEQUIPMENT_2010]","[TPOPERATIONWORKERS_2010]", "[TPOPERATIONMANUALS_2010]", "[TPOPERADDPARAMETERS_2010]"
            , "[TPSTEPMATERIALS_2010]", "[TPSTEPEQUIPMENT_2010]", "[TPSTEPSURFACES_2010]", "[TPSTEPMANUALS_2010]", "[TPSTEPPROCESSINGMODES_2010]", "[TPSTEPADDPARAMETERS_2010]"};
    }
}
