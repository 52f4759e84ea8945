/*
 * Builds log descriptions of reference objects: the reference's name and guid, its class, state
 * and dates, stage, linked and nomenclature objects, parameter values, parent, linked objects,
 * signatures and children. The constructor reads the reference group and its whole group tree
 * once, and every later read reuses them. Single reads go through GetReferenceObject and batches
 * through GetReferenceObjects. Both load raw records through GetObjectData or GetObjectsData,
 * whose settings come from CreateLoadSettings. Set the three public properties before reading,
 * because CreateLoadSettings and the not-found handling read them on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.LogSync.Readers;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Readers
{
    internal sealed class ReferenceObjectDescriptionReader
    {
        /// <summary>
        /// Database gateway handed to every gateway and reader this class creates.
        /// </summary>
        private readonly DatabaseGateway _database;
        private readonly int _referenceId;
        private readonly ClientSessionData _session;

        /// <summary>
        /// Ids of every parameter across the reference's group tree, in tree order;
        /// CreateLoadSettings picks the loaded parameters from this list only.
        /// </summary>
        private List<int> _allParameterIDs;
        /// <summary>
        /// Root group of the reference. Its DefaultParameterId names objects, and its signature
        /// support and hierarchy type decide whether signatures and children are read.
        /// </summary>
        private ParameterGroup _reference;
        /// <summary>
        /// Full group tree of the reference, used to map each loaded parameter id back to its group
        /// and parameter info.
        /// </summary>
        private ParameterGroupCollection _referenceGroups;

        #region Ctor

        /// <summary>
        /// The constructor already hits the database through Init, so a missing or unreadable
        /// reference fails here rather than on the first read.
        /// </summary>
        public ReferenceObjectDescriptionReader(DatabaseGateway database, ClientSessionData session, int referenceId)
        {
            _database = database;
            _session = session;
            _referenceId = referenceId;

            Init();
        }

        /// <summary>
        /// Loads the reference group and its full child-group tree, then flattens every group's
        /// parameter ids into _allParameterIDs.
        /// </summary>
        private void Init()
        {
            ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(_database, _session);
            _reference = groupsGateway.GetParameterGroup(_referenceId, true);
            _referenceGroups = groupsGateway.GetParameterGroupTree(_referenceId, LoadChildParameterGroupsMode.All, true);

            _allParameterIDs = _referenceGroups.SelectMany(pgc => pgc.Parameters.Select(p => p.Key.Id)).ToList();
        }

        #endregion

        /// <summary>
        /// When true, CreateLoadSettings loads only the default parameter, overriding
        /// ParametersToLoad.
        /// </summary>
        public bool LoadOnlyDefaultParameter { get; set; }

        /// <summary>
        /// Optional filter of parameter ids; ids outside the reference's tree are dropped, and null
        /// or empty means all parameters.
        /// </summary>
        public HashSet<int> ParametersToLoad { get; set; }

        /// <summary>
        /// When true, a missing record yields an empty or placeholder record instead of an
        /// InvalidOperationException.
        /// </summary>
        public bool IgnoreNotExists { get; set; }

        #region Получение параметров справочника

        /// <summary>
        /// Reads one object at the given version. Linked objects, signatures and children are only
        /// read when parameter loading left the object description non-empty; otherwise only the
        /// reference name and guid are filled.
        /// </summary>
        public ReferenceObjectDescription GetReferenceObject(int objectId, int loadVersion = 0)
        {
            using (DatabaseSession session = new DatabaseSession(_database))
            {
                ReferenceObjectDescription referenceObject = new ReferenceObjectDescription();

                ReadObjectSystemParameters(referenceObject);
                ReadObjectParameters(objectId, loadVersion, referenceObject);

                if (referenceObject.ObjectDescription.IsEmpty)
                {
                    return referenceObject;
                }

                ReadLinkedObjects(objectId, loadVersion, referenceObject);
                ReadSignatures(objectId, loadVersion, referenceObject);
                ReadChildObjects(objectId, referenceObject);

                return referenceObject;
            }
        }

        /// <summary>
        /// Batch form of GetReferenceObject. Zero keys return an empty dictionary, and one key goes
        /// through GetReferenceObject. Larger batches load records once per distinct version, fill
        /// parents in one query and read linked objects for all keys at once. A repeated ObjectId
        /// makes Dictionary.Add throw, even with different versions.
        /// </summary>
        public Dictionary<int, ReferenceObjectDescription> GetReferenceObjects(IReadOnlyList<ObjectVersion> objectKeys)
        {
            if (objectKeys is null)
            {
                throw new ArgumentNullException(nameof(objectKeys));
            }

            int count = objectKeys.Count;
            Dictionary<int, ReferenceObjectDescription> referenceObjectsDescription = new Dictionary<int, ReferenceObjectDescription>(count);
            if (count == 0)
            {
                return referenceObjectsDescription;
            }

            if (count == 1)
            {
                ObjectVersion key = objectKeys[0];
                ReferenceObjectDescription referenceObject = GetReferenceObject(key.ObjectId, key.Version);

                referenceObjectsDescription.Add(key.ObjectId, referenceObject);
                return referenceObjectsDescription;
            }

            ReferenceObjectsCollection objectsData = null;
            using (DatabaseSession session = new DatabaseSession(_database))
            {
                foreach (ObjectVersion key in objectKeys)
                {
                    // Every key gets its reference name and guid first, so objects whose records
                    // turn out empty still appear in the result.
                    ReferenceObjectDescription referenceObject = new ReferenceObjectDescription();

                    ReadObjectSystemParameters(referenceObject);

                    referenceObjectsDescription.Add(key.ObjectId, referenceObject);
                }

                //Запрашивать по всем версиям одновременно нельзя
                //Используем грууппировку по версии
                foreach (IGrouping<int, int> groupByVersion in objectKeys.GroupBy(k => k.Version, k => k.ObjectId))
                {
                    // Example: keys (1,v0), (2,v0), (3,v-1) give two GetObjectsData calls; the
                    // second call's records are merged into the collection returned by the first.
                    var version = groupByVersion.Key;
                    ReferenceObjectsCollection objectsDataPart = GetObjectsData(groupByVersion.TakeCollection(), version);
                    if (objectsData == null)
                    {
                        objectsData = objectsDataPart;
                    }
                    else
                    {
                        foreach (ReferenceDataObject data in objectsDataPart.GetObjects())
                        {
                            objectsData.Add(data);
                        }
                    }
                }
                // A batch of two or more keys always yields at least one version group, so this
                // only guards the merged collection before indexing.
                if (objectsData is null)
                {
                    throw new InvalidOperationException(nameof(objectsData));
                }

                foreach (ObjectVersion key in objectKeys)
                {
                    ReferenceObjectDescription referenceObject = referenceObjectsDescription[key.ObjectId];
                    // Every key is present here because GetObjectsData either adds a placeholder
                    // for a missing id or throws.
                    ReferenceDataObject objectData = objectsData[key.ObjectId];

                    // Unlike the single-object path, the parent is not filled here; FillParents
                    // sets all parents in one query afterwards.
                    ReadObjectParameters(objectData, referenceObject);
                    if (!referenceObject.ObjectDescription.IsEmpty)
                    {
                        ReadSignatures(key.ObjectId, key.Version, referenceObject);
                        ReadChildObjects(key.ObjectId, referenceObject);
                    }
                }

                FillParents(referenceObjectsDescription, objectsData);
                // Linked objects are read for every key, including objects whose description
                // stayed empty, unlike the single-object path.
                ReadLinkedObjects(objectKeys, referenceObjectsDescription);
            }

            return referenceObjectsDescription;
        }

        private void ReadObjectSystemParameters(ReferenceObjectDescription referenceObject)
        {
            referenceObject.ReferenceName = _reference.Caption;
            referenceObject.ReferenceGuid = _reference.Key.Guid;
        }

        /// <summary>
        /// Loads one record, applying GetObjectData's version fallbacks. It stops when the record
        /// key is empty, as with the empty record returned under IgnoreNotExists, and fills the
        /// parent only for a found record.
        /// </summary>
        private void ReadObjectParameters(int objectId, int loadVersion, ReferenceObjectDescription referenceObject)
        {
            ReferenceDataObject objectData = GetObjectData(objectId, loadVersion);
            if (objectData.Key.IsEmpty)
            {
                return;
            }

            ReadObjectParameters(objectData, referenceObject);
            FillParent(referenceObject, objectData);
        }

        /// <summary>
        /// The order matters: FillObjectDescription sets the guid first, and
        /// FillObjectParameterValues later sets the name from the default parameter.
        /// </summary>
        private void ReadObjectParameters(ReferenceDataObject objectData, ReferenceObjectDescription referenceObject)
        {
            if (objectData.Key.IsEmpty)
            {
                return;
            }

            FillObjectDescription(referenceObject, objectData);
            FillDatabaseDependentDescription(referenceObject, objectData);
            FillObjectParameterValues(referenceObject, objectData);
        }

        /// <summary>
        /// Wraps the single object as a one-entry batch, so one code path serves both single and
        /// batch reads.
        /// </summary>
        private void ReadLinkedObjects(int objectId, int loadVersion, ReferenceObjectDescription referenceObject)
        {
            ReadLinkedObjects([new ObjectVersion(objectId, loadVersion)], new Dictionary<int, ReferenceObjectDescription> { { objectId, referenceObject } });
        }

        private void ReadLinkedObjects(IEnumerable<ObjectVersion> objectVersions, Dictionary<int, ReferenceObjectDescription> referenceObjectDescriptions)
        {
            // One read-parameter entry per requested object, each carrying its own load version.
            ICollection<LinkedObjectsReadParameters> readParameters = objectVersions.Select(x => new LinkedObjectsReadParameters(_referenceId, _reference.SupportsDesktop, x.ObjectId) { LoadVersion = x.Version })
                    .TakeCollection();

            Dictionary<int, ReferenceObjectDescription>.ValueCollection referenceObjectDescription = referenceObjectDescriptions.Values;
            // The result is keyed by object id; objects with no entry keep their LinkedObjects
            // list unchanged.
            Dictionary<int, List<LogLinkXML>> linkedObjectsList = LinkedObjectsReader.GetAllLinkedObjects(_database, _session, objectVersions, referenceObjectDescription, readParameters);
            foreach (int objectId in referenceObjectDescriptions.Keys)
            {
                if (linkedObjectsList.TryGetValue(objectId, out List<LogLinkXML> list))
                {
                    referenceObjectDescriptions[objectId].LinkedObjects.AddRange(list);
                }
            }
        }

        private void ReadSignatures(int objectId, int loadVersion, ReferenceObjectDescription referenceObject)
        {
            // References without signature support skip the signature query entirely.
            if (!_reference.SupportsSignature)
            {
                return;
            }

            SignaturesReader signaturesReader = new SignaturesReader(_database, _session);
            SignatureReadParameters signaturesReadParameters = new SignatureReadParameters(_referenceId, objectId, loadVersion);
            List<SignatureDescription> signatures = signaturesReader.ReadSignatures(signaturesReadParameters);

            referenceObject.Signatures.AddRange(signatures);
        }

        private void ReadChildObjects(int objectId, ReferenceObjectDescription referenceObject)
        {
            // Flat references have no children, so the child reader is only created for
            // hierarchical ones.
            if (_reference.HierarchyType == ParameterGroupHierarchyType.None)
            {
                return;
            }

            ReferenceObjectChildReader childReader = new ReferenceObjectChildReader(_database, _session, _referenceId);
            childReader.LoadChild(objectId, referenceObject);
        }

        private static void FillObjectDescription(ReferenceObjectDescription referenceObject, ReferenceDataObject objectData)
        {
            // The class is looked up before the ClassId check, but the class description is set
            // only for a non-zero ClassId.
            ClassObject objectClass = ClassesCache.GetOrAdd(objectData.ClassId);

            referenceObject.ObjectDescription.Guid = objectData.Key.Guid;
            if (objectData.ClassId != 0)
            {
                referenceObject.ClassDescription = new ObjectClassGuidNameDescription(objectClass);
            }

            referenceObject.ObjectState = objectData.State;
            referenceObject.StartDate = objectData.StartDate ?? default(DateTime?);
            referenceObject.EndDate = objectData.EndDate ?? default(DateTime?);
        }

        #endregion

        #region Заполнение данных об объекте, хранимых в БД (стадия жизненного цикла, иерархия с внешним справочником)

        private void FillDatabaseDependentDescription(ReferenceObjectDescription referenceObject, ReferenceDataObject objectData)
        {
            FillObjectStage(referenceObject, objectData);
            FillNomenclatureHierarchy(referenceObject, objectData);
        }

        /// <summary>
        /// A StageId of zero or below means no lifecycle stage, so StageDescription stays unset.
        /// </summary>
        private void FillObjectStage(ReferenceObjectDescription referenceObject, ReferenceDataObject objectData)
        {
            if (objectData.StageId <= 0)
            {
                return;
            }

            SchemeStageGateway schemeStageGateway = new SchemeStageGateway(_database, _session);
            Stage stage = schemeStageGateway.GetStage(objectData.StageId);

            referenceObject.StageDescription = new ObjectStageGuidNameDescription(stage);
        }

        /// <summary>
        /// A LinkedObjectId of 0 means no link. A LinkedObjectClassId of 0 means the link points
        /// into the system nomenclature classifier; any other value names the class whose group
        /// holds the linked object.
        /// </summary>
        private void FillNomenclatureHierarchy(ReferenceObjectDescription referenceObject, ReferenceDataObject objectData)
        {
            if (objectData.LinkedObjectId == 0)
            {
                return;
            }

            if (objectData.LinkedObjectClassId == 0)
            {
                FillNomenclatureLinkedObject(referenceObject, objectData);
            }
            else
            {
                FillLinkedObject(referenceObject, objectData);
            }
        }

        #endregion

        #region Считывание данных объекта из БД

        /// <summary>
        /// Resolves the linked object's class to its directory group and queries that group's
        /// table, aliased "r_" plus the group id, for one row. Column 0 is the default parameter,
        /// used as the caption; column 1 is the identifier, read as a Guid. If no row matches,
        /// LinkedObject and LinkedObjectClass stay unset.
        /// </summary>
        private void FillLinkedObject(ReferenceObjectDescription referenceObject, ReferenceDataObject objectData)
        {
            ClassObject objectClass = ClassesCache.GetOrAdd(objectData.LinkedObjectClassId);
            ParameterGroup directoryGroup = DatabaseObjectsReader.GetParameterGroup(objectClass.GroupId, _database);

            ParameterInfo directoryParameter = new ParametersGateway(_database, _session).GetParameter(directoryGroup.DefaultParameterId);
            string directoryTableAlias = "r_" + directoryGroup.Key.Id;

            SelectQueryBuilder sqb = SelectQueryBuilder.Create(directoryGroup, directoryTableAlias, _database)
                .AddField(directoryTableAlias, directoryParameter)
                .AddField(directoryTableAlias, SystemFields.IdentifierField)
                .WithTerm(directoryTableAlias, SystemFields.IdField, "=", objectData.LinkedObjectId);

            using (var reader = sqb.ExecuteReader())
            {
                if (reader.Read())
                {
                    string caption = reader.GetValue(0).ToString();
                    Guid guid = reader.GetGuid(1);
                    referenceObject.LinkedObject = new ObjectGuidNameDescription(caption, guid);
                    referenceObject.LinkedObjectClass = new ObjectClassGuidNameDescription(objectClass.Name, objectClass.Key.Guid);
                }
            }
        }

        /// <summary>
        /// Same single-row lookup as FillLinkedObject, but against the fixed nomenclature group.
        /// Only NomenclatureLinkedObject is set, since no class is involved.
        /// </summary>
        private void FillNomenclatureLinkedObject(ReferenceObjectDescription referenceObject, ReferenceDataObject objectData)
        {
            //Номенклатура - системный классификатор
            ParameterGroup nomenclatureGroup = DatabaseObjectsReader.GetParameterGroup(SystemParameterGroups.Nomenclature, _database);
            ParameterInfo directoryParameter = new ParametersGateway(_database, _session).GetParameter(nomenclatureGroup.DefaultParameterId);
            string directoryTableAlias = "r_" + nomenclatureGroup.Key.Id;

            SelectQueryBuilder sqb = SelectQueryBuilder.Create(nomenclatureGroup, directoryTableAlias, _database)
                .AddField(directoryTableAlias, directoryParameter)
                .AddField(directoryTableAlias, SystemFields.IdentifierField)
                .WithTerm(directoryTableAlias, SystemFields.IdField, "=", objectData.LinkedObjectId);

            using (var reader = sqb.ExecuteReader())
            {
                if (reader.Read())
                {
                    string caption = reader.GetValue(0).ToString();
                    Guid guid = reader.GetGuid(1);
                    referenceObject.NomenclatureLinkedObject = new ObjectGuidNameDescription(caption, guid);
                }
            }
        }

        /// <summary>
        /// Each loaded parameter is paired with its group and info from the reference tree. The
        /// value of the reference's default parameter also becomes the object's display name, so an
        /// object without that parameter keeps no name.
        /// </summary>
        private void FillObjectParameterValues(ReferenceObjectDescription referenceObject, ReferenceDataObject objectData)
        {
            int objectIdParameterID = _reference.DefaultParameterId;
            foreach (Parameter parameter in objectData.Parameters)
            {
                KeyValuePair<ParameterGroup, ParameterInfo> found = _referenceGroups.FindParameter(parameter.ParameterId);
                ParameterValue parameterValue = new ParameterValue(found.Key, found.Value, parameter);
                referenceObject.ParameterValues.Add(parameterValue);

                if (parameter.ParameterId == objectIdParameterID)
                {
                    referenceObject.ObjectDescription.Name = parameterValue.Value;
                }
            }
        }

        /// <summary>
        /// The parent is always loaded at version 0 through GetObjectData, whatever version the
        /// child was read at. A missing parent throws unless IgnoreNotExists is set, and
        /// SingleOrDefault throws if the default parameter appears more than once.
        /// </summary>
        private void FillParent(ReferenceObjectDescription referenceObject, ReferenceDataObject objectData)
        {
            if (objectData.ParentId == 0)
            {
                return;
            }

            ReferenceDataObject parentData = GetObjectData(objectData.ParentId, 0);
            ClassObject parentClass = parentData.ClassId != 0 ? ClassesCache.GetOrAdd(parentData.ClassId) : null;
            Parameter parentDescriptionParameter = parentData.Parameters?.SingleOrDefault(p => p.ParameterId == _reference.DefaultParameterId);

            referenceObject.ParentObject = CreateParentObject(parentClass, parentData, parentDescriptionParameter);
        }

        /// <summary>
        /// Collects the distinct positive parent ids of all loaded records and loads them in one
        /// query at version 0. Each child whose ParentId matches a parent gets its own new parent
        /// description. Example: children 4 and 5 with ParentId 2 load parent 2 once and receive
        /// two separate descriptions.
        /// </summary>
        private void FillParents(Dictionary<int, ReferenceObjectDescription> referenceObjects, ReferenceObjectsCollection objectsData)
        {
            var parentIds = objectsData.GetObjects().Select(obj => obj.ParentId).Where(id => id > 0).ToHashSet();
            if (parentIds.Count == 0)
            {
                return;
            }

            ReferenceObjectsCollection parentsData = GetObjectsData(parentIds.TakeCollection());
            foreach (ReferenceDataObject parentData in parentsData.GetObjects())
            {
                ClassObject parentClass = parentData.ClassId != 0 ? ClassesCache.GetOrAdd(parentData.ClassId) : null;
                Parameter parentDescriptionParameter = parentData.Parameters?.SingleOrDefault(p => p.ParameterId == _reference.DefaultParameterId);

                foreach (int objectId in objectsData.GetObjects().Where(obj => obj.ParentId == parentData.Key.Id).Select(obj => obj.Key.Id))
                {
                    referenceObjects[objectId].ParentObject = CreateParentObject(parentClass, parentData, parentDescriptionParameter);
                }
            }
        }

        /// <summary>
        /// Builds a light parent description holding only name, guid, class and reference identity.
        /// A null default parameter passes null to the converter for the name.
        /// </summary>
        private ReferenceObjectDescription CreateParentObject(ClassObject parentClass, ReferenceDataObject parentData, Parameter defaultParameter) =>
            new ReferenceObjectDescription
            {
                ObjectDescription = new ObjectGuidNameDescription
                (
                    ObjectToStringConverter.Convert(defaultParameter?.Value, null),
                    parentData.Key.Guid
                ),
                ClassDescription = parentClass != null ? new ObjectClassGuidNameDescription(parentClass) : null,
                ReferenceGuid = _reference.Key.Guid,
                ReferenceName = _reference.Caption,
            };

        /// <summary>
        /// Tries up to three loads. For version -1 it tries that version, then version 0; when
        /// version 0 still finds nothing, it asks ReferenceVersionsGateway for the object's actual
        /// version and retries with it. A request for version -1 can therefore run all three tries.
        /// The not-found message reports the version originally requested, not the last one tried.
        /// </summary>
        private ReferenceDataObject GetObjectData(int objectId, int loadVersion = 0)
        {
            DataLoadSettings loadSettings = CreateLoadSettings(loadVersion);

            ReferenceGateway parentObjectRecordsGateway = new ReferenceGateway(_database, _session, _referenceId);
            ReferenceDataObject objectData = parentObjectRecordsGateway.GetRecord(objectId, loadSettings, false);

            // Если не удалось найти версию LogItemSetVersion.LastVersion, то пробуем загрузить фактическую версию
            if (loadSettings.LoadVersion == -1 && objectData is null)
            {
                loadSettings.LoadVersion = 0;
                objectData = parentObjectRecordsGateway.GetRecord(objectId, loadSettings, false);
            }

            // Если не удалось найти фактическую версию, то пробуем загрузить предыдущую или следующую
            if (loadSettings.LoadVersion == 0 && objectData is null)
            {
                ReferenceVersionsGateway gateway = new ReferenceVersionsGateway(_referenceId, _database, _session);
                loadSettings.LoadVersion = gateway.GetObjectActualVersion(objectId);
                objectData = parentObjectRecordsGateway.GetRecord(objectId, loadSettings, false);
            }

            if (objectData is null)
            {
                if (IgnoreNotExists)
                {
                    return new ReferenceDataObject();
                }
                else
                {
                    throw new InvalidOperationException($"{Strings.Texts.ObjectNotFound}(Id: {objectId}; Version: {loadVersion})");
                }
            }

            return objectData;
        }

        /// <summary>
        /// Batch loader with one fallback only: ids missing at version -1 are retried at version 0,
        /// and there is no actual-version lookup. Example: ids {5,7,9} at -1 find 5; 7 and 9 are
        /// retried at 0 and 7 is found. Then 9 gets a placeholder record under IgnoreNotExists, or
        /// the error lists "9".
        /// </summary>
        private ReferenceObjectsCollection GetObjectsData(ICollection<int> objectIds, int loadVersion = 0)
        {
            DataLoadSettings loadSettings = CreateLoadSettings(loadVersion);

            ReferenceGateway parentObjectRecordsGateway = new ReferenceGateway(_database, _session, _referenceId);
            ReferenceObjectsCollection objectsData = parentObjectRecordsGateway.GetRecords(objectIds.ToArray(), loadSettings, false);

            // Если не удалось найти версию LogItemSetVersion.LastVersion, то пробуем загрузить фактическую версию
            if (loadSettings.LoadVersion == -1 && objectIds.Count != objectsData.Count)
            {
                // Only ids still absent are reloaded, so records found at version -1 are not
                // replaced.
                int[] ObjectsIdsToLoad = objectIds.Where(id => !objectsData.Contains(id)).ToArray();
                if (ObjectsIdsToLoad.Length > 0)
                {
                    loadSettings.LoadVersion = 0;

                    foreach (ReferenceDataObject obj in parentObjectRecordsGateway.GetRecords(ObjectsIdsToLoad, loadSettings, false).GetObjects())
                    {
                        objectsData.Add(obj);
                    }
                }
            }

            if (objectIds.Count != objectsData.Count)
            {
                int[] ObjectsIdsToLoad = objectIds.Where(id => !objectsData.Contains(id)).ToArray();

                if (IgnoreNotExists)
                {
                    foreach (var id in ObjectsIdsToLoad)
                    {
                        objectsData.Add(new ReferenceDataObject(id, Guid.Empty));
                    }
                }
                else
                {
                    throw new InvalidOperationException($"{Strings.Texts.ObjectNotFound}(Id: {string.Join(";", ObjectsIdsToLoad)}; Version: {loadVersion})");
                }
            }

            return objectsData;
        }

        #endregion

        /// <summary>
        /// Builds load settings that include deleted records and pick which parameters to load.
        /// Example: _allParameterIDs [10,11,12] with default 10 and ParametersToLoad {12,99} give
        /// [12], then [12,10] once the default is appended. LoadOnlyDefaultParameter gives [10],
        /// and a null or empty filter gives all three.
        /// </summary>
        private DataLoadSettings CreateLoadSettings(int loadVersion)
        {
            DataLoadSettings loadSettings = new DataLoadSettings
            {
                Deleted = DeletedLoadSettings.Load,
                LoadMode = DataLoadSettings.LoadingMode.Select,
                LoadVersion = loadVersion,
                States = new List<ReferenceDataObject.States>
                {
                    ReferenceDataObject.States.Normal,
                    ReferenceDataObject.States.Normal,
                    ReferenceDataObject.States.Normal,
                    ReferenceDataObject.States.Deleted,
                    ReferenceDataObject.States.Normal,
                    ReferenceDataObject.States.Normal,
                },
            };

            IEnumerable<int> parameterToLoad;
            if (ParametersToLoad?.Count > 0)
            {
                parameterToLoad = _allParameterIDs.Where(ParametersToLoad.Contains);

                //Параметр по умолчанию всегда должен загружаться
                if (!parameterToLoad.Contains(_reference.DefaultParameterId))
                {
                    // Appends the default parameter id as found in the reference's parameter list.
                    parameterToLoad = parameterToLoad.Concat(_allParameterIDs.SingleOrDefault(p => p == _reference.DefaultParameterId));
                }
            }
            else
            {
                parameterToLoad = _allParameterIDs;
            }

            // Checked last so that it replaces any filter chosen above.
            if (LoadOnlyDefaultParameter)
            {
                parameterToLoad = _allParameterIDs.Where(p => p == _reference.DefaultParameterId);
            }

            // The LINQ chain is lazy and is evaluated here, so the current ParametersToLoad
            // contents are the ones used.
            loadSettings.LoadParameters.Parameters.AddRange(parameterToLoad);
            return loadSettings;
        }
    }
}
