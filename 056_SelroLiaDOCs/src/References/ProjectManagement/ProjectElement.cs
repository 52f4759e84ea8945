using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References.Labels;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagementAccess;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.ProjectManagement.Parameters;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.References.ProjectManagement
{
	/// <summary>
	/// Элемент проекта: проект, работа, контрольная точка. Общий предок объектов справочника
	/// "Управление проектами", которые планируются по датам.
	/// </summary>
	public class ProjectElement : ProjectManagementReferenceObject, ITask
	{
		/// <summary>
		/// Режим проверки смены состояния: только сам элемент или вместе с иерархией.
		/// </summary>
		public enum CheckChangeStateMode
		{
			Local,
			Hierarchy
		}

		public event ParameterChangedEventHandler ParameterChanged;

		internal ProjectElement(ProjectManagementReference reference)
			: base(reference)
		{
		}

		#region Параметры

		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		public StringParameter Denotation => (StringParameter)this[FieldKeys.Denotation];

		public TaskNumberParameter Number => (TaskNumberParameter)this[FieldKeys.Number];

		public DateTimeParameter StartDate => (DateTimeParameter)this[FieldKeys.StartDate];

		public DateTimeParameter EndDate => (DateTimeParameter)this[FieldKeys.EndDate];

		public DateTimeParameter CheckDate => (DateTimeParameter)this[FieldKeys.CheckDate];

		public DateTimeParameter ActualStartDate => (DateTimeParameter)this[FieldKeys.ActualStartDate];

		public DateTimeParameter ActualEndDate => (DateTimeParameter)this[FieldKeys.ActualEndDate];

		/// <summary>
		/// Длительность в тиках рабочего времени.
		/// </summary>
		public Int64Parameter Duration => (Int64Parameter)this[FieldKeys.Duration];

		/// <summary>
		/// Длительность в шагах плана (днях).
		/// </summary>
		public Int32Parameter DurationInDays => (Int32Parameter)this[FieldKeys.DurationInDays];

		public Int64Parameter ActualDuration => (Int64Parameter)this[FieldKeys.ActualDuration];

		public BooleanParameter StartFixed => (BooleanParameter)this[FieldKeys.StartFixed];

		public BooleanParameter EndFixed => (BooleanParameter)this[FieldKeys.EndFixed];

		public Int32Parameter Priority => (Int32Parameter)this[FieldKeys.Priority];

		public ProgressParameter Progress => (ProgressParameter)this[FieldKeys.Progress];

		public BooleanParameter IsMarker => (BooleanParameter)this[FieldKeys.IsMarker];

		public DoubleParameter Workload => (DoubleParameter)this[FieldKeys.Workload];

		public SummaryWorkLoadParameter SummaryWorkLoad => (SummaryWorkLoadParameter)this[FieldKeys.SummaryWorkLoad];

		public SummaryPlannedResourcesWorkLoadParameter SummaryPlannedResourcesWorkLoad =>
			(SummaryPlannedResourcesWorkLoadParameter)this[FieldKeys.SummaryPlannedResourcesWorkLoad];

		public SummaryActualResourcesWorkLoadParameter SummaryActualResourcesWorkLoad =>
			(SummaryActualResourcesWorkLoadParameter)this[FieldKeys.SummaryActualResourcesWorkLoad];

		/// <summary>
		/// Фактическая трудоемкость.
		/// </summary>
		public double ActualWorkLoad => ((DoubleParameter)this[FieldKeys.ActualWorkLoad]).Value;

		/// <summary>
		/// Идентификатор элемента, из которого создан план (для элементов плана).
		/// </summary>
		public GuidParameter ActualElementId => (GuidParameter)this[FieldKeys.ActualElementId];

		public GuidParameter InclusionRulesetId => (GuidParameter)this[FieldKeys.InclusionRulesetId];

		public BooleanParameter ShowOnRoadMap => (BooleanParameter)this[FieldKeys.ShowOnRoadMap];

		public ProjectElementState State
		{
			get => (ProjectElementState)(int)this[FieldKeys.State].Value;
			set => this[FieldKeys.State].Value = (int)value;
		}

		public AutorunType Autorun
		{
			get => (AutorunType)(int)this[FieldKeys.Autorun].Value;
			set => this[FieldKeys.Autorun].Value = (int)value;
		}

		#endregion

		#region Иерархия

		/// <summary>
		/// Родительский элемент проекта; null у корня и у элемента, лежащего в папке.
		/// </summary>
		public new ProjectElement Parent => base.Parent as ProjectElement;

		/// <summary>
		/// Проект, которому принадлежит элемент: сам элемент, если он проект, иначе ближайший
		/// проект среди родителей.
		/// </summary>
		public Project Project
		{
			get
			{
				for (ProjectElement element = this; element != null; element = element.Parent)
				{
					if (element is Project project)
						return project;
				}

				return null;
			}
		}

		/// <summary>
		/// Все потомки элемента в иерархии проекта.
		/// </summary>
		/// <param name="element">Элемент, потомки которого нужны.</param>
		/// <param name="reload">Перечитать ли потомков с сервера.</param>
		public static IEnumerable<ProjectElement> GetDescendants(ProjectElement element, bool reload)
		{
			return element.Children.RecursiveLoad(reload).OfType<ProjectElement>();
		}

		#endregion

		#region Связи

		/// <summary>
		/// Права доступа к элементу (список пользователей и их прав).
		/// </summary>
		public ReferenceObjectCollection<ProjectManagementAccessObject> Accesses =>
			ToMany[RelationKeys.Accesses].Objects as ReferenceObjectCollection<ProjectManagementAccessObject>;

		/// <summary>
		/// Изменения календаря работ и графиков элемента.
		/// </summary>
		public ReferenceObjectCollection CalendarChanges => ToMany[RelationKeys.CalendarChanges].Objects;

		/// <summary>
		/// Метки элемента.
		/// </summary>
		public IEnumerable<LabelObject> LabelObjects => ToMany[RelationKeys.Labels].Objects.OfType<LabelObject>();

		/// <summary>
		/// Объект, связанный с элементом через связь, которую задаёт тип элемента.
		/// </summary>
		public ReferenceObject LinkedObject
		{
			get
			{
				var linkGroup = Class.LinkGroup;
				return linkGroup == null ? null : GetObject(linkGroup.Guid);
			}
		}

		/// <summary>
		/// Ставит связанный объект элемента по связи, которую задаёт тип элемента.
		/// </summary>
		public void SetTaskLinkedObject(DesktopObject linkedObject)
		{
			var linkGroup = Class.LinkGroup;
			if (linkGroup != null)
				SetLinkedObject(linkGroup.Guid, linkedObject as ReferenceObject);
		}

		/// <summary>
		/// Признак, что при создании по связанному объекту нужно перенести его параметры.
		/// </summary>
		public bool SyncParameters { get; set; }

		/// <summary>
		/// Проверять ли состояние плана при изменении элемента.
		/// </summary>
		public bool CheckPlanStategOnEdit { get; set; } = true;

		#endregion

		#region Планирование

		/// <summary>
		/// Менеджер рабочего времени: по календарю элемента, если он задан, иначе по проекту.
		/// </summary>
		public virtual WorkTimeManager WorkTimeManager
		{
			get
			{
				CalendarReferenceObject calendar = Calendar;
				if (calendar == null)
					return Project?.WorkTimeManager;

				calendar.LoadWorkingTimes();
				return calendar.WorkTimeManager;
			}
		}

		public virtual ResourcesManager ResourcesManager => Project?.ResourcesManager;

		public virtual bool HasResourcesManager => Project?.HasResourcesManager ?? false;

		/// <summary>
		/// Даты до последнего перемещения (для расчёта сдвига зависимых работ).
		/// </summary>
		public DateTime LastOriginalStartDate { get; private set; } = DateTime.MinValue;

		public DateTime LastOriginalEndDate { get; private set; } = DateTime.MinValue;

		/// <summary>
		/// Начало можно менять, если оно не зафиксировано и работа ещё не начата фактически.
		/// </summary>
		public bool AllowModifyStartDate => !StartFixed.Value && ActualStartDate.IsEmpty;

		/// <summary>
		/// Окончание можно менять, если оно не зафиксировано и работа ещё не завершена фактически.
		/// </summary>
		public bool AllowModifyEndDate => !EndFixed.Value && ActualEndDate.IsEmpty;

		/// <summary>
		/// Пространство планирования: задано в проекте; элемент без проекта его не имеет.
		/// </summary>
		public Guid GetPlanningSpace()
		{
			return Project?.PlanningSpace.Value ?? Guid.Empty;
		}

		/// <summary>
		/// Выполняет изменение дат, запоминая исходные даты для расчёта сдвига.
		/// </summary>
		public void ChangeDate(Action change)
		{
			LastOriginalStartDate = StartDate.Value;
			LastOriginalEndDate = EndDate.Value;
			change();
		}

		/// <summary>
		/// Переносит начало на указанную дату с сохранением длительности.
		/// </summary>
		public void SetStartAt(DateTime dateTime)
		{
			ChangeDate(() =>
			{
				DateTime end = WorkTimeCalculator.CalculateEndDate(dateTime, this);
				StartDate.Value = dateTime;
				EndDate.Value = end;
			});
		}

		/// <summary>
		/// Переносит окончание на указанную дату с сохранением длительности.
		/// </summary>
		public void SetEndAt(DateTime dateTime)
		{
			ChangeDate(() =>
			{
				DateTime start = WorkTimeCalculator.CalculateStartDate(dateTime, this);
				StartDate.Value = start;
				EndDate.Value = dateTime;
			});
		}

		/// <summary>
		/// Ставит даты там, где это разрешено (незафиксированные и не начатые/не завершённые), и
		/// пересчитывает длительность.
		/// </summary>
		public void SetDatesIfAllowed(DateTime startDate, DateTime endDate)
		{
			SetDatesIfAllowedWithoutComply(startDate, endDate);
		}

		public void SetDatesIfAllowedWithoutComply(DateTime startDate, DateTime endDate)
		{
			ChangeDate(() =>
			{
				if (AllowModifyStartDate)
					StartDate.Value = startDate;
				if (AllowModifyEndDate)
					EndDate.Value = endDate;

				RecalcDuration();
			});
		}

		/// <summary>
		/// Пересчитывает окончание по началу и длительности.
		/// </summary>
		public void RecalcEndDate()
		{
			EndDate.Value = WorkTimeCalculator.CalculateEndDate(StartDate.Value, this);
		}

		/// <summary>
		/// Переносит даты элемента в рабочее время календаря.
		/// </summary>
		public void MoveToWorkTime()
		{
			var manager = WorkTimeManager;
			if (manager == null)
				return;

			SetStartAt(manager.GetNextWorkTime(StartDate.Value));
		}

		private void RecalcDuration()
		{
			var duration = WorkTimeCalculator.CalculateDuration(EndDate.Value, this);
			DurationInDays.Value = duration.Days;
			Duration.Value = duration.TimeSpan.Ticks;
		}

		#endregion

		#region Синхронизация

		/// <summary>
		/// Подчинённые элементы: ведомые по зависимостям синхронизации, где этот элемент ведущий.
		/// </summary>
		public IEnumerable<ProjectElement> GetSubordinates()
		{
			return GetSynchronizationDependencies()
				.Where(d => d.MasterTask == SystemFields.Guid)
				.Select(d => Project.ProjectManager.GetProjectElement(d.SlaveTask))
				.Where(e => e != null);
		}

		/// <summary>
		/// Управляющие элементы: ведущие по зависимостям синхронизации, где этот элемент ведомый.
		/// </summary>
		public IEnumerable<ProjectElement> GetSupervisors()
		{
			return GetSynchronizationDependencies()
				.Where(d => d.SlaveTask == SystemFields.Guid)
				.Select(d => Project.ProjectManager.GetProjectElement(d.MasterTask))
				.Where(e => e != null);
		}

		/// <summary>
		/// Все элементы, синхронизируемые с этим (подчинённые и управляющие).
		/// </summary>
		public IEnumerable<ProjectElement> GetSynchronizedObjects()
		{
			return GetSubordinates().Concat(GetSupervisors());
		}

		public IEnumerable<Guid> GetSynchronizedObjectsGuids()
		{
			Guid guid = SystemFields.Guid;
			return GetSynchronizationDependencies().Select(d => d.MasterTask == guid ? d.SlaveTask : d.MasterTask);
		}

		/// <summary>
		/// Даты синхронизированного элемента расходятся с датами этого.
		/// </summary>
		public bool HasSyncDatesErrors(ProjectElement linkedElement)
		{
			return linkedElement != null
				&& (StartDate.Value != linkedElement.StartDate.Value || EndDate.Value != linkedElement.EndDate.Value);
		}

		/// <summary>
		/// Ставит даты этого элемента по синхронизированному элементу.
		/// </summary>
		public void SynchronizeDates(ProjectElement linkedElement)
		{
			SetDatesIfAllowed(linkedElement.StartDate.Value, linkedElement.EndDate.Value);
		}

		private IEnumerable<IDependency> GetSynchronizationDependencies()
		{
			var project = Project;
			if (project == null)
				return Enumerable.Empty<IDependency>();

			return project.ProjectManager.DependencyService.GetDependencies(SystemFields.Guid)
				.Where(d => d.Type == DependencyType.Synchronization);
		}

		#endregion

		#region Состояние

		/// <summary>
		/// Возвращает элемент в состояние планирования, сбрасывая фактические даты.
		/// </summary>
		public void ResetStateToPlanning()
		{
			State = ProjectElementState.Planning;
			ActualStartDate.Value = ActualStartDate.EmptyValue;
			ActualEndDate.Value = ActualEndDate.EmptyValue;
		}

		#endregion

		/// <summary>
		/// Пересчитывает фактическую длительность по фактическим датам и календарю (с его
		/// изменениями), когда обе фактические даты заданы.
		/// </summary>
		public void UpdateActualParameters(Parameter changedParameter)
		{
			if (ActualStartDate.IsEmpty || ActualEndDate.IsEmpty)
				return;

			var duration = WorkTimeCalculator.CalculateDuration(ActualStartDate.Value, ActualEndDate.Value, this, WorkTimeManager, null);
			ActualDuration.Value = duration.TimeSpan.Ticks;
		}

		/// <summary>
		/// Переносит ресурсы элемента и его потомков в новое пространство планирования.
		/// </summary>
		protected void ChangePlanningSpace(Guid planningSpace)
		{
			var manager = ResourcesManager;
			if (manager == null)
				return;

			foreach (var resourceUsed in manager.GetRUbyProjectWithChildren(this).Where(ru => ru.PlanningSpace.Value != planningSpace))
				resourceUsed.Modify(ru => ru.PlanningSpace.Value = planningSpace);
		}

		#region Права доступа

		public bool HasAccess(ProjectAccesses access)
		{
			var project = Project;
			if (project == null)
				return true;

			ProjectAccesses current = project.ProjectManager.GetAccess(this);
			return current.IsSet(ProjectAccesses.Unlimited) || current.IsSet(access);
		}

		/// <summary>
		/// Сообщает менеджеру проекта, что права доступа элемента изменились.
		/// </summary>
		public void SetAccessChanged()
		{
			Project?.ProjectManager.SetAccessModified(this);
		}

		#endregion

		protected void RaiseParameterChanged(Parameter parameter)
		{
			ParameterChanged?.Invoke(this, new ParameterChangedEventArgs(parameter.ParameterInfo));
		}

		/// <summary>
		/// Записи используемых ресурсов элемента, помеченные идентификатором группы groupUsed.
		/// </summary>
		public List<ResourcesUsedReferenceObject> GetGroupUsedResourceUsages(Guid groupUsed)
		{
			return ProjectElementResLinks.OfType<ResourcesUsedReferenceObject>()
				.Where(x => ((x as GroupUsedResourcesUsedReferenceObject)?.GroupUsed ?? (x as NonExpendableResourcesUsedReferenceObject)?.GroupUsed)?.GetGuid() == groupUsed)
				.ToList();
		}

		/// <summary>
		/// Записи самой группы использования groupUsed (не её ресурсов) в категории планирования category.
		/// </summary>
		public IEnumerable<GroupUsedResourcesUsedReferenceObject> GetGroupUsedGroupUsedResourceUsages(Guid groupUsed, PlanningCategory category)
		{
			return GetGroupUsedResourceUsages(groupUsed).OfType<GroupUsedResourcesUsedReferenceObject>()
				.Where(x => x.StoragePlanningCategory?.SystemFields.Guid == category?.SystemFields.Guid);
		}

		/// <summary>
		/// Невозобновляемые ресурсы, входящие в группу groupUsed записей элемента.
		/// </summary>
		public List<NonExpendableResourcesReferenceObject> GetGroupUsedIncludedNonExpendableResources(Guid groupUsed)
		{
			return GetGroupUsedResourceUsages(groupUsed).OfType<NonExpendableResourcesUsedReferenceObject>()
				.Select(x => x.Resource as NonExpendableResourcesReferenceObject)
				.Where(x => x != null)
				.Distinct()
				.ToList();
		}

		/// <summary>
		/// После изменения или удаления записи resourceUsed менеджер ресурсов проекта заново
		/// упорядочивает записи элемента, если проект считает сроки по ресурсам.
		/// </summary>
		public void CorrectResourceUsagesOrder(ResourcesUsedReferenceObject resourceUsed, bool deleted, bool forceCorrectOrder)
		{
			var manager = ResourcesManager;
			if (manager == null || Project == null || !Project.CalcTimeByResources)
				return;

			var usages = ProjectElementResLinks.OfType<ResourcesUsedReferenceObject>().Where(x => !deleted || x != resourceUsed).ToList();
			if (!deleted && !usages.Contains(resourceUsed))
				usages.Add(resourceUsed);

			manager.CorrectResourceUsagesOrder(usages, forceCorrectOrder);
		}

		/// <summary>
		/// Перенумеровывает записи ресурсов элемента и его потомков (номера по порядку без пропусков).
		/// </summary>
		public void CorrectResourceUsagesIndexes()
		{
			var manager = ResourcesManager;
			if (manager == null)
				return;

			manager.CorrectResourceUsagesIndexes(manager.GetRUbyProjectWithChildren(this));
		}

		/// <summary>
		/// Трудоёмкость ресурсов считается при чтении; сообщает, что она изменилась; суммы менеджера
		/// проекта считаются заново.
		/// </summary>
		public void UpdateResourcesSummaryWorkLoad()
		{
			Project?.ProjectManager.ClearResourcesSummaryWorkloadCache();
			RaiseParameterChanged(SummaryPlannedResourcesWorkLoad);
			RaiseParameterChanged(SummaryActualResourcesWorkLoad);
		}

		#region ITask

		string ITask.Name => Name.Value;

		string ITask.Number => Number.Value;

		IProject ITask.Project => Project;

		DateTime ITask.StartDate => StartDate.Value;

		DateTime ITask.EndDate => EndDate.Value;

		TimeSpan ITask.Duration => TimeSpan.FromTicks(Duration.Value);

		int ITask.DurationInDays => DurationInDays.Value;

		bool ITask.StartFixed => StartFixed.Value;

		bool ITask.EndFixed => EndFixed.Value;

		#endregion
	}
}
