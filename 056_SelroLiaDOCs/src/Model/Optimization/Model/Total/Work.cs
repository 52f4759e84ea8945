using SelroLia.DOCs.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Common;

namespace SelroLia.DOCs.Model.Optimization.Model.Total
{
	/// <summary>
	/// A scheduled task. Equality and hashing use Guid alone, so two instances with the same Guid,
	/// such as a clone and its original, compare equal.
	/// </summary>
	public sealed class Work : IEquatable<Work>
	{
		#region private fields
		private DateTime? _endTime;
		private DateTime _startTime;

		private Calendar _calendar;
		private Calendar _startCalendar;
		private IList<DateTimeInterval> _workTimes;

		private readonly TimeFillStatisticStorage _fillStatistic = new TimeFillStatisticStorage();
		#endregion

		#region public fields
		/// <summary>
		/// Необходимое количество времени на выполнение работы.
		/// </summary>
		public TimeSpan TimeUsage;
		/// <summary>
		/// Имя работы
		/// </summary>
		public readonly string Name;
		/// <summary>
		/// Номер работы
		/// </summary>
		public readonly string Number;
		/// <summary>
		/// Приоритет задачи.
		/// </summary>
		public readonly decimal Priority;
		/// <summary>
		/// GUID задачи.
		/// </summary>
		public readonly Guid Guid;

		/// <summary>
		/// Ресурсы, назначенные на данную работу
		/// </summary>
		public readonly ObservableCollection<ResourceUsage> ResourceUsages = new ObservableCollection<ResourceUsage>();

		/// <summary>
		/// Связи множества работ-подчиненных работ, то есть работы, которые идут после текущей.
		/// </summary>
		public readonly List<WorkLink> Childs = new List<WorkLink>();
		/// <summary>
		/// Связи множества работ-хозяйских работ, то есть работы, которые идут до текущей.
		/// </summary>
		public readonly List<WorkLink> Parents = new List<WorkLink>();

		/// <summary>
		/// Зафиксировано ли начало работы? Если да, то эту работу нельзя перемещать по времени.
		/// </summary>
		public bool IsStartFixed;
		/// <summary>
		/// Зафиксировано ли окончание работы? Если да, то эту работу нельзя перемещать по времени.
		/// </summary>
		public bool IsEndFixed;
		#endregion

		#region public properties
		/// <summary>
		/// Развёрнутое событие работы. (Мин. дата всех подчинённых работ).
		/// </summary>
		public DateTime StartTime
		{
			get
			{
				var startTime = _startTime;

				if (IsStartFixed)
				{
					return startTime;
				}

				// A fixed start overrides the summary roll-up. For a summary task, IsFolder
				// guarantees at least one ParentToChild child, so Min never sees an empty
				// sequence, and nested summaries recurse.
				return IsFolder ? Get().Child().Hierarchy().LinkedWorks().Min(x => x.StartTime) : startTime;
			}
			set
			{
				// The value is stored even for summary tasks, but their getter ignores it unless
				// the start is fixed.
				_startTime = value;

				//Сбрасываем конец работы из-за изменения начала работы
				if (!IsEndFixed)
				{
					_endTime = null;
				}

				// WorkingTimes spans start to end, so it must be rebuilt after a start change.
				_workTimes = null;
			}
		}

		/// <summary>
		/// Родительский проект для данной работы.
		/// </summary>
		public Project Project { get; private set; }

		/// <summary>
		/// Развёрнутое событие работы. (Макс. дата всех подчинённых работ).
		/// </summary>
		public DateTime EndTime
		{
			get
			{
				// A fixed end is honoured only once a value exists. Until then it is computed like
				// any other end.
				if (IsEndFixed && _endTime.HasValue)
				{
					return _endTime.Value;
				}

				// For a plain task the end is computed once and cached until a start change, a
				// resource change or ResetCache clears it. An empty task ends at its start.
				// GetEndTime must return a value here, or .Value throws.
				return IsFolder ? Get().Child().Hierarchy().LinkedWorks().Max(x => x.EndTime) : _endTime ?? (_endTime = IsEmpty ? StartTime : GetEndTime(StartTime, WorkTimeRoundMode.Future)).Value;
			}
			set
			{
				_endTime = value;
				_workTimes = null;
			}
		}

		/// <summary>
		/// Возвращает продолжительность, рассчитанную как интервал между началом выполнения и концом выполнения с учётом календаря.
		/// </summary>
		public TimeSpan CalendarDuration => EndTime - StartTime;

		/// <summary>
		/// Возвращает рабочее время.
		/// </summary>
		public IList<DateTimeInterval> WorkingTimes => _workTimes ?? (_workTimes = Calendar.GetWorkingTimes(StartTime, EndTime));

		/// <summary>
		/// Возвращает календарь, по которому будет выполняться данная работа.
		/// </summary>
		/// <remarks>
		/// Данное свойство возвращает пересечение календарей назначенных ресурсов.
		/// </remarks>
		public Calendar Calendar => _calendar ?? (_calendar = CalcCalendarForWork());

		/// <summary>
		/// Является ли данная работа суммарной. То есть работа, у которой есть подчинённые работы.
		/// </summary>
		public bool IsFolder => Childs.Any(x => x.LinkType == WorkLinkType.ParentToChild);

		/// <summary>
		/// Является ли данная работа пустой. Надо проверять ещё и IsFolder если нам не важен тип данной работы.
		/// </summary>
		
		public bool IsEmpty => ResourceUsages.Count == 0 && TimeUsage == TimeSpan.Zero;

		/// <summary>
		/// Возвращает календарь, по которому может начинаться данная работа.
		/// </summary>
		public Calendar StartCalendar => _startCalendar ?? (_startCalendar = GetStartCalendar());

		#endregion

		/// <summary>
		/// Конструктор класса Work.
		/// </summary>
		/// <param name="timeUsage">Необходимое количество рабочих часов на выполнения работы.</param>
		/// <param name="name">Название работы.</param>
		/// <param name="priority">Приоритет работы.</param>
		/// <param name="guid">Уникальный идентификатор работы.</param>
		/// <param name="number">Номер работы.</param>
		public Work(TimeSpan timeUsage, string name, decimal priority, Guid guid, string number = null)
		{
			TimeUsage = timeUsage;
			Name = name;
			Priority = priority;
			Guid = guid;
			Number = number;

			// Adding, removing or replacing a resource changes the calendar intersection, and so
			// every value derived from it. Assigning TimeUsage does not reach this handler.
			ResourceUsages.CollectionChanged += (_, __) => ResetCache();
		}

		#region LINQ

		/// <summary>
		/// Возвращает количество родителей с жесткой связью EndToStart.
		/// </summary>
		public int GetHardEsParentCount()
		{
			return GetHardEsParentLinks().Length;
		}

		/// <summary>
		/// Возвращает родительских WorkLink с жесткой связью EndToStart.
		/// </summary>
		public WorkLink[] GetHardEsParentLinks()
		{
			// Collects the masters reached through hard parent links other than EndToStart, plus
			// this task. From all their parent links it then keeps the hard EndToStart ones.
			// Distinct works by link Guid.
			return Parents.FlattenManyUnique(x => x.MinDelay.HasValue && x.LinkType != WorkLinkType.EndToStart, x => x.MasterWork.Parents, x => x.Guid)
							.Select(x => x.MasterWork)
							.Concat(this)
							.SelectMany(x => x.Parents)
							.Where(x => x.MinDelay.HasValue && x.LinkType == WorkLinkType.EndToStart)
							.Distinct()
							.ToArray();
		}

		#endregion

		#region private functions
		/// <summary>
		/// With no resources the task may run at any time. With one resource it uses that
		/// resource's calendar. With several it uses their intersection.
		/// </summary>
		private Calendar CalcCalendarForWork()
		{
			if (ResourceUsages.Count == 0)
			{
				return Calendar.AlwaysWork.ChangeName("Calendar {0}".FormatWith(Name));
			}

			if (ResourceUsages.Count == 1)
			{
				return ResourceUsages[0].Resource.Calendar.ChangeName("Calendar {0}".FormatWith(Name));
			}

			return Calendar.Intersect("Calendar {0}".FormatWith(Name), ResourceUsages.Select(x => x.Resource.Calendar).ToArray());
		}

		/// <summary>
		/// An empty task may start at any time. Otherwise its start is limited by its own calendar,
		/// the project calendar and the start calendar of its first summary task, which recurses up
		/// the hierarchy. SetProject must have been called first.
		/// </summary>
		private Calendar GetStartCalendar()
		{
			var name = "Start Calendar {0}".FormatWith(Name);

			if (IsEmpty)
				return Calendar.AlwaysWork.ChangeName(name);

			return Calendar.Intersect(
				name,
				Calendar,
				Project.ProjectCncCalendar,
				Get().Parent().Hierarchy().LinkedWorks().FirstOrDefault()?.StartCalendar ?? Calendar.AlwaysWork
			);
		}

		/// <summary>
		/// Returns a new builder on every call because the builder keeps mutable filter state. A
		/// shared builder would accumulate filters across queries.
		/// </summary>
		public ISourceLinkRequest Get() => new LinkRequestBuilder(this);

		#endregion

		#region internal functions

		/// <summary>
		/// Cбросывает кешированные значения: даты конца работ и календари работ и ресурсов.
		/// </summary>
		private void ResetCache()
		{
			if (!IsEndFixed)
			{
				_endTime = null;
			}
			_calendar = null;
			_startCalendar = null;
			_workTimes = null;
		}

		public void SetProject(Project project)
		{
			Project = project;
			// Only the start calendar reads the project, so only it is cleared.
			_startCalendar = null;
		}

		#endregion

		#region public functions

		public DateTime? GetStartTime(DateTime endTime, WorkTimeRoundMode mode)
		{
			// The fill statistic is shared by both directions of calculation for this task.
			return TimeFillCalculator.GetStartTime(
				endTime,
				mode,
				Calendar,
				TimeUsage,
				_fillStatistic,
				TimeFillOptions.Default
			);
		}

		public DateTime? GetEndTime(DateTime startTime, WorkTimeRoundMode mode)
		{
			return TimeFillCalculator.GetEndTime(
				startTime,
				mode,
				Calendar,
				TimeUsage,
				_fillStatistic,
				TimeFillOptions.Default
			);
		}

		#endregion

		#region object methods

		/// <inheritdoc />
		public override string ToString()
		{
			return "{0} {1}h {2}".FormatWith(StartTime, TimeUsage.TotalHours, Name);
		}

		#endregion

		#region IEquatable<Work>

		public bool Equals(Work other)
		{
			if (other is null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			return Guid.Equals(other.Guid);
		}

		#endregion

		#region object overrides

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (obj is null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// The exact type is compared, so only another Work can be equal.
			if (obj.GetType() != GetType())
				return false;

			return Equals((Work)obj);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return Guid.GetHashCode();
		}

		#endregion

		#region operators

		/// <summary>
		/// Static object.Equals handles null on either side before calling the Guid comparison.
		/// </summary>
		public static bool operator ==(Work left, Work right) => Equals(left, right);
		public static bool operator !=(Work left, Work right) => !Equals(left, right);

		#endregion

		#region Methods

		public Work Clone()
		{
			// Resources and links are not copied, and the Guid is kept. WorkLink.Clone relinks
			// clones through a Guid map.
			var clone = new Work(TimeUsage, Name, Priority, Guid, Number)
			{
				IsStartFixed = IsStartFixed,
				IsEndFixed = IsEndFixed
			};

			// Set after the flags, because the setter keeps a fixed end.
			clone.StartTime = StartTime;

			// An end that is neither fixed nor yet computed stays lazy on the clone.
			if (IsEndFixed || _endTime.HasValue)
				clone.EndTime = EndTime;

			return clone;
		}

		#endregion

		#region private types
		/// <summary>
		/// A single mutable object implements every stage of the fluent query. A later Child or
		/// Parent call replaces the source, while Where filters accumulate.
		/// </summary>
		private sealed class LinkRequestBuilder : ISourceLinkRequest
		{
			#region private types
			private enum RequestedLinkDelay
			{
				/// <summary>
				/// Any is the zero value, so a fresh builder applies no delay filter.
				/// </summary>
				Any,
				Hard,
				Soft
			}

			private enum RequestedLinkHierarchyType
			{
				/// <summary>
				/// Any is the zero value, so a fresh builder applies no hierarchy filter.
				/// </summary>
				Any,
				Hierarchy,
				Flat
			}

			private enum RequestedLinkSource
			{
				Childs,
				Parents,
				All,
			}

			private struct WorkLinkWithSource
			{
				public readonly WorkLink Link;
				public readonly RequestedLinkSource Source;

				public WorkLinkWithSource(WorkLink link, RequestedLinkSource source)
				{
					Link = link;
					Source = source;
				}
			}
			#endregion

			private readonly Work _work;

			private RequestedLinkDelay _delay;
			private RequestedLinkHierarchyType _hierarchyType;
			private RequestedLinkSource _source = RequestedLinkSource.All;

			private readonly List<Func<Work, bool>> _worksPredicates = new List<Func<Work, bool>>();
			private readonly List<Func<WorkLink, bool>> _workLinksPredicates = new List<Func<WorkLink, bool>>();

			public LinkRequestBuilder(Work work)
			{
				_work = work;
			}

			private IEnumerable<WorkLinkWithSource> GetLinks(RequestedLinkSource source)
			{
				switch (source)
				{
					case RequestedLinkSource.Childs:
						return _work.Childs.Select(x => new WorkLinkWithSource(x, RequestedLinkSource.Childs));
					case RequestedLinkSource.Parents:
						return _work.Parents.Select(x => new WorkLinkWithSource(x, RequestedLinkSource.Parents));

					case RequestedLinkSource.All:
						// Parent links come first, then child links.
						return GetLinks(RequestedLinkSource.Parents).Concat(GetLinks(RequestedLinkSource.Childs));

					default: // all cases are enumerated, but C# thinks otherwise
						throw new ArgumentOutOfRangeException(nameof(source), source, null);
				}
			}

			/// <summary>
			/// The predicate is tested on the opposite end of the link: the slave for child links
			/// and the master for parent links.
			/// </summary>
			private IEnumerable<WorkLinkWithSource> FilterLinksByWork(IEnumerable<WorkLinkWithSource> items, Func<Work, bool> predicate)
			{
				foreach (var item in items)
				{
					switch (item.Source)
					{
						case RequestedLinkSource.Childs:
							if (predicate(item.Link.SlaveWork))
								yield return item;
							break;
						case RequestedLinkSource.Parents:
							if (predicate(item.Link.MasterWork))
								yield return item;
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}

			/// <summary>
			/// The filters are applied in this order: delay, hierarchy, link predicates, then work
			/// predicates. Everything is deferred, so the link lists are read at enumeration time
			/// and again on each enumeration.
			/// </summary>
			private IEnumerable<WorkLinkWithSource> GetItems()
			{
				IEnumerable<WorkLinkWithSource> items = GetLinks(_source);

				switch (_delay)
				{
					case RequestedLinkDelay.Hard:
						items = items.Where(x => x.Link.MinDelay.HasValue);
						goto case RequestedLinkDelay.Any;
					case RequestedLinkDelay.Soft:
						items = items.Where(x => !x.Link.MinDelay.HasValue);
						goto case RequestedLinkDelay.Any;

					case RequestedLinkDelay.Any:
						switch (_hierarchyType)
						{
							case RequestedLinkHierarchyType.Hierarchy:
								items = items.Where(x => x.Link.LinkType == WorkLinkType.ParentToChild);
								goto case RequestedLinkHierarchyType.Any;
							case RequestedLinkHierarchyType.Flat:
								items = items.Where(x => x.Link.LinkType != WorkLinkType.ParentToChild);
								goto case RequestedLinkHierarchyType.Any;

							case RequestedLinkHierarchyType.Any:
								foreach (var linkPredicate in _workLinksPredicates)
									items = items.Where(x => linkPredicate(x.Link));

								foreach (var predicate in _worksPredicates)
									items = FilterLinksByWork(items, predicate);

								return items;

							default: // all cases are enumerated, but C# thinks otherwise
								throw new ArgumentOutOfRangeException();
						}

					default: // all cases are enumerated, but C# thinks otherwise
						throw new ArgumentOutOfRangeException();
				}
			}

			public IEnumerable<WorkLink> Links()
			{
				return GetItems().Select(x => x.Link);
			}

			/// <summary>
			/// The opposite end of each link is returned without deduplication. With source All, a
			/// task linked in both directions appears twice.
			/// </summary>
			public IEnumerable<Work> LinkedWorks()
			{
				foreach (var item in GetItems())
				{
					switch (item.Source)
					{
						case RequestedLinkSource.Childs:
							yield return item.Link.SlaveWork;
							break;
						case RequestedLinkSource.Parents:
							yield return item.Link.MasterWork;
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			}

			public ILinkRequestFilter Hard()
			{
				_delay = RequestedLinkDelay.Hard;
				return this;
			}

			public ILinkRequestFilter Soft()
			{
				_delay = RequestedLinkDelay.Soft;
				return this;
			}

			public ILinkRequestFilter Hierarchy()
			{
				_hierarchyType = RequestedLinkHierarchyType.Hierarchy;
				return this;
			}

			public IHardSoftLinkRequest Flat()
			{
				_hierarchyType = RequestedLinkHierarchyType.Flat;
				return this;
			}

			public IHierarchyLinkRequest Child()
			{
				_source = RequestedLinkSource.Childs;
				return this;
			}

			public IHierarchyLinkRequest Parent()
			{
				_source = RequestedLinkSource.Parents;
				return this;
			}

			public ILinkRequestFilter Where(Func<Work, bool> predicate)
			{
				_worksPredicates.Add(predicate);
				return this;
			}

			public ILinkRequestFilter Where(Func<WorkLink, bool> predicate)
			{
				_workLinksPredicates.Add(predicate);
				return this;
			}
		}
		#endregion

		#region builder interfaces

		/// <summary>
		/// The interfaces fix the call order: source, then hierarchy, then hard or soft, then
		/// Where. Hierarchy skips the hard or soft stage, while Flat allows it.
		/// </summary>
		public interface ISourceLinkRequest : IHierarchyLinkRequest
		{
			IHierarchyLinkRequest Child();
			IHierarchyLinkRequest Parent();
		}

		public interface IHierarchyLinkRequest : IHardSoftLinkRequest
		{
			ILinkRequestFilter Hierarchy();
			IHardSoftLinkRequest Flat();
		}

		public interface IHardSoftLinkRequest : ILinkRequestFilter
		{
			ILinkRequestFilter Hard();
			ILinkRequestFilter Soft();
		}

		public interface ILinkRequestFilter : IResultTypeLinkRequest
		{
			ILinkRequestFilter Where(Func<Work, bool> predicate);
			ILinkRequestFilter Where(Func<WorkLink, bool> predicate);
		}

		public interface IResultTypeLinkRequest
		{
			IEnumerable<WorkLink> Links();
			IEnumerable<Work> LinkedWorks();
		}

		#endregion
	}
}
