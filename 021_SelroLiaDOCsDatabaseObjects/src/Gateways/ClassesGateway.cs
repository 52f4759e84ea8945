/*
 * Loads, saves and deletes reference class definitions kept in the Classes table and its link
 * tables ClassGroups, ClassChildren, ClassMasters and ClassGroupSettings. Reads build a select
 * over the columns the schema actually has and turn each row into a ClassObject. Groups, child
 * classes, master classes and event handler inheritance are then filled in with batched lookups,
 * and per-group results are kept in GroupClassesCache. SaveClassObject writes the class row and
 * hands the link-table deltas to SaveClassObjectChanges inside one DatabaseSession, committing at
 * the end and then clearing or updating the class caches. Many methods rely on recursive CTE
 * queries over BaseClassID, walking down from a base class to its descendants or up from a class
 * to its ancestors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Classes;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class ClassesGateway : Gateway
	{
		/// <summary>
		/// Shared column-existence cache. BuildReferenceClassesQuery and ReadClassObject use it so
		/// that columns missing from an older schema are never selected or read.
		/// </summary>
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		/// <summary>
		/// SQL text of the equality operator, used by every term this gateway builds.
		/// </summary>
		private static readonly string _equal = OperationType.Equal.GetOperation();

		/// <summary>
		/// Column names used inside the recursive queries built here. The CTE field lists and the
		/// join terms must use the same strings or the joins find nothing.
		/// </summary>
		private const string _baseClassIdString = "BaseClassID";
		private const string _classIdString = "ClassID";
		// The recursive queries' names (this class tree, tmp_Classes) are the queries' own, no tables of the schema.
		private const string _classTreeString = "ClassTree";
		private const string _groupIdString = "GroupID";
		/// <summary>
		/// Table aliases shared by BuildClassGroupSettingsQuery and the multi-group
		/// GetClassGroupSettings, which adds a join on them, so both must keep the same values.
		/// </summary>
		private const string _classesAlias = "c";
		private const string _classGroupSettingsAlias = "cgs";

		public ClassesGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
		{
		}

		public ClassesGateway(Gateway gateway) : base(gateway)
		{
		}

		/// <summary>
		/// Cache-first read for one group. A result with no classes is not cached, so an empty
		/// group goes to the database on every call. A groupId of zero or less makes
		/// GetReferenceClassesCore read classes of every group, and a non-empty result is then
		/// cached under that key.
		/// </summary>
		public ReferenceClassesInfo GetReferenceClasses(int groupId, bool readIcons = true, bool fillSigningParametersData = false)
		{
			if (!GroupClassesCache.Get(groupId, out ReferenceClassesInfo classesInfo))
			{
				classesInfo = GetReferenceClassesCore(groupId);

				if (classesInfo.Classes.Count > 0)
				{
					GroupClassesCache.Add(groupId, classesInfo);
				}
			}

			return GetClassesInfo(groupId, classesInfo, readIcons, fillSigningParametersData);
		}

		/// <summary>
		/// Serves each cached group from GroupClassesCache and loads all the other groups with a
		/// single query. A null or empty collection returns an empty dictionary without touching
		/// the database, and duplicate ids collapse in the HashSet.
		/// </summary>
		public Dictionary<int, ReferenceClassesInfo> GetReferenceClasses(IReadOnlyCollection<int> groupIds, bool readIcons = true, bool fillSigningParametersData = false)
		{
			var groupCount = groupIds?.Count ?? 0;
			var result = new Dictionary<int, ReferenceClassesInfo>(groupCount);

			if (groupCount == 0)
			{
				return result;
			}

			var loadGroups = new HashSet<int>(groupCount);

			foreach (int groupId in groupIds)
			{
				if (GroupClassesCache.Get(groupId, out ReferenceClassesInfo classesInfo))
				{
					result[groupId] = GetClassesInfo(groupId, classesInfo, readIcons, fillSigningParametersData);
				}
				else
				{
					loadGroups.Add(groupId);
				}
			}

			if (loadGroups.Count > 0)
			{
				// Only groups that returned at least one row come back from
				// GetReferenceClassesCore, so a requested group with no classes has no key in the
				// result.
				foreach (KeyValuePair<int, ReferenceClassesInfo> item in GetReferenceClassesCore(loadGroups))
				{
					if (item.Value.Classes.Count > 0)
					{
						GroupClassesCache.Add(item.Key, item.Value);
					}

					result[item.Key] = GetClassesInfo(item.Key, item.Value, readIcons, fillSigningParametersData);
				}
			}

			return result;
		}

		/// <summary>
		/// With icons wanted and no signing data, it returns the very instance held in the cache,
		/// so callers on that path must not mutate it. On the other path each class is cloned and
		/// GroupSettings copied to a new list. Nulling Icon and setting SigningParametersData
		/// therefore happen on what Clone returns rather than on the cached objects.
		/// </summary>
		private ReferenceClassesInfo GetClassesInfo(int groupId, ReferenceClassesInfo classesInfo, bool readIcons, bool fillSigningParametersData)
		{
			if (readIcons && !fillSigningParametersData)
			{
				return classesInfo;
			}

			var result = new ReferenceClassesInfo()
			{
				GroupSettings = classesInfo.GroupSettings?.ToList()
			};

			foreach (ClassObject item in classesInfo.Classes)
			{
				ClassObject classObject = item.Clone();

				if (!readIcons)
				{
					classObject.Icon = null;
				}

				if (fillSigningParametersData)
				{
					FillSigningParametersData(groupId, classObject);
				}

				result.Classes.Add(classObject);
			}

			return result;
		}

		/// <summary>
		/// Loads one group, or every group when groupId is zero or less. The nomenclature check
		/// runs once per call, so every row becomes the same ClassObject type. Class ids are
		/// collected while reading so that PostReadReferenceClasses can fetch link data for exactly
		/// the loaded classes.
		/// </summary>
		private ReferenceClassesInfo GetReferenceClassesCore(int groupId)
		{
			ReferenceClassesInfo classesInfo = new ReferenceClassesInfo();

			bool isNomenclature = IsSpecialReference(groupId, SystemParameterGroups.Nomenclature);

			(SelectQueryBuilder query, bool changeCommandVisibleAdded) = BuildReferenceClassesQuery((groupId > 0) ? new[] { groupId } : Array.Empty<int>());
			// ReadClassObject finds each column's ordinal by looking the Fields.Classes value up
			// in this map.
			Dictionary<Fields.Classes, int> fieldsMap = AdvancedEnumsExtensions.EnumHelper<Fields.Classes>.MapAllValues();
			var loadedClassIds = new List<int>(8);

			using (Database.CreateSession())
			using (System.Data.Common.DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					ClassObject classObject = ReadClassObject(reader, fieldsMap, isNomenclature, changeCommandVisibleAdded);

					classesInfo.Classes.Add(classObject);
					loadedClassIds.Add(classObject.Key.Id);
				}
			}

			PostReadReferenceClasses(classesInfo.Classes, loadedClassIds);

			return classesInfo;
		}

		/// <summary>
		/// Loads several groups in one query and splits the rows by their GroupID column. The
		/// nomenclature check is repeated per row, so only rows of the nomenclature group become
		/// NomenclatureClassObject. The flat classes list covers all groups so that link data is
		/// read in one pass. An empty collection would put no group filter on the query.
		/// </summary>
		private Dictionary<int, ReferenceClassesInfo> GetReferenceClassesCore(IReadOnlyCollection<int> groupIds)
		{
			var groupClasses = new Dictionary<int, ReferenceClassesInfo>(groupIds.Count);

			bool isNomenclature = groupIds.Any(groupId => IsSpecialReference(groupId, SystemParameterGroups.Nomenclature));
			(SelectQueryBuilder query, bool changeCommandVisibleAdded) = BuildReferenceClassesQuery(groupIds);
			Dictionary<Fields.Classes, int> fieldsMap = AdvancedEnumsExtensions.EnumHelper<Fields.Classes>.MapAllValues();

			// Initial capacity only; it guesses eight classes per group.
			var loadedClassIds = new List<int>(groupIds.Count * 8);
			var classes = new List<ClassObject>(loadedClassIds.Capacity);

			using (Database.CreateSession())
			using (System.Data.Common.DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int groupId = reader.GetInt32(fieldsMap[Fields.Classes.GroupID]);
					bool isNomenclatureGroup = IsSpecialReference(groupId, SystemParameterGroups.Nomenclature);
					ClassObject classObject = ReadClassObject(reader, fieldsMap, isNomenclatureGroup, changeCommandVisibleAdded);

					if (!groupClasses.TryGetValue(groupId, out ReferenceClassesInfo classesInfo))
					{
						groupClasses.Add(groupId, classesInfo = new ReferenceClassesInfo());
					}

					classesInfo.Classes.Add(classObject);

					loadedClassIds.Add(classObject.Key.Id);
					classes.Add(classObject);
				}
			}

			PostReadReferenceClasses(classes, loadedClassIds);

			return groupClasses;
		}

		/// <summary>
		/// Selects from Classes under alias c. It adds only those Fields.Classes columns that the
		/// column cache reports as readable, and the loop stops before the last enum value. The
		/// returned flag tells ReadClassObject whether ChangeCommandVisible is in the result. An
		/// empty groupIds collection adds no GroupID filter, so every class is read.
		/// </summary>
		private (SelectQueryBuilder query, bool changeCommandVisibleAdded) BuildReferenceClassesQuery(IReadOnlyCollection<int> groupIds)
		{
			bool changeCommandVisibleAdded = false;

			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.Classes, _classesAlias, Database);

			Fields.Classes[] fields = AdvancedEnumsExtensions.EnumHelper<Fields.Classes>.AllValues;

			for (int i = 0; i < fields.Length - 1; i++)
			{
				Fields.Classes field = fields[i];

				if (_columnsCache.CanReadFromField(query.Database, query.TableName, field))
				{
					query.AddField(_classesAlias, field.EnumToString());

					if (field == Fields.Classes.ChangeCommandVisible)
					{
						changeCommandVisibleAdded = true;
					}
				}
			}

			if (groupIds.Count > 0)
			{
				query.Where.AddOneOfTerm(_classesAlias, Fields.Classes.GroupID, groupIds);
			}

			return (query, changeCommandVisibleAdded);
		}

		/// <summary>
		/// Fills link data on already-read classes. An empty collection returns before any query
		/// runs. Groups, child classes and master classes are always read. Event handler
		/// inheritance is read only when the EventHandlersInheritance table exists in this
		/// database.
		/// </summary>
		private void PostReadReferenceClasses(IReadOnlyCollection<ClassObject> classes, List<int> loadedClassIds)
		{
			if (classes.Count == 0)
			{
				return;
			}

			ReadClassGroups(classes, loadedClassIds);
			ReadClassChildren(classes, loadedClassIds);
			ReadClassMasters(classes, loadedClassIds);

			if (TableExistCache.Instance.CheckTableExists(Database, SystemTables.EventHandlersInheritance))
			{
				ReadEventHandlersInheritance(classes);
			}
		}

		/// <summary>
		/// Maps the current row to a class. Integer flags count as true when above zero, for
		/// example Sealed 2 gives true and 0 gives false. A database null Icon leaves Icon at its
		/// default. isNomenclature picks NomenclatureClassObject over the base type.
		/// </summary>
		private ClassObject ReadClassObject(System.Data.Common.DbDataReader reader, Dictionary<Fields.Classes, int> fieldsMap, bool isNomenclature, bool changeCommandVisibleAdded)
		{
			ClassObject classObject = isNomenclature ? new NomenclatureClassObject() : new ClassObject();

			classObject.Key.Id = reader.GetInt32(fieldsMap[Fields.Classes.PK]);
			classObject.Key.Guid = reader.GetGuid(fieldsMap[Fields.Classes.Guid]);
			classObject.Name = reader.GetString(fieldsMap[Fields.Classes.Name]);
			classObject.Description = reader.GetString(fieldsMap[Fields.Classes.Comment]);
			classObject.BaseClassId = reader.GetInt32(fieldsMap[Fields.Classes.BaseClassID]);
			classObject.CanCreateInRoot = reader.GetInt32(fieldsMap[Fields.Classes.Root]) > 0;

			if (!reader.IsDBNull(fieldsMap[Fields.Classes.Icon]))
			{
				classObject.Icon = (byte[])reader.GetValue(fieldsMap[Fields.Classes.Icon]);
			}

			classObject.UseBaseClassIcon = reader.GetInt32(fieldsMap[Fields.Classes.UseBaseClassIcon]) > 0;
			classObject.Sealed = reader.GetInt32(fieldsMap[Fields.Classes.Sealed]) > 0;
			classObject.Abstract = reader.GetInt32(fieldsMap[Fields.Classes.Abstract]) > 0;
			classObject.GroupId = reader.GetInt32(fieldsMap[Fields.Classes.GroupID]);
			classObject.SystemType = (SystemObjectType)reader.GetInt32(fieldsMap[Fields.Classes.SystemType]);
			classObject.PropertiesDisplayType = (PropertiesDisplayType)reader.GetInt32(fieldsMap[Fields.Classes.PropertiesDisplayType]);
			classObject.CreateFromPrototype = reader.GetInt32(fieldsMap[Fields.Classes.CreateFromPrototype]) > 0;
			classObject.SupportsSaveAndCreate = reader.GetInt32(fieldsMap[Fields.Classes.SupportsSaveAndCreate]) > 0;

			// ChangeCommandVisible is read only when it was selected and the column exists. It is
			// tri-state: a negative value gives null, 0 gives false and a positive value gives
			// true. SaveClassObject writes -1 for null, so null round-trips.
			if (changeCommandVisibleAdded && _columnsCache.CheckColumnExists(Database, SystemTables.Classes, Fields.Classes.ChangeCommandVisible))
			{
				int value = reader.GetInt32(fieldsMap[Fields.Classes.ChangeCommandVisible]);

				if (value < 0)
				{
					classObject.ShowChangeCommandInObjectProperties = null;
				}
				else if (value == 0)
				{
					classObject.ShowChangeCommandInObjectProperties = false;
				}
				else
				{
					classObject.ShowChangeCommandInObjectProperties = true;
				}
			}

			classObject.UniqueIndexId = reader.GetInt32(fieldsMap[Fields.Classes.UniqueIndexID]);
			classObject.SchemeId = reader.GetInt32(fieldsMap[Fields.Classes.SchemeID]);
			classObject.DefaultStageId = reader.GetInt32(fieldsMap[Fields.Classes.DefaultStageID]);
			classObject.Attributes = reader.GetString(fieldsMap[Fields.Classes.Attributes]);
			classObject.CanChange = (ChangeClassType)reader.GetInt32(fieldsMap[Fields.Classes.CanChange]);
			classObject.InheritMasterObjectClasses = reader.GetInt32(fieldsMap[Fields.Classes.InheritMasterClasses]) > 0;
			classObject.Hidden = reader.GetInt32(fieldsMap[Fields.Classes.Hidden]) > 0;
			classObject.ObjectFormat = reader.GetString(fieldsMap[Fields.Classes.ObjectFormat]);
			classObject.SupportMultiAttachment = reader.GetInt32(fieldsMap[Fields.Classes.SupportMultiAttachment]) > 0;

			return classObject;
		}

		/// <summary>
		/// Сохраняет класс.
		/// </summary>
		/// <param name="classObject">Класс.</param>
		/// <param name="changes">Изменения класса.</param>
		/// <returns>Идентификатор сохраненного класса.</returns>
		public GuidKey SaveClassObject(ClassObject classObject, ClassObjectChanges changes, ImportContext importContext, bool replaceGuid = false)
		{
			// Passes needCreateClassByGuid as false, so an empty key always leads to an insert
			// under a freshly generated Guid.
			return SaveClassObject(classObject, changes, false, importContext, replaceGuid);
		}

		/// <summary>
		/// Inserts or updates one class row and then applies its link changes, all under one
		/// DatabaseSession. Commit is called only after the row, the link changes and the structure
		/// log entry are all written. After the commit, the group and hierarchy caches are cleared
		/// and the saved object is added to ClassesCache.
		/// </summary>
		public GuidKey SaveClassObject(ClassObject classObject, ClassObjectChanges changes, bool needCreateClassByGuid, ImportContext importContext, bool replaceGuid = false)
		{
			if (classObject is null)
			{
				throw new ArgumentNullException(nameof(classObject));
			}

			using (DatabaseSession session = new DatabaseSession(Database, nameof(SaveClassObject)))
			{
				ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);
				// A class whose parameter group does not exist is skipped silently in by-settings
				// import mode, which returns an empty GuidKey. In every other case it throws
				// InvalidOperationException before anything is written.
				ParameterGroup group = parameterGroupsGateway.GetParameterGroup(classObject.GroupId, true);

				if (group is null)
				{
					if (importContext?.IsBySettingsMode == true)
					{
						return new GuidKey();
					}

					throw new InvalidOperationException();
				}

				// The structure-change access check runs before any write.
				parameterGroupsGateway.CheckSaveParameterGroupAccess(group, AccessCommandId.ReferenceChangeStructure);

				// needCreateClassByGuid forces an insert that keeps the caller's Guid, and an
				// empty key means a new class under a new Guid. Otherwise the key is looked up in
				// the database: the found PK replaces Key.Id, and a result below 1 switches to
				// insert. For example, a key whose Guid has no row gets Id 0 and is inserted with
				// a generated PK.
				bool insert = needCreateClassByGuid || classObject.Key.IsEmpty;

				if (insert)
				{
					if (!needCreateClassByGuid)
					{
						classObject.Key.Guid = Guid.NewGuid();
					}
				}
				else
				{
					SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.Classes, Database);
					query.AddField(Fields.Classes.PK);
					query.AddKeyTerm(classObject.Key, Fields.Classes.PK, Fields.Classes.Guid);

					insert = (classObject.Key.Id = query.ExecuteInt()) < 1;
				}

				// GuidKey is compared with null elsewhere in this class, so it is a reference
				// type. classKey is therefore the same object as classObject.Key, and an Id
				// assigned after the insert shows up in the returned key.
				GuidKey classKey = classObject.Key;

				ClassObject previousClassObject = null;

				// The previous state is taken only for updates with structure logging on. A null
				// previous object later makes the log record a create event.
				if (StructureLogContext.EnableStructureLog)
				{
					if (!insert)
					{
						previousClassObject = ClassesCache.GetOrAdd(classObject.Key.Guid);
					}
				}

				FieldValuesQueryBuilder changingDataQuery;

				if (insert)
				{
					changingDataQuery = InsertQueryBuilder.Create(SystemTables.Classes, Database);

					// A PK is produced only when Key.Id is not positive. With sequences, the id is
					// generated up front and written explicitly. Without them, the database
					// generates it and the id is read back by Guid after execution.
					if (classObject.Key.Id <= 0)
					{
						if (Database.Features.IsSupported_Sequences)
						{
							classObject.Key.Id = PrimaryKeysGenerator.GeneratePrimaryKey(Database, SystemTables.Classes.EnumToString());

							changingDataQuery.SetFieldValue(Fields.Classes.PK, classObject.Key.Id);
						}
						else
						{
							((InsertQueryBuilder)changingDataQuery).AddGenerateKey(Fields.Classes.PK);
						}
					}

					changingDataQuery.SetFieldValue(Fields.Classes.Guid, changingDataQuery.Escape(classObject.Key.Guid));
					// GroupID is written only on insert, so an update never moves a class to
					// another group.
					changingDataQuery.SetFieldValue(Fields.Classes.GroupID, classObject.GroupId);
				}
				else
				{
					changingDataQuery = UpdateQueryBuilder.Create(SystemTables.Classes, Database);
					changingDataQuery.AddKeyTerm(classObject.Key, Fields.Classes.PK.EnumToString(), Fields.Classes.Guid.EnumToString());

					// On update the Guid is rewritten only when replaceGuid is set; otherwise the
					// key term alone identifies the row.
					if (replaceGuid)
					{
						changingDataQuery.SetFieldValue(Fields.Classes.Guid, changingDataQuery.Escape(classObject.Key.Guid));
					}
				}

				changingDataQuery.SetFieldValue(Fields.Classes.BaseClassID, classObject.BaseClassId);
				// A null Name or Description is stored as an empty string, and Name is escaped
				// with a length argument of 255.
				changingDataQuery.SetFieldValue(Fields.Classes.Name, changingDataQuery.Escape(classObject.Name ?? string.Empty, 255));
				changingDataQuery.SetFieldValue(Fields.Classes.Comment, changingDataQuery.Escape(classObject.Description ?? string.Empty));
				changingDataQuery.SetFieldValue(Fields.Classes.Root, classObject.CanCreateInRoot ? 1 : 0);

				changingDataQuery.SetFieldValue(Fields.Classes.UseBaseClassIcon, classObject.UseBaseClassIcon ? 1 : 0);
				changingDataQuery.SetFieldValue(Fields.Classes.Sealed, classObject.Sealed ? 1 : 0);
				changingDataQuery.SetFieldValue(Fields.Classes.Abstract, classObject.Abstract ? 1 : 0);

				changingDataQuery.SetFieldValue(Fields.Classes.SystemType, (int)classObject.SystemType);
				changingDataQuery.SetFieldValue(Fields.Classes.PropertiesDisplayType, (int)classObject.PropertiesDisplayType);
				changingDataQuery.SetFieldValue(Fields.Classes.CreateFromPrototype, classObject.CreateFromPrototype ? 1 : 0);
				changingDataQuery.SetFieldValue(Fields.Classes.SupportsSaveAndCreate, classObject.SupportsSaveAndCreate ? 1 : 0);

				// Encodes the tri-state flag as -1 for null, 1 for true and 0 for false, the
				// inverse of ReadClassObject.
				if (!classObject.ShowChangeCommandInObjectProperties.HasValue)
				{
					changingDataQuery.SetFieldValue(Fields.Classes.ChangeCommandVisible, -1);
				}
				else
				{
					changingDataQuery.SetFieldValue(Fields.Classes.ChangeCommandVisible, classObject.ShowChangeCommandInObjectProperties.Value ? 1 : 0);
				}

				changingDataQuery.SetFieldValue(Fields.Classes.UniqueIndexID, classObject.UniqueIndexId);
				changingDataQuery.SetFieldValue(Fields.Classes.SchemeID, classObject.SchemeId);
				changingDataQuery.SetFieldValue(Fields.Classes.DefaultStageID, classObject.DefaultStageId);
				changingDataQuery.SetFieldValue(Fields.Classes.CanChange, (int)classObject.CanChange);
				changingDataQuery.SetFieldValue(Fields.Classes.InheritMasterClasses, classObject.InheritMasterObjectClasses ? 1 : 0);

				// ObjectFormat, Attributes and Icon are set only when present, so on update a null
				// value keeps what is stored. An empty Icon array is written as null, which clears
				// a stored icon, while a null Icon leaves it untouched.
				if (!string.IsNullOrEmpty(classObject.ObjectFormat))
				{
					changingDataQuery.SetFieldValue(Fields.Classes.ObjectFormat, changingDataQuery.Escape(classObject.ObjectFormat));
				}

				changingDataQuery.SetFieldValue(Fields.Classes.SupportMultiAttachment, classObject.SupportMultiAttachment ? 1 : 0);

				if (classObject.Attributes != null)
				{
					changingDataQuery.SetFieldValue(Fields.Classes.Attributes, changingDataQuery.Escape(classObject.Attributes));
				}

				if (classObject.Icon is not null)
				{
					changingDataQuery.SetFieldValue(Fields.Classes.Icon, changingDataQuery.Escape((classObject.Icon.Length == 0) ? null : classObject.Icon));
				}

				// The single | binds tighter than ||, so this reads as (importContext is null |
				// insert) || !IsSetupMode. Hidden is therefore written always, except when
				// updating an existing class during a setup-mode import, where the stored Hidden
				// flag is kept.
				if (importContext is null | insert || !importContext.IsSetupMode)
				{
					changingDataQuery.SetFieldValue(Fields.Classes.Hidden, classObject.Hidden ? 1 : 0);
				}

				changingDataQuery.ExecuteNonQuery();

				// A database-generated PK is unknown until the insert runs, so it is fetched by
				// the class Guid.
				if (insert)
				{
					if (classObject.Key.Id <= 0)
					{
						classObject.Key.Id = GetRecordId(SystemTables.Classes, Fields.Classes.PK, Fields.Classes.Guid, classObject.Key.Guid);
					}
				}

				// Link changes need the class Id, so they run after the row exists. A null changes
				// argument makes this call throw ArgumentNullException before the commit.
				SaveClassObjectChanges(classObject, changes);

				importContext?.RegisterNewImportedObject(classKey, ImportedObjectType.Class);

				WriteStructureLogEventSaveReferenceClass(this, group, previousClassObject, classObject);

				session.Commit();

				// Caches are reset only after the commit. GroupClassesCache is cleared completely
				// rather than per group, so every group reloads on its next read.
				ClassGroupsHierarchyCache.ClearClassesCache();
				GroupClassesCache.Clear();
				ClassesCache.Add(classObject);

				return classKey;
			}
		}

		/// <summary>
		/// Does nothing while structure logging is off. A null previousClassObject writes a create
		/// event; otherwise an update event with both states is written.
		/// </summary>
		protected static void WriteStructureLogEventSaveReferenceClass(Gateway gateway, ParameterGroup parameterGroup, ClassObject previousClassObject, ClassObject classObject)
		{
			if (!StructureLogContext.EnableStructureLog)
			{
				return;
			}

			StructureLogWriteGateway structureLogWriteGateway = new StructureLogWriteGateway(gateway);

			if (previousClassObject is null)
			{
				structureLogWriteGateway.WriteEventCreateReferenceClass(parameterGroup, classObject);
			}
			else
			{
				structureLogWriteGateway.WriteEventUpdateReferenceClass(parameterGroup, previousClassObject, classObject);
			}
		}

		/// <summary>
		/// Applies link-table deltas for one class under its own DatabaseSession. Every deletion
		/// runs before any addition, so a Guid present in both a deleted and an added list ends up
		/// linked. Only ClassGroupsHierarchyCache is cleared here; GroupClassesCache is cleared by
		/// SaveClassObject after it calls this method.
		/// </summary>
		public void SaveClassObjectChanges(ClassObject classObject, ClassObjectChanges changes)
		{
			if (classObject is null)
			{
				throw new ArgumentNullException(nameof(classObject));
			}

			if (changes is null)
			{
				throw new ArgumentNullException(nameof(changes));
			}

			GuidKey classKey = classObject.Key;

			using (DatabaseSession session = new DatabaseSession(Database, nameof(SaveClassObjectChanges)))
			{
				// DeleteGuids matches only ClassID and GroupGuid, so it removes both normal and
				// swapped-to-self rows for those group Guids.
				DeleteGuids(SystemTables.ClassGroups, classKey.Id, Fields.ClassGroups.ClassID, Fields.ClassGroups.GroupGuid, changes.DeletedParameterGroups);

				// This delete is limited to rows with IsSwappedToSelf = 1.
				if (changes.DeletedSwappedToSelfParameterGroups.Count > 0)
				{
					DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroups, Database);
					deleteQuery.WithTerm(Fields.ClassGroups.ClassID, _equal, classKey.Id)
							   .WithTerm(Fields.ClassGroups.IsSwappedToSelf, _equal, 1)
							   .WithOneOfTerm(Fields.ClassGroups.GroupGuid, changes.DeletedSwappedToSelfParameterGroups)
							   .ExecuteNonQuery();
				}

				// Removing a group also drops ClassGroupSettings rows of that group for the class
				// and all its descendants in the same group. GetClassTree includes the class
				// itself, and settings are keyed by integer group id, so the Guids are first
				// resolved through ParameterGroupsGateway.
				if (!changes.DeletedParameterGroups.IsNullOrEmpty())
				{
					ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);
					List<ParameterGroup> groups =
						parameterGroupsGateway.GetParameterGroups(changes.DeletedParameterGroups, false, false, true, true);
					List<int> classTree = GetClassTree(classKey, classObject.GroupId);

					if (groups.Count > 0 && classTree.Count > 0)
					{
						DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroupSettings, Database);
						deleteQuery.Where.AddOneOfTerm(Fields.ClassGroupSettings.ClassID, classTree);
						deleteQuery.Where.AddOneOfTerm(Fields.ClassGroupSettings.GroupID, groups.Select(g => g.Key.Id));
						deleteQuery.ExecuteNonQuery();
					}
				}

				DeleteGuids(SystemTables.ClassChildren, classKey.Id, Fields.ClassChildren.ClassID, Fields.ClassChildren.ChildClassGuid, changes.DeletedChildObjectClasses);

				if (changes.DeletedParentObjectClasses.Count > 0)
				{
					DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassChildren, Database);
					deleteQuery.Where.AddTerm(Fields.ClassChildren.ChildClassGuid, _equal, deleteQuery.Escape(classKey.Guid));
					deleteQuery.Where.AddOneOfTerm(Fields.ClassChildren.ClassID, changes.DeletedParentObjectClasses);
					deleteQuery.ExecuteNonQuery();
				}

				DeleteGuids(SystemTables.ClassMasters, classKey.Id, Fields.ClassMasters.ClassID, Fields.ClassMasters.MasterClassGuid, changes.DeletedMasterObjectClasses);

				// tree becomes the descendants only. existingGroups comes from the recursive group
				// query, so it also holds groups attached to ancestors, and a group already
				// inherited is not inserted again. After each insert, descendant rows for that
				// Guid are removed in chunks of MaxRowsPerDelete because the descendants now
				// inherit it. Those deletes do not filter IsSwappedToSelf.
				if (changes.AddedParameterGroups.Count > 0)
				{
					List<int> tree = GetClassTree(classKey, classObject.GroupId);
					tree.Remove(classKey.Id);

					ICollection<Guid> existingGroups = GetClassGroups(classKey.Id);

					foreach (Guid groupGuid in changes.AddedParameterGroups)
					{
						if (!existingGroups.Contains(groupGuid))
						{
							InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.ClassGroups, Database);
							insertQuery.SetFieldValue(Fields.ClassGroups.ClassID, classKey.Id);
							insertQuery.SetFieldValue(Fields.ClassGroups.GroupGuid, insertQuery.Escape(groupGuid));
							insertQuery.SetFieldValue(Fields.ClassGroups.IsSwappedToSelf, insertQuery.Escape(0));
							insertQuery.ExecuteNonQuery();

							foreach (IReadOnlyList<int> segment in tree.SplitBySegments(Database.Features.MaxRowsPerDelete))
							{
								DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroups, Database);
								deleteQuery.Where.AddTerm(Fields.ClassGroups.GroupGuid, _equal, deleteQuery.Escape(groupGuid));
								deleteQuery.Where.AddOneOfTerm(Fields.ClassGroups.ClassID, segment);
								deleteQuery.ExecuteNonQuery();
							}
						}
					}
				}

				// Same steps for swapped-to-self groups. The existence check is limited to
				// IsSwappedToSelf = 1 across the class and its ancestors, and new rows carry flag
				// 1.
				if (changes.AddedSwappedToSelfParameterGroups.Count > 0)
				{
					List<int> tree = GetClassTree(classKey, classObject.GroupId);
					tree.Remove(classKey.Id);

					SelectQueryBuilder groupsQuery = GetClassGroupsQuery(new List<int> { classKey.Id });
					groupsQuery.Where.AddTerm(Fields.ClassGroups.IsSwappedToSelf, _equal, groupsQuery.Escape(1));
					var existingGroups = groupsQuery.ExecuteHashSet<Guid>();

					foreach (Guid groupGuid in changes.AddedSwappedToSelfParameterGroups)
					{
						if (!existingGroups.Contains(groupGuid))
						{
							InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.ClassGroups, Database);
							insertQuery.SetFieldValue(Fields.ClassGroups.ClassID, classKey.Id);
							insertQuery.SetFieldValue(Fields.ClassGroups.GroupGuid, insertQuery.Escape(groupGuid));
							insertQuery.SetFieldValue(Fields.ClassGroups.IsSwappedToSelf, insertQuery.Escape(1));
							insertQuery.ExecuteNonQuery();

							foreach (IReadOnlyList<int> segment in tree.SplitBySegments(Database.Features.MaxRowsPerDelete))
							{
								DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroups, Database);
								deleteQuery.Where.AddTerm(Fields.ClassGroups.GroupGuid, _equal, deleteQuery.Escape(groupGuid));
								deleteQuery.Where.AddOneOfTerm(Fields.ClassGroups.ClassID, segment);
								deleteQuery.ExecuteNonQuery();
							}
						}
					}
				}

				AddGuids(SystemTables.ClassChildren, classKey.Id, Fields.ClassChildren.ClassID, Fields.ClassChildren.ChildClassGuid, changes.AddedChildObjectClasses);

				// Adds the reverse link, a ClassChildren row of the parent id and this class's
				// Guid. CheckNotExistsSelect makes the insert a no-op when that pair already
				// exists, so repeated saves do not duplicate it.
				foreach (int parentClassId in changes.AddedParentObjectClasses)
				{
					SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(SystemTables.ClassChildren, Database);

					selectQuery.AddField(Fields.ClassChildren.ClassID);
					selectQuery.Where.AddTerm(Fields.ClassChildren.ClassID, _equal, parentClassId);
					selectQuery.Where.AddTerm(Fields.ClassChildren.ChildClassGuid, _equal, selectQuery.Escape(classKey.Guid));

					InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.ClassChildren, Database);

					insertQuery.CheckNotExistsSelect = selectQuery;
					insertQuery.SetFieldValue(Fields.ClassChildren.ClassID, parentClassId);
					insertQuery.SetFieldValue(Fields.ClassChildren.ChildClassGuid, insertQuery.Escape(classKey.Guid));
					insertQuery.ExecuteNonQuery();
				}

				AddGuids(SystemTables.ClassMasters, classKey.Id, Fields.ClassMasters.ClassID, Fields.ClassMasters.MasterClassGuid, changes.AddedMasterObjectClasses);

				session.Commit();

				ClassGroupsHierarchyCache.ClearClassesCache();
			}
		}

		/// <summary>
		/// Deletes a class together with every descendant in the same group. A null key throws. An
		/// empty key, an unknown group or an empty tree returns false before the access check. All
		/// deletes are queued in one Batch and committed together, and caches are reset only after
		/// the commit.
		/// </summary>
		public bool DeleteClassObject(GuidKey key)
		{
			if (key is null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			if (key.IsEmpty)
			{
				return false;
			}

			using (DatabaseSession session = new DatabaseSession(Database, nameof(DeleteClassObject)))
			{
				int groupId = ClassesCache.GetGroupId(key);

				if (groupId <= 0)
				{
					return false;
				}

				List<int> classTree = GetClassTree(key, groupId);

				if (classTree.Count == 0)
				{
					return false;
				}

				ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);

				ParameterGroup parameterGroup = parameterGroupsGateway.GetParameterGroup(groupId, true);
				parameterGroupsGateway.CheckSaveParameterGroupAccess(parameterGroup, AccessCommandId.ReferenceChangeStructure);

				Batch batch = new Batch(Database);

				// Queue order matters: the ClassChildren and ClassMasters deletes use a sub-select
				// over the tree's Classes Guids, so they are queued before the Classes rows
				// themselves are deleted.
				DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroups, Database);
				deleteQuery.Where.AddOneOfTerm(Fields.ClassGroups.ClassID, classTree);
				batch.AddQuery(deleteQuery);

				deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroupSettings, Database);
				deleteQuery.Where.AddOneOfTerm(Fields.ClassGroupSettings.ClassID, classTree);
				batch.AddQuery(deleteQuery);

				SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(SystemTables.Classes, Database);
				selectQuery.AddField(Fields.Classes.Guid);
				selectQuery.Where.AddOneOfTerm(Fields.Classes.PK, classTree);

				deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassChildren, Database);
				deleteQuery.Where.AddOneOfTerm(Fields.ClassChildren.ClassID, classTree);
				// Or joins the two terms. This removes rows where a tree class is the parent as
				// well as rows where it is the child. The ClassMasters delete below works the same
				// way.
				deleteQuery.Where.LogicalOperator = SelroLia.DOCs.Database.Terms.LogicalOperatorType.Or;
				deleteQuery.Where.AddOneOfTerm(Fields.ClassChildren.ChildClassGuid, selectQuery);
				batch.AddQuery(deleteQuery);

				deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassMasters, Database);
				deleteQuery.Where.AddOneOfTerm(Fields.ClassMasters.ClassID, classTree);
				deleteQuery.Where.LogicalOperator = SelroLia.DOCs.Database.Terms.LogicalOperatorType.Or;
				deleteQuery.Where.AddOneOfTerm(Fields.ClassMasters.MasterClassGuid, selectQuery);
				batch.AddQuery(deleteQuery);

				deleteQuery = DeleteQueryBuilder.Create(SystemTables.Dialogs, Database);
				deleteQuery.Where.AddOneOfTerm(Fields.Dialogs.ClassID, classTree);
				batch.AddQuery(deleteQuery);

				deleteQuery = DeleteQueryBuilder.Create(SystemTables.DialogPages, Database);
				deleteQuery.Where.AddOneOfTerm(Fields.DialogPages.ClassID, classTree);
				batch.AddQuery(deleteQuery);

				deleteQuery = DeleteQueryBuilder.Create(SystemTables.EventHandlers, Database);
				deleteQuery.Where.AddOneOfTerm(Fields.EventHandlers.ClassID, classTree);
				batch.AddQuery(deleteQuery);

				deleteQuery = DeleteQueryBuilder.Create(SystemTables.Classes, Database);
				deleteQuery.Where.AddOneOfTerm(Fields.Classes.PK, classTree);
				batch.AddQuery(deleteQuery);

				// Signing parameter rows for the group and the tree's classes are deleted in the
				// same batch.
				deleteQuery = parameterGroupsGateway.BuildDeleteSigningParametersQuery(new[] { groupId }, classTree);
				batch.AddQuery(deleteQuery);

				batch.Execute();

				if (StructureLogContext.EnableStructureLog)
				{
					// The class is taken from ClassesCache for the log event before
					// ClassesCache.Remove runs after the commit.
					ClassObject classObject = ClassesCache.GetOrAdd(key.Guid);

					StructureLogWriteGateway structureLogWriteGateway = new StructureLogWriteGateway(this);
					structureLogWriteGateway.WriteEventDeleteReferenceClass(parameterGroup, classObject);
				}

				session.Commit();

				ClassGroupsHierarchyCache.ClearClassesCache();
				GroupClassesCache.Clear();
				ClassesCache.Remove(key.Id);

				return true;
			}
		}

		/// <summary>
		/// Removes one ClassChildren link. The parent Guid is first resolved to its id, and an
		/// unknown parent does nothing.
		/// </summary>
		public void DeleteChildClassObject(Guid objectClassGuid, Guid childClassObjectGuid)
		{
			List<GuidKey> classesKeys = GetClassesKeys(new List<Guid>(1) { objectClassGuid });

			if (classesKeys.Count == 0)
			{
				return;
			}

			DeleteQueryBuilder query = DeleteQueryBuilder.Create(SystemTables.ClassChildren, Database);

			query
				.WhereLogicalOperator(SelroLia.DOCs.Database.Terms.LogicalOperatorType.And)
				.WithTerm(Fields.ClassChildren.ClassID, _equal, classesKeys[0].Id)
				.WithTerm(Fields.ClassChildren.ChildClassGuid, _equal, query.Escape(childClassObjectGuid))
				.ExecuteNonQuery();
		}

		/// <summary>
		/// True when the group's record table holds at least one record whose ParameterGroupId is
		/// the class or one of its descendants. The result is false for an unknown group, a group
		/// without class support, or a missing table.
		/// </summary>
		public bool CheckObjectExistence(GuidKey key)
		{
			using (Database.CreateSession())
			{
				int groupId = ClassesCache.GetGroupId(key);

				if (groupId <= 0)
				{
					return false;
				}

				List<int> classTree = GetClassTree(key, groupId);

				if (classTree.Count == 0)
				{
					return false;
				}

				ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);
				ParameterGroup parameterGroup = parameterGroupsGateway.GetParameterGroup(groupId, true);

				if (parameterGroup is not null && parameterGroup.SupportsClasses && TableExistCache.Instance.CheckTableExists(Database, parameterGroup.TableName))
				{
					SelectQueryBuilder query = SelectQueryBuilder.Create(parameterGroup, Database);
					query.AddField(SysFunc.Count(Field(SystemFields.Key)));
					query.Where.AddOneOfTerm(SystemFields.ParameterGroupId, classTree);

					return (int)query.ExecuteInt() > 0;
				}
			}

			return false;
		}

		/// <summary>
		/// Moves every record of oldBaseClass and its descendants to newClass. The group comes from
		/// newClass, so an old class in another group gives an empty tree and false. True is
		/// returned even when the group lacks class support or its table is missing and no update
		/// runs.
		/// </summary>
		public bool ChangeObjectsClass(Guid oldBaseClass, Guid newClass)
		{
			using (Database.CreateSession())
			{
				int groupId = ClassesCache.GetGroupId(newClass);

				if (groupId <= 0)
				{
					return false;
				}

				List<int> classTree = GetClassTree(new GuidKey(oldBaseClass), groupId);

				if (classTree.Count == 0)
				{
					return false;
				}

				int idBaseClass = GetRecordId(SystemTables.Classes, Fields.Classes.PK, Fields.Classes.Guid, newClass);

				ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);
				ParameterGroup parameterGroup = parameterGroupsGateway.GetParameterGroup(groupId, true);

				if (parameterGroup is not null && parameterGroup.SupportsClasses && TableExistCache.Instance.CheckTableExists(Database, parameterGroup.TableName))
				{
					UpdateQueryBuilder query = UpdateQueryBuilder.Create(parameterGroup, Database);

					query.SetFieldValue(SystemFields.ParameterGroupId, idBaseClass);
					query.Where.AddOneOfTerm(SystemFields.ParameterGroupId, classTree);

					query.ExecuteNonQuery();
				}

				return true;
			}
		}

		/// <summary>
		/// Collects the integer keys of records in the class tree whose Folder column equals 1 and
		/// deletes them through ReferenceGateway. The result is true once the tree is non-empty,
		/// even when no record matched.
		/// </summary>
		public bool DeleteObjects(Guid baseClassGuid)
		{
			using (Database.CreateSession())
			{
				int groupId = ClassesCache.GetGroupId(baseClassGuid);

				if (groupId <= 0)
				{
					return false;
				}

				List<int> classTree = GetClassTree(new GuidKey(baseClassGuid), groupId);

				if (classTree.Count == 0)
				{
					return false;
				}

				ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);
				ParameterGroup parameterGroup = parameterGroupsGateway.GetParameterGroup(groupId, true);

				SelectQueryBuilder query = SelectQueryBuilder.Create(parameterGroup, Database);

				query.AddField(SystemFields.IntegerKey);
				query.Where.AddOneOfTerm(SystemFields.ParameterGroupId, classTree);
				query.Where.AddTerm(SystemFields.Folder, _equal, 1);

				List<int> objectsForDeleting = new List<int>();

				using (System.Data.Common.DbDataReader reader = query.ExecuteReader())
				{
					while (reader.Read())
					{
						objectsForDeleting.Add(reader.GetInt32(0));
					}
				}

				if (objectsForDeleting.Count > 0)
				{
					ReferenceGateway gateway = new ReferenceGateway(this, parameterGroup);

					gateway.DeleteRecords(objectsForDeleting, true);
				}

				return true;
			}
		}

		public ICollection<Guid> GetClassGroups(int classId, bool fromCache = false)
		{
			List<int> selectedClass = new List<int> { classId };

			return GetClassGroups(selectedClass, fromCache);
		}

		/// <summary>
		/// Returns the Guids of groups attached to the listed classes and to all their ancestors.
		/// The cache path goes to ClassGroupsHierarchyCache; the database path keeps only rows with
		/// IsSwappedToSelf = 0. A HashSet removes Guids reached through more than one class. A null
		/// list throws.
		/// </summary>
		public ICollection<Guid> GetClassGroups(IList<int> classesId, bool useCache = false)
		{
			if (classesId is null)
			{
				throw new ArgumentNullException(nameof(classesId));
			}

			if (useCache)
			{
				return ClassGroupsHierarchyCache.GetClassGroups(classesId, Database);
			}
			else
			{
				SelectQueryBuilder selectQuery = GetClassGroupsQuery(classesId);
				selectQuery.Where.AddTerm(Fields.ClassGroups.IsSwappedToSelf, _equal, selectQuery.Escape(0));

				using (Database.CreateSession())
				{
					return selectQuery.ExecuteHashSet<Guid>();
				}
			}
		}

		/// <summary>
		/// Builds a CTE tmp_Classes(ID, ParentID) whose anchor is the listed classes and whose
		/// recursive part adds the parent whose PK equals a row's ParentID. The outer select
		/// returns GroupGuid from ClassGroups for every ID in the CTE. For example, class 7 with
		/// base 3 whose BaseClassID has no Classes row gives IDs 7 and 3. The caller adds the
		/// IsSwappedToSelf filter.
		/// </summary>
		private SelectQueryBuilder GetClassGroupsQuery(IList<int> classesId)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ClassGroups, Database);
			query.AddField(Fields.ClassGroups.GroupGuid);

			query.RecursiveQuery = new CTEQueryBuilder(Field("tmp_Classes"), query);
			query.RecursiveQuery.AddField("ID");
			query.RecursiveQuery.AddField("ParentID");

			SelectQueryBuilder recursive = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes);
			recursive.AddField(Fields.Classes.PK);
			recursive.AddField(Fields.Classes.BaseClassID);
			recursive.Where.AddOneOfTerm(Fields.Classes.PK, classesId);

			recursive = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes, "parent");
			recursive.AddField("parent", Fields.Classes.PK);
			recursive.AddField("parent", Fields.Classes.BaseClassID);

			recursive.AddTemporaryTableJoin(Field("tmp_Classes"), "child", JoinType.Inner)
				.On
				.AddTerm("child", "ParentID", _equal, "parent", Fields.Classes.PK);

			SelectQueryBuilder innerQery = SelectQueryBuilder.Create(Field("tmp_Classes"), Database);
			innerQery.AddField("ID");

			query.Where.AddOneOfTerm(Fields.ClassGroups.ClassID, innerQery);

			return query;
		}

		/// <summary>
		/// Returns the PKs of the base class and all its descendants. An empty key anchors on every
		/// class with BaseClassID 0, and groupId above zero limits the anchor to that group. The
		/// recursive part only follows children in the same group as their base. For example, base
		/// 5 in group 2 with children 8 in group 2 and 9 in group 4 yields 5 and 8.
		/// </summary>
		public List<int> GetClassTree(GuidKey baseClassKey, int groupId)
		{
			if (baseClassKey is null)
			{
				throw new ArgumentNullException(nameof(baseClassKey));
			}

			SelectQueryBuilder query = SelectQueryBuilder.Create(Field(_classTreeString), Database);
			query.AddField(_classIdString);

			query.RecursiveQuery = new CTEQueryBuilder(Field(_classTreeString), query);
			query.RecursiveQuery.AddField(_classIdString);
			query.RecursiveQuery.AddField(_groupIdString);

			SelectQueryBuilder recursive = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes);
			recursive.AddField(Fields.Classes.PK);
			recursive.AddField(Fields.Classes.GroupID);

			if (groupId > 0)
			{
				recursive.Where.AddTerm(Fields.Classes.GroupID, _equal, groupId);
			}

			if (baseClassKey.IsEmpty)
			{
				recursive.Where.AddTerm(Fields.Classes.BaseClassID, _equal, 0);
			}
			else
			{
				recursive.AddKeyTerm(baseClassKey, Fields.Classes.PK, Fields.Classes.Guid);
			}

			recursive = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes, "child");
			recursive.AddField("child", Fields.Classes.PK);
			recursive.AddField("child", Fields.Classes.GroupID);

			recursive.AddTemporaryTableJoin(Field(_classTreeString), "base", JoinType.Inner)
				.On
				.AddTerm("base", _classIdString, _equal, "child", Fields.Classes.BaseClassID);

			recursive.Where.AddTerm("base", _groupIdString, _equal, "child", Fields.Classes.GroupID);

			return query.Get<List<int>>(true);
		}

		/// <summary>
		/// Same walk as the integer overload, keyed by Guid, but it also returns each class Guid.
		/// Ordinals 0 and 1 follow the ClassID and ClassGuid fields added to the outer query.
		/// </summary>
		public List<GuidKey> GetClassTree(Guid baseClassGuid, int groupId)
		{
			List<GuidKey> result = new List<GuidKey>();

			SelectQueryBuilder query = SelectQueryBuilder.Create(Field(_classTreeString), Database);
			query.AddField(_classIdString);
			query.AddField("ClassGuid");

			query.RecursiveQuery = new CTEQueryBuilder(Field(_classTreeString), query);
			query.RecursiveQuery.AddField(_classIdString);
			query.RecursiveQuery.AddField("ClassGuid");
			query.RecursiveQuery.AddField(_groupIdString);

			SelectQueryBuilder recursive = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes);
			recursive.AddField(Fields.Classes.PK);
			recursive.AddField(Fields.Classes.Guid);
			recursive.AddField(Fields.Classes.GroupID);

			if (groupId > 0)
			{
				recursive.Where.AddTerm(Fields.Classes.GroupID, _equal, groupId);
			}

			if (baseClassGuid == Guid.Empty)
			{
				recursive.Where.AddTerm(Fields.Classes.BaseClassID, _equal, 0);
			}
			else
			{
				recursive.Where.AddTerm(Fields.Classes.Guid, _equal, recursive.Escape(baseClassGuid));
			}

			recursive = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes, "child");
			recursive.AddField("child", Fields.Classes.PK);
			recursive.AddField("child", Fields.Classes.Guid);
			recursive.AddField("child", Fields.Classes.GroupID);

			recursive.AddTemporaryTableJoin(Field(_classTreeString), "base", JoinType.Inner)
				.On
				.AddTerm("base", _classIdString, _equal, "child", Fields.Classes.BaseClassID);

			recursive.Where.AddTerm("base", _groupIdString, _equal, "child", Fields.Classes.GroupID);

			using (Database.CreateSession())
			using (System.Data.Common.DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					result.Add(new GuidKey(reader.GetInt32(0), reader.GetGuid(1)));
				}

				return result;
			}
		}

		/// <summary>
		/// Distinct ids of the group's classes that appear as the parent in ClassChildren, that is,
		/// classes with at least one allowed child class.
		/// </summary>
		public List<int> GetFolderClasses(int groupId)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ClassChildren, "cc", Database);
			query.Distinct = true;

			query.AddField("cc", Fields.ClassChildren.ClassID);
			query.AddJoin(SystemTables.Classes, "c", JoinType.Inner).On.AddTerm("c", Fields.Classes.PK, _equal, "cc", Fields.ClassChildren.ClassID);

			query.Where.AddTerm("c", Fields.Classes.GroupID, _equal, (object)groupId);

			return query.Get<List<int>>(true);
		}

		/// <summary>
		/// ReadClassGroupSettings reads ordinals 0 to 3, so the settings fields added by
		/// BuildClassGroupSettingsQuery must occupy those positions. Rows stored with a ClassID
		/// that is not a PK of this group's classes, such as group-level rows saved with ClassID 0,
		/// are not returned.
		/// </summary>
		public List<ClassGroupSettings> GetClassGroupSettings(int groupId)
		{
			SelectQueryBuilder query = BuildClassGroupSettingsQuery(new[] { groupId });

			List<ClassGroupSettings> settings = new List<ClassGroupSettings>();

			using (Database.CreateSession())
			using (System.Data.Common.DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					settings.Add(ReadClassGroupSettings(reader));
				}

				return settings;
			}
		}

		/// <summary>
		/// Every requested group gets an entry, possibly empty, before reading. The group is taken
		/// from the joined class's GroupID at ordinal 4, after the four settings columns. Rows for
		/// a group that was not requested are dropped by the TryGetValue check.
		/// </summary>
		public Dictionary<int, List<ClassGroupSettings>> GetClassGroupSettings(IReadOnlyCollection<int> groupIds)
		{
			SelectQueryBuilder query = BuildClassGroupSettingsQuery(groupIds);

			query.AddField(_classesAlias, Fields.Classes.GroupID);

			query.AddJoin(SystemTables.Classes, _classesAlias, JoinType.LeftOuter)
				.On
				.AddTerm(_classGroupSettingsAlias, Fields.ClassGroupSettings.ClassID, _equal, "c", Fields.Classes.PK);

			Dictionary<int, List<ClassGroupSettings>> settings = new Dictionary<int, List<ClassGroupSettings>>(groupIds.Count);

			foreach (int groupId in groupIds)
			{
				settings[groupId] = new List<ClassGroupSettings>();
			}

			using (DatabaseSession session = Database.CreateSession())
			using (System.Data.Common.DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					ClassGroupSettings @class = ReadClassGroupSettings(reader);

					int groupId = reader.GetInt32(4);

					if (settings.TryGetValue(groupId, out List<ClassGroupSettings> classSettings))
					{
						classSettings.Add(@class);
					}
				}

				return settings;
			}
		}

		/// <summary>
		/// The settings filter is a sub-select of PKs of classes in the given groups, so settings
		/// follow class membership rather than the settings GroupID column.
		/// </summary>
		private SelectQueryBuilder BuildClassGroupSettingsQuery(IReadOnlyCollection<int> groupIds)
		{
			var settingsQuery = SelectQueryBuilder.Create(SystemTables.ClassGroupSettings, _classGroupSettingsAlias, Database)
				.AddFields(_classGroupSettingsAlias, AdvancedEnumsExtensions.EnumHelper<Fields.ClassGroupSettings>.AllValues);

			var classesQuery = SelectQueryBuilder.Create(SystemTables.Classes, _classesAlias, Database)
				.AddField(_classesAlias, Fields.Classes.PK)
				.WithOneOfTerm(_classesAlias, Fields.Classes.GroupID, groupIds);

			settingsQuery.Where.AddOneOfTerm(_classGroupSettingsAlias, Fields.ClassGroupSettings.ClassID, classesQuery);

			return settingsQuery;
		}

		private static ClassGroupSettings ReadClassGroupSettings(System.Data.Common.DbDataReader reader)
		{
			var settings = new ClassGroupSettings();

			settings.ClassId = reader.GetInt32(0);
			settings.GroupId = reader.GetInt32(1);
			settings.Id = reader.GetGuid(2);
			settings.Data = reader.GetString(3);

			return settings;
		}

		/// <summary>
		/// With a class id, a CTE walks from the class up through BaseClassID to its ancestors. The
		/// settings table is joined on every class in that chain, so settings stored on an ancestor
		/// are found for a derived class, and the first matching row is returned. With class id 0,
		/// it matches on the group only, plus SettingsID when that is not empty. Null means no row
		/// matched.
		/// </summary>
		public ClassGroupSettings GetClassGroupSettings(int classId, int groupId, Guid settingsId)
		{
			SelectQueryBuilder query;

			if (classId != 0)
			{
				query = SelectQueryBuilder.Create(Field(_classTreeString), Database);
				query.Top = 1;

				query.RecursiveQuery = new CTEQueryBuilder(Field(_classTreeString), query);
				query.RecursiveQuery.AddField(_classIdString);
				query.RecursiveQuery.AddField(_baseClassIdString);

				SelectQueryBuilder recursive = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes);
				recursive.AddField(Fields.Classes.PK);
				recursive.AddField(Fields.Classes.BaseClassID);
				recursive.Where.AddTerm(Fields.Classes.PK, _equal, classId);

				recursive = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes, "parent");
				recursive.AddField("parent", Fields.Classes.PK);
				recursive.AddField("parent", Fields.Classes.BaseClassID);

				recursive.AddTemporaryTableJoin(Field(_classTreeString), "child", JoinType.Inner)
					.On
					.AddTerm("child", _baseClassIdString, _equal, "parent", Fields.Classes.PK);

				query.AddJoin(SystemTables.ClassGroupSettings, "s", JoinType.Inner)
					.On
					.AddTerm("s", Fields.ClassGroupSettings.ClassID, _equal, Field(_classTreeString), _classIdString);

				query.Where.AddTerm("s", Fields.ClassGroupSettings.GroupID, _equal, (object)groupId);
				query.Where.AddTerm("s", Fields.ClassGroupSettings.SettingsID, _equal, query.Escape(settingsId));

				query.AddField("s", Fields.ClassGroupSettings.SettingsID);
				query.AddField("s", Fields.ClassGroupSettings.ClassID);
				query.AddField("s", Fields.ClassGroupSettings.Data);
			}
			else
			{
				query = SelectQueryBuilder.Create(SystemTables.ClassGroupSettings, Database);

				query.Where.AddTerm(Fields.ClassGroupSettings.GroupID, _equal, groupId);

				if (settingsId != Guid.Empty)
				{
					query.Where.AddTerm(Fields.ClassGroupSettings.SettingsID, _equal, query.Escape(settingsId));
				}

				query.AddField(Fields.ClassGroupSettings.SettingsID);
				query.AddField(Fields.ClassGroupSettings.ClassID);
				query.AddField(Fields.ClassGroupSettings.Data);
			}

			using (Database.CreateSession())
			using (System.Data.Common.DbDataReader reader = query.ExecuteReader())
			{
				if (!reader.Read())
				{
					return null;
				}

				// Ordinals follow the SettingsID, ClassID, Data order added in both branches.
				// GroupId comes from the argument rather than the row.
				return new ClassGroupSettings()
				{
					Id = reader.GetGuid(0),
					ClassId = reader.GetInt32(1),
					GroupId = groupId,
					Data = reader.GetString(2)
				};
			}
		}

		/// <summary>
		/// Selects the GroupID of a row that matches class, group and settings id together, and
		/// ExecuteInt above zero counts as found. A matching row with GroupID 0 therefore reads as
		/// absent.
		/// </summary>
		public bool ClassGroupSettingsExists(ClassGroupSettings settings)
		{
			if (settings is null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ClassGroupSettings, Database);
			query.Top = 1;

			query.AddField(Fields.ClassGroupSettings.GroupID);

			query.Where.AddTerm(Fields.ClassGroupSettings.ClassID, _equal, settings.ClassId);
			query.Where.AddTerm(Fields.ClassGroupSettings.GroupID, _equal, settings.GroupId);
			query.Where.AddTerm(Fields.ClassGroupSettings.SettingsID, _equal, query.Escape(settings.Id));

			using (Database.CreateSession())
			{
				return query.ExecuteInt() > 0;
			}
		}

		/// <summary>
		/// Null or empty Data means delete, and the result is true when a row went away. Otherwise
		/// an existing row is updated. A missing row is inserted, but when ClassId is not 0 it
		/// first requires the group to exist and its Guid to be among the class's own or inherited
		/// groups, returning false without writing otherwise.
		/// </summary>
		public bool SetClassGroupSettings(ClassGroupSettings settings)
		{
			if (settings is null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			if (string.IsNullOrEmpty(settings.Data))
			{
				DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroupSettings, Database);

				deleteQuery.Where.AddTerm(Fields.ClassGroupSettings.ClassID, _equal, settings.ClassId);
				deleteQuery.Where.AddTerm(Fields.ClassGroupSettings.GroupID, _equal, settings.GroupId);
				deleteQuery.Where.AddTerm(Fields.ClassGroupSettings.SettingsID, _equal, deleteQuery.Escape(settings.Id));

				return deleteQuery.ExecuteNonQuery(true) > 0;
			}

			using (Database.CreateSession())
			{
				FieldValuesQueryBuilder query;

				if (ClassGroupSettingsExists(settings))
				{
					query = UpdateQueryBuilder.Create(SystemTables.ClassGroupSettings, Database);

					query.Where.AddTerm(Fields.ClassGroupSettings.ClassID, _equal, settings.ClassId);
					query.Where.AddTerm(Fields.ClassGroupSettings.GroupID, _equal, settings.GroupId);
					query.Where.AddTerm(Fields.ClassGroupSettings.SettingsID, _equal, query.Escape(settings.Id));
				}
				else
				{
					ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);

					if (settings.ClassId != 0)
					{
						ParameterGroup parameterGroup = parameterGroupsGateway.GetParameterGroup(settings.GroupId, true);

						if (parameterGroup is null)
						{
							return false;
						}

						if (!GetClassGroups(settings.ClassId).Contains(parameterGroup.Key.Guid))
						{
							return false;
						}
					}

					query = InsertQueryBuilder.Create(SystemTables.ClassGroupSettings, Database);

					query.SetFieldValue(Fields.ClassGroupSettings.ClassID, settings.ClassId);
					query.SetFieldValue(Fields.ClassGroupSettings.GroupID, settings.GroupId);
					query.SetFieldValue(Fields.ClassGroupSettings.SettingsID, query.Escape(settings.Id));
				}

				query.SetFieldValue(Fields.ClassGroupSettings.Data, query.Escape(settings.Data));

				return query.ExecuteNonQuery() > 0;
			}
		}

		/// <summary>
		/// Splits the ids into chunks of MaxInListItemsCount to stay within the database's IN-list
		/// limit. Each chunk's rows are ordered by ClassID, so rows of one class arrive together
		/// and the First lookup runs once per class, not once per row. A row flagged above zero
		/// goes to SwappedToSelfParameterGroups, the rest to ParameterGroups. First throws if an id
		/// has no matching object in the collection.
		/// </summary>
		public void ReadClassGroups(IReadOnlyCollection<ClassObject> classesDesriptions, List<int> loadClassIds)
		{
			if (classesDesriptions is null)
			{
				throw new ArgumentNullException(nameof(classesDesriptions));
			}

			ClassObject prevClassObject = null;

			using (Database.CreateSession())
			{
				foreach (IReadOnlyList<int> part in loadClassIds.SplitBySegments(Database.Features.MaxInListItemsCount))
				{
					using (System.Data.Common.DbDataReader reader = BuildReadClassGroupsQuery(part).ExecuteReader())
					{
						while (reader.Read())
						{
							int id = reader.GetInt32(0);
							Guid groupGuid = reader.GetGuid(1);
							int isSwappedToSelf = reader.GetInt32(2);

							if (prevClassObject is null || prevClassObject.Key.Id != id)
							{
								prevClassObject = classesDesriptions.First(c => c.Key.Id == id);
							}

							if (isSwappedToSelf > 0)
							{
								prevClassObject.SwappedToSelfParameterGroups.Add(groupGuid);
							}
							else
							{
								prevClassObject.ParameterGroups.Add(groupGuid);
							}
						}
					}
				}
			}
		}

		private SelectQueryBuilder BuildReadClassGroupsQuery(IReadOnlyList<int> loadClassIds)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ClassGroups, Database);

			query.AddField(Fields.ClassGroups.ClassID);
			query.AddField(Fields.ClassGroups.GroupGuid);
			query.AddField(Fields.ClassGroups.IsSwappedToSelf);

			query.Where.AddOneOfTerm(Fields.ClassGroups.ClassID, loadClassIds);
			query.AddOrder(Fields.ClassGroups.ClassID, null);

			return query;
		}

		/// <summary>
		/// Same chunked, ClassID-ordered read as ReadClassGroups, appending each child class Guid
		/// to its owner's ChildObjectClasses.
		/// </summary>
		public void ReadClassChildren(IReadOnlyCollection<ClassObject> classes, List<int> ids)
		{
			ClassObject prevClassObject = null;

			using (Database.CreateSession())
			{
				foreach (IReadOnlyList<int> part in ids.SplitBySegments(Database.Features.MaxInListItemsCount))
				{
					using (System.Data.Common.DbDataReader reader = BuildReadClassChildrenQuery(part).ExecuteReader())
					{
						while (reader.Read())
						{
							int id = reader.GetInt32(0);
							Guid childClassGuid = reader.GetGuid(1);

							if (prevClassObject is null || prevClassObject.Key.Id != id)
							{
								prevClassObject = classes.First(c => c.Key.Id == id);
							}

							prevClassObject.ChildObjectClasses.Add(childClassGuid);
						}
					}
				}
			}
		}

		private SelectQueryBuilder BuildReadClassChildrenQuery(IReadOnlyList<int> ids)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ClassChildren, Database);

			query.AddField(Fields.ClassChildren.ClassID);
			query.AddField(Fields.ClassChildren.ChildClassGuid);

			query.Where.AddOneOfTerm(Fields.ClassChildren.ClassID, ids);
			query.AddOrder(Fields.ClassChildren.ClassID, null);

			return query;
		}

		/// <summary>
		/// Same pattern for master classes, filling MasterObjectClasses.
		/// </summary>
		public void ReadClassMasters(IReadOnlyCollection<ClassObject> classes, List<int> ids)
		{
			ClassObject prevClassObject = null;

			using (Database.CreateSession())
			{
				foreach (IReadOnlyList<int> part in ids.SplitBySegments(Database.Features.MaxInListItemsCount))
				{
					using (System.Data.Common.DbDataReader reader = BuildReadClassMastersQuery(part).ExecuteReader())
					{
						while (reader.Read())
						{
							int id = reader.GetInt32(0);
							Guid masterClassGuid = reader.GetGuid(1);

							if (prevClassObject is null || prevClassObject.Key.Id != id)
							{
								prevClassObject = classes.First(c => c.Key.Id == id);
							}

							prevClassObject.MasterObjectClasses.Add(masterClassGuid);
						}
					}
				}
			}
		}

		private SelectQueryBuilder BuildReadClassMastersQuery(IReadOnlyList<int> ids)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ClassMasters, Database);

			query.AddField(Fields.ClassMasters.ClassID);
			query.AddField(Fields.ClassMasters.MasterClassGuid);

			query.Where.AddOneOfTerm(Fields.ClassMasters.ClassID, ids);
			query.AddOrder(Fields.ClassMasters.ClassID, null);

			return query;
		}

		/// <summary>
		/// Ids of classes attached to the group Guid directly with IsSwappedToSelf = 0; inherited
		/// attachments are not included. An empty Guid returns an empty list without a query.
		/// </summary>
		public List<int> GetGroupClasses(Guid guid)
		{
			if (guid == Guid.Empty)
			{
				return new List<int>();
			}

			return SelectQueryBuilder.Create(SystemTables.ClassGroups, Database)
						  .AddField(Fields.ClassGroups.ClassID)
						  .WithTerm(Fields.ClassGroups.GroupGuid, _equal, Database.Escape(guid))
						  .WithTerm(Fields.ClassGroups.IsSwappedToSelf, _equal, Database.Escape(0))
						  .Get<List<int>>(true);
		}

		/// <summary>
		/// Classes missing from the returned map keep whatever EventHandlersInheritance they
		/// already had.
		/// </summary>
		private void ReadEventHandlersInheritance(IReadOnlyCollection<ClassObject> classes)
		{
			EventHandlersGateway eventHandlersGateway = new EventHandlersGateway(this);

			Dictionary<int, Dictionary<int, bool>> handlersInheritance =
				eventHandlersGateway.GetEventHandlersInheritance(classes.Select(x => x.Key.Id));

			foreach (ClassObject @class in classes)
			{
				if (handlersInheritance.TryGetValue(@class.Key.Id, out Dictionary<int, bool> inheritance))
				{
					@class.EventHandlersInheritance = inheritance;
				}
			}
		}

		/// <summary>
		/// Deletes the rows of one class whose Guid column is in the list, under its own session.
		/// An empty list returns at once, and the list must not be null.
		/// </summary>
		private void DeleteGuids<TEnum1, TEnum2>(SystemTables table, int classId, TEnum1 key, TEnum2 field,
			List<Guid> guids) where TEnum1 : Enum where TEnum2 : Enum
		{
			if (guids.Count == 0)
			{
				return;
			}

			DeleteQueryBuilder query = DeleteQueryBuilder.Create(table, Database);

			query.Where.AddTerm(key, _equal, classId);
			query.Where.AddOneOfTerm(field, guids);

			using (Database.CreateSession())
			{
				query.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Each insert carries a NOT EXISTS guard on the class id and Guid pair, so links already
		/// stored are skipped. All inserts run as one batch.
		/// </summary>
		private void AddGuids<TEnum1, TEnum2>(SystemTables table, int classId, TEnum1 key, TEnum2 field,
			List<Guid> guids) where TEnum1 : Enum where TEnum2 : Enum
		{
			if (guids.Count == 0)
			{
				return;
			}

			Batch batch = new Batch(Database);

			foreach (Guid guid in guids)
			{
				SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(table, Database);
				selectQuery.AddField(key);
				selectQuery.Where.AddTerm(key, _equal, classId);
				selectQuery.Where.AddTerm(field, _equal, selectQuery.Escape(guid));

				InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(table, Database);
				insertQuery.CheckNotExistsSelect = selectQuery;
				insertQuery.SetFieldValue(key, classId);
				insertQuery.SetFieldValue(field, insertQuery.Escape(guid));

				batch.AddQuery(insertQuery);
			}

			using (Database.CreateSession())
			{
				batch.Execute();
			}
		}

		internal List<GuidKey> GetClassesKeys(ICollection<int> ids)
		{
			return GetClassesKeys(ids, null);
		}

		/// <summary>
		/// Resolves ids to id and Guid pairs. Unknown ids are simply absent from the result.
		/// skipClassGroups, when given, excludes classes whose GroupID is in it, because the term
		/// is negated.
		/// </summary>
		internal List<GuidKey> GetClassesKeys(ICollection<int> ids, IEnumerable<int> skipClassGroups)
		{
			SelectQueryBuilder idSelect = SelectQueryBuilder.Create(SystemTables.Classes, Database);
			idSelect.AddField(Fields.Classes.PK);
			idSelect.AddField(Fields.Classes.Guid);
			idSelect.Where.AddOneOfTerm(Fields.Classes.PK, ids);

			if (skipClassGroups != null)
			{
				idSelect.Where.AddOneOfTerm(Fields.Classes.GroupID, skipClassGroups).Not = true;
			}

			List<GuidKey> classesKeys = new List<GuidKey>(ids.Count);

			using (Database.CreateSession())
			using (System.Data.Common.DbDataReader reader = idSelect.ExecuteReader())
			{
				while (reader.Read())
				{
					classesKeys.Add(new GuidKey(reader.GetInt32(0), reader.GetGuid(1)));
				}

				return classesKeys;
			}
		}

		/// <summary>
		/// An empty collection returns before any query runs.
		/// </summary>
		internal List<GuidKey> GetClassesKeys(ICollection<Guid> guids)
		{
			List<GuidKey> keys = new List<GuidKey>(guids.Count);

			if (guids.Count == 0)
			{
				return keys;
			}

			SelectQueryBuilder idSelect = SelectQueryBuilder.Create(SystemTables.Classes, Database);
			idSelect.AddField(Fields.Classes.PK);
			idSelect.AddField(Fields.Classes.Guid);
			idSelect.Where.AddOneOfTerm(Fields.Classes.Guid, guids);

			using (Database.CreateSession())
			using (System.Data.Common.DbDataReader reader = idSelect.ExecuteReader())
			{
				while (reader.Read())
				{
					keys.Add(new GuidKey(reader.GetInt32(0), reader.GetGuid(1)));
				}

				return keys;
			}
		}

		/// <summary>
		/// The CTE starts at the class and walks up through BaseClassID, carrying each level's
		/// SupportMultiAttachment value. The outer filter keeps rows whose flag equals 1, so the
		/// result is true when the class or any ancestor has the flag set. For example, class 12
		/// with 0 whose base 4 has 1 gives true.
		/// </summary>
		internal bool CheckSupportMultiAttachment(int classId)
		{
			string supportMultiAttachment = Fields.Classes.SupportMultiAttachment.EnumToString();

			string tableName = Field(_classTreeString);

			SelectQueryBuilder query = SelectQueryBuilder.Create(tableName, Database);
			query.AddField(supportMultiAttachment);
			query.Where.AddTerm(tableName, supportMultiAttachment, _equal, 1);

			query.RecursiveQuery = new CTEQueryBuilder(tableName, query);
			query.RecursiveQuery.AddField(_baseClassIdString);
			query.RecursiveQuery.AddField(supportMultiAttachment);

			SelectQueryBuilder recursive = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes);
			recursive.AddField(Fields.Classes.BaseClassID);
			recursive.AddField(Fields.Classes.SupportMultiAttachment);
			recursive.Where.AddTerm(Fields.Classes.PK, _equal, classId);

			recursive = query.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes, "cl");
			recursive.AddField("cl", Fields.Classes.BaseClassID);
			recursive.AddField("cl", Fields.Classes.SupportMultiAttachment);

			recursive.AddTemporaryTableJoin(tableName, "ct", JoinType.Inner)
				.On
				.AddTerm("ct", _baseClassIdString, _equal, "cl", Fields.Classes.PK);

			using (Database.CreateSession())
			using (System.Data.Common.DbDataReader reader = query.ExecuteReader())
			{
				return reader.Read();
			}
		}

		/// <summary>
		/// Compares the group's Guid with the given one, and a group that cannot be found is not
		/// special.
		/// </summary>
		private bool IsSpecialReference(int groupId, Guid specialReferenceGuid)
		{
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(this);
			ParameterGroup groupNomenclature = groupsGateway.GetParameterGroup(groupId, true);

			if (groupNomenclature is null)
			{
				return false;
			}

			return groupNomenclature.Key.Guid == specialReferenceGuid;
		}

		/// <summary>
		/// Runs once per class, so the group is looked up for every class. Groups without signature
		/// support leave the class untouched, and a null result from SignatureGateway is stored as
		/// an empty string.
		/// </summary>
		private void FillSigningParametersData(int groupId, ClassObject classObject)
		{
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(this);
			ParameterGroup group = groupsGateway.GetParameterGroup(groupId, false);

			if (!group.SupportsSignature)
			{
				return;
			}

			SignatureGateway signatureGateway = new SignatureGateway(this);
			classObject.SigningParametersData = signatureGateway.GetSigningParametersData(groupId, classObject.Key.Id) ?? string.Empty;
		}
	}
}
