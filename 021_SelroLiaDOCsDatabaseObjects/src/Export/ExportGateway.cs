/*
 * Gathers the object ids to export for each reference and writes them to a stream as one text
 * document through a TextDataWriter. The ExportReferencesAsync overloads build a
 * LinkedObjectsCollection in one of three ways: by querying each reference, from per-reference
 * structure settings, or directly from object id lists. ExportLinkedObjectsAsync then stores that
 * collection in LinkedObjects and runs the export steps one after another into the same writer.
 * The steps share LinkedObjects, the Counter/TotalCount progress pair, ErrorMessages and the
 * helper gateways made in Initialize. Errors collected along the way are raised as a single
 * ExportException, but only after the whole document has been written and output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.DatabaseObjects.Export.Objects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.ServerResources.Strings;
using Strings = SelroLia.DOCs.ServerResources.Strings;

using static SelroLia.DOCs.DatabaseObjects.Export.CommonDictionaryKeys;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    public partial class ExportGateway : Gateway
        , IExportDataSettings
    {
        protected const int ExportStepSize = 25000;

        private ParametersGateway _parametersGateway;
        private ClassesGateway _classesGateway;

        private HashSet<Guid> _parsedCertificates;
        private HashSet<int> _accessesFromStages;

        /// <summary>
        /// Three groups of user field ids, filled once by the static constructor and shared by
        /// every instance; readonly fixes only the array references, not their contents.
        /// </summary>
        private static readonly Guid[] _usersParameters;
        private static readonly Guid[] _userParameters;
        private static readonly Guid[] _userPersonalParameters;

        static ExportGateway()
        {
            _usersParameters = new[]
            {
                UsersFields.FullName, // нативные параметры
                UsersFields.Description, // нативные параметры
                UsersFields.ClientConfiguration, // картинка-заставка
            };
            _userParameters = new[]
            {
                UsersFields.Sex, // пол
                UsersFields.Photo, // фото
                UsersFields.LastName, // фамилия
                UsersFields.FirstName, // имя
                UsersFields.Patronymic, // отчество
                UsersFields.ShortName, // инициалы
                UsersFields.Birthday, // дата рождения
                UsersFields.Login, // вход в систему
                UsersFields.BusinessPhone, // телефон рабочий
                UsersFields.InternalPhone, // телефон внутренний
                UsersFields.MobilePhone, // телефон мобильный
                UsersFields.Fax, // факс
                UsersFields.HomePhone, // телефон домашний
                UsersFields.EMail, // E-Mail
                UsersFields.SIDOnly, // SID
                UsersFields.SignatureImage, // фотография-подпись
                UsersFields.Qualification, // аттестация
                UsersFields.Number, // идентификатор работника
                UsersFields.MailSettings, // настройки почты
                UsersFields.MailSendType, // отправлять
                UsersFields.SharedWorkspace,
            };
            _userPersonalParameters = new[]
            {
                UsersFields.FirstWorkDay,
            };
            // Runs once per type initialization, before the first instance is built or any static
            // member is used, not once per constructor call.
            Serialization.Register();            
        }

        public ExportGateway(Database.DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
            // Both constructors call Initialize, so the helper gateways exist whichever
            // constructor is used.
            Initialize();
        }

        public ExportGateway(Gateway gateway) : base(gateway)
        {
            Initialize();
        }

        /// <summary>
        /// Creates the helper gateways with this gateway as their source, so they work against the
        /// same database and session; each instance gets its own set.
        /// </summary>
        private void Initialize()
        {
            GroupsGateway = new ParameterGroupsGateway(this);
            _parametersGateway = new ParametersGateway(this);
            _classesGateway = new ClassesGateway(this);
        }

        /// <summary>
        /// Assigned only in Initialize; IExportDataSettings sees the same object through the
        /// explicit implementation below.
        /// </summary>
        internal ParameterGroupsGateway GroupsGateway { get; private set; }

        ParameterGroupsGateway IExportDataSettings.GroupsGateway => GroupsGateway;

        public ExportMode Mode { get; set; }

        /// <summary>
        /// In Decrypted mode, BuildExportedReferenceObjectsQuery turns on encryption support for
        /// both the query and the reference gateway; any other mode leaves it off.
        /// </summary>
        public ExportEncryptionMode EncryptionMode { get; set; } = ExportEncryptionMode.Decrypted;

        /// <summary>
        /// When this is not All and IncludePrototypes is false, GetExportedReferenceObjects returns
        /// an empty set without querying.
        /// </summary>
        public ExportObjectsMode ObjectsMode { get; set; } = ExportObjectsMode.All;

        public ExportDialogsMode DialogsMode { get; set; } = ExportDialogsMode.All;

        public ExportLinkedObjectsMode LinkedObjectsMode { get; set; }

        public bool IncludeStructure { get; set; } = true;

        /// <summary>
        /// Prototype rows are added to a reference query only when this flag and the caller's
        /// includePrototypes argument are both true.
        /// </summary>
        public bool IncludePrototypes { get; set; } = true;

        public bool IncludeViews { get; set; } = true;

        public bool IncludeMacros { get; set; } = true;

        public bool IncludeRevisionNamingRules { get; set; } = true;

        public bool IncludeConfigurators { get; set; } = true;

        public bool IncludeAccesses { get; set; }

        public bool IncludeProductsApplicability { get; set; } = true;

        public bool IncludeObjectStages { get; set; }
                
        public bool IncludeSigningParameters { get; set; }

        public bool IncludeCoordinates { get; set; }

        /// <summary>
        /// When true, ExportSettingsInfo writes a comment describing these settings before the root
        /// element.
        /// </summary>
        public bool IncludeSettingsInfo { get; set; } = true;

        public IReadOnlyCollection<Guid> ApplicationIds { get; set; }

        /// <summary>
        /// Get-only with an initializer, so the same collection lives for the whole instance and is
        /// never replaced between exports.
        /// </summary>
        internal LinkedObjectsCollection ExternalLinkedObjects { get; } = new LinkedObjectsCollection();

        public TextFormats DataFormat { get; set; }

        public bool Indent { get; set; } = true;

        private SendAuthorsMode _sendAuthors = SendAuthorsMode.Signed;

        public SendSignatureMode SendSignatures { get; protected set; } = SendSignatureMode.WithSignatureHash;

        /// <summary>
        /// Обработанное количество объектов
        /// </summary>
        protected internal int Counter { get; internal set; }

        /// <summary>
        /// Reset to 0 at the start of each ExportLinkedObjectsAsync call.
        /// </summary>
        protected int TotalCount { get; private set; }

        /// <summary>
        /// Выполненные объекты по структурам
        /// </summary>
        internal LinkedObjectsCollection LinkedObjects { get; private set; }
        internal ExportDataSettings[] AdditionalSettings { get; set; }

        internal bool HasSettings { get; set; }
        internal bool HasStructure { get; set; }

        /// <summary>
        /// Общий список сообщений об ошибках
        /// </summary>
        public List<string> ErrorMessages { get; } = new List<string>();

        protected Gateways.Logging.ExportLog.ExportLogContext LogContext { get; set; }

        /// <summary>
        /// Loads the groups behind the current LinkedObjects keys and appends to
        /// _linkedReferenceOrders those that support object instances and are not yet listed. The
        /// order list therefore only grows and keeps first-seen order across calls. If it stays
        /// empty, LinkedObjects is returned as is.
        /// </summary>
        protected IReadOnlyCollection<KeyValuePair<int, ReferenceLinkedObjects>> GetSortedLinkedObjects()
        {
            var gateway = new ParameterGroupsGateway(this);
            var exportOrderedStructures = gateway.GetParameterGroups(LinkedObjects.Keys, parameters: true).Where(x => x.SupportsObjectsInstances && !_linkedReferenceOrders.Contains(x.Key.Id));
            _linkedReferenceOrders.AddRange(exportOrderedStructures.Select(x => x.Key.Id));

            if (_linkedReferenceOrders.Count <= 0)
                return LinkedObjects;

            return GetSortedLinkedObjectsByOrders();
        }

        /// <summary>
        /// Stable move-to-front: each key from _linkedReferenceOrders, in turn, is moved to the
        /// next front slot. Keys not in the order list keep their relative order after the ordered
        /// ones. Example: keys [5,7,9] with orders [9,5] give [9,5,7] after the 9 pass, and 5 is
        /// then removed from and reinserted at index 1. Order keys not present are skipped without
        /// advancing index.
        /// </summary>
        private List<KeyValuePair<int, ReferenceLinkedObjects>> GetSortedLinkedObjectsByOrders()
        {
            var tempList = LinkedObjects.ToList();
            int index = 0;
            foreach (var key in _linkedReferenceOrders)
            {
                for (int i = 0; i < tempList.Count; i++)
                {
                    var pair = tempList[i];
                    if (pair.Key == key)
                    {
                        tempList.RemoveAt(i);
                        tempList.Insert(index++, pair);
                        break;
                    }
                }
            }

            return tempList;
        }

        /// <summary>
        /// Instance state that is not cleared in this code, so ordering collected by one
        /// GetSortedLinkedObjects call carries into the next.
        /// </summary>
        private readonly List<int> _linkedReferenceOrders = new List<int>();

        #region ExportDataStream

        /// <summary>
        /// Hook for derived gateways; default completes at once with a null action, meaning no
        /// special handling for the group.
        /// </summary>
        protected internal virtual ValueTask<IExportObjectSpecialAction> CreateObjectSpecialActionAsync(ParameterGroup group)
        {
            return default;
        }

        /// <summary>
        /// Exports whole references by id; each reference's object ids come from a query that
        /// includes prototypes when IncludePrototypes allows.
        /// </summary>
        public async ValueTask ExportReferencesAsync(int[] referencesIDs, Stream output)
        {
            LinkedObjectsCollection linkedObjects = GetExportedObjects(referencesIDs);
            await ExportLinkedObjectsAsync(linkedObjects, output);
        }

        /// <summary>
        /// When a structure setting lists Prototypes, those replace the prototypes the query would
        /// have returned.
        /// </summary>
        public async ValueTask ExportReferencesAsync(ExportDataReferenceSettings[] structureSettings, Stream output)
        {
            LinkedObjectsCollection linkedObjects = GetExportedObjects(structureSettings);
            await ExportLinkedObjectsAsync(linkedObjects, output);
        }

        public async ValueTask ExportReferencesAsync(LinkedObjectsCollection linkedObjects, Stream output)
        {
            await ExportLinkedObjectsAsync(linkedObjects, output);
        }

        /// <summary>
        /// Object ids come directly from objectsSettings without a query; structureSettings only
        /// attach matching structure settings and extra prototypes.
        /// </summary>
        public async ValueTask ExportReferencesAsync(ExportDataReferenceSettings[] structureSettings,
            ExportDataSettings[] objectsSettings, Stream output)
        {
            LinkedObjectsCollection linkedObjects = GetExportedObjects(structureSettings, objectsSettings);
            await ExportLinkedObjectsAsync(linkedObjects, output);
        }

        private LinkedObjectsCollection GetExportedObjects(int[] referencesIDs)
        {
            LinkedObjectsCollection linkedObjects = new LinkedObjectsCollection();

            ParameterGroupCollection groups =
                GroupsGateway.GetParameterGroups(referencesIDs, parameters: true);

            // One database session covers every per-reference query; returning inside the using
            // disposes it before the caller receives the collection.
            using (new DatabaseSession(Database))
            {
                foreach (var reference in groups)
                {
                    var referenceObjects = GetExportedReferenceObjects(reference, true);
                    linkedObjects.Add(reference.Key.Id, referenceObjects);
                }

                return linkedObjects;
            }
        }
        private LinkedObjectsCollection GetExportedObjects(ExportDataReferenceSettings[] structureSettings, ExportDataSettings[] objectsSettings)
        {
            LinkedObjectsCollection linkedObjects = new LinkedObjectsCollection();

            using (new DatabaseSession(Database))
            {
                // Each objects setting becomes one entry keyed by its ReferenceId; no group lookup
                // is made, so the ids are not checked against the structure here.
                foreach (ExportDataSettings settings in objectsSettings)
                {
                    // The first structure setting with the same ReferenceId wins; with no match,
                    // StructureSettings stays null and no prototypes are added.
                    var structureSetting = structureSettings.FirstOrDefault(s => s.ReferenceId == settings.ReferenceId);
                    var referenceObjects = new ReferenceLinkedObjects(settings.ObjectIds, settings)
                    {
                        StructureSettings = structureSetting
                    };
                    if (structureSetting != null && structureSetting.Prototypes != null)
                    {
                        referenceObjects.AddRange(structureSetting.Prototypes);
                    }
                    linkedObjects.Add(settings.ReferenceId, referenceObjects);
                }

                return linkedObjects;
            }
        }

        private LinkedObjectsCollection GetExportedObjects(ExportDataReferenceSettings[] structureSettings)
        {
            LinkedObjectsCollection linkedObjects = new LinkedObjectsCollection();

            ParameterGroupCollection groups =
                GroupsGateway.GetParameterGroups(structureSettings.Select(s => s.ReferenceId), parameters: true);

            using (new DatabaseSession(Database))
            {
                foreach (var reference in groups)
                {
                    var structureSetting = structureSettings.FirstOrDefault(s => s.ReferenceId == reference.Key.Id);
                    ReferenceLinkedObjects referenceObjects;
                    // An explicit prototype list switches the query to exclude prototypes, so the
                    // listed ones are the only prototypes exported.
                    if (structureSetting != null && structureSetting.Prototypes != null)
                    {
                        referenceObjects = GetExportedReferenceObjects(reference, false);
                        referenceObjects.AddRange(structureSetting.Prototypes);
                    }
                    else
                    {
                        referenceObjects = GetExportedReferenceObjects(reference, true);
                    }
                    // Assigned even when null, which later code reads as "no per-reference
                    // restrictions".
                    referenceObjects.StructureSettings = structureSetting;
                    linkedObjects.Add(reference.Key.Id, referenceObjects);
                }

                return linkedObjects;
            }
        }

        /// <summary>
        /// Returns an empty set with its default ObjectsMode when only selected objects are
        /// exported and prototypes are off. Otherwise it marks the set as All and adds the int id
        /// from the first column of each row.
        /// </summary>
        private ReferenceLinkedObjects GetExportedReferenceObjects(ParameterGroup reference, bool includePrototypes)
        {
            ReferenceLinkedObjects referenceObjects = new ReferenceLinkedObjects();
            if (ObjectsMode != ExportObjectsMode.All && !IncludePrototypes)
            {
                return referenceObjects;
            }
            referenceObjects.ObjectsMode = ExportObjectsMode.All;

            using (var reader = BuildExportedReferenceObjectsQuery(reference, includePrototypes).ExecuteReader())
            {
                while (reader.Read())
                {
                    referenceObjects.Add(reader.GetInt32(0));
                }

                return referenceObjects;
            }
        }

        private SelectQueryBuilder BuildExportedReferenceObjectsQuery(ParameterGroup reference, bool includePrototypes)
        {
            var gateway = new ReferenceGateway(this, reference);
            gateway.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;
            SelectQueryBuilder query = SelectQueryBuilder.Create(reference, "objects", Database);
            query.QueryName = "GetExportedReferenceObjects";
            query.EncryptionSupported = EncryptionMode == ExportEncryptionMode.Decrypted;
            // 15 minutes gives a timeout of 900 seconds, since large references may take long to
            // scan.
            query.CommandTimeout = (int)TimeSpan.FromMinutes(15).TotalSeconds;

            // Only the Id column is selected, which is what GetExportedReferenceObjects reads with
            // GetInt32(0).
            query.AddField("objects", SystemFields.Id);

            // For references that have a private folder prototype, only rows whose
            // PrivateFolderPrototype field equals 0 are kept.
            if (reference.PrivateFolderPrototypeId != 0)
                query.WithTerm(SystemFields.PrivateFolderPrototype, OperationType.Equal, 0);

            // Starts from the default load states and adds the prototype state only when both
            // prototype flags are true.
            var states = new DataLoadSettings().States;
            if (includePrototypes && IncludePrototypes)
            {
                states.Add(ReferenceDataObject.States.Prototype);
            }
            // The reference gateway adds the standard filter terms to the query's Where part, with
            // rights checking and the deleted-load setting chosen here.
            gateway.AddAdditionalTerms(reference, "objects", query, query.Where,
                reference.SupportsDesktop, AccessRightsMode.CheckRights, DeletedLoadSettings.Load, states);

            return query;
        }

        public async ValueTask ExportLinkedObjectsAsync(LinkedObjectsCollection linkedObjects, Stream output)
        {
            // The writer is disposed in the finally block even when a step throws; the cast is
            // there because TextDataWriter is used through IDisposable only if it implements it.
            TextDataWriter writer = TextDataManager.CreateWriter(output, DataFormat, Indent);
            try
            {
                TotalCount = 0;
                Counter = 0;
                // Must be set before any export step runs, since every step reads the shared
                // LinkedObjects collection.
                LinkedObjects = linkedObjects;
                writer.WriteStartDocument();
                // The settings comment is written before the root element, so it sits at document
                // level.
                ExportSettingsInfo(writer);
                writer.WriteStartElement("SelroLiaDOCsDataExchangeFile");
                WriteHeader(writer);

                // Steps run one at a time in this fixed order, each appending its own section
                // inside the root element.
                await ExportStructureAsync(writer);
                await ExportClassesAsync(writer);
                await ExportViewsAsync(writer);
                await ExportDialogsAsync(writer);
                ExportExternalLinkedObjects(writer);
                await ExportObjectsAsync(writer);
                await ExportCatalogsAsync(writer);
                await ExportAccessesAsync(writer);
                ExportAdditionalReferenceSettings(writer);
                await ExportApplicationsAsync(writer);

                writer.WriteEndElement();
                writer.WriteEndDocument();

                // Reports full progress before the final output call, whose true argument marks it
                // as the last one.
                Counter = TotalCount;
                await OutputAsync(writer, true);

                // ErrorMessages is not reset at the start of an export, so it holds messages from
                // every run on this instance. When it is not empty, the complete document has
                // already been output before the exception is thrown.
                if (ErrorMessages.Count > 0)
                {
                    throw new ExportException(ExportError.Error, string.Join(Environment.NewLine, ErrorMessages));
                }
            }
            finally
            {
                (writer as IDisposable)?.Dispose();
            }
        }

        private void ExportSettingsInfo(TextDataWriter writer)
        {
            if (IncludeSettingsInfo)
            {
                writer.WriteComment(ExportSettingsTextCreator.GetExportSettingsInfo(this));
            }
        }

        /// <summary>
        /// Throws through the validator on a null group; both table group types are excluded, so
        /// only other group types take part in object export.
        /// </summary>
        private static bool CanExportObjectsGroup(ParameterGroup group)
        {
            ArgumentsValidator.ThrowIfParameterGroupIsNull(group);
            var type = group.GroupType;
            return type != ParameterGroupType.TableOneToMany && type != ParameterGroupType.Table;
        }

        /// <summary>
        /// For each non-table linked group, builds its filtered group trees and author access
        /// group. An empty (not null) Classes array means no classes and gets an empty
        /// ReferenceClassesInfo. The remaining groups have their classes and class group settings
        /// loaded in two batch calls, then assigned group by group. A non-null Classes list narrows
        /// the result through CheckExportClasses.
        /// </summary>
        private void InitializeLinkedObjects()
        {
            AccessGateway accessGateway = new AccessGateway(this);
            var allLinkedObjects = new List<int>(LinkedObjects.Count);
            // exportClassIds holds a deferred Select over the settings array, so it is evaluated
            // only when CheckExportClasses enumerates it.
            var classesToCheck = new List<(int groupId, ReferenceLinkedObjects referenceObjects, IEnumerable<int> exportClassIds)>(LinkedObjects.Count);
            foreach (var pair in LinkedObjects)
            {
                int groupId = pair.Key;
                ReferenceLinkedObjects referenceObjects = pair.Value;
                var gp = GroupsGateway.GetParameterGroup(groupId, true);
                if (!CanExportObjectsGroup(gp))
                    continue;

                InitializeLinkedObjectsAuthorAccessGroup(
                    InitializeLinkedObjectsGroups(groupId, referenceObjects),
                    groupId,
                    accessGateway);

                var exportClasses = referenceObjects.StructureSettings?.Classes;
                if (exportClasses != null && exportClasses.Length == 0)
                {
                    referenceObjects.ReferenceClasses = new ReferenceClassesInfo
                    {
                        GroupSettings = new List<ClassGroupSettings>(),
                    };
                    continue;
                }

                allLinkedObjects.Add(groupId);
                classesToCheck.Add((groupId,
                    referenceObjects,
                    exportClasses != null 
                        ? exportClasses.Select(cs => cs.Id)
                        : null));
            }

            if (allLinkedObjects.Count > 0)
            {
                var classes = _classesGateway.GetReferenceClasses(allLinkedObjects, true, IncludeSigningParameters);
                var classSettings = _classesGateway.GetClassGroupSettings(allLinkedObjects);

                foreach (var t in classesToCheck)
                {
                    // Every group queued for checking must appear in both batch results; a missing
                    // one stops initialization with InvalidOperationException naming the group id.
                    if (!classes.TryGetValue(t.groupId, out var referenceClasses) ||
                        !classSettings.TryGetValue(t.groupId, out var groupSettings))
                        throw new InvalidOperationException(string.Format(Strings.Texts.GroupNotFoundFormat, t.groupId));

                    t.referenceObjects.ReferenceClasses = referenceClasses;
                    t.referenceObjects.ReferenceClasses.GroupSettings = groupSettings;

                    if (t.exportClassIds != null)
                    {
                        CheckExportClasses(t.referenceObjects, t.exportClassIds);
                    }
                }
            }
        }

        /// <summary>
        /// Single-group form of the same steps. It makes no table check, loads classes for this
        /// group alone and always passes false for signing parameters, where the batch path passes
        /// IncludeSigningParameters.
        /// </summary>
        private void InitializeLinkedObjectsCore(int groupId, ReferenceLinkedObjects referenceObjects, AccessGateway accessGateway)
        {
            InitializeLinkedObjectsAuthorAccessGroup(
                InitializeLinkedObjectsGroups(groupId, referenceObjects),
                groupId,
                accessGateway);

            var exportClasses = referenceObjects.StructureSettings?.Classes;
            if (exportClasses != null && exportClasses.Length == 0)
            {
                referenceObjects.ReferenceClasses = new ReferenceClassesInfo
                {
                    GroupSettings = new List<ClassGroupSettings>(),
                };
                return;
            }
            referenceObjects.ReferenceClasses = _classesGateway.GetReferenceClasses(groupId, true, false);
            referenceObjects.ReferenceClasses.GroupSettings = _classesGateway.GetClassGroupSettings(groupId);

            if (exportClasses != null)
            {
                var exportClassIds = exportClasses.Select(cs => cs.Id).ToList();
                CheckExportClasses(referenceObjects, exportClassIds);
            }
        }

        /// <summary>
        /// With a preset AllParameterGroupTree, two filtered copies are built:
        /// ObjectsParameterGroupTree allows the slave table, ParameterGroupTree does not. The
        /// latter is returned. Otherwise the full tree is loaded once and both properties share
        /// that same collection.
        /// </summary>
        private ParameterGroupCollection InitializeLinkedObjectsGroups(int groupId, ReferenceLinkedObjects referenceObjects)
        {
            if (referenceObjects.AllParameterGroupTree != null)
            {
                // Presence of Settings means only selected objects are exported, which
                // CheckGroupCore receives as exportBySettings.
                bool exportBySettings = referenceObjects.Settings != null;
                ParameterGroupCollection group = CheckGroups(groupId, referenceObjects.AllParameterGroupTree, exportBySettings, true);
                group.SortGroupTree();
                referenceObjects.ObjectsParameterGroupTree = group;
                group = CheckGroups(groupId, referenceObjects.AllParameterGroupTree, exportBySettings);
                group.SortGroupTree();
                referenceObjects.ParameterGroupTree = group;

                return group;
            }
            else
            {
                ParameterGroupCollection fullMaster = GroupsGateway.GetParameterGroupTree(new GuidKey(groupId), LoadChildParameterGroupsMode.None, true, true);
                referenceObjects.ObjectsParameterGroupTree 
                    = referenceObjects.ParameterGroupTree = fullMaster;
                // Sorting after the shared assignment is enough, because both properties point to
                // the same collection.
                fullMaster.SortGroupTree();

                return fullMaster;
            }
        }

        /// <summary>
        /// Fixed-point filter over a clone of allGroups, so the input is not changed. Every group
        /// starts banned, and only ids 0, groupId and the first Table whose master is groupId start
        /// allowed. Each pass unbans groups that CheckGroupCore accepts; accepted Reference groups
        /// also join the allowed set, so groups depending on them can pass in a later pass.
        /// Example: 5 banned, pass 1 unbans 3, pass 2 unbans 1, pass 3 unbans none and stops, so 1
        /// group is removed.
        /// </summary>
        private static ParameterGroupCollection CheckGroups(int groupId, ParameterGroupCollection allGroups, bool exportBySettings, bool withSlave = false)
        {
            ParameterGroupCollection newGroup = allGroups.Clone();
            var allowed = new HashSet<int>
            {
                0, groupId,
            };

            var banned = new HashSet<int>(allGroups.Count);
            int banCount = 0;
            ParameterGroup slave = allGroups.FirstOrDefault(g => g.GroupType == ParameterGroupType.Table && g.MasterGroupId == groupId);
            if (slave != null)
            {
                allowed.Add(slave.Key.Id);
            }

            foreach (var grp in newGroup)
            {
                banned.Add(grp.Key.Id);
            }
            // banCount starts at 0, so an empty collection runs no pass; otherwise the loop stops
            // after the first pass that unbans nothing.
            while (banCount != banned.Count)
            {
                banCount = banned.Count;
                foreach (var group in newGroup)
                {
                    if (CheckGroupCore(group, allowed, exportBySettings, withSlave))
                    {
                        int grpId = group.Key.Id;
                        banned.Remove(grpId);
                        
                        if (group.GroupType == ParameterGroupType.Reference)
                        {
                            allowed.Add(grpId);
                        }
                    }
                }
            }

            // Each id still banned is removed from the clone; FindIndex finds the first group with
            // that id, and an id not found is skipped.
            foreach (int id in banned)
            {
                int i = newGroup.FindIndex(g => g.Key.Id == id);
                if (i >= 0)
                {
                    newGroup.RemoveAt(i);
                }
            }

            return newGroup;
        }
        #endregion
    }
}
