using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.ProjectManagement.Parameters;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.StyleSets;

namespace SelroLia.DOCs.References.ProjectManagement
{
	/// <summary>
	/// Наследник ReferenceObject, для справочника "Управление проектами". Исопльзуется для связи с Reference. 
	/// </summary>
	public class ProjectManagementReferenceObject : SpecialReferenceObject<ProjectManagementReference>
	{
		/// <summary>
		/// Слой справочника
		/// </summary>
		protected class ProjectManagementReferenceObjectParameters : ReferenceObjectParameters
		{
			/// <summary>
			/// Owner is passed straight to the base layer, which exposes it as Object; IsReadOnly
			/// below relies on that to reach the ProjectElement.
			/// </summary>
			public ProjectManagementReferenceObjectParameters(ReferenceObject owner) : base(owner)
			{
			}

			/// <summary>
			/// Создаёт параметр (возможно специализированный) по информации о параметре
			/// </summary>
			/// <param name="info">Информация о параметре</param>
			/// <returns></returns>
			protected override Parameter CreateParameter(ParameterInfo info)
			{
				// A null info skips every specialised match and goes straight to the base factory,
				// so how null is handled is decided there.
				if (info != null)
				{
					// Each listed field key gets its own parameter type; the keys are distinct, so
					// the order of these checks does not change the result.
					if (info.Guid == FieldKeys.Number)
						return new TaskNumberParameter(this, info);

					if (info.Guid == FieldKeys.SummaryWorkLoad)
						return new SummaryWorkLoadParameter(this, info);

					if (info.Guid == FieldKeys.SummaryActualWorkLoad)
						return new SummaryActualWorkLoadParameter(this, info);

					if (info.Guid == FieldKeys.SummaryActualResourcesWorkLoad)
						return new SummaryActualResourcesWorkLoadParameter(this, info);

					if (info.Guid == FieldKeys.SummaryPlannedResourcesWorkLoad)
						return new SummaryPlannedResourcesWorkLoadParameter(this, info);

					if (info.Guid == FieldKeys.ResidualResourcesWorkLoad)
						return new ResidualResourcesWorkLoadParameter(this, info);

					if (info.Guid == FieldKeys.Progress)
						return new ProgressParameter(this, info);
				}

				// Any field not listed above, including Name, dates and Workload, gets the default
				// parameter from the base layer.
				return base.CreateParameter(info);
			}

			/// <summary>
			/// Определяет, является ли указанный параметр ReadOnly
			/// </summary>
			/// <param name="info">Информация о параметре</param>
			/// <returns></returns>
			public override bool IsReadOnly(ParameterInfo info)
			{
				// Only ProjectElement owners have per-project access rights; for any other owner
				// the cast yields null and only the base rule applies.
				var pe = Object as ProjectElement;
				// && binds tighter than ||, so this reads: read-only if the base says so, or if
				// the owner is a ProjectElement without Parameters access. Access can only add
				// read-only fields, never lift the base restriction.
				return base.IsReadOnly(info) || pe != null && !pe.HasAccess(ProjectAccesses.Parameters);
			}
		}
		/// <summary>
		/// Используемые ключи полей
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// These GUIDs identify fields in the catalog's stored schema; changing one breaks the
			/// lookup of existing data and the specialised-parameter mapping in CreateParameter.
			/// </summary>
			public static readonly Guid Name = new Guid("b7e3b3fe-65c0-4f1f-82e5-3ee95fe360dd");
			public static readonly Guid Denotation = new Guid("b4f4b4d3-5ffc-4869-a880-7561e0c2a574");
			public static readonly Guid StartDate = new Guid("4fd8d58a-04ba-4e80-a240-12691e460b83");
			public static readonly Guid EndDate = new Guid("da997729-07e2-40aa-a1a0-c08bc4dde481");
			public static readonly Guid CheckDate = new Guid("c1b6c54d-3ef1-4e50-92fb-1d12bc223827");
			public static readonly Guid Description = new Guid("ce55435f-f781-4e20-bc04-5458c7870f4c");
			public static readonly Guid Progress = new Guid("f1c3091f-2fff-48d7-a962-cf8d6b08bdd2");
			public static readonly Guid Duration = new Guid("9f733670-5f3b-4554-b023-e4d450ab0c00");
			public static readonly Guid DurationInDays = new Guid("488646b9-a912-468f-a791-e9e68774215f");
			public static readonly Guid StartFixed = new Guid("7ab508fa-14cf-4679-9ea7-86ec803b8203");
			public static readonly Guid EndFixed = new Guid("7e765e0a-e839-4886-8711-9e29fad77e58");
			public static readonly Guid Priority = new Guid("d07632e8-4585-4fad-a009-ca390e9e3d02");
			public static readonly Guid ActualStartDate = new Guid("2f457df1-246d-4d23-a332-53f387940ba9");
			public static readonly Guid ActualEndDate = new Guid("a93f9644-3e24-4a59-9eb9-d200c83044ee");
			public static readonly Guid ExpectedEndDate = new Guid("269ea426-4432-45b2-a942-e7c8cac7a806");
			public static readonly Guid CustomExpectedStartDate = new Guid("be4a7446-09f5-4e5f-857c-d748a9202f50");
			public static readonly Guid CustomExpectedEndDate = new Guid("2bb9a591-4b14-4fad-aff3-1b891b33fb6b");
			public static readonly Guid ActualDuration = new Guid("09c13afc-843a-4946-834c-fadda479415d");
			public static readonly Guid ActualDurationInDays = new Guid("237413e3-2df5-4321-90a4-0b1f5d33f7cb");
			/// <summary>
			/// Номер
			/// </summary>
			public static readonly Guid Number = new Guid("84add0b2-d032-4663-871e-4ef5df39e782");

			/// <summary>
			/// Признак, что логическая ЧТ
			/// </summary>
			public static readonly Guid IsMarker = new Guid("3d7dff40-061e-4020-a7b6-8822a9e29f56");

			/// <summary>
			/// План в днях
			/// </summary>
			public static readonly Guid PlanInDays = new Guid("fbd6dde2-9a3a-4a24-8f9b-79401b0222f1");

			/// <summary>
			/// Трудоемкость
			/// </summary>
			public static readonly Guid Workload = new Guid("05730f2a-90bd-4f8c-bbce-402b711ddc95");

			/// <summary>
			/// Суммарная трудоемкость
			/// </summary>
			public static readonly Guid SummaryWorkLoad = new Guid("93b19d31-f9e1-4c6a-89fb-3145bf65e1ed");

			/// <summary>
			/// Идентификатор результирующего элемента
			/// </summary>
			public static readonly Guid ActualElementId = new Guid("2fcb4f00-bc27-4fed-a7b3-1b8c4f1c3c6b");

			public static readonly Guid State = new Guid("59dc0609-e4a8-4a40-8502-b03b94cc51b0");

			/// <summary>
			/// Суммарная трудоемкость (план)
			/// </summary>
			public static readonly Guid SummaryPlannedResourcesWorkLoad = new Guid("cde1942c-ffc6-4654-9a2a-8f0b3a0a8e14");

			/// <summary>
			/// Суммарная трудоемкость (факт)
			/// </summary>
			public static readonly Guid SummaryActualResourcesWorkLoad = new Guid("c44243f0-f2eb-45de-9cfd-580a83069a8a");

			/// <summary>
			/// Способ расчета прогресска
			/// </summary>
			public static readonly Guid ProgressSetMethod = new Guid("8d9938dd-dd6e-45fb-b01d-ad92d6600ba2");

			/// <summary>
			/// Остаточная трудоемкость ресурсов
			/// </summary>
			public static readonly Guid ResidualResourcesWorkLoad = new Guid("ebfb3d33-a6e3-4ed8-b015-cc6539ecef79");

			/// <summary>
			/// Пространство планирования
			/// </summary>
			public static readonly Guid PlanningSpace = new Guid("fd123c69-7945-487a-a854-884ef68f1036");

			/// <summary>
			/// Способ расчета трудоемкости
			/// </summary>
			public static readonly Guid WorkloadSetMethod = new Guid("72d3154d-cddb-4b0d-aeb8-3a63ad6214ea");

			/// <summary>
			/// Автозапуск
			/// </summary>
			public static readonly Guid Autorun = new Guid("1a44f616-a5fe-471c-aca3-d3875f124b54");

			/// <summary>
			/// Используются права доступа
			/// </summary>
			public static readonly Guid IsAccessesUsed = new Guid("106bf511-dd62-476c-9ac5-22fd1387d78a");

			public static readonly Guid OrderCount = new Guid("cad7b6f3-bc33-4fff-8504-073e8fca457b");

			public static readonly Guid SpecificationCount = new Guid("96cee648-07cb-494e-bb1b-b25192fde966");

			/// <summary>
			/// Цвет ЧКС
			/// </summary>
			public static readonly Guid Color = new Guid("a7800412-a9e1-4915-8495-94a54fc1e661");

			/// <summary>
			/// Контур ЧКС
			/// </summary>
			public static readonly Guid Figure = new Guid("51727144-ca11-4bfe-9c1e-939b2dc1369b");

			/// <summary>
			/// Отступ
			/// </summary>
			public static readonly Guid Offset = new Guid("fd9f56be-81d3-4390-8d42-b81e37790c42");

			/// <summary>
			/// Сдвиг в рамках шага
			/// </summary>
			public static readonly Guid OffsetInStep = new Guid("4bcced24-9465-49d9-b378-2a3c4321043f");

			/// <summary>
			/// Тип сдвига в рамках шага
			/// </summary>
			public static readonly Guid OffsetType = new Guid("21cac069-e8cf-4ece-8c91-08ab3fd97073");

			/// <summary>
			/// Фактическая трудоемкость
			/// </summary>
			public static readonly Guid ActualWorkLoad = new Guid("1f6f7297-4fa5-4be6-ae96-61fc379bd5f9");

			/// <summary>
			/// Суммарная фактическая трудоемкость
			/// </summary>
			public static readonly Guid SummaryActualWorkLoad = new Guid("d2bf3311-a8ec-43e6-9bd6-33b813c26fcc");

			/// <summary>
			/// Способ отправки заданий ("ВСЯ ИЕРАРХИЯ", "УЗЕЛ", "ПРОСТО в очередь")
			/// </summary>
			public static readonly Guid TaskSendMode = new Guid("fff45730-94f8-4cd4-a014-a98b216894c8");
			/// <summary>
			/// Правило включения
			/// </summary>
			public static readonly Guid InclusionRulesetId = new Guid("40b4c674-55f3-4091-b871-8b4efd9d9a4b");
			/// <summary>
			/// Отображать на схеме проезда
			/// </summary>
			public static readonly Guid ShowOnRoadMap = new Guid("a44c57fd-7c3c-4f58-b1c3-7a51deeeaee6");
		}
		/// <summary>
		/// Используемые ключи связей
		/// </summary>
		public class RelationKeys
		{
			/// <summary>
			/// Relation GUIDs must match the stored link definitions; Calendar is used both by the
			/// plain Calendar property and by StorageCalendar.
			/// </summary>
			public static readonly Guid TaskDependencies = new Guid("bc4b1315-d8c3-4f3c-8479-959fe22dd48f");
			public static readonly Guid Calendar = new Guid("3f3202e4-8b88-4517-8273-52f826b78489");
			public static readonly Guid ProjectElementResLinks = new Guid("1a22ee46-5438-4caa-8b75-8a8a37b74b7e");
			public static readonly Guid Answerable = new Guid("063df6fa-3889-4300-8c7a-3ce8408a931a");
			public static readonly Guid Controller = new Guid("fa2984a0-cf11-457b-9d6e-248093387e66");
			public static readonly Guid PredefinedResources = new Guid("58d2e256-5902-4ed4-a594-cf2ba7bd4770");
			public static readonly Guid Labels = new Guid("df3401e2-7dc6-4541-8033-0188a8c4d4bf");
			public static readonly Guid StyleSet = new Guid("2fdf7b6d-011c-4c52-9bb3-7c1128233cfe");
			public static readonly Guid CalendarChanges = new Guid("751e602a-3542-4482-af40-ad78f90557ad");
			public static readonly Guid Plan = new Guid("f9bac123-4d8f-4fe2-bc98-5f945de89d4c");
			public static readonly Guid Accesses = new Guid("68989495-719e-4bf3-ba7c-d244194890d5");
			public static readonly Guid AdditionalInformation = new Guid("339ffc33-55b2-490f-b608-a910c1f59f51");
			public static readonly Guid LinkedControlPoints = new Guid("7b8ee4e5-7b45-4d0d-b85f-24b5bab88cbe");
			public static readonly Guid Assignments = new Guid("fd820875-c5d1-4534-9d4c-f0255c2588a8");
		}

		/// <summary>
		/// Связи объекта "один ко многим" и "один к одному" (краткая запись Links.ToMany и Links.ToOne).
		/// </summary>
		protected OneToManyRelationManager ToMany => Links.ToMany;

		protected OneToOneLinkManager ToOne => Links.ToOne;

		/// <summary>
		/// Same relation as ProjectElementResLinks, but filtered to ResourcesUsedReferenceObject;
		/// linked objects of another type are not returned here.
		/// </summary>
		public IEnumerable<ResourcesUsedReferenceObject> UsedResources => ToMany[RelationKeys.ProjectElementResLinks].GetLinkedObjects<ResourcesUsedReferenceObject>();

		/// <summary>
		/// Same relation as AssignmentsLink, typed to ProjectAssignmentReferenceObject; use
		/// AssignmentsLink to see the untyped collection.
		/// </summary>
		public IEnumerable<ProjectAssignmentReferenceObject> Assignments => ToMany[RelationKeys.Assignments].GetLinkedObjects<ProjectAssignmentReferenceObject>();

		/// <summary>
		/// Календарь из хранилища
		/// </summary>
		public CalendarReferenceObject StorageCalendar
		{
			// Reads the Calendar link through the storage helper rather than GetObject; the result
			// is null when no calendar is linked or the linked object is not a
			// CalendarReferenceObject.
			get => this.GetStorageLinkedObject<ReferenceObject>(RelationKeys.Calendar) as CalendarReferenceObject;
			// The third argument true is passed on to the storage helper; its effect is decided
			// there.
			set => this.SetStorageLinkedObject(RelationKeys.Calendar, value, true);
		}

		/// <summary>
		/// Тип объекта
		/// </summary>
		public new ProjectManagementType Class => (ProjectManagementType)base.Class;

		/// <summary>
		/// Взаимосвязи задания 
		/// </summary>
		public ReferenceObjectCollection TaskDependencies => ToMany[RelationKeys.TaskDependencies].Objects;

		/// <summary>
		/// Календарь
		/// </summary>
		public CalendarReferenceObject Calendar
		{
			// Returns null both when nothing is linked and when the linked object is of another
			// type.
			get => GetObject(RelationKeys.Calendar) as CalendarReferenceObject;
			set => SetLinkedObject(RelationKeys.Calendar, value);
		}

		/// <summary>
		/// Привязанные к проекту ресурсы
		/// </summary>
		public ReferenceObjectCollection ProjectElementResLinks => ToMany[RelationKeys.ProjectElementResLinks].Objects;

		/// <summary>
		/// Упоминаемые в плане ресурсы
		/// </summary>
		public ReferenceObjectCollection PredefinedResources => ToMany[RelationKeys.PredefinedResources].Objects;

		/// <summary>
		/// Контрольные точки
		/// </summary>
		public ReferenceObjectCollection LinkedControlPoints => ToMany[RelationKeys.LinkedControlPoints].Objects;

		/// <summary>
		/// Отобранные работы
		/// </summary>
		public ReferenceObjectCollection AssignmentsLink => ToMany[RelationKeys.Assignments].Objects;
		
		/// <summary>
		/// Создать запись для Взаимосвязи задания 
		/// </summary>
		/// <param name="listObjectClass">Класс создаваемой записи</param>
		/// <returns>Созданный объект или null</returns>
		public ReferenceObject CreateTaskDependencies(Guid listObjectClass)
		{
			// The Guid overload goes through the owner's CreateListObject; the ClassObject
			// overload below creates the object directly in the link's reference, so the two take
			// different paths.
			return CreateListObject(RelationKeys.TaskDependencies, listObjectClass);
		}

		/// <summary>
		/// Создать запись для Взаимосвязи задания 
		/// </summary>
		/// <param name="listObjectClass">Класс создаваемой записи</param>
		/// <returns>Созданный объект или null</returns>
		public ReferenceObject CreateTaskDependencies(ClassObject listObjectClass)
		{
			// Throws if TaskDependencies is not a to-many relation of this object, because the
			// indexer result is used without a check.
			return ToMany[RelationKeys.TaskDependencies].LinkReference.CreateReferenceObject(listObjectClass);
		}

		/// <summary>
		/// Добавить связанный объект в поле Привязанные к проекту ресурсы
		/// </summary>
		/// <param name="newLinkedObject">Связанный объект, который должен быть добавлен</param>
		/// <returns>Добавленный связанный объект, или null в случае ошибки</returns>
		public ReferenceObject AddProjectElementResLinks(ReferenceObject newLinkedObject)
		{
			// Returns null on failure rather than throwing, per the method contract; callers must
			// check the result.
			return AddLinkedObject(RelationKeys.ProjectElementResLinks, newLinkedObject);
		}

		/// <summary>
		/// Удалить связанный объект из поля Привязанные к проекту ресурсы
		/// </summary>
		/// <param name="linkedObject">Удаляемый связанный объект</param>
		public bool RemoveProjectElementResLinks(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.ProjectElementResLinks, linkedObject);
		}

		/// <summary>
		/// Добавить связанный объект в поле Упоминаемые в плане ресурсы
		/// </summary>
		/// <param name="newLinkedObject">Связанный объект, который должен быть добавлен</param>
		/// <returns>Добавленный связанный объект, или null в случае ошибки</returns>
		public ReferenceObject AddPredefinedResources(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.PredefinedResources, newLinkedObject);
		}

		/// <summary>
		/// Удалить связанный объект из поля Упоминаемые в плане ресурсы
		/// </summary>
		/// <param name="linkedObject">Удаляемый связанный объект</param>
		public bool RemovePredefinedResources(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.PredefinedResources, linkedObject);
		}

		/// <summary>
		/// Добавить связанный объект в поле Отобранные работы
		/// </summary>
		/// <param name="newLinkedObject">Связанный объект, который должен быть добавлен</param>
		/// <returns>Добавленный связанный объект, или null в случае ошибки</returns>
		public ReferenceObject AddAssignment(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.Assignments, newLinkedObject);
		}

		/// <summary>
		/// Удалить связанный объект из поля Отобранные работы
		/// </summary>
		/// <param name="linkedObject">Удаляемый связанный объект</param>
		public bool RemoveAssignment(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.Assignments, linkedObject);
		}

		/// <summary>
		/// Создать запись для Меток
		/// </summary>
		/// <param name="listObjectClass">Класс создаваемой записи</param>
		/// <returns>Созданный объект или null</returns>
		public ReferenceObject CreateLabel(Guid listObjectClass)
		{
			return CreateListObject(RelationKeys.Labels, listObjectClass);
		}

		/// <summary>
		/// Создать запись для Меток
		/// </summary>
		/// <param name="listObjectClass">Класс создаваемой записи</param>
		/// <returns>Созданный объект или null</returns>
		public ReferenceObject CreateLabel(ClassObject listObjectClass)
		{
			return ToMany[RelationKeys.Labels].LinkReference.CreateReferenceObject(listObjectClass);
		}

		/// <summary>
		/// Набор графических стилей
		/// </summary>
		public StyleSetObject StyleSet
		{
			// Null when no style set is linked or the linked object is not a StyleSetObject; see
			// GetStyleSetFromStaticCache for a lookup through the storage's style reference.
			get => GetObject(RelationKeys.StyleSet) as StyleSetObject;
			set => SetLinkedObject(RelationKeys.StyleSet, value);
		}

		/// <summary>
		/// Изменения календаря работ и графиков
		/// </summary>
		public ReferenceObject CreateCalendarChange(Guid listObjectClass)
		{
			return CreateListObject(RelationKeys.CalendarChanges, listObjectClass);
		}

		/// <summary>
		/// Изменения календаря работ и графиков
		/// </summary>
		public ReferenceObject CreateCalendarChange(ClassObject listObjectClass)
		{
			return ToMany[RelationKeys.CalendarChanges].LinkReference.CreateReferenceObject(listObjectClass);
		}
		
		public User Answerable
		{
			// The as-cast gives null when the linked object is not a User, so a non-null link can
			// still read as null.
			get => ToOne[RelationKeys.Answerable].LinkedObject as User;
			// A value of null is passed on to SetLinkedObject unchanged; what that does to the
			// link is decided there.
			set => ToOne[RelationKeys.Answerable].SetLinkedObject(value);
		}

		public User Controller
		{
			get => ToOne[RelationKeys.Controller].LinkedObject as User;
			set => ToOne[RelationKeys.Controller].SetLinkedObject(value);
		}

		/// <summary>
		/// Creates an entry in the Accesses list, which carries the rights checked by HasAccess in
		/// IsReadOnly.
		/// </summary>
		public ReferenceObject CreateAccessObject(Guid listObjectClass)
		{
			return CreateListObject(RelationKeys.Accesses, listObjectClass);
		}

		public ReferenceObject CreateAccessObject(ClassObject listObjectClass)
		{
			return ToMany[RelationKeys.Accesses].LinkReference.CreateReferenceObject(listObjectClass);
		}

		/// <summary>
		/// Добавить связанный объект в поле Контрольные точки
		/// </summary>
		/// <param name="newLinkedObject">Связанный объект, который должен быть добавлен</param>
		/// <returns>Добавленный связанный объект, или null в случае ошибки</returns>
		public ReferenceObject AddLinkedControlPoints(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.LinkedControlPoints, newLinkedObject);
		}

		/// <summary>
		/// Удалить связанный объект из поля Контрольные точки
		/// </summary>
		/// <param name="linkedObject">Удаляемый связанный объект</param>
		public bool RemoveLinkedControlPoints(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.LinkedControlPoints, linkedObject);
		}

		/// <summary>
		/// Набор стилей
		/// </summary>
		public StyleSetObject GetStyleSetFromStaticCache()
		{
			// Both the missing storage (null-conditional) and a result that is not a
			// StyleSetsReference end in null here.
			var styleReference = Reference.FindStorageInReference()?.Get(StyleSetsReference.ReferenceId, true) as StyleSetsReference;
			// Without the style reference the link cannot be resolved, so the method returns null
			// instead of falling back to the StyleSet property.
			if (styleReference == null)
				return null;
            // Resolves the StyleSet link against the storage's style reference instead of this
            // object's own reference.
            return ToOne[RelationKeys.StyleSet].GetObjectFromReference(styleReference) as StyleSetObject;
		}

		/// <summary>
		/// Создаёт слой справочника
		/// </summary>
		/// <returns></returns>
		protected override ReferenceObjectParameters CreateParameters()
		{
			// Hooks in the layer whose CreateParameter and IsReadOnly override the defaults for
			// this catalog.
			return new ProjectManagementReferenceObjectParameters(this);
		}

		/// <summary>
		/// Internal: instances are created only from within this assembly, tied to their owning
		/// reference.
		/// </summary>
		internal ProjectManagementReferenceObject(ProjectManagementReference reference) : base(reference)
		{
		}
	}
}
