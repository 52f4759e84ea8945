using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;

namespace SelroLia.DOCs.Model.ResourcesUsed
{
	/// <summary>
	/// Узел представления используемых ресурсов: ресурс (или группа использования) с его записями
	/// использования в элементе проекта; строится поставщиками узлов (IResourceObjectsProvider).
	/// </summary>
	public class ResourceObject
	{
		public ResourceObject(ResourcesManager resourcesManager, List<ResourcesUsedReferenceObject> resourcesUsedList,
			ProjectElement project = null, ProjectResourcesReferenceObject resource = null, ResourceObject parent = null,
			Guid ruNotLoadingFromCache = default(Guid))
		{
			ResourcesManager = resourcesManager;
			ResourcesUsed = resourcesUsedList ?? new List<ResourcesUsedReferenceObject>();
			Project = project;
			Parent = parent;
			RuNotLoadingFromCache = ruNotLoadingFromCache;

			// Без явного ресурса узел показывает ресурс своих записей (у узла группы использования его нет).
			Resource = resource ?? ResourcesUsed
				.Where(ru => !(ru is GroupUsedResourcesUsedReferenceObject))
				.Select(ru => resourcesManager?.GetResourceByRU(ru) ?? ru.Resource)
				.FirstOrDefault(r => r != null);
		}

		public ResourcesManager ResourcesManager { get; }

		public List<ResourcesUsedReferenceObject> ResourcesUsed { get; }

		public ProjectElement Project { get; }

		public ProjectResourcesReferenceObject Resource { get; }

		public ResourceObject Parent { get; }

		/// <summary>
		/// Запись использования, которую не берут из кэша менеджера ресурсов.
		/// </summary>
		public Guid RuNotLoadingFromCache { get; }

		public string Name { get; set; }

		public IconImage Icon { get; set; }

		public string IconKey { get; set; }

		public bool HasChildren { get; set; }

		/// <summary>
		/// Узел группы использования — тот, среди записей которого есть запись группы; иначе вид ресурса узла.
		/// </summary>
		public ResourceType ResourceType
		{
			get
			{
				if (ResourcesUsed.Any(ru => ru is GroupUsedResourcesUsedReferenceObject))
					return ResourceType.GroupUsed;

				return Resource is ExpendableResourcesReferenceObject ? ResourceType.Expendable : ResourceType.NonExpendable;
			}
		}

		/// <summary>
		/// Узел ресурса внутри группы использования.
		/// </summary>
		public bool IsGroupUsedChild => Parent?.ResourceType == ResourceType.GroupUsed;

		/// <summary>
		/// Данные представления, связанные с узлом (например, класс ресурсов у узла группировки по классу).
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Группа ресурсов, в составе которой используется ресурс узла (по его записям).
		/// </summary>
		public ReferenceObject Group => ResourcesUsed.Select(ru => ru.ResourceGroupLink).FirstOrDefault(g => g != null);

		/// <summary>
		/// Входят ли записи групп использования в значение узла.
		/// </summary>
		public bool IncludeGroupUsedInValueCalculation { get; set; } = true;

		/// <summary>
		/// Классы ресурсов, записи которых входят в значение узла; пусто - все.
		/// </summary>
		public HashSet<Guid> ResourceTypesIncludedInValueCalculation { get; set; }

		/// <summary>
		/// Интервалы шага от начала первой записи узла до окончания последней (без шага - один интервал).
		/// </summary>
		public IEnumerable<TimeInterval> GetWorkingIntervals(ChartStepEnum step)
		{
			var records = ResourcesUsed;
			if (records.Count == 0)
				yield break;

			DateTime start = records.Min(ru => ru.StartDate.GetDateTime());
			DateTime end = records.Max(ru => ru.EndDate.GetDateTime());
			if (step == ChartStepEnum.None)
			{
				yield return new TimeInterval(start, end);
				yield break;
			}

			DateTime from = start;
			while (from < end)
			{
				DateTime next = GetNextStepStart(from, step);
				yield return new TimeInterval(from, next < end ? next : end);
				from = next;
			}
		}

		/// <summary>
		/// Значение записей узла в категории планирования за интервал.
		/// </summary>
		public double GetValue(TimeInterval interval, PlanningCategory category, CancellationToken ct = default)
		{
			var records = ResourcesUsed
				.Where(ru => ru.StoragePlanningCategory == category)
				.Where(ru => IncludeGroupUsedInValueCalculation || !(ru is GroupUsedResourcesUsedReferenceObject))
				.Where(ru => ResourceTypesIncludedInValueCalculation == null || ResourceTypesIncludedInValueCalculation.Count == 0
					|| ru.Resource != null && ResourceTypesIncludedInValueCalculation.Contains(ru.Resource.Class.Guid))
				.ToList();

			return ResourcesManager.GetValueForInterval(records, interval.StartTime, interval.EndTime, ct);
		}

		private static DateTime GetNextStepStart(DateTime time, ChartStepEnum step)
		{
			switch (step)
			{
				case ChartStepEnum.Hour:
					return time.Date.AddHours(time.Hour + 1);
				case ChartStepEnum.Day:
					return time.Date.AddDays(1);
				case ChartStepEnum.Week:
					return time.Date.AddDays(7 - ((int)time.DayOfWeek + 6) % 7);
				case ChartStepEnum.Mounth:
					return new DateTime(time.Year, time.Month, 1).AddMonths(1);
				case ChartStepEnum.Quarter:
					return new DateTime(time.Year, (time.Month - 1) / 3 * 3 + 1, 1).AddMonths(3);
				case ChartStepEnum.Year:
					return new DateTime(time.Year + 1, 1, 1);
				default:
					throw new ArgumentOutOfRangeException(nameof(step), step, null);
			}
		}

		public IEnumerable<ResourcesUsedReferenceObject> GetGroupUsedResourcesUsed()
		{
			return ResourcesUsed.OfType<GroupUsedResourcesUsedReferenceObject>();
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
