/*
 * TaskWrapper holds an editable in-memory copy of a project element's dates and durations, so
 * scheduling code can shift tasks through ITask. Each real change made through a setter marks the
 * wrapper modified and counts toward a limit of 100. SaveChanges writes the start, the end and
 * recomputed durations back to the element. Parent and Project are resolved through the owning
 * DependencyTree, so they return its cached wrappers. DependencyWrapper holds a dependency's id,
 * master, slave and type copied from another IDependency; its delay members and operations throw
 * NotSupportedException.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.References.ProjectManagement
{
	internal class TaskWrapper : ITask
	{
		public TaskWrapper(ProjectElement element, DependencyTree owner)
		{
			_owner = owner;
			Task = element;
			Guid = element.SystemFields.Guid;

			// The original dates are captured once here and do not follow later changes to the
			// wrapper.
			OriginalStartDate = _startDate = element.StartDate;
			OriginalEndDate = _endDate = element.EndDate;

			// element.Duration is a tick count, and SaveChanges writes Ticks back in the same
			// form.
			_duration = TimeSpan.FromTicks(element.Duration);
			_durationInDays = element.DurationInDays;

			_modified = false;
			_modifyCount = 0;
		}

		public ProjectElement Task { get; set; }

		public TaskWrapper Parent
		{
			get
			{
				if (Task.Parent == null)
					return null;

				return _owner.CreateWrapper(Task.Parent);
			}
		}

		public WorkTimeCalculator.DurationValue LastShift { get; set; }

		public bool Modified
		{
			get
			{
				return _modified;
			}
			private set
			{
				// During DependencyTree.SaveChanges, any attempt to set Modified throws, and this
				// check runs before anything is counted.
				if (!_owner.AllowModifyElements)
				{
					throw new InvalidOperationException();
				}

				// Every true assignment counts, even when the wrapper is already modified, and
				// setting false does not reset the count. For example, 60 start changes plus 41
				// end changes reach 101 and throw.
				if (value)
				{
					_modifyCount++;

					if (_modifyCount > MaxModificationCount)
						throw new InvalidOperationException(Messages.ModificationCountOutOfRange);
				}

				_modified = value;
			}
		}

		public DateTime OriginalStartDate { get; set; }
		public DateTime OriginalEndDate { get; set; }

		public override string ToString()
		{
			return Task.Name;
		}

		public void SaveChanges(ReferenceObjectSaveSet saveSet)
		{
			// Unmodified wrappers and non-editable elements are skipped silently, leaving the
			// element as it was.
			if (!Modified)
				return;

			ProjectElement element = Task.GetActual();
			if (!element.CanEdit)
				return;

			element.Modify(
				x =>
				{
					x.ChangeDate(
						() =>
						{
							// End is set before start. The element's duration fields are
							// recomputed from EndDate by WorkTimeCalculator instead of being taken
							// from this wrapper's Duration and DurationInDays.
							x.EndDate.Value = EndDate;
							x.StartDate.Value = StartDate;
							var duration = WorkTimeCalculator.CalculateDuration(EndDate, this);
							x.DurationInDays.Value = duration.Days;
							x.Duration.Value = duration.TimeSpan.Ticks;
						});
				}, saveSet, true, false, true);
		}

		#region ITask implementation
		public string Name { get { return Task.Name; } }
		public string Number { get { return Task.Number.ToString(); } }
		public ProjectManagementType Class { get { return Task.Class; } }
		public SelroLia.DOCs.References.WorkTime.WorkTimeManager WorkTimeManager { get { return Task.WorkTimeManager; } }

		public IProject Project
		{
			get
			{
				// Because of the as cast, this yields null if the tree holds a plain TaskWrapper
				// for the project's Guid.
				if (Task.Project != null)
					return _owner.CreateWrapper(Task.Project) as ProjectWrapper;

				return null;
			}
		}

		public Guid Guid { get; private set; }

		public DateTime StartDate
		{
			get { return _startDate; }
			set
			{
				// An equal value returns before Modified is set, so reassigning the same date
				// neither marks the wrapper nor counts toward the limit.
				if (_startDate == value)
					return;

				_startDate = value;
				Modified = true;
			}
		}

		public DateTime EndDate
		{
			get { return _endDate; }
			set
			{
				if (_endDate == value)
					return;

				_endDate = value;
				Modified = true;
			}
		}

		public TimeSpan Duration
		{
			get { return _duration; }
			set
			{
				if (_duration == value)
					return;

				_duration = value;
				Modified = true;
			}
		}

		public int DurationInDays
		{
			get { return _durationInDays; }
			set
			{
				if (_durationInDays == value)
					return;

				_durationInDays = value;
				Modified = true;
			}
		}

		public bool StartFixed
		{
			get
			{
				// A date counts as fixed when the element flags it as fixed or forbids changing
				// it.
				return Task.StartFixed || !Task.AllowModifyStartDate;
			}
		}

		public bool EndFixed
		{
			get
			{
				return Task.EndFixed || !Task.AllowModifyEndDate;
			}
		}

		public void SetStartAt(DateTime dateTime)
		{
			var manager = Task.WorkTimeManager;

			// Moves the start to the next working time, then computes the end from that start.
			// This is two separate changes, and each one counts toward the limit.
			StartDate = manager.GetNextWorkTime(dateTime);
			EndDate = WorkTimeCalculator.CalculateEndDate(StartDate, this);

		}

		public void SetEndAt(DateTime endDate)
		{
			StartDate = WorkTimeCalculator.CalculateStartDate(endDate, this);

			// When the project plans in days and the computed start falls after endDate, the end
			// is set to the start. With a null project, the comparison with true is false, so
			// endDate is used.
			EndDate = Project?.PlanInDays == true && StartDate  > endDate
					? StartDate
					: endDate;
		}
		#endregion


		DependencyTree _owner;
		DateTime _startDate;
		DateTime _endDate;
		TimeSpan _duration;
		int _durationInDays;
		bool _modified;
		int _modifyCount;

		private const int MaxModificationCount = 100;
	}


	internal class DependencyWrapper : IDependency
	{
		public DependencyWrapper()
		{	}

		/// <summary>
		/// Copies only the four plain values; the delay members have no storage.
		/// </summary>
		public void CopyFrom(IDependency source)
		{
			_id = source.Id;
			_masterTask = source.MasterTask;
			_slaveTask = source.SlaveTask;
			_type = source.Type;
		}

		private Guid _id;
		public Guid Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		private Guid _masterTask;
		public Guid MasterTask
		{
			get
			{
				return _masterTask;
			}
			set
			{
				_masterTask = value;
			}
		}

		private Guid _slaveTask;
		public Guid SlaveTask
		{
			get
			{
				return _slaveTask;
			}
			set
			{
				_slaveTask = value;
			}
		}

		private DependencyType _type;
		public DependencyType Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		public event ParameterChangedEventHandler ParameterChanged;
		/// <summary>
		/// The null-conditional call does nothing when there are no subscribers.
		/// </summary>
		protected virtual void OnParameterChanged(ParameterChangedEventArgs args)
		{
			ParameterChanged?.Invoke(this, args);
		}

		public bool UseDelay { get { throw new NotSupportedException(); } }
		public bool CanUseDelayRange { get { throw new NotSupportedException(); } }

		public TimeSpan MinDelay { get { throw new NotSupportedException(); } }

		public TimeSpan MaxDelay { get { throw new NotSupportedException(); } }

		public int MinDelayInStep { get { throw new NotSupportedException(); } }

		public int MaxDelayInStep { get { throw new NotSupportedException(); } }

		public DateTime ShiftDate(DateTime source, bool isMaxShift, bool changeMaster)
		{
			throw new NotSupportedException();
		}

		public void SetDelay(DateTime beginDate, DateTime endDate)
		{
			throw new NotSupportedException();
		}

		public void Delete()
		{
			throw new NotSupportedException();
		}
	}
}
