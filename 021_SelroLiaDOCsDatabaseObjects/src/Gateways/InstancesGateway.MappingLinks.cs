/*
 * Creates the companion instances reference for a source parameter group and the link groups that
 * tie it to the source group, to the hierarchy group and, optionally, to itself.
 * CreateObjectsInstancesRequiredData builds everything in one pass and stores the new ids in an
 * ObjectsInstancesData object that both groups share. CreateInstancesMappingLinkData and
 * CreateAltRepLinkData add one missing link to an existing instances reference. Every key comes
 * from GetGeneratedGuidsMap, where each GUID is hashed from the one before it, starting from the
 * source group's GUID. Link groups are saved and reloaded before any class is bound to them,
 * because classes refer to them by GUID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerResources;
using LinkRequired = SelroLia.DOCs.Model.Structure.LinkRequired;
using ParameterGroupVisibility = SelroLia.DOCs.Model.Structure.ParameterGroupVisibility;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Логика работы с экземплярами
	/// </summary>
	public partial class InstancesGateway : Gateway
	{
		#region Методы

		/// <summary>
		/// Создать требуемые структуры для поддержки экземпляров
		/// </summary>
		/// <param name="catalogFolderId">Идентификатор папки каталога</param>
		private void CreateObjectsInstancesRequiredData(int catalogFolderId)
		{
			// The whole key chain is computed up front, and each entity below takes its own entry
			// by type, so keys are known before anything is saved.
			Dictionary<InstancesGeneratedGuidEntityType, Guid> generatedGuids = GetGeneratedGuidsMap(SourceGroup);
			#region Группа экземпляров

			// The group is saved with DefaultParameterId 0 because the name parameter needs the
			// group's id to exist first; structure-type and configuration flags and the
			// configurator are copied from the source group.
			var instanceParameterGroup = new ParameterGroup
			{
				ActivityStatus = GroupActivityStatus.NeedRegenerate,
				GroupType = ParameterGroupType.Reference,
				HierarchyType = ParameterGroupHierarchyType.Simple,
				Caption = $"{SourceGroup.Caption}_{Strings.Texts.Instance}",
				MasterGroupId = 0,
				SlaveGroupId = 0,
				Visibility = ParameterGroupVisibility.Invisible,
				DefaultParameterId = 0,
				SupportsClasses = true,
				SupportsSystemObjects = false,
				SupportsDesktop = false,
				SupportsOrder = false,
				SupportsSignature = false,
				SupportsDesignContexts = false,
				UseAllSignatureTypes = true,
				IsObjectsInstancesImpl = true,
				CheckAccess = 0,
				SupportsStructureTypes = SourceGroup.SupportsStructureTypes,
				SupportsConfigurationSettings = SourceGroup.SupportsConfigurationSettings,
				ConfiguratorGuid = SourceGroup.ConfiguratorGuid,
				Key = new GuidKey(generatedGuids[InstancesGeneratedGuidEntityType.MainGroup])
			};
			// SaveParameterGroup returns the database id of the new group, which the name
			// parameter and later links use as their group reference.
			int instanceReferenceId = ParameterGroupsGateway.SaveParameterGroup(
				instanceParameterGroup,
				new GuidKey(generatedGuids[InstancesGeneratedGuidEntityType.MainClass]), 
				catalogFolderId,
				null,
				false,
				true
			);

			#region Поле имени экземпляра

			// The instance name field is a nullable, UI-editable NVarChar(255) column, keyed by
			// the DefaultParameter entry of the key chain.
			var nameParameterInfo = new ParameterInfo
			{
				Key = new GuidKey(generatedGuids[InstancesGeneratedGuidEntityType.DefaultParameter]),
				GroupId = instanceReferenceId,
				CertificateGuid = Guid.Empty,
				ParameterType = ParameterTypeId.NVarChar,
				Length = 255,
				Nullable = true,
				DefaultValue = string.Empty,
				Format = string.Empty,
				IsIndexed = false,
				UnitGuid = Guid.Empty,
				IsFullTextSearchEnabled = false,
				IsVisible = true,
				EditType = ParameterEditType.ChangeFromUIAllowed,
				FieldName = "Name",
				Caption = Strings.Texts.DefaultNameParameterCaption,
			};

			// The factory picks the gateway for the parameter's type and gives it the same
			// database and session, so the parameter is saved alongside the group.
			int defaultParameterId = ParametersGatewayFactory.Create(nameParameterInfo.ParameterInfoType, Database, ParameterGroupsGateway.Session)
				.SaveParameterInfo(nameParameterInfo);

			#endregion

			// The group is reloaded so that DefaultParameterId can be set on the persisted state,
			// including its Key.
			_instanceParameterGroup = ParameterGroupsGateway.GetParameterGroup(instanceReferenceId, true);

			if (_instanceParameterGroup == null)
				throw new InvalidOperationException(nameof(_instanceParameterGroup));

			// Устанавливаем ссылку на параметр по умолчанию, после его сохранения
			_instanceParameterGroup.DefaultParameterId = defaultParameterId;
			// This second save is what records the default parameter; without it the group keeps
			// DefaultParameterId 0 from the first save.
			ParameterGroupsGateway.SaveParameterGroup(_instanceParameterGroup);

			#endregion

			#region Создание связи "Основая таблица-Экземпляр"

			// Many-to-one link with the instances reference as master and the source group as
			// slave; only the master side is required.
			var linkToObject = new ParameterGroup
			{
				GroupType = ParameterGroupType.Link,
				Visibility = ParameterGroupVisibility.Visible,
				TableName = string.Empty,
				Description = string.Empty,
				SupportsClasses = false,
				MasterGroupId = _instanceParameterGroup.Key.Id,
				SlaveGroupId = SourceGroup.Key.Id,
				CheckAccess = 0,
				LinkRequired = LinkRequired.MasterOnly,
				LinkVisibility = LinkVisibility.Anywhere,
				LinkType = LinkType.ManyToOne,
				Caption = $"{Strings.Texts.Object}<->{Strings.Texts.Instance}",
				Key = new GuidKey(generatedGuids[InstancesGeneratedGuidEntityType.LinkToObject]),
			};

			int linkToObjectId = ParameterGroupsGateway.SaveParameterGroup(linkToObject);

			// The saved link is reloaded because its Key.Guid is needed to add it to classes; a
			// failed reload throws before any class is changed.
			_linkToObjectGroup = ParameterGroupsGateway.GetParameterGroup(linkToObjectId)
				?? throw new InvalidOperationException(nameof(_linkToObjectGroup));

			#region Добавление связи
			// The link is added to every non-system class of the source reference, so source
			// objects of those classes carry it; system classes are left unchanged.
			var classes = ClassesGateway.GetReferenceClasses(SourceGroup.Key.Id, false);

			foreach (ClassObject classObject in classes.Classes)
			{
				if (classObject.SystemType == SystemObjectType.System)
				{
					continue;
				}
				// ClassObjectChanges lists only additions here, and SaveClassObject applies them
				// to the class.
				var classObjectChanges = new ClassObjectChanges(classObject);
				classObjectChanges.AddedParameterGroups.Add(_linkToObjectGroup.Key.Guid);

				ClassesGateway.SaveClassObject(classObject, classObjectChanges, null);
			}
			#endregion
			#endregion

			#region Создать связь "Экземпляр-Иерархия"

			// Optional many-to-one link from InstanceGroup (master) to HierarchyGroup (slave).
			var linkToHierarchy = new ParameterGroup
			{
				GroupType = ParameterGroupType.Link,
				Visibility = ParameterGroupVisibility.Visible,
				TableName = string.Empty,
				Description = string.Empty,
				SupportsClasses = false,
				MasterGroupId = InstanceGroup.Key.Id,
				SlaveGroupId = HierarchyGroup.Key.Id,
				CheckAccess = 0,
				LinkRequired = LinkRequired.NotRequired,
				LinkVisibility = LinkVisibility.Anywhere,
				LinkType = LinkType.ManyToOne,
				Caption = $"{Strings.Texts.Connection}<->{Strings.Texts.Instance}",
				Key = new GuidKey(generatedGuids[InstancesGeneratedGuidEntityType.LinkToHierarchy]),
			};

			int linkToHierarchyId = ParameterGroupsGateway.SaveParameterGroup(linkToHierarchy);

			_linkToHierarchyGroup = ParameterGroupsGateway.GetParameterGroup(linkToHierarchyId);

			// Stays null when the source group has no structure types, so LinkToInstancesMappingID
			// is stored as 0 below.
			ParameterGroup linkToInstancesMapping = null;
			if (SourceGroup.SupportsStructureTypes)
			{
				int mappingLinkId = CreateInstancesMappingLink(ParameterGroupsGateway, InstanceGroup, generatedGuids);
				linkToInstancesMapping = ParameterGroupsGateway.GetParameterGroup(
					mappingLinkId
				);

				_linkToInstancesMapping = linkToInstancesMapping;
			}

			// Alternative representations exist only when the source group is the Nomenclature
			// system group; the instances table then also gets the alt-rep group GUID column.
			if (SupportsAltReps(SourceGroup))
			{
				int altRepLinkId = CreateAltRepLink(ParameterGroupsGateway, InstanceGroup, generatedGuids);
				var linkToAltRep = ParameterGroupsGateway.GetParameterGroup(
					altRepLinkId
				);

				_linkToAltRep = linkToAltRep;

				CreateInstanceAltRepGroupGuidParameter(instanceReferenceId, ParameterGroupsGateway);
			}

			#endregion

			// Связываем эеземпляры с классом
			ClassObject classes_InstancesReferenceGroup = ClassesGateway.GetReferenceClasses(instanceReferenceId, false).Classes[0];
			// The first class of the new instances reference is its main class; it is added as its
			// own master and child object class, and it receives every link created above.
			var classChanges_InstancesReferenceGroup = new ClassObjectChanges(classes_InstancesReferenceGroup);
			classChanges_InstancesReferenceGroup.AddedMasterObjectClasses.Add(classes_InstancesReferenceGroup.Key.Guid);
			classChanges_InstancesReferenceGroup.AddedChildObjectClasses.Add(classes_InstancesReferenceGroup.Key.Guid);
			classChanges_InstancesReferenceGroup.AddedParameterGroups.Add(LinkToObjectGroup.Key.Guid);
			classChanges_InstancesReferenceGroup.AddedParameterGroups.Add(LinkToHierarchyGroup.Key.Guid);
			// Optional links are attached only if they were created in this run.
			if (_linkToInstancesMapping != null)
			{
				classChanges_InstancesReferenceGroup.AddedParameterGroups.Add(_linkToInstancesMapping.Key.Guid);
			}
			if (_linkToAltRep != null)
			{
				classChanges_InstancesReferenceGroup.AddedParameterGroups.Add(_linkToAltRep.Key.Guid);
			}

			ClassesGateway.SaveClassObject(classes_InstancesReferenceGroup, classChanges_InstancesReferenceGroup, null);

			// Optional links that were not created are stored as 0; CreateInstancesMappingLinkData
			// and CreateAltRepLinkData treat a value above 0 as "already exists" and return early.
			SourceGroup.ObjectsInstancesData = new ObjectsInstancesData
			{
				MasterReferenceID = SourceGroup.Key.Id,
				InstancesReferenceID = instanceReferenceId,
				LinkToObjectID = LinkToObjectGroup.Key.Id,
				LinkToHierarchyID = LinkToHierarchyGroup.Key.Id,
				InstanceMainClassID = classes_InstancesReferenceGroup.Key.Id,
				LinkToInstancesMappingID = linkToInstancesMapping?.Key.Id ?? 0,
				LinkToAltRepID = _linkToAltRep?.Key.Id ?? 0
			};

			// Both groups hold the same ObjectsInstancesData instance, so a change made through
			// one is seen through the other.
			InstanceGroup.ObjectsInstancesData = SourceGroup.ObjectsInstancesData;
		}

		/// <summary>
		/// Создать параметр хранения Guid группы альтернативного представления в таблице экземпляров
		/// </summary>
		internal static void CreateInstanceAltRepGroupGuidParameter(int instanceReferenceGroupId, ParameterGroupsGateway gateway)
		{
			// The parameter key is the fixed InstancesAltRepGroupGuidParameterGuid, so every
			// instances table gets a parameter with the same key. The column is a non-null Guid
			// that defaults to Guid.Empty and cannot be changed by any edit.
			var groupGuidParameter = new ParameterInfo
			{
				Key = new GuidKey(InstancesAltRepGroupGuidParameterGuid),
				GroupId = instanceReferenceGroupId,
				CertificateGuid = Guid.Empty,
				ParameterType = ParameterTypeId.Guid,
				DefaultValue = Guid.Empty.ToString(),
				Nullable = false,
				UnitGuid = Guid.Empty,
				IsFullTextSearchEnabled = false,
				IsVisible = true,
				EditType = ParameterEditType.AnyChangeDenied,
				FieldName = _altRepGroupGuidParameterName,
				Caption = Strings.Texts.InstanceAltRepGroupGuidParameterCaption,
			};

			// Saved through the gateway's own database and session, so this works from the static
			// upgrade paths as well as from full creation.
			ParametersGatewayFactory.Create(groupGuidParameter.ParameterInfoType, gateway.Database, gateway.Session)
				.SaveParameterInfo(groupGuidParameter);
		}

		internal static bool SupportsAltReps(ParameterGroup group)
		{
			// A null group yields a null Guid?, which never equals Nomenclature, so the result is
			// false.
			return (Guid?) group?.Key.Guid == SystemParameterGroups.Nomenclature;
		}

		internal static void CreateInstancesMappingLinkData(ParameterGroupsGateway parameterGroupsGateway, ParameterGroup instanceGroup, ImportContext context = null)
		{
			// Does nothing for a null group or for a group that is not an instances reference.
			if (instanceGroup == null || !instanceGroup.IsObjectsInstancesImpl)
			{
				return;
			}

			// Fills instanceGroup.ObjectsInstancesData from storage before it is read.
			parameterGroupsGateway.LoadObjectsInstancesData(instanceGroup);
			ObjectsInstancesData instancesData = instanceGroup.ObjectsInstancesData;
			// The method is idempotent: if a mapping link id is already recorded, nothing is
			// created.
			if (instancesData.LinkToInstancesMappingID > 0)
			{
				return;
			}

			var sourceGroup = parameterGroupsGateway.GetParameterGroup(instancesData.MasterReferenceID);
			if (sourceGroup == null)
			{
				// The exception message is the value of _mainTableAlias.
				throw new InvalidOperationException(_mainTableAlias);
			}

			// Built from the same source GUID, the map gives the same mapping-link key that full
			// creation would have used.
			Dictionary<InstancesGeneratedGuidEntityType, Guid> generatedGuids = GetGeneratedGuidsMap(sourceGroup);

			// Only a reference in Normal status is switched off during the change and back on at
			// the end; a reference in any other status is left as it was.
			bool deactivateParent = instanceGroup.ActivityStatus == GroupActivityStatus.Normal;
			if (deactivateParent)
			{
				parameterGroupsGateway.SetReferenceActivityStatus(instanceGroup.Key.Id, false, context);
			}

			// The new id is set on the shared data object first, so the reloaded groups below see
			// it even when no database update is made.
			int linkId = CreateInstancesMappingLink(parameterGroupsGateway, instanceGroup, generatedGuids);
			instancesData.LinkToInstancesMappingID = linkId;

			// Under an import context the ObjectsInstances row is not updated here; the context is
			// only passed to the activity-status calls.
			if (context == null)
			{
				// Updates the ObjectsInstances row whose InstancesReferenceID matches this
				// reference, writing the new mapping link id into it.
				FieldValuesQueryBuilder update =
					UpdateQueryBuilder.Create(SystemTables.ObjectsInstances, parameterGroupsGateway.Database)
						.WithTerm(
							Fields.ObjectsInstances.InstancesReferenceID,
							OperationType.Equal,
							instanceGroup.Key.Id
						)
						.SetFieldValue(Fields.ObjectsInstances.LinkToInstancesMappingID, linkId);

				update.ExecuteNonQuery();
			}

			// The reloaded instances group and the source group are both given the updated data
			// object.
			ParameterGroup updatedInstanceGroup =
				parameterGroupsGateway.GetParameterGroup(instanceGroup.Key.Id);
			if (updatedInstanceGroup == null)
			{
				throw new ArgumentNullException(nameof(updatedInstanceGroup));
			}

			updatedInstanceGroup.ObjectsInstancesData = instancesData;
			sourceGroup.ObjectsInstancesData = instancesData;

			// Связываем группу-запись с классом
			ParameterGroup linkGroup = parameterGroupsGateway.GetParameterGroup(linkId);
			if (linkGroup == null)
			{
				throw new ArgumentNullException(nameof(linkGroup));
			}

			var classesGateway = new ClassesGateway(parameterGroupsGateway);
			// Selects the instances reference's main class by the id stored in
			// ObjectsInstancesData; SingleOrDefault throws if more than one class has that id.
			ClassObject classObject =
				classesGateway
					.GetReferenceClasses(instanceGroup.Key.Id)
					.Classes
					.SingleOrDefault(x => x.Key.Id == instancesData.InstanceMainClassID);
			var changes = new ClassObjectChanges(classObject);
			changes.AddedParameterGroups.Add(linkGroup.Key.Guid);
			classesGateway.SaveClassObject(classObject, changes, null);

			if (deactivateParent)
			{
				parameterGroupsGateway.SetReferenceActivityStatus(updatedInstanceGroup.Key.Id, true, context);
			}
		}

		/// <summary>
		/// Создать связь между иерархией объекта и иерархией экземпляров
		/// </summary>
		private static int CreateInstancesMappingLink(ParameterGroupsGateway parameterGroupsGateway,
			ParameterGroup instanceGroup, Dictionary<InstancesGeneratedGuidEntityType, Guid> guidsMap)
		{
			// Self-link on the instances reference, where master and slave are the same group,
			// one-to-one and not required; its key is the LinkToInstancesMapping entry of the key
			// chain.
			var linkToInstancesMapping = new ParameterGroup
			{
				GroupType = ParameterGroupType.Link,
				Visibility = ParameterGroupVisibility.Visible,
				TableName = string.Empty,
				Description = string.Empty,
				SupportsClasses = false,

				MasterGroupId = instanceGroup.Key.Id,
				SlaveGroupId = instanceGroup.Key.Id,

				CheckAccess = 0,

				LinkRequired = LinkRequired.NotRequired,
				LinkVisibility = LinkVisibility.Anywhere,
				LinkType = LinkType.OneToOne,

				Caption = $"{Strings.Texts.TargetStructureInstance}<->{Strings.Texts.SourceStructureInstance}",
				Key = new GuidKey(guidsMap[InstancesGeneratedGuidEntityType.LinkToInstancesMapping])
			};

			return parameterGroupsGateway.SaveParameterGroup(linkToInstancesMapping);
		}

		/// <summary>
		/// Follows the same steps as CreateInstancesMappingLinkData. In addition it returns early
		/// unless the source group supports alternative representations, and at the end it adds and
		/// fills the GUID columns.
		/// </summary>
		internal static void CreateAltRepLinkData(ParameterGroupsGateway parameterGroupsGateway, ParameterGroup instanceGroup, ImportContext context = null)
		{
			if (instanceGroup == null || !instanceGroup.IsObjectsInstancesImpl)
			{
				return;
			}

			parameterGroupsGateway.LoadObjectsInstancesData(instanceGroup);
			ObjectsInstancesData instancesData = instanceGroup.ObjectsInstancesData;
			var databaseGateway = parameterGroupsGateway.Database;
			if (instancesData.LinkToAltRepID > 0)
			{
				return;
			}

			// Unlike the mapping path, a null source group does not throw here: SupportsAltReps
			// returns false for it and the method simply returns.
			var sourceGroup = parameterGroupsGateway.GetParameterGroup(instancesData.MasterReferenceID, true);

			if (!SupportsAltReps(sourceGroup))
			{
				return;
			}

			Dictionary<InstancesGeneratedGuidEntityType, Guid> generatedGuids = GetGeneratedGuidsMap(sourceGroup);

			bool deactivateParent = instanceGroup.ActivityStatus == GroupActivityStatus.Normal;
			if (deactivateParent)
			{
				parameterGroupsGateway.SetReferenceActivityStatus(instanceGroup.Key.Id, false, context);
			}

			int linkId = CreateAltRepLink(parameterGroupsGateway, instanceGroup, generatedGuids);
			instancesData.LinkToAltRepID = linkId;

			if (context == null)
			{
				FieldValuesQueryBuilder update =
					UpdateQueryBuilder.Create(SystemTables.ObjectsInstances, databaseGateway)
						.WithTerm(
							Fields.ObjectsInstances.InstancesReferenceID,
							OperationType.Equal,
							instanceGroup.Key.Id
						)
						.SetFieldValue(Fields.ObjectsInstances.LinkToAltRepID, linkId);

				update.ExecuteNonQuery();
			}

			ParameterGroup updatedInstanceGroup =
				parameterGroupsGateway.GetParameterGroup(instanceGroup.Key.Id);
			if (updatedInstanceGroup == null)
			{
				throw new InvalidOperationException(nameof(updatedInstanceGroup));
			}

			updatedInstanceGroup.ObjectsInstancesData = instancesData;
			sourceGroup.ObjectsInstancesData = instancesData;

			// Связываем группу-запись с классом
			ParameterGroup linkGroup = parameterGroupsGateway.GetParameterGroup(linkId);
			if (linkGroup == null)
			{
				throw new InvalidOperationException(nameof(linkGroup));
			}

			var classesGateway = new ClassesGateway(parameterGroupsGateway);
			ClassObject classObject =
				classesGateway
					.GetReferenceClasses(instanceGroup.Key.Id)
					.Classes
					.SingleOrDefault(x => x.Key.Id == instanceGroup.ObjectsInstancesData.InstanceMainClassID);
			var changes = new ClassObjectChanges(classObject);
			changes.AddedParameterGroups.Add(linkGroup.Key.Guid);
			classesGateway.SaveClassObject(classObject, changes, null);

			// The GUID column is added to the instances table first, then the matching source
			// column is back-filled.
			CreateInstanceAltRepGroupGuidParameter(instanceGroup.Key.Id, parameterGroupsGateway);
			UpdateSourceReferenceAltRepGroupGuidParameter(parameterGroupsGateway, sourceGroup);

			if (deactivateParent)
			{
				parameterGroupsGateway.SetReferenceActivityStatus(updatedInstanceGroup.Key.Id, true, context);
			}
		}

		/// <summary>
		/// Заполнить параметр хранения Guid группы альтернативного представления в исходном справочнике
		/// </summary>
		internal static void UpdateSourceReferenceAltRepGroupGuidParameter(ParameterGroupsGateway parameterGroupsGateway, ParameterGroup sourceGroup)
		{
			DatabaseGateway databaseGateway = parameterGroupsGateway.Database;

			// The source group must already hold the Nomenclature alt-rep GUID parameter; if it is
			// missing, or present more than once, the call throws.
			ParameterInfo groupGuidParameter = sourceGroup.Parameters.SingleOrDefault(
				x => x.Key.Guid == NomenclatureAltRepGroupGuidParameterGuid
			) ?? throw new InvalidOperationException();

			string fieldName = parameterGroupsGateway.Field(groupGuidParameter.FieldName);

			// Only rows whose column still equals Guid.Empty are changed, and each gets its own
			// Guid system field. For example, a row with Guid X and an empty column ends with
			// column = X, while already-filled rows are left as they are.
			FieldValuesQueryBuilder update =
				UpdateQueryBuilder.Create(sourceGroup, databaseGateway)
					.WithTerm(
						fieldName,
						OperationType.Equal,
						databaseGateway.Escape(Guid.Empty)
					)
					.SetFieldValue(fieldName, parameterGroupsGateway.Field(SystemFields.Guid));

			update.ExecuteNonQuery(true);
		}
		/// <summary>
		/// Создать связь между экземпляром и альтернативным представлением
		/// </summary>
		private static int CreateAltRepLink(ParameterGroupsGateway parameterGroupsGateway,
			ParameterGroup instanceGroup, Dictionary<InstancesGeneratedGuidEntityType, Guid> guidsMap)
		{
			var linkToAltRep = new ParameterGroup
			{
				GroupType = ParameterGroupType.Link,
				Visibility = ParameterGroupVisibility.Visible,
				TableName = string.Empty,
				Description = string.Empty,
				SupportsClasses = false,

				MasterGroupId = instanceGroup.Key.Id,
				SlaveGroupId = instanceGroup.Key.Id,

				CheckAccess = 0,

				LinkRequired = LinkRequired.NotRequired,
				LinkVisibility = LinkVisibility.Anywhere,
				LinkType = LinkType.OneToOne,

				Caption = $"{Strings.Texts.AlternativeRepresentation}<->{Strings.Texts.SourceAltRepObjectInstance}",
				Key = new GuidKey(guidsMap[InstancesGeneratedGuidEntityType.LinkToAltRep])
			};

			return parameterGroupsGateway.SaveParameterGroup(linkToAltRep);
		}

		/// <summary>
		/// Returns one key per entity type: MainGroup is hashed from the source group's GUID and
		/// every later entry from the previous entry's key.
		/// </summary>
		public static Dictionary<InstancesGeneratedGuidEntityType, Guid> GetGeneratedGuidsMap(ParameterGroup sourceGroup)
		{
			// The order list must be non-empty, start with MainGroup and have as many entries as
			// the enum has values; otherwise it throws.
			if (_generatedGuidEntitiesOrderList.IsNullOrEmpty() ||
				_generatedGuidEntitiesOrderList[0] != InstancesGeneratedGuidEntityType.MainGroup ||
				_generatedGuidEntitiesOrderList.Count != AdvancedEnumsExtensions.EnumHelper<InstancesGeneratedGuidEntityType>.Count)
			{
				throw new InvalidOperationException(nameof(GetGeneratedGuidsMap));
			}

			var map = new Dictionary<InstancesGeneratedGuidEntityType, Guid>(_generatedGuidEntitiesOrderList.Count);
			var sourceGuid = Guid.Empty;
			// Because the keys are chained, moving an entry in the order list changes the key of
			// that entry and of every entry after it. A repeated entry would make map.Add throw.
			foreach (InstancesGeneratedGuidEntityType entityType in _generatedGuidEntitiesOrderList)
			{
				Guid guid = entityType == InstancesGeneratedGuidEntityType.MainGroup
					? GenerateGuidFromSourceGuid(sourceGroup.Key.Guid)
					: GenerateGuidFromSourceGuid(sourceGuid);

				map.Add(entityType, guid);

				sourceGuid = guid;
			}

			return map;
		}

		private static Guid GenerateGuidFromSourceGuid(Guid inputGuid)
		{
			// The input GUID's 16 bytes are hashed, and the first 16 bytes of the hash become the
			// new GUID. Array.Copy throws if the hash is shorter than 16 bytes.
			byte[] hashBytes = ShaHelper.GetHashBytes(inputGuid.ToByteArray());

			var guidBytes = new byte[16];

			// В новый Guid копируем первые 16 байт хэша
			Array.Copy(hashBytes, guidBytes, 16);

			return new Guid(guidBytes);
		}

		#endregion
	}
}
