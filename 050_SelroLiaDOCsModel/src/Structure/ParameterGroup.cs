/*
 * Turns one server-side parameter-group record, held in Source, into a client object. Initialize
 * builds the parameter list, with user parameters first and then system parameters picked from the
 * group's type and feature flags, and also builds the unique indexes. GetReferenceDescriptionCore
 * creates every group returned for a reference and links them through MasterGroup, HierarchyGroup
 * and per-group slave lists, which the navigation members rely on. Related data such as classes,
 * slave group, dialogs, scheme, access filter, icon and class settings is fetched from Connection
 * on first read and cached, mostly with an async twin. Refresh reruns Initialize on new data,
 * resetting only the caches Initialize assigns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Dialogs;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.ObjectModel;
using SelroLia.DOCs.Model.Internal.Serialization;
using SelroLia.DOCs.Model.Internal.Structure;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Revisions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure
{
    /// <inheritdoc />
    public class ParameterGroup : ParameterGroupManager
    {
        #region Client

        /// <summary>
        /// Получает подключение к серверу в контексте которого был создан объект.
        /// </summary>
        public ServerConnection Connection { get; }

        #endregion

        #region Data

        /// <summary>
        /// The raw description this object wraps. Almost every flag and name property reads it on
        /// each access, so after Refresh those properties report the new data at once, unlike
        /// values already cached in fields.
        /// </summary>
        internal Data.ParameterGroup Source { get; private set; }

        #endregion

        /// <summary>
        /// Copied from the source key in Initialize so Id and Guid stay plain field reads; Refresh
        /// reassigns both.
        /// </summary>
        private int _id;

        private Guid _guid;

        public override int Id => _id;

        public override Guid Guid => _guid;

        /// <summary>
        /// Casts the raw system-type value straight to the client enum, with no mapping in between.
        /// </summary>
        public SystemObjectType SystemObjectType => (SystemObjectType)Source.SystemType;

        /// <summary>
        /// Guards only the lazy creation of _groupSettingsStorage in GetGroupSettings and
        /// GetGroupSettingsAsync; lookups and writes to the dictionary afterwards happen outside
        /// the lock.
        /// </summary>
        private readonly object _groupSettingsStorageLock = new object();

        /// <summary>
        /// Connection is checked first and kept for the object's lifetime. The source is not
        /// checked here, so a null source fails on its first member access inside Initialize.
        /// </summary>
        internal ParameterGroup(ServerConnection connection, Data.ParameterGroup source)
        {
            Connection = connection ??
                         throw new ArgumentNullException(nameof(connection));

            Initialize(source);
        }

        /// <summary>
        /// Shared by the constructor and Refresh. It picks one of three shapes from the raw link
        /// type. Ordinary groups (Undefined) get user plus system parameters and their indexes.
        /// Search-query links get eight fixed system parameters. Every other link type gets an
        /// empty list. All three paths then reset the same set of lazy caches.
        /// </summary>
        private void Initialize(Data.ParameterGroup source)
        {
            // Must come first: the Is* and Supports* properties used below read Source, so
            // assigning it later would evaluate them against the previous data, or throw on a
            // fresh object.
            Source = source;

            // The explicit cast throws InvalidCastException if the key object is not a PrimaryKey,
            // so only sources carrying such a key can be wrapped.
            _id = ((Data.PrimaryKey)Source.Key).Id;
            _guid = Source.Key.Guid;

            //---Q: Параметры

            DomainObjectCollection<ParameterInfo>.CreationHelper parameters;

            if (source.LinkType == Data.LinkType.Undefined)
            {
                parameters = new DomainObjectCollection<ParameterInfo>.CreationHelper(0);

                // User parameters come first, in the order the source lists them, for every
                // ordinary group including hierarchy tables; the system parameters below are
                // appended after them.
                foreach (Data.ParameterInfo parameterSource in Source.Parameters)
                {
                    var parameter = ParameterInfoFactory.CreateUserParameterInfo(Connection, parameterSource, this);

                    parameters.Add(parameter);
                }

                // Worked example: take a reference with a simple hierarchy, classes and stages,
                // and with desktop, recycle bin, order, revisions, owner and the other features
                // off. It ends with its user parameters plus 8 common, 3 reference-only, Class,
                // Parent, Stage and StageEditDate, that is 15 system parameters. A one-to-many
                // table gets at most the 8 common ones plus Class and Order.
                if (IsReference || IsTableOneToMany)
                {
                    //---- Q: Системные объекты (Id, Guid, Version, ClientView, Author, CreationDate, Editor, EditDate)
                    parameters.AddRange(
                        new ObjectIdParameterInfo(this),
                        new GuidParameterInfo(this),
                        new VersionParameterInfo(this),
                        new ClientViewParameterInfo(this),
                        new AuthorParameterInfo(this),
                        new CreationDateParameterInfo(this),
                        new EditorParameterInfo(this),
                        new EditDateParameterInfo(this)
                        );

                    // These three system parameters exist only on references, never on one-to-many
                    // tables, even though both kinds share the common block above.
                    if (IsReference)
                    {
                        parameters.AddRange(
                            new OnBehalfOnParameterInfo(this),
                            new CredentialIdParameterInfo(this),
                            new MasterServerParameterInfo(this)
                            );
                    }

                    if (SupportsClasses)
                    {
                        //---- Q: Класс (Class)
                        parameters.Add(new ClassParameterInfo(this));
                    }

                    if (SupportsOrder)
                    {
                        //---- Q: Порядок (Order)
                        parameters.Add(new OrderParameterInfo(this));
                    }

                    // Everything from here to the end of this branch is reference-only; the
                    // enclosing check also admits one-to-many tables, so this test keeps them to
                    // the common set.
                    if (IsReference)
                    {
                        if (HierarchyType == ReferenceHierarchyType.Simple)
                        {
                            //---- Q: Родительский объект (Parent)
                            parameters.Add(new ParentParameterInfo(this));
                        }

                        if (SupportsStages)
                        {
                            //---- Q: Состояние (Stage)
                            parameters.Add(new StageParameterInfo(this));
                            //---- Q: Дата перехода в текущее состояние (StageEditDate)
                            parameters.Add(new StageEditDateParameterInfo(this));
                        }

                        if (SupportsRecycleBin)
                        {
                            //---- Q: Показывает удален ли объект (Deleted)
                            parameters.Add(new DeletedParameterInfo(this));
                        }

                        if (SupportsRevisions)
                        {
                            //---- Q: Идентификатор исходной редакции объекта/Логического объекта (LogicalObjectGuid)
                            parameters.Add(new LogicalObjectGuidParameterInfo(this));
                            //---- Q: Имя редакции (RevisionName)
                            parameters.Add(new RevisionNameParameterInfo(this));
                            //---- Q: Имя последней редакции (LastRevisionName)
                            parameters.Add(new LastRevisionNameParameterInfo(this));
                            //---- Q: Фактическая редакция (ActualRevision)
                            parameters.Add(new ActualRevisionParameterInfo(this));
                            //---- Q: Имя редакции объекта источника (SourceRevisionName)
                            parameters.Add(new SourceRevisionNameParameterInfo(this));
                            //---- Q: Контейнер объекта в логической структуре редакций (RevisionsContainer)
                            parameters.Add(new RevisionsContainerParameterInfo(this));
                        }

                        if (SupportsOwner)
                        {
                            //---- Q: Владелец (Owner)
                            parameters.Add(new OwnerParameterInfo(this));
                        }

                        // Design contexts, activity dates and structure type are added only when
                        // the hierarchy type is not Complex, whatever the source flags say.
                        if (HierarchyType != ReferenceHierarchyType.Complex)
                        {
                            if (SupportsDesignContexts)
                            {
                                //---- Q: Ветка (DesignContextId)
                                parameters.Add(new DesignContextIdParameterInfo(this));

                                //---- Q: Источник (OriginalId)
                                parameters.Add(new OriginalIdParameterInfo(this));

                                //---- Q: Удален (DeletedInDesignContext)
                                parameters.Add(new DeletedInDesignContextParameterInfo(this));

                                //---- Q: В ветке изменен (ConflictWithOriginal)
                                parameters.Add(new ConflictWithOriginalParameterInfo(this));

                            }

                            if (SupportsActivityDates)
                            {
                                //---- Q: Дата начала (StartDate)
                                parameters.Add(new StartDateParameterInfo(this));
                                //---- Q: Дата завершения (EndDate)
                                parameters.Add(new EndDateParameterInfo(this));
                            }
                            if (SupportsStructureTypes)
                            {
                                //---- Q: Тип структуры (StructureTypeId)
                                parameters.Add(new StructureTypeIdParameterInfo(this));
                            }
                        }
                        //--- Q: Состав объекта
                        if (IsObjectsInstancesImpl && SupportsStructureTypes)
                        {
                            //---- Q: ГОС наименований объекта (InstanceGroupGuid)
                            parameters.Add(new InstanceGroupGuidParameterInfo(this));
                            //---- Q: Совокупность обозначений объекта (InstanceSequenceNumbers)
                            parameters.Add(new InstanceSequenceNumbersParameterInfo(this));
                            //---- Q: Тип определения вхождения (InstanceMappingType)
                            parameters.Add(new InstanceMappingTypeParameterInfo(this));
                        }

                        // This check and the three instance parameters just above sit outside the
                        // Complex test, so a complex reference can still receive them when the
                        // flags allow.
                        if (SupportsObjectsInstances)
                        {
                            //---- Q: Отдельное изделие (IsStandaloneProduct)
                            parameters.Add(new IsStandaloneProductParameterInfo(this));
                        }
                    }
                }
                else if (IsHierarchyTable)
                {
                    //---- Q: Идентификатор связи (HierarchyLinkId)
                    parameters.Add(new HierarchyLinkIdParameterInfo(this));
                    //---- Q: Идентификатор (Guid)
                    parameters.Add(new GuidParameterInfo(this));
                    //---- Q: Является основным (IsPrimary)
                    parameters.Add(new IsPrimaryParameterInfo(this));
                    //---- Q: Дата создания (CreationDate)
                    parameters.Add(new CreationDateParameterInfo(this));
                    //---- Q: Автор (Author)
                    parameters.Add(new AuthorParameterInfo(this));
                    //---- Q: Дата изменения (EditDate)
                    parameters.Add(new EditDateParameterInfo(this));
                    //---- Q: Редактор (Editor)
                    parameters.Add(new EditorParameterInfo(this));

                    // Hierarchy tables reach this point after their user parameters and seven
                    // fixed link parameters. The remaining ones depend on flags, and the revision
                    // and structure-type parameters below additionally require
                    // SupportsConfigurationSettings.
                    if (SupportsDesignContexts)
                    {
                        //---- Q: Ветка (DesignContextId)
                        parameters.Add(new DesignContextIdParameterInfo(this));

                        //---- Q: Источник (OriginalId)
                        parameters.Add(new OriginalIdParameterInfo(this));

                        //---- Q: Удален (DeletedInDesignContext)
                        parameters.Add(new DeletedInDesignContextParameterInfo(this));

                        //---- Q: В ветке изменен (ConflictWithOriginal)
                        parameters.Add(new ConflictWithOriginalParameterInfo(this));
                    }

                    if (SupportsConfigurationSettings)
                    {
                        if (SupportsRevisions)
                        {
                            //---- Q: Идентификатор исходной редакции объекта/Логического объекта (LogicalObjectGuid)
                            parameters.Add(new LogicalObjectGuidParameterInfo(this));

                            if (Guid == SystemParameterGroups.NomenclatureHierarchy)
                            {
                                //---- Q: Автоматически выбирать редакцию (AutoSelectRevision) (исключительно для группы "Состав (Справочник номенклатуры)")
                                parameters.Add(new AutoSelectRevisionParameterInfo(this));
                            }
                        }

                        if (SupportsStructureTypes)
                        {
                            //---- Q: Тип структуры (StructureTypeId)
                            parameters.Add(new StructureTypeIdParameterInfo(this));
                        }
                    }

                    if (SupportsActivityDates)
                    {
                        //---- Q: Дата начала (StartDate)
                        parameters.Add(new StartDateParameterInfo(this));
                        //---- Q: Дата завершения (EndDate)
                        parameters.Add(new EndDateParameterInfo(this));
                    }
                }

                // Replaces the previous collection on Refresh; the ParameterInfo objects are newly
                // created above, not carried over from the old collection.
                Parameters =
                    new ParameterInfoCollection(
                        Connection,
                        parameters);

                //--- Q: После того как набор параметров создан, обновим имена одноименных параметров(у master-group)
                if (GetRelations() != null)
                    RefreshOneToOneParameters();

                // A missing index list becomes an empty list, so Indexes, UniqueIndex, AddIndex
                // and RemoveIndex never meet a null field.
                if (source.Indexes == null)
                {
                    _indexes = new List<UniqueIndex>();
                }
                else
                {
                    // The list is presized to the source count, and each raw index is wrapped with
                    // this group as its owner.
                    _indexes = new List<UniqueIndex>(source.Indexes.Count);

                    foreach (var uniqueIndex in source.Indexes)
                    {
                        _indexes.Add(new UniqueIndex(uniqueIndex, this));
                    }
                }
            }
            else if (source.LinkType == Data.LinkType.SearchQuery)
            {
                // Search-query links get the eight common system fields, no user fields and no
                // indexes.
                parameters = new DomainObjectCollection<ParameterInfo>.CreationHelper(0)
                {
                    new ObjectIdParameterInfo(this),
                    new GuidParameterInfo(this),
                    new VersionParameterInfo(this),
                    new ClientViewParameterInfo(this),
                    new AuthorParameterInfo(this),
                    new CreationDateParameterInfo(this),
                    new EditorParameterInfo(this),
                    new EditDateParameterInfo(this),
                };

                Parameters =
                    new ParameterInfoCollection(
                        Connection,
                        parameters);

                _indexes = new List<UniqueIndex>();
            }
            else
            {
                // Other link types carry no parameters of their own; an empty collection still
                // keeps Parameters non-null for members such as DefaultVisibleParameter and
                // SystemParameters.
                Parameters =
                    new ParameterInfoCollection(
                        Connection,
                        Array.Empty<ParameterInfo>());

                _indexes = new List<UniqueIndex>();
            }

            // New Lazy instances are created on every Initialize, so a Refresh drops any swapped
            // link or extended storage computed from the old data. With the default Lazy mode each
            // factory runs at most once, even with concurrent readers.
            _swappedLinkGroup = new Lazy<ParameterGroup>(GetSwappedLinkGroup);
            _extendedParametersStorage = new Lazy<ExtendedParametersStorage>(CreateExtendedParametersStorage);

            // Cleared so the next SearchQueryLinkFilter read deserializes the text from the new
            // source.
            _searchQueryLinkFilter = null;

            // Instance-group info exists only when the source carries objects-instances data;
            // otherwise InstancesGroupInfo reads as null.
            _instancesGroupInfo =
                Source.ObjectsInstancesData == null ?
                    null :
                    new InstancesGroupInfo(this);

            // Resetting these makes EventHandlers and HasSystemEventHandlers rebuild from the new
            // source on the next read. This matters because building the collection clears the
            // handler data out of Source.
            _eventHandlers = null;
            _hasSystemEventHandlers = null;

            // Cleared so the allowed-class list is recomputed, since it is derived from the
            // swapped link that was just reset.
            _allowedClassesToLink = null;
        }

        /// <summary>
        /// Rebuilds the object in place from fresh data, so existing references to it see the
        /// update. The icon is then either set from the data or reset, so that the next Icon read
        /// loads it from the server again.
        /// </summary>
        internal void Refresh(Data.ParameterGroup source)
        {
            Initialize(source);

            if (source.Icon != null)
            {
                _iconHolder.Set(source.Icon);
            }
            else
            {
                _iconHolder.Reset();
            }
        }

        /// <summary>
        /// Blocks on the server call; the async variant below does the same work and differs only
        /// in awaiting the request.
        /// </summary>
        internal static ParameterGroup GetReferenceDescription(ServerConnection connection, int groupId)
        {
            // A GuidKey with Guid.Empty looks the group up by id alone; parameters asks for the
            // whole description with the related groups, which GetReferenceDescriptionCore needs.
            return GetReferenceDescriptionCore(
                connection.Server.GetReferenceDescription(new Data.GuidKey(groupId, Guid.Empty), parameters: true), connection, groupId);
        }

        /// <summary>
        /// Same request as the synchronous method, awaited without capturing the context, then
        /// handed to the same core builder.
        /// </summary>
        internal static async Task<ParameterGroup> GetReferenceDescriptionAsync(ServerConnection connection, int groupId, CancellationToken token)
        {
            Data.ParameterGroupCollection groupsData = await connection.Server.GetReferenceDescriptionAsync(new Data.GuidKey(groupId, Guid.Empty), parameters: true, token).ConfigureAwait(false);
            return GetReferenceDescriptionCore(groupsData, connection, groupId);
        }

        /// <summary>
        /// Builds a ParameterGroup for every returned group whose key Guid passes IsValidGuid,
        /// remembers the one with the requested id, then wires the master/slave links among all of
        /// them. Each group collects its own slave list, which is passed to the Initialize overload
        /// taking that list. The requested group is returned; the others are reachable only through
        /// the links set here.
        /// </summary>
        private static ParameterGroup GetReferenceDescriptionCore(Data.ParameterGroupCollection groupsData, ServerConnection connection, int groupId)
        {
            ParameterGroup reference = null;
            var groups = new List<ParameterGroup>(groupsData.Count);

            foreach (var groupData in groupsData)
            {
                if (LocalizationExceptionsHelper.IsValidGuid(groupData.Key.Guid))
                {
                    var group = new ParameterGroup(connection, groupData);

                    groups.Add(group);

                    if (group.Id == groupId)
                    {
                        reference = group;
                    }
                }
            }

            // Thrown before any wiring when no valid group has the requested id, or when that
            // group is a one-to-many table; any other group type passes.
            if (reference == null || !reference.IsReference && reference.IsTableOneToMany)
            {
                throw new ArgumentException("Invalid group id", nameof(groupId));
            }

            // Quadratic pass: every group that is not a 1:1 table scans the whole list for groups
            // that belong under it. MasterGroup is assigned on every match, so a group matched by
            // several outer groups keeps the last one in list order.
            foreach (var group in groups)
            {
                var slaveGroups = new List<ParameterGroup>();

                // 1:1 tables never collect slaves and are given an empty list.
                if (!group.IsTableOneToOne)
                {
                    foreach (var slave in groups)
                    {
                        if (slave.Source.MasterGroupId == group.Id)
                        {
                            // Q: Slave-группа с которой связан группа через свойство MasterGroupId
                            // T-Flex DOCs связь master-slave должна быть 1 к 1

                            slaveGroups.Add(slave);
                            slave.MasterGroup = group;
                            
                            // Only a hierarchy-table slave reached through MasterGroupId sets
                            // HierarchyGroup; the other two branches never do.
                            if (slave.Type == ParameterGroupType.HierarchyTable)
                            {
                                group.HierarchyGroup = slave;
                            }
                        }
                        else if (group.IsReference && slave.Source.SlaveGroupId == group.Id &&
                                 !groups.Any(g => g.Id == slave.Source.MasterGroupId))
                        {
                            // Q: Сначала проверяем условие что slave-группа указывается вторым параметром (Например для таблиц 1 к *)
                            // T-Flex DOCs связь master -> slave и slave -> master должна быть 1 к 1


                            // Q: При создании связи master/slave создаются вторые связи, которые от slave к master
                            //    Еще эти связи хранятся в поле SlaveGroupId
                            // Q: Если при итерации по группам находится master, то для этого master в список slave добавиться
                            //    slave-группа что создаст иллюзию, что это нормальная связь master/slave
                            // Q: Проверяется что головная группа является slave. Для этого проверяется что master-группы не существует.
                            

                            slaveGroups.Add(slave);
                            slave.MasterGroup = group;
                            // Marks the slave's raw data as swapped. This changes its Swapped
                            // property, and with it Equals, GetHashCode and the serialized form
                            // whenever it links to the same reference.
                            slave.Source.Swapped = true;
                        }
                        else if (group.IsReference && slave.IsCommonTableOneToOne)
                        {
                            // Q: Общая группа таблиц 1:1 в примере имеет мастер групп Welding_Repair (обычная таблица 1:1)
                            //    и Model_drawing (общая таблица 1:1).

                            // Q: Из-за этого в коде выше - (slave.Source.MasterGroupId == group.Id) условие становится истинным и
                            //    эта группа добавляется в текущий Reference.
                            // Q: Следовательно на сервер уходил запрос LoadParameters на эту группу, что приводило к падению сервера.

                            slaveGroups.Add(slave);
                            // Any common 1:1 table in the set is attached here to every reference
                            // group in the set that did not already match it through the first two
                            // tests.
                            slave.MasterGroup = group;
                        }
                    }
                }

                // Runs for every group, including those with an empty slave list, and only after
                // all groups of the set have been created.
                group.Initialize(slaveGroups);
            }

            return reference;
        }

        /// <summary>
        /// Получает записи об этой группе в каталоге справочников.
        /// Допускается <see langword="null"/> значение, если этот параметр не может или не должен иметь такую референцию.
        /// </summary>
        public ReferenceInfo ReferenceInfo
        {
            get
            {
                // Non-reference groups have no catalog entry, so they return null without touching
                // the catalog.
                if (!IsReference) return null;

                return Connection.ReferenceCatalog.Find(Id);
            }
        }

        /// <summary>
        /// Same rule as ReferenceInfo, but it awaits the catalog instead of reading the synchronous
        /// property. It returns null for non-references and when the catalog has no entry for Id.
        /// </summary>
        public async ValueTask<ReferenceInfo> GetReferenceInfoAsync(CancellationToken token = default)
        {
            if (!IsReference) return null;

            var referenceCatalog = await Connection.GetReferenceCatalogAsync(token).ConfigureAwait(false);
            return referenceCatalog.Find(Id);
        }

        /// <summary>
        /// Получает основную группу параметров справочника в котором находится эта группа.
        /// </summary>
        public ParameterGroup ReferenceGroup => MasterGroup == null ? IsReference ? this : null : MasterGroup.ReferenceGroup;

        /// <summary>
        /// Получает группу таблиц-приложений к иерархии этого справочника.
        /// </summary>
        public ParameterGroup HierarchyGroup { get; private set; }

        /// <summary>
        /// Cache for Classes and GetClassesAsync. The tree is built through ReferenceManager on the
        /// first read from either path and then reused by both.
        /// </summary>
        private ClassTree _classes;

        /// <summary>
        /// Получает иерархию классов таблицы.
        /// </summary>
        public ClassTree Classes => _classes ?? (_classes = ReferenceManager.CreateClassTree(this));

        /// <summary>
        /// Lets callers test whether the class tree exists without the server work that reading
        /// Classes would trigger.
        /// </summary>
        public bool IsClassesLoaded => _classes != null;

        /// <summary>
        /// Async twin of Classes sharing the same field, so a tree built by either path is reused
        /// by the other.
        /// </summary>
        public async ValueTask<ClassTree> GetClassesAsync(CancellationToken token = default) 
            => _classes ?? (_classes = await ReferenceManager.CreateClassTreeAsync(this, token).ConfigureAwait(false));

        /// <summary>
        /// Проверяет, находится ли объект <see cref="ParameterGroup"/> в иерархии 
        /// таблиц-приложений справочника вместе с головной таблицей.
        /// </summary>
        public bool Contains(ParameterGroup group) => GetAllGroups().Contains(group);

        /// <summary>
        /// Получает доступ к ограничению действий над группой параметров.
        /// </summary>
        public GroupActivityStatus ActivityStatus => (GroupActivityStatus)Source.ActivityStatus;

        /// <summary>
        /// Получает тип группы параметров.
        /// </summary>
        public ParameterGroupType Type => ParameterGroupType.GetType(Source.GroupType);

        /// <summary>
        /// Получает тип подчиненности связанных таблиц.
        /// </summary>
        public ReferenceHierarchyType HierarchyType => (ReferenceHierarchyType)Source.HierarchyType;

        /// <summary>
        /// Получает master-группу параметров.
        /// </summary>
        public ParameterGroup MasterGroup { get; internal set; }

        /// <summary>
        /// Read from Source on each access. Zero means there is no slave, which every lookup below
        /// tests before touching the catalog.
        /// </summary>
        public int SlaveGroupId => Source.GetSlaveGroupId();

        private ParameterGroup _slaveGroup;

        /// <summary>
        /// Получает slave-группу параметров (<see langword="null"/> для головной группы).
        /// </summary>
        /// <remarks>
        /// Используется кэширование.
        /// </remarks>
        public ParameterGroup SlaveGroup
        {
            get
            {
                // Tries three places in order. First, the catalog entry with that id, meaning the
                // slave is a reference, whose description is used. Next, the one-to-many tables of
                // this group's ReferenceGroup. Last, any reference whose HierarchyGroupId equals
                // the id, taking that reference's hierarchy table. Only a found group is cached;
                // when nothing matches, null is returned and the whole search repeats on the next
                // read.
                if (_slaveGroup == null && SlaveGroupId != 0)
                {
                    ReferenceInfo reference = Connection.ReferenceCatalog.Find(SlaveGroupId);
                    _slaveGroup = reference == null ? ReferenceGroup.FindOneToManyTable(SlaveGroupId) : reference.Description;

                    if (_slaveGroup == null)
                    {
                        var references = Connection.ReferenceCatalog.GetReferences();

                        _slaveGroup = references.FirstOrDefault(ri => ri.HierarchyGroupId == SlaveGroupId)?.Description.HierarchyGroup;
                    }
                }

                return _slaveGroup;
            }
            // Lets the model set the slave directly, bypassing the catalog search.
            internal set => _slaveGroup = value;
        }

        /// <summary>
        /// Answers only whether the slave is a reference. With no cached slave it checks the
        /// catalog by id without building or caching the slave group.
        /// </summary>
        internal bool IsReferenceSlaveGroup
        {
            get
            {
                if (_slaveGroup == null && SlaveGroupId != 0)
                {
                    return Connection.ReferenceCatalog.Find(SlaveGroupId) != null;
                }

                return _slaveGroup?.IsReference ?? false;
            }
        }

        public string Name => IsHierarchyTable ? Texts.HierarchyLinks : Source.GetCaption();


        /// <summary>
        /// Async twin of SlaveGroup, using the same three-step search and the same cache field;
        /// descriptions are awaited rather than read from properties.
        /// </summary>
        public async ValueTask<ParameterGroup> GetSlaveGroupAsync(CancellationToken token = default)
        {
            if (_slaveGroup == null && SlaveGroupId != 0)
            {
                ReferenceCatalog catalog = await Connection.GetReferenceCatalogAsync(token).ConfigureAwait(false);
                ReferenceInfo reference = catalog.Find(SlaveGroupId);
                _slaveGroup = reference == null ? ReferenceGroup.FindOneToManyTable(SlaveGroupId) : await reference.GetDescriptionAsync(token).ConfigureAwait(false);

                if (_slaveGroup == null)
                {
                    var references = catalog.GetReferences();


                    // Checked for null before awaiting, because the async description call cannot
                    // be chained with the null-conditional operator the way the synchronous getter
                    // does.
                    ReferenceInfo info = references.FirstOrDefault(ri => ri.HierarchyGroupId == SlaveGroupId);
                    if (info != null)
                    {
                        ParameterGroup slaveGroup = await info.GetDescriptionAsync(token).ConfigureAwait(false);
                        _slaveGroup = slaveGroup.HierarchyGroup;
                    }
                }
            }

            return _slaveGroup;
        }

        /// <summary>
        /// Async twin of IsReferenceSlaveGroup; it leaves the slave cache unchanged.
        /// </summary>
        internal async ValueTask<bool> GetIsReferenceSlaveGroupAsync(CancellationToken token = default)
        {
            if (_slaveGroup == null && SlaveGroupId != 0)
            {
                ReferenceCatalog catalog = await Connection.GetReferenceCatalogAsync(token).ConfigureAwait(false);
                return catalog.Find(SlaveGroupId) != null;
            }

            return _slaveGroup?.IsReference ?? false;
        }

        /// <summary>
        /// Вовращает признак, что у этой группы параметра есть SlaveGroup.
        /// </summary>
        /// <returns><see langword="true"/>, если есть, иначе <see langword="false"/>.</returns>
        public bool HasSlaveGroup()
        {
            // Runs the same three checks as SlaveGroup but only tests for existence, so no
            // description is loaded and nothing is cached. A zero SlaveGroupId falls through to
            // the cache test, which is false unless the slave was assigned directly.
            if (_slaveGroup == null && SlaveGroupId != 0)
            {
                var catalog = Connection.ReferenceCatalog;

                if (catalog.Find(SlaveGroupId) != null
                    || ReferenceGroup.FindOneToManyTable(SlaveGroupId) != null
                    || catalog.GetReferences().Any(ri => ri.HierarchyGroupId == SlaveGroupId))
                {
                    return true;
                }
            }

            return _slaveGroup != null;
        }

        public string GetSecondCaption() => Source.GetSecondCaption();

        private Lazy<ParameterGroup> _swappedLinkGroup;

        /// <summary>
        /// Получает противоположную по направлению группу связей (группа "Была выбрана в" по отношению к группе "Выбор").
        /// </summary>
        public ParameterGroup GetSwappedLink() => _swappedLinkGroup.Value;

        /// <summary>
        /// Looks among the slave group's links for the one with this group's Id, which is the same
        /// link seen from the other side. Non-link groups, a missing slave group and a missing
        /// counterpart all give null.
        /// </summary>
        private ParameterGroup GetSwappedLinkGroup()
        {
            if (!IsLinkGroup) return null;

            var swappedLink = SlaveGroup?.GetLinks().Find(Id);

            if (swappedLink == null)
            {
                return null;
            }

            // A self-link has no separate counterpart, so one is built from a clone of this source
            // with Swapped inverted and its master set to its own slave. Because Equals and
            // GetHashCode take Swapped into account for such links, the copy is not equal to this
            // object.
            if (swappedLink.SlaveGroup == swappedLink.MasterGroup)
            {
                swappedLink = new ParameterGroup(Connection, (Data.ParameterGroup)Source.Clone());

                swappedLink.Source.Swapped = !Swapped;
                swappedLink.MasterGroup = swappedLink.SlaveGroup;
            }

            return swappedLink;
        }

        public AccessRightsMode CheckAccess => (AccessRightsMode)Source.CheckAccess;

        public bool SupportsEncryption => Source.SupportsEncryption;

        public bool SupportsExtendedParameters => Source.SupportsExtendedParameters;

        public bool SupportsMandatoryAccess => Source.SupportsMandatoryAccess;

        private Lazy<ExtendedParametersStorage> _extendedParametersStorage;

        /// <summary>
        /// The Lazy is recreated by Initialize, so the storage reflects the source that was current
        /// at the first read after the last Refresh.
        /// </summary>
        public ExtendedParametersStorage ExtendedParameteresStorage => _extendedParametersStorage.Value;

        /// <summary>
        /// A source without its own storage falls back to the shared default-values storage instead
        /// of null.
        /// </summary>
        private ExtendedParametersStorage CreateExtendedParametersStorage() => new ExtendedParametersStorage(Source.ExtendedParametersStorage ?? Data.ExtendedParametersStorage.DefaultValuesStorage);

        /// <summary>
        /// Получает описание справочника.
        /// Может вернуть null если для описания не назначен таг/имя свойства.
        /// </summary>
        public string Comment => Source.Description;

        /// <summary>
        /// Non-references are always reported as Invisible, whatever the raw value is.
        /// </summary>
        public ReferenceVisibility Visibility => IsReference ? (ReferenceVisibility)Source.Visibility : ReferenceVisibility.Invisible;

        private IconImageHolder _iconHolder;

        internal IconImageHolder IconHolder => _iconHolder;

        public IconImage Icon
        {
            get
            {
                // Loads from the server only while the holder reports nothing loaded. Whatever the
                // holder then has, a null icon is replaced by DefaultIcon.
                if (!_iconHolder.IsLoaded)
                {
                    _iconHolder.Set(IconLoader.Load(Connection, Data.IconType.ParameterGroup, Id));
                }

                return _iconHolder.Icon ?? DefaultIcon;
            }
        }

        /// <summary>
        /// Created once for the type and shared by all groups as the fallback image.
        /// </summary>
        internal static IconImage DefaultIcon { get; } = IconImage.Get("Reference_small");

        public IconImage TypeIcon => Type.Icon;

        /// <summary>
        /// Получает имя таблицы в базе данных, если эта группа параметров использует таблицу в базе данных.
        /// </summary>
        public string TableName => Source.TableName;

        public bool TableNameGenerated => Source.TableNameGenerated;

        /// <summary>
        /// The source flag counts only for references and for to-one, to-many and any-reference
        /// links; every other group type reports false.
        /// </summary>
        public bool SupportsDesktop => Source.SupportsDesktop && (IsReference || IsLinkToOne || IsLinkToMany || IsAnyReferenceLink);

        /// <summary>
        /// True for a reference when either the desktop flag or the recycle-bin flag is on.
        /// Example: a reference with SupportsDesktop true but the recycle-bin flag false still
        /// supports the recycle bin, and so gets the Deleted system parameter in Initialize.
        /// </summary>
        public bool SupportsRecycleBin => IsReference && (SupportsDesktop || Source.SupportsRecycleBin);

        public bool SupportsDataChangeLog => IsReference && Source.LogData;

        /// <summary>
        /// Allowed only for references and hierarchy tables. These derived flags are what
        /// Initialize checks, so changing one changes which system parameters a group receives.
        /// </summary>
        public bool SupportsRevisions => (IsReference || IsHierarchyTable) && Source.SupportsRevisions;

        public bool SupportsClasses => Source.SupportsClasses && (IsReference || IsTableOneToMany);

        public bool SupportsSystemObjects => Source.SupportsSystemObjects && (IsReference || IsTableOneToMany);

        public bool SupportsPrototypes => Source.SupportsPrototype && IsReference;

        public bool SupportsOrder => Source.SupportsOrder && (IsReference || IsTableOneToMany);

        public bool SupportsOwner => Source.SupportsOwner && IsReference;

        public bool SupportsSignature => Source.SupportsSignature && (IsReference || IsTableOneToMany);

        /// <summary>
        /// All signature types are used only when signing itself is supported; otherwise the list
        /// comes from the source's signature type ids.
        /// </summary>
        public bool UseAllSignatureTypes => SupportsSignature && Source.UseAllSignatureTypes;

        public bool SupportsObjectsInstances => IsReference && Source.SupportsObjectsInstances;

        public bool SupportsStructureTypes => Source.SupportsStructureTypes && (IsReference || IsHierarchyTable);

        public bool IsObjectsInstancesImpl => IsReference && Source.IsObjectsInstancesImpl;

        /// <summary>
        /// Получает типы подписей, которые можно применить.
        /// </summary>
        public List<SignatureType> SignatureTypes => UseAllSignatureTypes
            ? Connection.SignatureTypes
            : Connection.Data.Find(Source.SignatureTypeIds);

        /// <summary>
        /// Makes the same choice as SignatureTypes: every type known to the connection, or only
        /// those whose ids the source lists.
        /// </summary>
        public async ValueTask<List<SignatureType>> GetSignatureTypesAsync(CancellationToken token = default)
             => UseAllSignatureTypes
                ? await Connection.GetSignatureTypesAsync(token).ConfigureAwait(false)
                : await Connection.Data.FindSignatureTypesAsync(Source.SignatureTypeIds, token).ConfigureAwait(false);

        /// <summary>
        /// Получает признак того, что группа параметров поддерживает личные объекты.
        /// </summary>
        public bool SupportsPrivateFolders => Source.PrivateFolderPrototypeId > 0 && IsReference;

        /// <summary>
        /// Получает признак того, что группа параметров связана с номенклатурой.
        /// </summary>
        [Obsolete]
        public bool SupportsNomenclature => IsReference ? Connection.References.NomParametersSynchro?.SupportsNomenclature(Guid) ?? false : false;

        /// <summary>
        /// Limited to references and hierarchy tables. Initialize uses it only for hierarchy
        /// tables, to gate their revision and structure-type parameters.
        /// </summary>
        public bool SupportsConfigurationSettings => (IsReference || IsHierarchyTable) && Source.SupportsConfigurationSettings;

        /// <summary>
        /// These three pass the source flag through for every group type; Initialize decides where
        /// each one applies.
        /// </summary>
        public bool SupportsDesignContexts => Source.SupportsDesignContexts;

        public bool SupportsActivityDates => Source.SupportsActivityDates;

        public bool SupportsApplicability => Source.SupportsApplicability;

        #region Link Group Properties

        /// <summary>
        /// Read from the raw data, which GetReferenceDescriptionCore and the self-link copy in
        /// GetSwappedLinkGroup set. LinkToSameReference compares the master's Id with SlaveGroupId
        /// and is false when there is no master. It decides where Swapped affects equality, hashing
        /// and serialization.
        /// </summary>
        public bool Swapped => Source.Swapped;

        /// <summary>
        /// Возвращает true, если обе группы связи {<see cref="SlaveGroup"/> и <see cref="MasterGroup"/>} указывают на один и тот-же Reference
        /// </summary>
        public bool LinkToSameReference => IsLinkGroup && MasterGroup?.Id == SlaveGroupId;


        /// <summary>
        /// Non-link groups report the neutral value for each link property, so callers can read
        /// these on any group.
        /// </summary>
        public LinkType LinkType => IsLinkGroup ? (LinkType)Source.GetLinkType() : LinkType.Undefined;

        public LinkVisibility LinkVisibility => IsLinkGroup ? (LinkVisibility)Source.GetLinkVisibility() : LinkVisibility.Invisible;

        public LinkRequired LinkRequired => IsLinkGroup ? Source.GetLinkRequired() : LinkRequired.NotRequired;

        public bool DoubleDirectionLink => IsLinkGroup && Source.DoubleDirectionLink;

        public bool IsAsymmetricLink => IsLinkGroup && Source.IsAsymmetricLink;

        #endregion Link Group Properties

        public ParameterInfo DefaultVisibleParameter
        {
            get
            {
                // Returns null both for an empty parameter list and when no default id is set.
                if (Parameters.Count == 0)
                {
                    return null;
                }

                ParameterInfo defaultParameter = null;

                if (Source.DefaultParameterId != 0)
                {
                    defaultParameter = Parameters.Find(Source.DefaultParameterId);

                    // A default id that no longer names a parameter is cleared in the source.
                    // Later reads then skip the lookup and return null until new data arrives.
                    if (defaultParameter == null)
                    {
                        Source.DefaultParameterId = 0;
                    }
                }

                return defaultParameter;
            }
        }

        public string UserControl => Source.UserControl;

        public string SelectionPath => Source.SelectionPath;

        /// <summary>
        /// Получает признак того, что можно изменять свойства группы параметров.
        /// Запись <see langword="true"/> возвращается для пользовательских групп параметров.
        /// </summary>
        public bool CanEdit => ReferenceGroup.ActivityStatus != GroupActivityStatus.Normal && Source.SystemType != Data.SystemObjectType.System;

        /// <summary>
        /// Получает признак того, что пользователь может редактировать дополнительные параметры справочника.
        /// </summary>
        public bool CanEditExtendedParameters => Source.SystemType != Data.SystemObjectType.System;

        /// <summary>
        /// Получает признак того, что можно удалить группу параметров.
        /// Запись <see langword="true"/> возвращается для пользовательских групп параметров.
        /// </summary>
        public bool CanDelete => Source.SystemType == Data.SystemObjectType.NotSystem;

        public ParameterInfoCollection Parameters { get; private set; }

        #region SearchQueryLink. Фильтр и Путь

        /// <summary>
        /// Cache for SearchQueryLinkFilter. It is deserialized once when the source text is
        /// non-empty; empty or null text leaves the field null, so the test runs again on every
        /// read.
        /// </summary>
        private Filter _searchQueryLinkFilter;

        /// <summary>
        /// Фильтр для Группы связи типа SearchQueryLink. Является основным параметром группы, наряду с SlaveGroup.
        /// </summary>
        public Filter SearchQueryLinkFilter => (_searchQueryLinkFilter == null && !string.IsNullOrEmpty(Source.SearchQueryLinkFilter))
            ? _searchQueryLinkFilter = Filter.Deserialize(Source.SearchQueryLinkFilter, Connection)
            : _searchQueryLinkFilter;

        /// <summary>
        /// Cache for SearchQueryLinkPathToFilter, parsed relative to MasterGroup, so the master
        /// wiring must be in place. A failed parse returns the cached value, null at first, and
        /// retries on the next read; a successful parse is kept.
        /// </summary>
        private ReferencePath _searchQueryLinkPathToFilter;

        /// <summary>
        /// Путь к объекту для подстановки в фильтр.
        /// </summary>
        public ReferencePath SearchQueryLinkPathToFilter => (
            _searchQueryLinkPathToFilter == null && !string.IsNullOrEmpty(Source.SearchQueryLinkPathToFilter)
            && ReferencePath.TryParse(Source.SearchQueryLinkPathToFilter, MasterGroup, out ReferencePath path)
        )
            ? _searchQueryLinkPathToFilter = path
            : _searchQueryLinkPathToFilter;

        #endregion

        /// <summary>
        /// Created on first use of Links; RefreshRelations drops it so that it is rebuilt against
        /// the new relations.
        /// </summary>
        private LinksManager _links;

        /// <summary>
        /// Менеджер связей между этой таблицей и остальными таблицами в которых есть связи.
        /// </summary>
        internal LinksManager Links => _links ?? (_links = new LinksManager(this));

        /// <inheritdoc />
        protected override void RefreshRelations()
        {
            // The base refresh runs first, so the LinksManager rebuilt later sees the updated
            // relations.
            base.RefreshRelations();
            _links = null;
        }

        /// <summary>
        /// Every change to the parameter list refreshes the one-to-one parameters, because their
        /// names depend on the whole parameter set.
        /// </summary>
        internal void AddParameter(ParameterInfo info)
        {
            Parameters.Add(info);
            RefreshOneToOneParameters();
        }

        internal void RemoveParameter(ParameterInfo info)
        {
            Parameters.Remove(info);
            RefreshOneToOneParameters();
        }

        /// <summary>
        /// An unknown id is ignored without error.
        /// </summary>
        internal void RemoveParameter(int idParameter)
        {
            var info = Parameters.Find(idParameter);
            if (info == null) return;

            RemoveParameter(info);
        }

        /// <summary>
        /// Throws NotSupportedException when the group has no extended parameters. Otherwise, ids
        /// that are missing or that name a non-alias parameter are ignored, so only aliases can be
        /// removed through this method.
        /// </summary>
        internal void RemoveAliasParameter(int aliasId)
        {
            if (!SupportsExtendedParameters) throw new NotSupportedException();

            var info = Parameters.Find(aliasId);
            if (!(info is AliasedParameterInfo)) return;

            RemoveParameter(info);
        }

        private ParameterInfoCollection _systemParameters;

        /// <summary>
        /// Возвращает набор параметров, созданных системой.
        /// </summary>
        public ParameterInfoCollection SystemParameters
        {
            get
            {
                // Built once, on first read, from the parameters whose IsSystem is set, keyed by
                // their id.
                if (_systemParameters == null)
                {
                    var systemParameters = new DomainObjectCollection<ParameterInfo>.CreationHelper();

                    foreach (ParameterInfo parameter in Parameters)
                    {
                        if (parameter.IsSystem)
                        {
                            systemParameters.Add(parameter.Id, parameter);
                        }
                    }

                    _systemParameters = new ParameterInfoCollection(Connection, systemParameters);
                }

                return _systemParameters;
            }
        }

        private List<UniqueIndex> _indexes;

        /// <summary>
        /// A read-only view over the live list, so AddIndex and RemoveIndex changes show through a
        /// view already handed out.
        /// </summary>
        public ReadOnlyCollection<UniqueIndex> Indexes => _indexes.AsReadOnly();

        /// <summary>
        /// Zero or a negative id means no unique index; an id not present in the list also yields
        /// null.
        /// </summary>
        public UniqueIndex UniqueIndex => Source.UniqueIndexId > 0 ? _indexes.Find(i => i.Id == Source.UniqueIndexId) : null;

        internal void AddIndex(UniqueIndex index)
        {
            _indexes.Add(index);
        }

        internal void RemoveIndex(UniqueIndex index)
        {
            _indexes.Remove(index);
        }

        private EventHandlerCollection _eventHandlers;

        private bool? _hasSystemEventHandlers;

        /// <summary>
        /// Все связанные обработчики событий для этой группы.
        /// </summary>
        public EventHandlerCollection EventHandlers
        {
            get
            {
                // Only references and one-to-many tables get a collection. For other types the
                // field stays null and this test repeats on each read.
                if (_eventHandlers == null)
                {
                    if (IsReference || IsTableOneToMany)
                    {
                        _eventHandlers = new EventHandlerCollection(this, Source.UserEvents, Source.EventHandlers);
                        // The raw lists are released once they are turned into the collection, so
                        // the collection holds the only copy until Refresh supplies new data.
                        Source.UserEvents = null;
                        Source.EventHandlers = null;
                    }
                }

                return _eventHandlers;
            }
        }

        internal bool HasSystemEventHandlers
        {
            get
            {
                // Computed on the first read and remembered in the nullable field; Initialize
                // resets it to null so that new handler data is checked again.
                bool result;

                if (!_hasSystemEventHandlers.HasValue)
                {
                    result = EventHandlers.Any(h => h.Event.IsSystem);
                    _hasSystemEventHandlers = result;
                    return result;
                }

                result = _hasSystemEventHandlers.GetValueOrDefault();

                return result;
            }
        }

        /// <summary>
        /// Async twin of EventHandlers. It fills the collection with InitializeAsync and then
        /// releases the same raw lists from Source.
        /// </summary>
        public async ValueTask<EventHandlerCollection> GetEventHandlersAsync(CancellationToken token = default)
        {
            if (_eventHandlers == null)
            {
                if (IsReference || IsTableOneToMany)
                {
                    _eventHandlers = new EventHandlerCollection();
                    await _eventHandlers.InitializeAsync(this, Source.UserEvents, Source.EventHandlers, token).ConfigureAwait(false);
                    Source.UserEvents = null;
                    Source.EventHandlers = null;
                }
            }

            return _eventHandlers;
        }

        /// <summary>
        /// Keeps only handlers bound to the group itself rather than to a class. A null event means
        /// all events; otherwise the event ids must match. Groups without a handler collection get
        /// an empty list rather than null.
        /// </summary>
        public override List<ParameterGroupEventHandler> GetEventHandlers(ParameterGroupEvent @event = null)
        {
            return EventHandlers?.Where((eh) => (eh.Class == null && (@event == null || eh.Event.Id == @event.Id)))
                                ?.ToList() ??
                   new List<ParameterGroupEventHandler>();
        }

        /// <summary>
        /// Получает указанный диалог для этого объекта.
        /// </summary>
        public Dialog Dialog => Dialogs?.GetGroupDialog();

        /// <summary>
        /// Cache for Dialogs and GetDialogsAsync; Dialog and the manager stay null for group types
        /// other than reference, one-to-many table and hierarchy table.
        /// </summary>
        private DialogManager _dialogManager;

        public DialogManager Dialogs
        {
            get
            {
                if (_dialogManager == null)
                {
                    DialogManager dialogManager;

                    // ParameterGroupType values are compared with == in when-clauses because case
                    // labels accept only constants. Any other type matches no case, leaves the
                    // manager null and is re-evaluated on each read.
                    switch (Type)
                    {
                        case var t when t == ParameterGroupType.Reference:
                        case var t1 when t1 == ParameterGroupType.TableOneToMany:
                        case var t2 when t2 == ParameterGroupType.HierarchyTable:
                            dialogManager = new DialogManager(this);
                            // The field is set only after Refresh returns, so an exception leaves
                            // the cache empty and the next read starts over.
                            dialogManager.Refresh();
                            _dialogManager = dialogManager;
                            break;
                    }
                }

                return _dialogManager;
            }
        }

        /// <summary>
        /// Async twin of Dialogs with the same type filter; the manager is cached only after
        /// RefreshAsync completes.
        /// </summary>
        public async ValueTask<DialogManager> GetDialogsAsync(CancellationToken token = default)
        {
            if (_dialogManager == null)
            {
                switch (Type)
                {
                    case var t when t == ParameterGroupType.Reference:
                    case var t1 when t1 == ParameterGroupType.TableOneToMany:
                    case var t2 when t2 == ParameterGroupType.HierarchyTable:
                        var dialogManager = new DialogManager(this);
                        await dialogManager.RefreshAsync(token).ConfigureAwait(false);
                        _dialogManager = dialogManager;
                        break;
                }
            }

            return _dialogManager;
        }

        /// <summary>
        /// Возвращает диалог, используемый для отображения группы параметров в веб-клиенте.
        /// </summary>
        public Dialog WebDialog => WebDialogs?.GetGroupDialog();

        private WebDialogManager _webDialogManager;

        /// <summary>
        /// Same pattern as Dialogs but for the web client, with its own manager type and cache
        /// field.
        /// </summary>
        public WebDialogManager WebDialogs
        {
            get
            {
                if (_webDialogManager == null)
                {
                    WebDialogManager dialogManager;

                    switch (Type)
                    {
                        case var t when t == ParameterGroupType.Reference:
                        case var t1 when t1 == ParameterGroupType.TableOneToMany:
                        case var t2 when t2 == ParameterGroupType.HierarchyTable:
                            dialogManager = new WebDialogManager(this);
                            dialogManager.Refresh();
                            _webDialogManager = dialogManager;
                            break;
                    }
                }

                return _webDialogManager;
            }
        }

        /// <summary>
        /// Async twin of WebDialogs; the manager is cached only after RefreshAsync completes.
        /// </summary>
        public async ValueTask<WebDialogManager> GetWebDialogsAsync(CancellationToken token = default)
        {
            if (_webDialogManager == null)
            {
                switch (Type)
                {
                    case var t when t == ParameterGroupType.Reference:
                    case var t1 when t1 == ParameterGroupType.TableOneToMany:
                    case var t2 when t2 == ParameterGroupType.HierarchyTable:
                        var dialogManager = new WebDialogManager(this);
                        await dialogManager.RefreshAsync(token).ConfigureAwait(false);
                        _webDialogManager = dialogManager;
                        break;
                }
            }

            return _webDialogManager;
        }

        /// <summary>
        /// Checks this group first, then each to-many table recursively. The first group without a
        /// default visible parameter throws InvalidOperationException, with the message chosen by
        /// whether that group is a reference.
        /// </summary>
        internal void ValidateDefaultParameter()
        {
            if (DefaultVisibleParameter == null)
            {
                throw new InvalidOperationException(string.Format(
                    IsReference ? Messages.ReferenceHasNoDefaultParameterError : Messages.GroupOneToManyHasNoDefaultParameterError,
                    Name));
            }

            foreach (var table in GetToManyTables())
            {
                table.ValidateDefaultParameter();
            }
        }

        /// <summary>
        /// Only user parameters carry range info, so system parameters are skipped.
        /// </summary>
        internal void ValidateRanges()
        {
            foreach (var parameter in Parameters.Where(p => p is UserParameterInfo))
            {
                ((UserParameterInfo)parameter).ValidateRangeInfo();
            }
        }

        private RevisionNamingRuleObject _revisionNamingRule;

        public RevisionNamingRuleObject RevisionNamingRule
        {
            get
            {
                // Only groups that support revisions look a rule up. A non-empty rule Guid first
                // reloads the rule objects so the lookup sees their current state; an empty Guid
                // goes straight to GetRevisionNamingRule. A null result is not cached, so the
                // lookup repeats.
                if (_revisionNamingRule == null && SupportsRevisions)
                {
                    Guid ruleGuid = Source.RevisionNamingRuleGuid;

                    if (ruleGuid != Guid.Empty)
                    {
                        MainGroup.Connection.References.RevisionNamingRules.Objects.Reload();
                    }

                    _revisionNamingRule = MainGroup.Connection.References.RevisionNamingRules.GetRevisionNamingRule(ruleGuid);
                }

                return _revisionNamingRule;
            }
        }

        /// <summary>
        /// Async twin that reaches the rules reference through the catalog. If that reference is
        /// not a RevisionNamingRulesReference, the method returns null without caching.
        /// </summary>
        public async ValueTask<RevisionNamingRuleObject> GetRevisionNamingRuleAsync(CancellationToken token = default)
        {
            if (_revisionNamingRule == null && SupportsRevisions)
            {
                Guid ruleGuid = Source.RevisionNamingRuleGuid;
                Reference reference = await MainGroup.Connection.ReferenceCatalog.Find(SystemParameterGroups.RevisionNamingRules).CreateReferenceAsync(token).ConfigureAwait(false);
                if (!(reference is RevisionNamingRulesReference revisionNamingRules)) return null;

                if (ruleGuid != Guid.Empty)
                {
                    await revisionNamingRules.Objects.ReloadAsync(token).ConfigureAwait(false);
                }

                _revisionNamingRule = await revisionNamingRules.GetRevisionNamingRuleAsync(ruleGuid, token).ConfigureAwait(false);
            }

            return _revisionNamingRule;
        }

        public Guid ConfiguratorGuid => Source.ConfiguratorGuid;

        private SelroLia.DOCs.References.Configurators.Configurator _configurator;

        public SelroLia.DOCs.References.Configurators.Configurator Configurator
        {
            get
            {
                // Reloads whenever the cached configurator's Guid differs from the one in Source;
                // while Find returns null, the reload repeats on every read.
                if ((_configurator?.Guid ?? Guid.Empty) != Source.ConfiguratorGuid && MainGroup.Connection.ReferenceCatalog.IsPDMInstalled)
                {
                    // Reload runs before Find, so the search sees the current configurator
                    // objects; criteria are loaded only for a configurator that was found.
                    MainGroup.Connection.References.Configurators.Objects.Reload();
                    _configurator = MainGroup.Connection.References.Configurators.Find(Source.ConfiguratorGuid);
                    _configurator?.LoadCriterias();
                }

                return _configurator;
            }
        }

        public async ValueTask<SelroLia.DOCs.References.Configurators.Configurator> GetConfiguratorAsync(CancellationToken token = default)
        {
            // Async twin with the same reload condition. It awaits the configurators reference,
            // reloads it, searches by Guid and loads criteria only when a configurator was found.
            if ((_configurator?.Guid ?? Guid.Empty) != Source.ConfiguratorGuid && MainGroup.Connection.ReferenceCatalog.IsPDMInstalled)
            {
                var configurators = await MainGroup.Connection.References.GetConfiguratorsAsync(token).ConfigureAwait(false);
                await configurators.Objects.ReloadAsync(token).ConfigureAwait(false);
                _configurator = await configurators.FindAsync(Source.ConfiguratorGuid, token).ConfigureAwait(false);
                if (_configurator != null)
                {
                    await _configurator.LoadCriteriasAsync(token).ConfigureAwait(false);
                }
            }

            return _configurator;
        }

        private InstancesGroupInfo _instancesGroupInfo;

        /// <summary>
        /// Получает информацию о группах параметров с информацией о содержимом объекта.
        /// </summary>
        public InstancesGroupInfo InstancesGroupInfo => _instancesGroupInfo;

        /// <summary>
        /// Получает признак того, что данные в этой группе параметров структурируется в иерархическом виде.
        /// Автоматически рассчитывается на основе типа группы параметров и типа подчиненности ее таблиц.
        /// </summary>
        public bool HasHierarchy => HierarchyType != ReferenceHierarchyType.None;

        public bool IsReference => Type == ParameterGroupType.Reference;

        /// <summary>
        /// Является группой параметров-связью.
        /// </summary>
        public bool IsLinkGroup => Source.GroupType == Data.ParameterGroupType.Link;

        public bool IsCorruptedLink => Source.IsCorruptedLink;

        public bool IsTableOneToOne => Type == ParameterGroupType.TableOneToOne;

        /// <summary>
        /// To-one covers ManyToOne and OneToOne. LinkType already returns Undefined for non-link
        /// groups, so this is false for them.
        /// </summary>
        public bool IsLinkToOne
        {
            get
            {
                switch (LinkType)
                {
                    case LinkType.ManyToOne:
                    case LinkType.OneToOne:
                        return true;
                    default: return false;
                }
            }
        }

        /// <summary>
        /// Search-query and any-reference links count as to-many relations, alongside to-many links
        /// and one-to-many tables.
        /// </summary>
        public bool IsToManyRelation => IsLinkToMany || IsTableOneToMany || IsAnyReferenceLink || IsSearchQueryLink;

        public bool IsLinkToMany
        {
            get
            {
                switch (LinkType)
                {
                    case LinkType.ManyToMany:
                    case LinkType.OneToMany:
                        return true;
                    default: return false;
                }
            }
        }

        public bool IsAnyReferenceLink => LinkType == LinkType.AnyReference;

        public bool IsSearchQueryLink => LinkType == LinkType.SearchQuery;

        public bool IsTableOneToMany => Type == ParameterGroupType.TableOneToMany;

        public bool IsHierarchyTable => Type == ParameterGroupType.HierarchyTable;

        /// <summary>
        /// Only the four direct link types count; any-reference and search-query links are
        /// excluded.
        /// </summary>
        internal bool IsPlainLink
        {
            get
            {
                switch (LinkType)
                {
                    case LinkType.ManyToOne:
                    case LinkType.OneToOne:
                    case LinkType.ManyToMany:
                    case LinkType.OneToMany:
                        return true;
                    default: return false;

                }
            }
        }

        public bool IsCommonTableOneToOne => Type == ParameterGroupType.CommonTableOneToOne;

        public ParameterInfo this[string fieldName] => Parameters.Find(fieldName);

        public ParameterInfo this[int parameterId] => Parameters.Find(parameterId);

        public ParameterInfo this[Guid parameterGuid] => Parameters.Find(parameterGuid);

        /// <summary>
        /// A system parameter is found by the id that its type resolves for this group, searched
        /// only among SystemParameters; the result is null when the group lacks that parameter.
        /// </summary>
        public ParameterInfo this[SystemParameterType parameter] => SystemParameters.Find(parameter.GetId(this));

        public ParameterInfo ClassParameterInfo => this[SystemParameterType.Class];

        public ParameterInfo AuthorParameterInfo => this[SystemParameterType.Author];

        public ParameterInfo EditorParameterInfo => this[SystemParameterType.Editor];

        public ParameterInfo CreationDateParameterInfo => this[SystemParameterType.CreationDate];

        public ParameterInfo EditDateParameterInfo => this[SystemParameterType.EditDate];

        public ParameterInfo ParentParameterInfo => this[SystemParameterType.Parent];

        /// <summary>
        /// Asks the reference group's catalog entry for a fresh description and copies its
        /// one-to-one parameters here. Returns false, with no change, when there is no reference
        /// group, no catalog entry or no description.
        /// </summary>
        public bool ReloadOneToOneParameters()
        {
            var group = ReferenceGroup?.ReferenceInfo?.RefreshDescription();
            if (group == null) return false;

            RefreshOneToOneParameters(group.OneToOneParameters);
            return true;
        }

        public bool SupportsStages => Source.SupportsStages;

        private Scheme _scheme;

        /// <summary>
        /// Получает схему перехода для объектов в текущей группе параметров данных.
        /// </summary>
        public Scheme Scheme
        {
            get
            {
                // Loaded only for references with stages and a positive scheme id; otherwise the
                // result is null and nothing is cached.
                if (_scheme == null && IsReference && SupportsStages && Source.SchemeId > 0)
                {
                    _scheme = Scheme.GetScheme(Connection, Source.SchemeId);
                }

                return _scheme;
            }
        }

        /// <summary>
        /// Async twin of Scheme with the same conditions; only a loaded scheme is stored in the
        /// shared field.
        /// </summary>
        public async ValueTask<Scheme> GetSchemeAsync(CancellationToken token = default)
        {
            if (_scheme == null && IsReference && SupportsStages && Source.SchemeId > 0)
            {
                var scheme = await Scheme.GetSchemeAsync(Connection, Source.SchemeId, token).ConfigureAwait(false);
                _scheme = scheme;
            }

            return _scheme;
        }

        /// <summary>
        /// Получает состояние объекта на схеме перехода по умолчанию.
        /// </summary>
        public SchemeStage DefaultStage
        {
            get
            {
                // Matches the source's default stage id against the scheme's stages; null when the
                // id is not positive, stages are off, no scheme is available or no stage matches.
                if (Source.DefaultStageId > 0 && SupportsStages && Scheme != null)
                {
                    return Scheme.Stages.FirstOrDefault(s => s.Stage.Id == Source.DefaultStageId);
                }

                return null;
            }
        }

        /// <summary>
        /// Async twin of DefaultStage that loads the scheme through GetSchemeAsync before matching
        /// the stage id.
        /// </summary>
        public async ValueTask<SchemeStage> GetDefaultStageAsync(CancellationToken token = default)
        {
            if (Source.DefaultStageId > 0 && SupportsStages)
            {
                var scheme = await GetSchemeAsync(token).ConfigureAwait(false);
                if (scheme != null)
                {
                    return scheme.Stages.FirstOrDefault(s => s.Stage.Id == Source.DefaultStageId);
                }
            }

            return null;
        }

        private Filter _accessFilter;

        private bool _accessFilterLoaded;

        private AccessGroup _authorAccess;

        public bool CanChangeClass => SupportsClasses && Source.CanChangeClass;

        public bool SupportMultiAttachment
        {
            get
            {
                // Only complex hierarchies with classes can have multi-attachment. A configurator
                // makes the answer true outright; without one, any class with the flag set is
                // enough. Reading Configurator may reload configurators from the server.
                if (HierarchyType == ReferenceHierarchyType.Complex && SupportsClasses)
                {
                    if (Configurator == null)
                    {
                        var classes = Classes.AllClasses;

                        return classes.Any(cl => cl.SupportMultiAttachment);
                    }

                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Async twin. Like the synchronous version, it checks the configurator before loading the
        /// class tree.
        /// </summary>
        public async ValueTask<bool> GetSupportMultiAttachmentAsync(CancellationToken token = default)
        {
            if (HierarchyType == ReferenceHierarchyType.Complex && SupportsClasses)
            {
                var configurator = await GetConfiguratorAsync(token).ConfigureAwait(false);
                if (configurator != null)
                {
                    return true;
                }

                var classes = await GetClassesAsync(token).ConfigureAwait(false);
                return classes.AllClasses.Any(cl => cl.SupportMultiAttachment);
            }

            return false;
        }

        /// <summary>
        /// Falls back to the table name when the group has no name.
        /// </summary>
        public override string ToString() => 
            !string.IsNullOrEmpty(Name) 
                ? Name 
                : TableName;

        /// <summary>
        /// A parameter group is its own main group, so members that go through MainGroup.Connection
        /// reach this group's connection.
        /// </summary>
        internal override ParameterGroup MainGroup => this;

        /// <summary>
        /// ID справочника в формате ДОЛЯ-КОНТЕНТА
        /// </summary>
        public string XmlId => "{{$" + Id.ToString() + "}}";


        /// <summary>
        /// Tries three forms in order. A Guid string is compared with Guid. An xml id such as
        /// "{{$15}}" is compared with Id. Anything else is compared with Name, case-insensitively
        /// under the current culture. An xml id marked deleted, such as "{{$d15}}", never matches,
        /// even when Id is 15.
        /// </summary>
        internal bool EqualsSerializedName(string name)
        {
            if (Guid.TryParse(name, out Guid guid))
            {
                return Guid == guid;
            }

            if (TryParseXmlId(name, out int id, out bool deleted))
            {
                return !deleted && Id == id;
            }

            return String.Compare(Name, name, true) == 0;
        }

        /// <summary>
        /// Анализирует INDIRECT ссылки в формате ДОЛИ КОНТЕНТА для справочников (параметры, группы параметров) <para/>
        /// Формат: {{$12345}} 12345 - ID в БД <para/>
        /// Формат помоченные на удаление: {{$d12345}} 12345 - ID в БД
        /// </summary>
        public static bool TryParseXmlId(string xmlId, out int id, out bool deleted)
        {
            // Anchored only at the start, so text after the closing braces is ignored; the id part
            // may carry a minus sign, as in "{{$-3}}".
            var regEx = new System.Text.RegularExpressions.Regex(@"\A\{\{\$(?<deleted>d?)(?<id>-?\d+)}}");
            // Null input is matched as an empty string and so fails.
            var matches = regEx.Match(xmlId ?? string.Empty);

            if (matches.Success)
            {
                // Set before the number is parsed. An id too large for int, such as
                // "{{$d99999999999}}", therefore returns false with deleted true and id 0.
                deleted = matches.Groups["deleted"].Value == "d";
                return int.TryParse(matches.Groups["id"].Value, out id);
            }

            id = 0;
            deleted = false;
            return false;
        }

        internal string ToString(ObjectSerializationMode mode)
        {
            // Swapped self-links get a "~" prefix in both Id and Guid modes so the two directions
            // serialize differently. Example: Id 42 gives "{{$42}}", or "~{{$42}}" when swapped.
            // Any other mode returns Name.
            return mode switch
            {
                ObjectSerializationMode.Id => (LinkToSameReference && Swapped) ? "~" + XmlId : XmlId,

                ObjectSerializationMode.Guid => LinkToSameReference && Swapped ? $"~{Guid}" : Guid.ToString(), //Q: Чтобы избежать неоднозначности для связей с тем же Reference

                _ => Name
            };
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Example: Id 10 on a swapped self-link gives 10 ^ 1 = 11, and the unswapped side
            // gives 10 ^ 0 = 10, since Boolean.GetHashCode yields 1 and 0. Other groups hash to
            // their Id.
            var result = Id;

            if (LinkToSameReference)
            {
                result = result ^ Swapped.GetHashCode();
            }

            return result;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Two groups are equal when Guid and Id match. For self-links the Swapped flags must
            // also agree, so the two directions of one link differ. Objects that are not parameter
            // groups go to base.Equals.
            if (obj is ParameterGroup other)
            {
                if (LinkToSameReference && Swapped != other.Swapped)
                    return false;

                return Guid == other.Guid && Id == other.Id;
            }

            return base.Equals(obj);
        }

        #region AccessFilter

        /// <summary>
        /// Returns null for non-references. The server is asked once for the access filters of this
        /// reference and all higher references. The loaded flag is set before processing, so a
        /// group with no filters caches null and is not asked again.
        /// </summary>
        internal Filter GetAccessFilter()
        {
            if (!IsReference)
                return null;

            if (!_accessFilterLoaded)
            {
                //Q: Загружаем фильтры доступа по всех вышестоящим Reference
                var accessFilters = Connection.Server.GetAccessFilters(_id, true);
                _accessFilterLoaded = true;

                if (accessFilters.Count > 0)
                {
                    Filter accessFilter = new Filter(this);

                    MacroContext macroContext = new MacroContext(this);

                    // Filters with no terms, or that fail validation against a macro context of
                    // this group, are skipped. With exactly one server filter, a valid one is used
                    // as is. With several, each valid filter's terms are cloned into the combined
                    // filter's terms, and Or is set on the object Clone returns. If none is valid,
                    // the cached result is an empty filter for this group, not null.
                    foreach (var filterData in accessFilters)
                    {
                        Filter filter = Filter.Deserialize(filterData.FilterXml, Connection);

                        if (filter.Terms.Count > 0 && filter.IsValid(macroContext))
                        {
                            if (accessFilters.Count == 1)
                            {
                                accessFilter = filter;
                            }
                            else
                            {
                                filter.Terms.Clone(accessFilter.Terms).LogicalOperator = LogicalOperator.Or;
                            }
                        }
                    }

                    _accessFilter = accessFilter;
                }
            }

            return _accessFilter;
        }

        /// <summary>
        /// Async twin of GetAccessFilter with the same one-time loading and combining rules.
        /// </summary>
        internal async ValueTask<Filter> GetAccessFilterAsync(CancellationToken token = default)
        {
            if (!IsReference)
                return null;

            if (!_accessFilterLoaded)
            {
                //Q: Загружаем фильтры доступа по всех вышестоящим Reference
                var accessFilters = await Connection.Server.GetAccessFiltersAsync(_id, true, token).ConfigureAwait(false);
                _accessFilterLoaded = true;

                if (accessFilters.Count > 0)
                {
                    Filter accessFilter = new Filter(this);

                    MacroContext macroContext = new MacroContext(this);

                    foreach (var filterData in accessFilters)
                    {
                        Filter filter = Filter.Deserialize(filterData.FilterXml, Connection);

                        if (filter.Terms.Count > 0 && filter.IsValid(macroContext))
                        {
                            if (accessFilters.Count == 1)
                            {
                                accessFilter = filter;
                            }
                            else
                            {
                                filter.Terms.Clone(accessFilter.Terms).LogicalOperator = LogicalOperator.Or;
                            }
                        }
                    }

                    _accessFilter = accessFilter;
                }
            }

            return _accessFilter;
        }

        #endregion

        public AccessGroup AuthorAccess
        {
            get
            {
                // No author access for non-references, or when the access-group id is zero or
                // below.
                if (!IsReference || Source.AuthorAccessGroupId <= 0)
                {
                    return null;
                }

                if (_authorAccess == null)
                {
                    var key = new Data.GuidKey(Source.AuthorAccessGroupId, Guid.Empty);
                    var accessData = Connection.Server.GetAccessGroup(key);

                    // Only a non-null server answer is cached, so a missing group is requested
                    // again on the next read.
                    if (accessData != null)
                    {
                        _authorAccess = new AccessGroup(Connection, accessData);
                    }
                }

                return _authorAccess;
            }
        }

        /// <summary>
        /// Async twin of AuthorAccess with the same id check and the same caching of non-null
        /// answers only.
        /// </summary>
        public async ValueTask<AccessGroup> GetAuthorAccessAsync(CancellationToken token = default)
        {
            if (!IsReference || Source.AuthorAccessGroupId <= 0)
            {
                return null;
            }

            if (_authorAccess == null)
            {
                var key = new Data.GuidKey(Source.AuthorAccessGroupId, Guid.Empty);
                var accessData = await Connection.Server.GetAccessGroupAsync(key, token).ConfigureAwait(false);

                if (accessData != null)
                {
                    _authorAccess = new AccessGroup(Connection, accessData);
                }
            }

            return _authorAccess;
        }

        /// <summary>
        /// Settings cache keyed by (class id, settings id); it can hold null for pairs the server
        /// had nothing for.
        /// </summary>
        private Dictionary<(int classId, Guid settingsId), ClassGroupSettings> _groupSettingsStorage;

        /// <summary>
        /// The class id is validated first; then the cache is consulted. On a miss the server is
        /// asked. An answer for a different class id means the value comes from an ancestor class,
        /// and if that ancestor's pair is already cached, the cached object is returned. The
        /// result, including null when the server returns nothing, is stored under the requested
        /// pair.
        /// </summary>
        public T GetGroupSettings<T>(Guid settingsId, int classId) where T : ClassGroupSettings, new()
        {
            ValidateGroupSettingsClassId(classId);

            if (_groupSettingsStorage == null)
            {
                lock (_groupSettingsStorageLock)
                {
                    if (_groupSettingsStorage == null)
                    {
                        _groupSettingsStorage = new Dictionary<(int classId, Guid settingsId), ClassGroupSettings>();
                    }
                }
            }

            if (_groupSettingsStorage.TryGetValue((classId, settingsId), out ClassGroupSettings classGroupSettings))
            {
                // The cast throws InvalidCastException if the pair was cached earlier under
                // another settings type; a cached null passes through as null.
                return (T)classGroupSettings;
            }

            var data = MainGroup.Connection.Server.GetClassGroupSettings(classId, Id, settingsId);

            if (data != null)
            {
                if (data.ClassId != classId && _groupSettingsStorage.TryGetValue((data.ClassId, settingsId), out classGroupSettings)) //Q: Отлавливаем значения по иерархии (у родительского класса/последнего не пустого родительского класса)
                {
                    return (T)classGroupSettings;
                }

                // Example: asking for class 7 when the server answers with data of class 3 creates
                // settings with IsInherit true and caches them under (7, settingsId), so later
                // reads for class 7 stop at the cache.
                classGroupSettings = new T
                {
                    IsInherit = data.ClassId != classId,
                    Connection = MainGroup.Connection,
                };

                classGroupSettings.Deserialize(data.Data);
            }

            _groupSettingsStorage[(classId, settingsId)] = classGroupSettings;

            return (T)classGroupSettings;
        }
        /// <summary>
        /// Async twin of GetGroupSettings with the same validation, cache and inheritance rules.
        /// </summary>
        public async ValueTask<T> GetGroupSettingsAsync<T>(Guid settingsId, int classId, CancellationToken token = default) where T : ClassGroupSettings, new()
        {
            await ValidateGroupSettingsClassIdAsync(classId, token).ConfigureAwait(false);

            if (_groupSettingsStorage == null)
            {
                lock (_groupSettingsStorageLock)
                {
                    if (_groupSettingsStorage == null)
                    {
                        _groupSettingsStorage = new Dictionary<(int classId, Guid settingsId), ClassGroupSettings>();
                    }
                }
            }

            if (_groupSettingsStorage.TryGetValue((classId, settingsId), out ClassGroupSettings classGroupSettings))
            {
                return (T)classGroupSettings;
            }

            var data = await MainGroup.Connection.Server.GetClassGroupSettingsAsync(classId, Id, settingsId, token).ConfigureAwait(false);

            if (data != null)
            {
                if (data.ClassId != classId && _groupSettingsStorage.TryGetValue((data.ClassId, settingsId), out classGroupSettings)) //Q: Отлавливаем значения по иерархии (у родительского класса/последнего не пустого родительского класса)
                {
                    return (T)classGroupSettings;
                }

                classGroupSettings = new T
                {
                    IsInherit = data.ClassId != classId,
                    Connection = MainGroup.Connection,
                };

                classGroupSettings.Deserialize(data.Data);
            }

            _groupSettingsStorage[(classId, settingsId)] = classGroupSettings;

            return (T)classGroupSettings;
        }

        /// <summary>
        /// Sends the serialized settings, or null when settings is null, for the given class and
        /// this group. The cache is updated only when the server reports success and the dictionary
        /// already exists; otherwise the next read fetches from the server.
        /// </summary>
        public bool SetGroupSettings<T>(Guid settingsId, int classId, T settings) where T : ClassGroupSettings
        {
            ValidateGroupSettingsClassId(classId);

            Data.ClassGroupSettings data = new Data.ClassGroupSettings
            {
                ClassId = classId,
                GroupId = Id,
                Id = settingsId,
                Data = settings?.Serialize(),
            };

            var result = MainGroup.Connection.Server.SetClassGroupSettings(data);

            if (result && _groupSettingsStorage != null)
            {
                _groupSettingsStorage[(classId, settingsId)] = settings;
            }

            return result;
        }

        /// <summary>
        /// Async twin of SetGroupSettings with the same cache rule.
        /// </summary>
        public async ValueTask<bool> SetGroupSettingsAsync<T>(Guid settingsId, int classId, T settings, CancellationToken token = default) where T : ClassGroupSettings
        {
            await ValidateGroupSettingsClassIdAsync(classId, token).ConfigureAwait(false);

            Data.ClassGroupSettings data = new Data.ClassGroupSettings
            {
                ClassId = classId,
                GroupId = Id,
                Id = settingsId,
                Data = settings?.Serialize(),
            };

            var result = await MainGroup.Connection.Server.SetClassGroupSettingsAsync(data, token).ConfigureAwait(false);

            if (result && _groupSettingsStorage != null)
            {
                _groupSettingsStorage[(classId, settingsId)] = settings;
            }

            return result;
        }

        /// <summary>
        /// Clearing is a write of null, so after success a cached read of that pair returns null.
        /// </summary>
        public bool ClearGroupSettings(Guid settingsId, int classId)
        {
            return SetGroupSettings<ClassGroupSettings>(settingsId, classId, null);
        }

        public ValueTask<bool> ClearGroupSettingsAsync(Guid settingsId, int classId, CancellationToken token = default)
        {
            return SetGroupSettingsAsync<ClassGroupSettings>(settingsId, classId, null, token);
        }

        private ObjectFormat _objectFormat;

        public ObjectFormat ObjectFormat
        {
            get
            {
                // Only references and one-to-many tables have an object format. Blank source text
                // leaves it null, and this test repeats on each read.
                if (!IsReference && !IsTableOneToMany)
                    return null;

                if (_objectFormat == null && !string.IsNullOrWhiteSpace(Source.ObjectFormat))
                {
                    _objectFormat = new ObjectFormat(MainGroup, Source.ObjectFormat);
                }

                return _objectFormat;
            }
        }

        /// <summary>
        /// The configured format is used only when its type is Override; every other case,
        /// including no format at all, uses the formatter created from null. The result is cached
        /// after first use.
        /// </summary>
        internal ObjectFormatter Formatter =>
            _formatter ??
            (_formatter = ObjectFormat == null || ObjectFormat.Type != ObjectFormatType.Override
                ? ObjectFormatter.Create(null)
                : ObjectFormatter.Create(ObjectFormat));

        private ObjectFormatter _formatter;

        /// <summary>
        /// Async twin of Icon, sharing the same holder and the DefaultIcon fallback.
        /// </summary>
        public async ValueTask<IconImage> GetIconAsync(CancellationToken token = default)
        {
            if (!_iconHolder.IsLoaded)
            {
                var content = await IconLoader.LoadAsync(Connection, Data.IconType.ParameterGroup, Id, token).ConfigureAwait(true);
                _iconHolder.Set(content);
            }

            return _iconHolder.Icon ?? DefaultIcon;
        }

        private ClassObjectCollection _allowedClassesToLink;

        /// <summary>
        /// Computed once per Initialize, which clears it together with the swapped link it depends
        /// on.
        /// </summary>
        public ClassObjectCollection GetAllowedClassesToLink()
        {
            return _allowedClassesToLink ?? (_allowedClassesToLink = GetAllowedClassesToLinkCore());
        }

        /// <summary>
        /// Collects the classes of the counterpart link's master group that can take part in this
        /// link. Non-link groups, any-reference links and links without a counterpart yield an
        /// empty collection. When the counterpart's master equals this group's master, classes are
        /// matched through SwappedToSelfParameterGroups; otherwise they are matched through
        /// ParameterGroups.
        /// </summary>
        private ClassObjectCollection GetAllowedClassesToLinkCore()
        {
            if (!IsLinkGroup || LinkType == LinkType.AnyReference)
            {
                return new ClassObjectCollection(Connection, Array.Empty<ClassObject>());
            }

            var swappedLink = GetSwappedLink();
            if (swappedLink == null)
            {
                return new ClassObjectCollection(Connection, Array.Empty<ClassObject>());
            }

            var allClasses = swappedLink.MasterGroup.Classes.AllClasses;
            var result = new List<ClassObject>(allClasses.Count);

            if (swappedLink.MasterGroup == MasterGroup)
            {
                result.AddRange(allClasses.Where(x => x.SwappedToSelfParameterGroups.Contains(swappedLink)));
            }
            else
            {
                result.AddRange(allClasses.Where(x => x.ParameterGroups.Contains(swappedLink)));
            }

            return new ClassObjectCollection(Connection, result);
        }

        /// <summary>
        /// Получает доступ к параметрам, участвующим в вычислении значения электронной подписи.
        /// </summary>
        public override SigningParametersInfo GetSigningParametersInfo()
        {
            // Returns null when signing is not supported. The stored data is parsed; if that
            // yields nothing, the default list is used and IsDefault is set, so callers can tell
            // that no explicit list was saved.
            if (!SupportsSignature)
            {
                return null;
            }

            SigningParametersInfo parametersInfo = new SigningParametersInfo();

            string serializedSourceData = GetSigningParametersData();

            parametersInfo.SigningParameters = DigitalSignatureContent.Parse(serializedSourceData);

            if (parametersInfo.SigningParameters.IsNullOrEmpty())
            {
                parametersInfo.SigningParameters = GetDefaultSigningParameters();
                parametersInfo.IsDefault = true;
            }

            return parametersInfo;
        }

        /// <summary>
        /// Получает доступ к параметрам, участвующим в вычислении значения электронной подписи.
        /// </summary>
        public override async Task<SigningParametersInfo> GetSigningParametersInfoAsync(CancellationToken token = default)
        {
            if (!SupportsSignature)
            {
                return null;
            }

            SigningParametersInfo parametersInfo = new SigningParametersInfo();

            string serializedSourceData = await GetSigningParametersDataAsync(token).ConfigureAwait(false);

            parametersInfo.SigningParameters = DigitalSignatureContent.Parse(serializedSourceData);

            if (parametersInfo.SigningParameters.IsNullOrEmpty())
            {
                parametersInfo.SigningParameters = GetDefaultSigningParameters();
                parametersInfo.IsDefault = true;
            }

            return parametersInfo;
        }

        /// <summary>
        /// With required parameters, each one becomes a one-step path serialized by Guid. Without
        /// them, the default visible parameter's path is used. The Files system group also gets its
        /// file-content path appended, unless an identical string is already in the list.
        /// </summary>
        internal List<string> GetDefaultSigningParameters()
        {
            List<string> result = new List<string>();

            if (RequiredParameters.Count > 0)
            {
                foreach (var parameter in RequiredParameters)
                {
                    ReferencePath path = new ReferencePath(this);
                    path.AddParameter(parameter);
                    result.Add(path.Serialize(ObjectSerializationMode.Guid));
                }

                return result;
            }
            else
            {
                ReferencePath path = new ReferencePath(this);
                path.AddParameter(DefaultVisibleParameter);
                result.Add(path.Serialize(ObjectSerializationMode.Guid));

                if (Guid == SystemParameterGroups.Files)
                {
                    ReferencePath fileContentPath = new ReferencePath(this);
                    fileContentPath.AddFileContent(true);

                    string fileContentSigningParameter = fileContentPath.Serialize(ObjectSerializationMode.Guid);
                    if (result.FirstOrDefault(parameter => parameter == fileContentSigningParameter) == null)
                    {
                        result.Add(fileContentSigningParameter);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null without a server call when signing is unsupported; the same second argument
        /// 0 is passed by every signing call in this class.
        /// </summary>
        internal override string GetSigningParametersData()
        {
            if (!SupportsSignature)
            {
                return null;
            }

            return Connection.Server.GetSigningParametersData(Id, 0);
        }

        /// <summary>
        /// Async twin with the same support check before the server call.
        /// </summary>
        internal override async Task<string> GetSigningParametersDataAsync(CancellationToken token = default)
        {
            return SupportsSignature
                ? await Connection.Server.GetSigningParametersDataAsync(Id, 0, token).ConfigureAwait(false)
                : null;
        }

        /// <summary>
        /// An empty list is sent as null; otherwise the entries are joined with the separator that
        /// DigitalSignatureContent.Parse reads back in GetSigningParametersInfo.
        /// </summary>
        public override void SetSigningParameters(List<string> signingParameters)
        {
            string serializedData = signingParameters.Count == 0 ?
                null :
                String.Join(DigitalSignatureContent.SigningParametersSeparator, signingParameters);

            Connection.Server.SetSigningParametersData(Id, 0, serializedData);
        }

        /// <summary>
        /// Async twin of SetSigningParameters with the same null-for-empty rule.
        /// </summary>
        public override async Task SetSigningParametersAsync(List<string> signingParameters, CancellationToken token = default)
        {
            string serializedData = signingParameters.Count == 0
                ? null
                : String.Join(DigitalSignatureContent.SigningParametersSeparator, signingParameters);

            await Connection.Server.SetSigningParametersDataAsync(Id, 0, serializedData, token).ConfigureAwait(false);
        }

        /// <summary>
        /// A zero class id is accepted only for link groups whose master is a hierarchy table;
        /// anything else throws InvalidOperationException. When the master has a class tree, the id
        /// must be found in it, or ArgumentException is thrown. With no master, no tree check is
        /// made.
        /// </summary>
        private void ValidateGroupSettingsClassId(int classId)
        {
            if (classId == 0)
            {
                if (!(IsLinkGroup && (MasterGroup?.IsHierarchyTable ?? false)))
                {
                    throw new InvalidOperationException(Messages.EmptyClassObjectIdError);
                }
            }

            var classTree = MasterGroup?.Classes;
            if (classTree != null)
            {
                if (classTree.Find(classId) == null)
                {
                    throw new ArgumentException(string.Format(Messages.ParameterGroupNotContainsClassError, this, classId));
                }
            }
        }

        /// <summary>
        /// Async twin that loads the master's class tree through GetClassesAsync before running the
        /// same checks.
        /// </summary>
        private async ValueTask ValidateGroupSettingsClassIdAsync(int classId, CancellationToken token = default)
        {
            if (classId == 0)
            {
                if (!(IsLinkGroup && (MasterGroup?.IsHierarchyTable ?? false)))
                {
                    throw new InvalidOperationException(Messages.EmptyClassObjectIdError);
                }
            }

            ClassTree classTree = null;
            if (MasterGroup != null)
            {
                classTree = await MasterGroup.GetClassesAsync(token).ConfigureAwait(false);
            }

            if (classTree != null)
            {
                if (classTree.Find(classId) == null)
                {
                    throw new ArgumentException(string.Format(Messages.ParameterGroupNotContainsClassError, this, classId));
                }
            }
        }
    }
}
