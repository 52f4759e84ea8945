using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers.TextTables.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.References;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Resources.ProjectManagement;
using TextTables = SelroLia.DOCs.Common.Helpers.TextTables;
using Project = SelroLia.DOCs.References.ProjectManagement.Project;

namespace SelroLia.DOCs.Model.Optimization
{
	public class OptimizationModelConverter
	{
		private readonly Project[] _projects;
		private TotalInfo _optModel;
		private readonly Dictionary<Guid, Tuple<ResourceUsage, NonExpendableResourcesUsedReferenceObject>> _ruDictionary =
			new Dictionary<Guid, Tuple<ResourceUsage, NonExpendableResourcesUsedReferenceObject>>();

		public OptimizationModelConverter(IEnumerable<Project> projects)
		{
			this._projects = projects.ToArray();
		}
		#region Параметры

		public bool WithoutResources { get; set; }
		public bool NotRemoveControlPoints { get; set; }
		public bool SetWorkEnd { get; set; }
		public bool ConvertLinkDelaysFromSteps { get; set; }

		#endregion
		/// <summary>Инициализирует модель оптимизации</summary>
		public void PrepareModel()
		{
			_optModel = ToOptimizationModel(_projects);
		}

		/// <summary>Модель оптимизации</summary>
		public TotalInfo OptimizationModel => _optModel;

		/// <summary>Конвертирует проекты в модель оптимизации</summary>
		/// <param name="sources">Исходные проекты</param>
		/// <returns>Модель оптимизации</returns>
		private TotalInfo ToOptimizationModel(Project[] sources)
		{
			return new TotalInfo(ProjectsToOptimizationModel(sources).ToList());
		}

		public void FillCalendarsCache()
		{
			// Throws on an empty model because Min has no elements. PrepareModel must run first,
			// or OptimizationModel is null.
			var minStart = OptimizationModel.Projects.Min(x => x.Start);
			// An empty work list sums to zero instead of failing.
			var maxWorkTimeIfNotFull = TimeSpan.FromTicks(OptimizationModel.AllWorks.Select(x => x.CalendarDuration.Ticks).DefaultIfEmpty(0).Sum());
			foreach (var calendar in OptimizationModel.Projects.Select(x => x.ProjectCncCalendar)
				.Concat(OptimizationModel.ResourceUsages.Select(x => x.Resource).Distinct().Select(x => x.Calendar)).ToArray())
			{
				// The window reaches one day before and one day after the earliest project start,
				// widened on each side by the summed calendar duration of all works. Example:
				// start Mar 10 with three works of 8h each gives Mar 9 minus 24h to Mar 11 plus
				// 24h.
				calendar.GetWorkingTimes(minStart.Date.AddDays(-1) - maxWorkTimeIfNotFull, minStart.Date.AddDays(1) + maxWorkTimeIfNotFull, strongLimits: true);
			}
		}

		private IEnumerable<Model.Total.Project> ProjectsToOptimizationModel(Project[] sources)
		{
			// Throws if the projects disagree on PlanInDays, because Distinct().Single() requires
			// exactly one distinct value; the cast also throws when that single value is null. The
			// right side runs only when ConvertLinkDelaysFromSteps is set.
			var convLinkDelayFromSteps = ConvertLinkDelaysFromSteps && (bool)sources.Select(x => x.PlanInDays).Distinct().Single();

			Unit planStepUnit = null;
			if (convLinkDelayFromSteps)
				planStepUnit = sources.Select(x => x.PlanStepUnit).Distinct().Single();

			//собираем дочерние объекты
			var objectsForProjects = sources.ToDictionary(x => x, x => x.Children.RecursiveLoad());

			//конвертируем календари
			var projectCalendars = objectsForProjects.ToDictionary(x => x.Key, x => ConvertCalendar(x.Key));
			//Проверка проектов на отсутствие работ в них
			var projectsWithoutWorks = objectsForProjects.Where(x => x.Value.Count == 0 || x.Value.All(y => y is ControlPointReferenceObject eq && eq.OffsetType.Value != 10)).ToArray();
			if (projectsWithoutWorks.Any())
			{
				throw new Exception(string.Format(Texts.ProjectsWithoutWorks,
					projectsWithoutWorks.Select(x => $"{x.Key.Name}").Join("\n")));
			}

			//берём на руки элементы проекта
			var projectElements = objectsForProjects.Values.SelectMany(x => x).OfType<ProjectElement>().ToList();

			//выкидываем ограничения, которые уже не нужны
			var removingResult = RemoveControlPointsWithoutLinks(projectElements, convLinkDelayFromSteps, planStepUnit);
			// The list returned as ModifiedProjectElements is the same instance that was passed
			// in, now with the removed control points taken out.
			projectElements = removingResult.ModifiedProjectElements;
			var removedProjectElements = removingResult.RemovedProjectElements;
			var controlPointsWithHardLinks = removingResult.ControlPointsWithHardLinks;

			//тут нельзя напрямую добавлять в коллекции, то что удаляем из элемента проекта.
			objectsForProjects.ForEach(x => x.Value.RemoveAll(y => removedProjectElements.Contains(y)));

			if (!WithoutResources)
			{
				//проверка корректности объёма загрузок ресурсов
				CheckWorkResourceUsagesLoad(projectElements);
			}

			//конвертируеи работы
			var works = projectElements.Select(ConvertWork).ToDictionary(x => x.Guid, x => x);

			//получаем зависимости
			var links = GetWorkLinks(projectElements, works, controlPointsWithHardLinks.ToDictionary(x => x.Identifier), convLinkDelayFromSteps, planStepUnit, projectCalendars);
			// Each link registers itself on its master and slave works. This must happen before
			// the resource usages are attached.
			links.ForEach(x => x.AddToWorks());

			//конвертируем ресурсы
			if (!WithoutResources)
			{
			var resourceUsages = projectElements.SelectMany(x => x.ResourcesManager.GetRUbyProject(x))
				.OfType<NonExpendableResourcesUsedReferenceObject>().ToList();

			var rm = projectElements.Select(x => x.ResourcesManager).FirstOrDefault()?.ResourcesReference;
			// When no resources reference is reachable, every usage is dropped, so the check below
			// finds nothing to report.
			if (rm is null)
				resourceUsages.Clear();

				var needRemovingRus = new List<ResourcesUsedReferenceObject>();
			foreach (var ru in resourceUsages)
			{
				// A usage whose resource link does not resolve in the reference is collected. The
				// whole conversion then fails, listing every such usage by Id and name.
				if ((ProjectResourcesReferenceObject)ru.Links.ToOne[ResourcesUsedReferenceObject.RelationKeys.ResourcesLink].GetObjectFromReference(rm) is null)
				{
					needRemovingRus.Add(ru);
				}
			}
				if (needRemovingRus.Any())
				{
					var dTable = new List<TextTables.DataRow>();
					foreach (var ru in needRemovingRus)
					{
						var dRow = new TextTables.DataRow();
						dRow.Values.Add("Id", ru.SystemFields.Id);
						dRow.Values.Add(Resources.Strings.Texts.ObjectName, ru.Name.Value);

						dTable.Add(dRow);
					}

					var tbl = dTable.ToDataTable().ToStringMatrix().FormatAsPaddedTable(2);

					throw new Exception(string.Format(Texts.ResourceUsagesResourceIsNotSet, Environment.NewLine + tbl));
				}

				//берём список ресурсов из загрузки
				var resources = resourceUsages.Select(x => x.ResourceManager.GetResourceByRU(x))
					.OfType<NonExpendableResourcesReferenceObject>().Distinct(x => x.SystemFields.Guid).ToArray();
				// Only resources that are booked directly get their own calendar. Parents and
				// children reached through the hierarchy get none.
				var rgs = resources.ConvertToHashSet(x => x.SystemFields.Guid);

				var alreadyConvertedResources = new Dictionary<Guid, Resource>();

				//формируем связанные ресурсы
				foreach (var projectElement in projectElements)
				{
					foreach (var r in projectElement.ResourcesManager.GetRUbyProject(projectElement)
						.OfType<NonExpendableResourcesUsedReferenceObject>())
					{
						var resource =
							projectElement.ResourcesManager.GetResourceByRU(r) as NonExpendableResourcesReferenceObject;
						if (resource is null)
							continue;

						var convertedResource = GetResource(alreadyConvertedResources, resource, rgs);


						var work = works[projectElement.SystemFields.Guid];

						// Each usage is converted once, keyed by its Guid. The tuple also keeps
						// the database object so that SaveOptimizationResultToDb can move its
						// dates later.
						var tuple = _ruDictionary.GetOrAdd(r.SystemFields.Guid,
							() => Tuple.Create(ConvertRu(work, convertedResource, r), r));
						work.ResourceUsages.Add(tuple.Item1);
					}
				}
			}

			//конвертирует PM.Project в SelroLia.DOCs.Model.Optimization.Model.Total.Project
			foreach (var p in objectsForProjects)
			{
				// Indexing works throws if a child is missing from it. That cannot happen here,
				// because removed control points were already dropped from each child list.
				yield return new Model.Total.Project(p.Key.Priority, p.Key.Name, p.Value.Select(x => works[x.SystemFields.Guid]).ToList(),
					p.Key.SystemFields.Guid,
					projectCalendars[p.Key]);
			}
		}

		private static void CheckWorkResourceUsagesLoad(List<ProjectElement> projectElements)
		{
			var rus = projectElements.SelectMany(x => x.ResourcesManager.GetRUbyProject(x).OfType<NonExpendableResourcesUsedReferenceObject>()).SkipNulls().ToArray();
			if (rus.Length == 0)
				return;

			// Amounts are hours. NaN, infinite, negative, or too large for a TimeSpan would make
			// TimeSpan.FromHours fail, so they are reported together.
			var rusWithError = rus.Where(x => double.IsNaN(x.Number.Value) || double.IsInfinity(x.Number.Value) || x.Number.Value < 0 || x.Number.Value >= TimeSpan.MaxValue.TotalHours).ToArray();
			if (rusWithError.Length == 0)
				return;
			var builder = new StringBuilder();
			foreach (var error in rusWithError)
				builder.AppendLine(string.Format(Texts.ResourceUsageAmountError, error.Project.Project, error.Name.Value));
			throw new Exception(builder.ToString());
		}

		/// <summary>Удаляет ограничения, которые между процессами, которые также не имеют отношения к ресурсам</summary>
		/// <param name="projectElements">Элементы проекта</param>
		/// <param name="planInSteps">Планирование в шагах</param>
		/// <param name="planStepUnit">Единица шага</param>
		/// <returns>Элементы проекта после удаления</returns>
		private ProjectElementsRemovingResult RemoveControlPointsWithoutLinks(List<ProjectElement> projectElements, bool planInSteps,
			Unit planStepUnit)
		{
			var controlPointsToRemove = new HashSet<ProjectElement>();
			var controlPointsWithHardLinks = new HashSet<ControlPointWithHardLink>();
			foreach (var x in projectElements)
			{
				if (x.Class.IsControlPoint && x is ControlPointReferenceObject controlPoint)
				{
					var dependenciesForControlPoint =
						x.Project.ProjectManager.DependencyService
							.GetDependencies(x.SystemFields.Guid).Where(x => x.Type != DependencyType.Synchronization).ToList();
					//если ограничение имеет только одну связь с родителем, то тогда можно его не сохранять, иначе
					//при оптимизации обязательно для всех дочерних должен быть родитель,
					//чтобы дочерний был только один - можно сделать вехой подчинённой
					if (dependenciesForControlPoint.Count == 1 &&
					    dependenciesForControlPoint.First().Type == DependencyType.ParentToChild && !NotRemoveControlPoints)
					{
						controlPointsToRemove.Add(x);
					}
					else
					{
						var offsetType = (ControlPointReferenceObject.OffsetTypeEnum)controlPoint.OffsetType.Value;
						// Date-offset control points produce no hard link. ForBefore becomes
						// EndToStart; every other non-date offset becomes StartToEnd.
						if (offsetType != ControlPointReferenceObject.OffsetTypeEnum.Date)
						{
							TimeSpan linkDelay = controlPoint.GetOffset(planInSteps);
							controlPointsWithHardLinks.Add(new ControlPointWithHardLink(
								x.SystemFields.Guid,
								offsetType == ControlPointReferenceObject.OffsetTypeEnum.ForBefore
									? WorkLinkType.EndToStart
									: WorkLinkType.StartToEnd, linkDelay));
						}
					}
				}
			}

			if (controlPointsToRemove.Any())
			{
				projectElements.RemoveAll(x => controlPointsToRemove.Contains(x));
			}

			return new ProjectElementsRemovingResult(projectElements,
				controlPointsToRemove, controlPointsWithHardLinks);
		}

		private Work ConvertWork(ProjectElement x)
		{
			var usages = WithoutResources
				? Enumerable.Empty<ResourcesUsedReferenceObject>()
				: x.ResourcesManager.GetRUbyProject(x);
			// The work duration is the largest hour amount among its usages, or zero when there
			// are none or WithoutResources is set.
			var work = new Work(TimeSpan.FromHours(usages.OfType<NonExpendableResourcesUsedReferenceObject>().MaxOrDefault(y => y.Number.Value, 0)),
					x.Name,
					x.Priority,
					x.SystemFields.Guid,
					x.Number.GetString())
				{ IsStartFixed = x.StartFixed.Value, StartTime = x.StartDate.Value };
			// The end-fixed flag is copied only for elements that are not control points.
			if (!x.Class.IsControlPoint)
				work.IsEndFixed = x.EndFixed.Value;

			if (SetWorkEnd)
			{
				work.EndTime = x.EndDate.Value;
			}

			return work;
		}

		private static ResourceUsage ConvertRu(Work work, Resource resource, NonExpendableResourcesUsedReferenceObject ru)
		{
			var info = new DateTimeInterval(ru.StartDate.Value, ru.EndDate.Value, true, true);
			var workTime = TimeSpan.FromHours(ru.Number.Value);
			var addInfo = new AdditionalResourceUsageInfo(info, workTime);
			return new ResourceUsage(work, resource, 1m, ru.SystemFields.Guid, false, addInfo);
		}

		private static Resource GetResource(Dictionary<Guid, Resource> resources, NonExpendableResourcesReferenceObject r,
			HashSet<Guid> resourcesWithCalendarGuids)
		{
			var exist = resources.GetDictValueOrDefault(r.SystemFields.Guid);
			if (exist != null)
				return exist;

			//метод, рекурсивно собирающий ресурсы
			var queue = new Queue<NonExpendableResourcesReferenceObject>();
			var objectsForConverting = new List<NonExpendableResourcesReferenceObject>();

			queue.Enqueue(r);
			while (queue.Count > 0)
			{
				var item = queue.Dequeue();

				var alreadyConverted = resources.GetDictValueOrDefault(item.SystemFields.Guid);
				if (alreadyConverted == null)
				{
					var added = ConvertResource(item, resourcesWithCalendarGuids.Contains(item.SystemFields.Guid));

					objectsForConverting.Add(item);
					resources.Add(added.Guid, added);

					item.Children.RecursiveLoad().OfType<NonExpendableResourcesReferenceObject>()
						.ForEach(x => { queue.Enqueue(x); });
					item.Parents.RecursiveLoad().OfType<NonExpendableResourcesReferenceObject>()
						.ForEach(x => { queue.Enqueue(x); });
				}
			}

			// The second pass links each converted item to its children and parents.
			// resources[...] throws if a relative was not converted in the first pass.
			foreach (var item in objectsForConverting)
			{
				var itemToProcess = resources.GetDictValueOrDefault(item.SystemFields.Guid);

				item.Children.RecursiveLoad().OfType<NonExpendableResourcesReferenceObject>()
					.ForEach(x => { itemToProcess.AddChild(resources[x.SystemFields.Guid]); });
				item.Parents.RecursiveLoad().OfType<NonExpendableResourcesReferenceObject>()
					.ForEach(x => { resources[x.SystemFields.Guid].AddChild(itemToProcess); });
			}

			return resources[r.SystemFields.Guid];
		}

		private static Resource ConvertResource(NonExpendableResourcesReferenceObject r, bool needCalendar)
		{
			return new Resource(r.Name, 1, 1, r.SystemFields.Guid,
				needCalendar ? ConvertCalendar(r) : null);
		}

		private static Calendar ConvertCalendar(Project p)
		{
			return ConvertCalendar(p.Name, p.WorkTimeManager);
		}

		public static Calendar ConvertCalendar(NonExpendableResourcesReferenceObject r)
		{
			// Any resource that has children gets the AlwaysWork calendar instead of its own.
			if (r.Children.RecursiveLoad().Count > 0)
			{
				//Если ресурс содержит дочерние ресурсы, то система не допускает использования календаря и чтобы не возникало много похожих ошибок - исключаем его из сцепки
				return Calendar.AlwaysWork;
			}

			return ConvertCalendar(r.Name, r.WorkTimeManager);
		}

		public static Calendar ConvertCalendar(string name, WorkTimeManager manager)
		{
			// Each call creates a calendar with a fresh Guid. The intervals are computed lazily
			// through the cache.
			var calendar = new Calendar(Guid.NewGuid(), name + " Calendar", (start, end, sl) =>
			{
				return GetIntervals(manager, start, end, sl);
			});
			return calendar.Cache();
		}

		/// <summary>
		/// Получает интервалы всех рабочих промежутков
		/// </summary>
		/// <param name="start">Дата начала просмотра графика</param>
		/// <param name="end">Дата окончания просмотра графика</param>
		/// <param name="strongLimits">Можно ли будет в любой момент расширить границы</param>
		private static DateTimeInterval[] GetIntervals(WorkTimeManager workTimeManager, DateTime start,
			DateTime end, bool strongLimits, IWorkTimeChangeCollection changeCollection = null)
		{
			var values = workTimeManager.GetWorkingIntervals(start, end, changeCollection)
				.Select(x => new DateTimeInterval(x.StartTime, x.EndTime, true, true));
			// Overlapping intervals are merged in start order before the optional clipping.
			values = values.OrderBy(x => x.Start).Union(true, false);

			if (strongLimits)
				values = values.Intersection(new DateTimeInterval(start, end, false, false));

			return values.ToArray();
		}

		/// <summary>Преобразует зависимости SelroLia.DOCs в зависимости модели оптимизации</summary>
		/// <param name="projectElements">ЭП</param>
		/// <param name="works">Работы</param>
		/// <param name="controlPointsWithHardLinks">Ограничения, для которых должны созадваться связи</param>
		/// <param name="planInSteps">План в шагах</param>
		/// <param name="planStepUnit">Единица шага</param>
		private static List<WorkLink> GetWorkLinks(List<ProjectElement> projectElements, Dictionary<Guid, Work> works, Dictionary<Guid, ControlPointWithHardLink> controlPointsWithHardLinks, bool planInSteps, Unit planStepUnit, Dictionary<Project, Calendar> projectCalendars)
		{
			var projectElementsMap = projectElements.ToDictionary(x => x.Guid);

			var dependenciesList = new List<IDependency>();

			foreach (var pe in projectElements)
				dependenciesList.AddRange(pe.Project.ProjectManager.DependencyService.GetDependencies(pe.SystemFields.Guid));
			// Elements of the same project can return the same dependency, so duplicates are
			// removed before conversion.
			dependenciesList = dependenciesList.Distinct().ToList();

			var links = new List<WorkLink>();
			foreach (var d in dependenciesList)
			{
				WorkLinkType linkType;
				var masterTask = d.MasterTask;
				var slaveTask = d.SlaveTask;

				switch (d.Type)
				{
					case DependencyType.FinishToStart: linkType = WorkLinkType.EndToStart; break;
					case DependencyType.StartToStart: linkType = WorkLinkType.StartToStart; break;
					case DependencyType.StartToFinish: linkType = WorkLinkType.StartToEnd; break;
					case DependencyType.ParentToChild: linkType = WorkLinkType.ParentToChild; break;
					case DependencyType.FinishToFinish: linkType = WorkLinkType.EndToEnd; break;
					// Synchronization dependencies never become links.
					case DependencyType.Synchronization: continue;
					default:
						throw new ArgumentOutOfRangeException();
				}


				var master = works.GetDictValueOrDefault(masterTask);
				var slave = works.GetDictValueOrDefault(slaveTask);

				// Dependencies that touch an element absent from works are skipped silently.
				if (master != null && slave != null)
				{
					// A parent link to a control point that has a hard link is replaced by that
					// hard link and its fixed delay. It gets a new Guid.
					if (linkType == WorkLinkType.ParentToChild && controlPointsWithHardLinks.TryGetValue(slaveTask, out var conventionsPoint))
					{
						var linkDelay = conventionsPoint.LinkDelay;
						var link = new WorkLink(conventionsPoint.HardLinkType, master, slave, linkDelay, Guid.NewGuid());
						links.Add(link);
					}
					else
					{
						TimeSpan? minDelay = default;
						TimeSpan? maxDelay = default;

						if (d.UseDelay)
						{
							minDelay = planInSteps ? PlanInStepWorktimeCalculator.FromSteps(d.MinDelayInStep, planStepUnit) : d.MinDelay;
							maxDelay = planInSteps ? PlanInStepWorktimeCalculator.FromSteps(d.MaxDelayInStep, planStepUnit) : d.MaxDelay;
						}

						Calendar workCalendar = null;
						// Delays are counted in the master's project calendar. When that calendar
						// is not found, null is passed.
						if (projectElementsMap.TryGetValue(master.Guid, out var pe) && pe?.Project != null && projectCalendars.TryGetValue(pe.Project, out var calendar))
						{
							workCalendar = calendar;
						}

						links.Add(new WorkLink(linkType, master, slave, minDelay, maxDelay, d.Id, workCalendar, workCalendar));
					}
				}
			}
			// Keeps the first link for each Guid. Hard links get fresh Guids; dependency links
			// reuse the dependency Id.
			return links.Distinct(x => x.Guid).ToList();
		}

		public Dictionary<Work, TimeSpan> GetDiffWithDb()
		{
			var projectElementsMap = _projects.SelectMany(x => x.Children.RecursiveLoad()).OfType<ProjectElement>().Distinct(x => x.SystemFields.Guid).ToDictionary(x => x.SystemFields.Guid);
			var dictionary = new Dictionary<Work, TimeSpan>();

			foreach (var work in OptimizationModel.AllWorks.Where(x => !x.IsStartFixed))
			{
				// A positive value means the optimized start is earlier than the stored start.
				// Example: 12:00 stored and 10:00 optimized gives +2h.
				var diff = projectElementsMap.GetDictValueOrDefault(work.Guid).StartDate.Value - work.StartTime;
				dictionary.Add(work, diff);
			}
			return dictionary;
		}

		public void SaveOptimizationResultToDb()
		{
			var projectElementsMap = _projects.SelectMany(x => x.Children.RecursiveLoad()).OfType<ProjectElement>()
				.Distinct(x => x.SystemFields.Guid).ToDictionary(x => x.SystemFields.Guid);
			using var saveSet = new ReferenceObjectSaveSet();
			// Works with a fixed start are never written back.
			OptimizationModel.AllWorks.Where(x => !x.IsStartFixed)
				.ForEach(x =>
				{
					var r = projectElementsMap.GetDictValueOrDefault(x.Guid);
					r.BeginChanges();
					r.SetDatesIfAllowedWithoutComply(x.StartTime, x.EndTime);
					saveSet.Add(r);
				});

			//сохраняем даты загрузок ресурсов
			_ruDictionary.Values.ForEach(x =>
			{
				x.Item2.BeginChanges();
				// A resource usage is shifted so that it begins at its work's optimized start.
				x.Item2.MoveStartToDate(x.Item1.Work.StartTime);
				saveSet.Add(x.Item2);
			});
			// All changed objects are saved together in one EndChanges call.
			saveSet.EndChanges();
		}

		public void SaveOptimizationResultToCsv(string path)
		{
			var projectElementsMap = _projects.SelectMany(x => x.Children.RecursiveLoad()).OfType<ProjectElement>()
				.Distinct(x => x.SystemFields.Guid).ToDictionary(x => x.SystemFields.Guid);

			var dataTable = new List<TextTables.DataRow>();
			foreach (var work in OptimizationModel.AllWorks)
			{
				var task = projectElementsMap.GetDictValueOrDefault(work.Guid);
				var isChanged = task.StartDate.Value != work.StartTime || task.EndDate.Value != work.EndTime;
				var dRow = new TextTables.DataRow();
				dRow.Values.Add("Guid", work.Guid);
				dRow.Values.Add("Name", work.Name);
				dRow.Values.Add("Start", work.StartTime.ToString());
				dRow.Values.Add("End", work.EndTime.ToString());
				dRow.Values.Add("IsFixed", work.IsStartFixed.ToString());
				dRow.Values.Add("IsChanged", isChanged);

				dataTable.Add(dRow);
			}

			var csv = dataTable.ToDataTable().ToStringMatrix().FormatAsCsv();
			// Written in the system's default ANSI code page, not UTF-8.
			File.WriteAllText(path, csv, Encoding.Default);
		}

		/// <summary>
		/// Информации об ограничении между процессами,
		/// которую необходимо конвертировать в связь
		/// </summary>
		private class ControlPointWithHardLink
		{
			public ControlPointWithHardLink(Guid identifier, WorkLinkType hardLinkType, TimeSpan linkDelay)
			{
				Identifier = identifier;
				HardLinkType = hardLinkType;
				LinkDelay = linkDelay;
			}

			/// <summary>
			/// Идентификатор ограничения в БД
			/// </summary>
			public Guid Identifier { get; }

			/// <summary>
			/// Тип связи, создаваемый на основе ограничения
			/// </summary>
			public WorkLinkType HardLinkType { get; }

			/// <summary>
			/// Задержка в связи, создаваемой на основе ограничения
			/// </summary>
			public TimeSpan LinkDelay { get; }
		}

		private class ProjectElementsRemovingResult
		{
			public ProjectElementsRemovingResult(List<ProjectElement> modifiedProjectElements,
				HashSet<ProjectElement> removedProjectElements,
				HashSet<ControlPointWithHardLink> controlPointsWithHardLinks)
			{
				ModifiedProjectElements = modifiedProjectElements;
				RemovedProjectElements = removedProjectElements;
				ControlPointsWithHardLinks = controlPointsWithHardLinks;
			}

			/// <summary>
			/// Элементы ПС после удаления
			/// </summary>
			public List<ProjectElement> ModifiedProjectElements { get; }

			/// <summary>
			/// Элементы ПС, которые были удалены
			/// </summary>
			public HashSet<ProjectElement> RemovedProjectElements { get; }

			/// <summary>
			/// Ограничения, которые нужно конвертировать в связи в модели оптимизации
			/// </summary>
			public HashSet<ControlPointWithHardLink> ControlPointsWithHardLinks { get; }
		}
	}
}
