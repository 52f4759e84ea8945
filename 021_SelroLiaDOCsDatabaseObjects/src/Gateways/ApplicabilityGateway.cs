using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.TermsBuilders.ApplicabilityTermsBuilder;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.ServerResources;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	//для обратной совместимости
	public static class MandatoryAccessRightsManager
	{
		public static bool Enabled { get; set; }
	}

	/// <summary>
	/// Менеджер применяемости
	/// </summary>
	public class ApplicabilityGateway : Gateway
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ApplicabilityGateway" />.
		/// </summary>
		/// <param name="database">Объекты работы с БД.</param>
		/// <param name="sessionData">Данные клиентской сессии.</param>
		public ApplicabilityGateway(DatabaseGateway database, ClientSessionData sessionData) : base(database, sessionData)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(database, sessionData);
			ApplicabilityGroup =
				parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts, true, true, true, true);
			// Without the applicability group, the parameters, ReferenceGateway and
			// ConditionsClass all stay null, and every public method of this gateway would then
			// fail on first use.
			if (ApplicabilityGroup == null) return;
			ApplicabilityObjectGuidParameter = ApplicabilityGroup.Parameters.Find("ObjectGuid");
			ApplicabilityObjectReferenceGuidParameter = ApplicabilityGroup.Parameters.Find("ReferenceGuid");
			ReferenceGateway = new ReferenceGateway(this, ApplicabilityGroup);

			var classGateway = new ClassesGateway(database, sessionData);
			var info =
				classGateway.GetReferenceClasses(ApplicabilityGroup.Key.Id);
			// ConditionsClass is null if the group has no class with this guid; the overlap check
			// dereferences it unguarded.
			ConditionsClass = info.Classes.Find(c => c.Key.Guid == _conditionsClassGuid);
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ApplicabilityGateway" /> на основе другого объекта.
		/// </summary>
		/// <param name="gateway">Объект, с БД и сессией которого работает менеджер.</param>
		public ApplicabilityGateway(Gateway gateway) : this(gateway.Database, gateway.Session)
		{
		}

		private static readonly Guid _conditionsClassGuid = new Guid("d0ab63c1-3629-403e-b559-098895bf618e");

		/// <summary>
		/// Группа параметров основного вида применяемости
		/// </summary>
		public ParameterGroup ApplicabilityGroup { get; set; }
		internal ParameterInfo ApplicabilityObjectGuidParameter { get; set; }
		internal ParameterInfo ApplicabilityObjectReferenceGuidParameter { get; set; }
		private ReferenceGateway ReferenceGateway { get; set; }
		private ClassObject ConditionsClass { get; set; }

		/// <summary>
		/// Копирует применяемость узлов, деталей
		/// </summary>
		public void CopyProductsApplicability(Dictionary<Guid, Guid> originalToNewGuids, int targetDesignContextId)
		{
			var applicabilityObjects = GetApplicabilityObjects(originalToNewGuids.Keys);
			CopyApplicabilityObjects(applicabilityObjects, originalToNewGuids, targetDesignContextId);
		}

		/// <summary>
		/// Копирует применяемость узлов, деталей в контексте
		/// </summary>
		public void CopyProductsApplicability(Dictionary<Guid, Guid> originalToNewGuids, int sourceDesignContextId, int targetDesignContextId)
		{
			// Only records of the source context are copied. The overload without a source context
			// copies records from all contexts into the target one.
			var applicabilityObjects = GetApplicabilityObjects(originalToNewGuids.Keys, sourceDesignContextId);
			CopyApplicabilityObjects(applicabilityObjects, originalToNewGuids, targetDesignContextId);
		}
		
		private void CopyApplicabilityObjects(ReferenceDataObjectCollection applicabilityObjects, Dictionary<Guid, Guid> originalToNewGuids, int targetDesignContextId)
		{
			foreach (ReferenceDataObject applicabilityObject in applicabilityObjects)
			{
				// A fresh key makes AddRecords insert copies instead of updating the loaded source
				// rows.
				applicabilityObject.Key = new GuidKey();
				applicabilityObject.DesignContextId = targetDesignContextId;
				Parameter parameter = applicabilityObject.Parameters.Find(p => p.ParameterId == ApplicabilityObjectGuidParameter.Key.Id);
				// Each loaded record is expected to carry a non-null ObjectGuid value.
				Guid oldValue = (Guid)parameter.Value;
				// Every ObjectGuid of a loaded record is a key of the map, because records were
				// selected by those keys. The indexer throws if one is missing.
				Guid newValue = originalToNewGuids[oldValue];
				parameter.Value = newValue;
			}
			// All copies are added in one call after every key and guid has been rewritten.
			ReferenceGateway.AddRecords(applicabilityObjects);
		}

		/// <summary>
		/// Возвращает объекты-применяемости к ограничению или объекту
		/// </summary>
		/// <param name="objectGuids">Guid-ы объектов структуры</param>
		/// <param name="designContextId">Id контекста проектирования</param>
		/// <returns>Объекты-применяемости</returns>
		public ReferenceDataObjectCollection GetApplicabilityObjects(IEnumerable<Guid> objectGuids, int? designContextId = null)
		{
			var applicabilityGuids =
				SelectQueryBuilder.Create(ApplicabilityGroup, Database)
				.SetQueryName("6A638E7A-A95D-48E5-90A4-3E0214AC43CB")
				.AddField(SystemFields.ParameterGroupObjectId)
				.WithOneOfTerm("ObjectGuid", objectGuids)
				.WithTermIf(designContextId.HasValue, SystemFields.DesignContextId, OperationType.Equal, designContextId)
				.Get<List<int>>(true);

			var loadSettings = new DataLoadSettings(ApplicabilityGroup);
			return ReferenceGateway.GetRecords(applicabilityGuids, loadSettings).GetObjects();
		}

		/// <summary>
		/// Обновляет ObjectGuid у записей парметров основного вида применяемости
		/// </summary>
		/// <param name="newObjectGuid">Новый идентификатор параметра, которого обновляется у записей</param>
		/// <param name="oldObjectGuid">Старый идентификатор параметра, по которому выбираются записи</param>
		/// <param name="designContexts">КП, в котором будут обновляться записи</param>
		public void UpdateObjectGuid(Guid newObjectGuid, Guid oldObjectGuid, List<int> designContexts)
		{
			// Re-points every record of the listed design contexts from the old object guid to the
			// new one, in a single update with no per-record checks.
			UpdateQueryBuilder.Create(ApplicabilityGroup, Database)
				.SetFieldValue(ApplicabilityObjectGuidParameter, Database.ValuesManager.Escape(newObjectGuid))
				.SetFieldValue(SystemFields.LocalizationLanguageId, 2, null)
				.WithTerm(ApplicabilityObjectGuidParameter, OperationType.Equal, Database.ValuesManager.Escape(oldObjectGuid))
				.WithOneOfTerm(SystemFields.DesignContextId, designContexts)
				.ExecuteNonQuery();
		}

		#region Функции проверки корректности данных при создании/редактировании

		/// <summary>
		/// Проверяет корректность создания записи применяемости
		/// </summary>
		/// <param name="applicabilityObject">Создаваемая запись применяемости</param>
		public void CheckCreatingApplicability(ReferenceDataObject applicabilityObject)
		{
			CheckCreatingApplicability(new List<ReferenceDataObject>(1) { applicabilityObject });
		}

		/// <summary>
		/// Проверяет корректность редактирования записей применяемости
		/// </summary>
		/// <param name="objects">Проверяемые объекты применяемости</param>
		public void CheckCreatingApplicability(List<ReferenceDataObject> objects)
		{
			// фильтруем бесконечные объекты
			using (DatabaseSession session = new DatabaseSession(Database, nameof(CheckCreatingApplicability)))
			{
				// A record counts as open-ended when its end date is either DateTime.MaxValue or
				// null. This is a deferred query, so the filter runs inside the loop below, after
				// the stored object guids have been loaded.
				var infinityObjects = objects.Where(o => o.EndDate == DateTime.MaxValue || o.EndDate == null);
				// Records with Id 0 are not yet saved and have no stored row. Only saved Ids are
				// used, both to read their stored ObjectGuid and to exclude them from the overlap
				// count.
				var objectIds = objects.Where(o => o.Key.Id != 0).Select(o => o.Key.Id).ToList();
				var mainApplicabilities = SelectQueryBuilder.Create(ApplicabilityGroup, Database)
					.AddField(SystemFields.ParameterGroupObjectId)
					.AddField(ApplicabilityObjectGuidParameter)
					.WithOneOfTerm(SystemFields.ParameterGroupObjectId, objectIds)
					.ExecuteDictionary<int, Guid>();
				
				// Only records of the conditions class are checked for overlap; records of any
				// other class are skipped.
				foreach (ReferenceDataObject infinityObject in infinityObjects)
				{
					if (infinityObject.ClassId != ConditionsClass.Key.Id) // контактные ограничения могут пересекаться
						continue;
					// The object guid comes from the record's own parameters first. If the
					// parameter is absent or has no value, it falls back to the stored row loaded
					// above by record Id.
					Guid objectGuid = infinityObject.Parameters.SingleOrDefault(p => p.ParameterId == ApplicabilityObjectGuidParameter.Key.Id)?.Value as Guid? ?? Guid.Empty;
					if (objectGuid == Guid.Empty)
						mainApplicabilities.TryGetValue(infinityObject.Key.Id, out objectGuid);
					// With no object guid, there is nothing to compare against. The return ends
					// checking for all remaining records, not just this one.
					if (objectGuid == Guid.Empty)
						return;
					bool intersectionsExist = SelectQueryBuilder.Create(ApplicabilityGroup, Database)
						// Выбираем только не удаленные применяемости
						.WithTermIf(ApplicabilityGroup.SupportsActivityDates, SystemFields.EndDate, OperationType.Equal, Database.ValuesManager.DateTimeMaxValue)
						.WithTerm(SystemFields.DesignContextId, OperationType.Equal, infinityObject.DesignContextId)
						.WithTerm(SystemFields.DeletionMark, OperationType.Equal, 0)
						.WithTerm(ApplicabilityObjectGuidParameter, OperationType.Equal, Database.Escape(objectGuid))
						.WithTerm(SystemFields.ReferenceClassId, OperationType.Equal, ConditionsClass.Key.Id)
						.WithNotOneOfTermIf(infinityObject.Key.Id != 0, SystemFields.ParameterGroupObjectId, objectIds)
						.SetSelectMode(SelectMode.CountOnly)
						.ExecuteScalar<bool>();
					if (intersectionsExist)
						throw Fault.Build(FaultType.UnlimitedApplicabilityExists);
				}
			}
		}

		/// <summary>
		/// Проверяет доступ на редактирование записей применябили
		/// </summary>
		/// <param name="applicabilityObjects">Объекты применяемости</param>
		public void ValidateChangeObjectsAccess(ReferenceDataObjectCollection applicabilityObjects)
		{
			// Создание структуры Guid-ов применяемостей:
			//		Guid основного вида cо структурой Guid-ов объектов этого вида
			Dictionary<Guid, List<Guid>> gruopIdsObjectsGuidsDictionary = new Dictionary<Guid, List<Guid>>(); // к какому основному виду применяем
			using (DbDataReader groupsGuidsReader = 
				SelectQueryBuilder.Create(ApplicabilityGroup, Database)
				.SetQueryName("A35860FA-F46D-41A6-99AC-2FAFFF2614F3")
				.AddField("ReferenceGuid")
				.AddField("ObjectGuid")
				.WithOneOfTerm(SystemFields.ParameterGroupObjectId, applicabilityObjects.GetIds())
				.ExecuteReader())
			{
				while (groupsGuidsReader.Read())
				{
					// Column order follows the AddField calls: 0 is ReferenceGuid, the group the
					// record applies to, and 1 is ObjectGuid.
					Guid groupGuid = groupsGuidsReader.GetGuid(0); //Guid параметра, к которому идет применяемость
					Guid objectGuid = groupsGuidsReader.GetGuid(1); // Guid объекта, применяемого к чему-либо
					List<Guid> objectsGuids;
					if (!gruopIdsObjectsGuidsDictionary.TryGetValue(groupGuid, out objectsGuids))
						gruopIdsObjectsGuidsDictionary[groupGuid] = objectsGuids = new List<Guid>();
					objectsGuids.Add(objectGuid);
				}
			}

			// Проверяем права на узлы, по Guid-ам объектов применяемости
			foreach (Guid groupGuid in gruopIdsObjectsGuidsDictionary.Keys)
			{
				ParameterGroup group = ParameterGroupCache.Get(groupGuid);
				// Records whose group has been deleted are skipped without any rights check.
				if (group == null) // если вид уже удален, можем проверять применяемости, без проверки прав на актуальность 
					continue;
				List<Guid> objectsGuids = gruopIdsObjectsGuidsDictionary[groupGuid];
				ReferenceGateway groupObjectsGateway = new ReferenceGateway(this, group);
				// In hierarchical groups an object guid identifies a link, so its parent Id is the
				// object whose rights are checked. FirstOrDefault yields 0 when no link is found.
				ComplexHierarchyReferenceGateway complexGateway = group.HierarchyType == ParameterGroupHierarchyType.Complex ? new ComplexHierarchyReferenceGateway(group, Database, Session) : null;
				foreach (Guid objectGuid in objectsGuids)
				{
					int objectId;
					if (complexGateway == null)
					{
						objectId = groupObjectsGateway.GetObjectIdByGuid(objectGuid);
					}
					else
					{
						List<HierarchyLinkData> links = complexGateway.GetLinks(new List<HierarchyLinkData>(1) { new HierarchyLinkData { Guid = objectGuid } }, true);
						objectId = links.Select(l => l.ParentId).FirstOrDefault();
					}
					// The first object without edit rights is logged and stops the whole
					// validation with a fault. Later objects are not checked.
					if (!groupObjectsGateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit, group.Key.Id, objectId, out _))
					{
						WriteToLog(new AccessesLogRecord(AccessesLog.AccessesLogEventType.ChangeReferenceObjectDenied, Session.UserId, Session.HostId, groupGuid, objectId));
						string message = string.Format(SelroLia.DOCs.ServerResources.Strings.Texts.NoRightsToEditObject, objectId, group.Caption);
						throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message);
					}
				}
			}
		}

		private static void WriteToLog(AccessesLogRecord logRecord)
		{
			WriterAccessesLogRecord writerLog = new WriterAccessesLogRecord();
			writerLog.WriteLogRecord(logRecord);
		}
		
		#endregion
	}

	/// <summary>
	/// Объект для проверки записей основного вида применяемости
	/// </summary>
	public class ApplicabilityRecordsGateway : Gateway
	{
		readonly ParameterGroup _recordsGroup;
		readonly ParameterGroup _objectsGroup;
		readonly ParameterGroup _optionRecordsGroup;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="database">Объект для работы с БД</param>
		/// <param name="sessionData">Информация о пользователе</param>
		public ApplicabilityRecordsGateway(DatabaseGateway database, ClientSessionData sessionData) : base(database, sessionData)
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(database, sessionData);
			_recordsGroup =
				parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ApplicabilityRecords, true);
			_objectsGroup =
				parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.ApplicabilityInProducts, true);
			_optionRecordsGroup =
				parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.OptionRecords, true);

			// All three groups are required; construction fails rather than leaving a partially
			// usable gateway.
			if (_recordsGroup == null || _objectsGroup == null || _optionRecordsGroup == null)
				throw Fault.Build(FaultType.ParameterGroupNotFound);
		}

		/// <summary>
		/// Возвращает список исключенных из СС записей.
		/// </summary>
		/// <param name="applicabilitySettingsData">Информация о структуре.</param>
		public List<int> GetExcludedIds(ApplicabilitySettingsData applicabilitySettingsData)
		{
			using (new DatabaseSession(Database, nameof(GetExcludedIds)))
			{
				Query query = ApplicabilityTermsBuilder.GetExcludedIds(
					applicabilitySettingsData,
					_recordsGroup, 
					_objectsGroup, 
					_optionRecordsGroup,
					(ApplicabilityGroupType)applicabilitySettingsData.ApplicabilityGroupType, 
					Database);
				return query.Get<List<int>>(false);
			}
		}
		
		/// <summary>
		/// Определяет наличие записей применяемости для указанных структур. 
		/// </summary>
		/// <param name="structureVariantIds">Cписок структур, для которых нужно проверить наличие записей.</param>
		internal bool IsApplicabilityRecordsExists(IReadOnlyCollection<int> structureVariantIds)
		{
			// Empty or null input returns false without querying.
			if (structureVariantIds.IsNullOrEmpty())
				return false;

			// Selects the constant 1 from at most one matching row, so the result equals 1 only
			// when a record exists for any of the given structure variants.
			return SelectQueryBuilder.Create(_recordsGroup, Database)
				.AddValueField(1)
				.SetTop(1)
				.WithOneOfTerm(ApplicabilityFields.StructureVariantID, structureVariantIds) 
				.ExecuteInt() 
				== 1;
		}
	}
}
