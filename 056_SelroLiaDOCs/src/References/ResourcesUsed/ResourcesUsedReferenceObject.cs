using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.CalendarChanges;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.References.ResourcesUsed
{
	/// <summary>
	/// Запись справочника "Используемые ресурсы": ресурс, занятый элементом проекта с даты начала
	/// по дату окончания в количестве Number, в плановой или фактической категории.
	/// </summary>
	public class ResourcesUsedReferenceObject : SpecialReferenceObject<ResourcesUsedReference>
	{
		/// <summary>
		/// Ключи полей. Ни один файл не даёт их идентификаторов: это UUID версии 5 (пространство URL)
		/// полного имени члена.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("cb0dff74-a7f1-53dc-adc6-d40de6b13883");
			public static readonly Guid StartDate = new Guid("5268391b-b628-5955-a60d-ed348c6927ba");
			public static readonly Guid EndDate = new Guid("82afbfe8-a2e6-5ec4-b482-5f5ea88a45bd");
			public static readonly Guid Number = new Guid("0e93eac9-303b-5c3f-9a80-46ba1397ea9d");
			public static readonly Guid FixNumber = new Guid("1966c45d-9b65-53dd-9308-9ef7c26f33ee");
			public static readonly Guid GroupUsed = new Guid("8aa61af8-5c9a-5b0b-8dac-89029c7c7a9c");
			public static readonly Guid Index = new Guid("b47a71be-3905-5e50-b290-ee56571437fb");
			public static readonly Guid UtilisationInPercent = new Guid("2c64c9d2-cf41-5d87-88be-8765d3ef3ab5");
			public static readonly Guid PlanningSpace = new Guid("1592e13a-dd3d-577b-8454-566119c35839");
		}

		/// <summary>
		/// Ключи связей. Связи с элементом проекта и с ресурсом те же, что их другие концы называют
		/// (ProjectManagementReferenceObject.RelationKeys.ProjectElementResLinks,
		/// ProjectResourcesReferenceObject.RelationKeys.ResourcesLink); остальные — UUID версии 5.
		/// </summary>
		public class RelationKeys
		{
			public static readonly Guid PlanningCategoryLink = new Guid("20208792-f1be-594d-a97a-570dbf4a3102");
			public static readonly Guid ProjectElementResLinks = ProjectManagementReferenceObject.RelationKeys.ProjectElementResLinks;
			public static readonly Guid ResourceGroupLink = new Guid("7a02cece-9afe-524b-968a-f470828a7264");
			public static readonly Guid ResourcesLink = ProjectResources.ProjectResourcesReferenceObject.RelationKeys.ResourcesLink;
			public static readonly Guid UnitLink = new Guid("73412852-6638-5fc9-8c92-98bd73e3bf60");
		}

		private static readonly Dictionary<Guid, CalendarChangesReference> _calendarChangesByProject =
			new Dictionary<Guid, CalendarChangesReference>();

		protected ResourcesManager _resourcesManager;

		internal ResourcesUsedReferenceObject(ResourcesUsedReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Сообщает о дне, выходящем за рабочее время календаря ресурса.
		/// </summary>
		public event ResourceUsingOutOfDateEventHandler ResourceUsingOutOfDate;

		public event ParameterChangedEventHandler ParameterChanged;

		public new ResourcesUsedType Class => (ResourcesUsedType)base.Class;

		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		public DateTimeParameter StartDate => (DateTimeParameter)this[FieldKeys.StartDate];

		public DateTimeParameter EndDate => (DateTimeParameter)this[FieldKeys.EndDate];

		public DoubleParameter Number => (DoubleParameter)this[FieldKeys.Number];

		public BooleanParameter FixNumber => (BooleanParameter)this[FieldKeys.FixNumber];

		/// <summary>
		/// Порядок записи: записи с одним индексом идут параллельно, с разными — друг за другом.
		/// </summary>
		public Int32Parameter Index => (Int32Parameter)this[FieldKeys.Index];

		public GuidParameter PlanningSpace => (GuidParameter)this[FieldKeys.PlanningSpace];

		/// <summary>
		/// Элемент проекта, использующий ресурс.
		/// </summary>
		public ReferenceObject ProjectElementResLinks
		{
			get => GetObject(RelationKeys.ProjectElementResLinks);
			set => SetLinkedObject(RelationKeys.ProjectElementResLinks, value);
		}

		public ProjectResources.ProjectResourcesReferenceObject Resource
		{
			get => GetObject(RelationKeys.ResourcesLink) as ProjectResources.ProjectResourcesReferenceObject;
			set => SetLinkedObject(RelationKeys.ResourcesLink, value);
		}

		public ReferenceObject ResourceGroupLink
		{
			get => GetObject(RelationKeys.ResourceGroupLink);
			set => SetLinkedObject(RelationKeys.ResourceGroupLink, value);
		}

		public ReferenceObject UnitLink
		{
			get => GetObject(RelationKeys.UnitLink);
			set => SetLinkedObject(RelationKeys.UnitLink, value);
		}

		/// <summary>
		/// Единица записи: единица её ресурса для стандартной единицы (нет такой у ресурса - единица снимается).
		/// </summary>
		public void SetUnitByStandartUnit(Model.References.Units.Unit standartUnit)
		{
			UnitLink = Resource?.GetUnitByStandartUnit(standartUnit);
		}

		/// <summary>
		/// Категория планирования (плановая, фактическая или пользовательская), в которой хранится запись.
		/// </summary>
		public PlanningCategory StoragePlanningCategory
		{
			get => GetObject(RelationKeys.PlanningCategoryLink) as PlanningCategory;
			set => SetLinkedObject(RelationKeys.PlanningCategoryLink, value);
		}

		public bool IsPlanned => StoragePlanningCategory?.SystemFields.Guid == PlanningCategoriesReference.PlanCategoryGuid;

		public bool IsActual => StoragePlanningCategory?.SystemFields.Guid == PlanningCategoriesReference.ActualCategoryGuid;

		/// <summary>
		/// Элемент проекта записи.
		/// </summary>
		public ProjectElement Project => ProjectElementResLinks as ProjectElement;

		/// <summary>
		/// Признак, что количество надо пересчитать (выставляет и снимает менеджер ресурсов).
		/// </summary>
		public bool IsNeedToRecalc { get; set; }

		public bool HasResourceManager => _resourcesManager != null;

		/// <summary>
		/// Менеджер ресурсов, которому передана запись, иначе менеджер её проекта.
		/// </summary>
		public ResourcesManager ResourceManager => _resourcesManager ?? Project?.ResourcesManager;

		/// <summary>
		/// Рабочее время ресурса записи.
		/// </summary>
		public WorkTimeManager ResourceTimeManager => ResourceManager?.GetWMByRU(this);

		protected static bool IsRecalcLocked => ResourcesUsedReference.IsRecalcLocked;

		public void SetResourcesManager(ResourcesManager resourcesManager)
		{
			_resourcesManager = resourcesManager;
		}

		/// <summary>
		/// Запись числится в группе, только если её ресурс лежит в группе записи; у ресурса без
		/// группы записи её нет.
		/// </summary>
		public bool CheckGroup()
		{
			var resource = Resource;
			var group = ResourceGroupLink;
			if (resource == null || group == null)
				return true;

			for (var parent = resource.Parent; parent != null; parent = parent.Parent)
			{
				if (parent == group)
					return true;
			}

			return resource.Parents != null && resource.Parents.Contains(group);
		}

		/// <summary>
		/// Ресурс с несколькими родителями — проектная группа, и группа записи неоднозначна.
		/// </summary>
		public bool HasAmbiguousGroup()
		{
			return (Resource as ProjectResources.ProjectResourcesReferenceObject)?.HasAmbiguousGroup() ?? false;
		}

		/// <summary>
		/// Нужен ли пересчёт количества: признак записи или неверное количество по рабочему времени.
		/// </summary>
		public bool NeedToRecalc(ResourcesManager resourcesManager)
		{
			if (IsNeedToRecalc)
				return true;

			if (FixNumber.Value || resourcesManager == null || !(this is NonExpendableResourcesUsedReferenceObject nonExpendable))
				return false;

			double utilisation = nonExpendable.UtilisationInPercent.Value;
			double number = utilisation * resourcesManager.CalcWorkTimeWithCheckingChanges(nonExpendable,
				StartDate.Value, EndDate.Value, System.Threading.CancellationToken.None);
			return Math.Abs(number - Number.Value) > 1e-6;
		}

		/// <summary>
		/// Ставит записи даты элемента проекта.
		/// </summary>
		public void SetDatesFromProjectElement(ProjectElement projectElement)
		{
			if (projectElement == null)
				return;

			StartDate.Value = projectElement.StartDate.Value;
			EndDate.Value = projectElement.EndDate.Value;
		}

		public virtual List<int> GetPredefinedResourcesIDs()
		{
			var project = Project;
			var service = project?.Project != null
				? PredefinedResourcesServiceFactory.GetPredefinedResourcesService(project.Project)
				: null;
			return service?.GetPredefinedResourcesIDs(project, this) ?? new List<int>();
		}

		public virtual void CorrectStartEndTime(ParameterInfo parameterInfo)
		{
		}

		public virtual void SetGroupUsedGuid(Guid groupUsedGuid)
		{
		}

		internal virtual double GetValueForInterval(DateTime start, DateTime end)
		{
			return ResourceManager?.GetValueForInterval(new[] { this }, start, end, System.Threading.CancellationToken.None) ?? 0;
		}

		internal virtual double GetLimitForInterval(DateTime start, DateTime end)
		{
			return GetValueForInterval(start, end);
		}

		internal virtual ReferenceObject CreateCopy(DateTime start, DateTime end, double value, PlanningCategory category)
		{
			return null;
		}

		/// <summary>
		/// Учитывается ли запись в сумме плановых (true) или фактических (false) ресурсов.
		/// </summary>
		internal virtual bool IsSummaryValueRu(bool isPlannedRu)
		{
			return isPlannedRu ? IsPlanned : IsActual;
		}

		internal virtual void MoveResourceUsing(WorkTimeManager workTimeManager, int days, bool forward)
		{
		}

		internal virtual void MoveStartToDate(DateTime start)
		{
			var duration = EndDate.Value - StartDate.Value;
			StartDate.Value = start;
			EndDate.Value = start + duration;
		}

		internal virtual void MoveEndToDate(DateTime end)
		{
			var duration = EndDate.Value - StartDate.Value;
			EndDate.Value = end;
			StartDate.Value = end - duration;
		}

		/// <summary>
		/// Для записи с нефиксированным количеством окончание считается по количеству и рабочему
		/// времени ресурса: количество часов работы от начала.
		/// </summary>
		protected void UpdateFixedRuEndDate()
		{
			var workTimeManager = ResourceTimeManager;
			if (workTimeManager == null || Project?.Project == null || !Project.Project.CalcTimeByResources || !IsPlanned)
				return;

			var end = workTimeManager.CalcTaskEndTime(StartDate.Value, TimeSpan.FromHours(Number.Value));
			if (end != EndDate.Value)
				EndDate.Value = end;
		}

		/// <summary>
		/// Трудоёмкость ресурсов элемента проекта считается при чтении; элемент сообщает, что она изменилась.
		/// </summary>
		protected void UpdateProjectElementResourcesWorkLoad()
		{
			Project?.UpdateResourcesSummaryWorkLoad();
		}

		protected void RaiseParameterChanged(Parameter parameter)
		{
			ParameterChanged?.Invoke(this, new ParameterChangedEventArgs(parameter.ParameterInfo));
		}

		protected void RaiseResourceUsingOutOfDate(DateTime date, Reference reference, ClassObject classObject)
		{
			ResourceUsingOutOfDate?.Invoke(date, reference, classObject);
		}

		/// <summary>
		/// Изменения календаря проекта записи, уже найденные для этого проекта другой записью.
		/// </summary>
		protected CalendarChangesReference GetRefFromDictionary()
		{
			var project = Project;
			if (project == null)
				return null;

			lock (_calendarChangesByProject)
				return _calendarChangesByProject.TryGetValue(project.SystemFields.Guid, out var reference) ? reference : null;
		}

		protected void AddRefToDictionary(CalendarChangesReference reference)
		{
			var project = Project;
			if (project == null || reference == null)
				return;

			lock (_calendarChangesByProject)
				_calendarChangesByProject[project.SystemFields.Guid] = reference;
		}
	}
}
