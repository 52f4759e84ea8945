/*
 * Represents one link between a master and a slave project element, stored as a reference object
 * whose parameters hold the two element GUIDs, the link type and the delay. The delay is stored
 * either as single values (Delay in ticks, DelayInDays in plan steps) or as min/max pairs,
 * depending on whether the owning reference allows delay ranges. OnBeginChanges converts between
 * the two forms, OnSaving validates the range and clears single values it copied, and OnSave,
 * OnDelete and OnRestore report each change through the reference. Master and slave elements are
 * looked up lazily and cached until their GUID parameter changes. Through IDependency, ShiftDate
 * moves a date across the link on the element's work-time calendar, while SetDelay and
 * RecalculateDelay write the delay from two dates.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Utils;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Works;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.Enums;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Common.Comparers;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.References.Dependencies
{
	public class DependencyObject : SpecialReferenceObject<DependenciesReference>, IDependency
	{
		/// <summary>
		/// Set from IsChanged when an edit is ended, so OnSave can report whether the object was
		/// modified; reset when changes begin and after each save.
		/// </summary>
		private bool _isModified = false;
		/// <summary>
		/// True when OnBeginChanges copied a nonzero single delay into the min/max pair; OnSaving
		/// then zeroes the single values so only the range stays stored.
		/// </summary>
		private bool _delayRangeInitialized;

		/// <summary>
		/// Cached master element, cleared when MasterTask changes. A null result is never cached,
		/// so a missing element is looked up again on every call.
		/// </summary>
		private ProjectElement _masterTask = null;
		private ProjectElement _slaveTask = null;

		#region ParameterChanged

		public event ParameterChangedEventHandler ParameterChanged;

		#endregion

		internal DependencyObject(DependenciesReference reference)
			: base(reference)
		{
		}

		#region Свойства

		/// <summary>
		/// Casts the stored integer straight to the enum; no range check is made here.
		/// </summary>
		private DependencyType Type
		{
			get
			{
				return (DependencyType)DependencyType.GetInt32();
			}
		}

		#endregion

		#region Загрузка и сохранение

		/// <summary>
		/// Clears both flags, then normalizes the delay to the storage form the reference currently
		/// uses before the base begins the change.
		/// </summary>
		protected override void OnBeginChanges(bool isAdded)
		{
			_isModified = false;
			_delayRangeInitialized = false;

			if (Reference.CanUseDelayRange)
			{
				InitializeDelayRangeValues();
			}
			else
			{
				InitializeCommonDelayValues();
			}

			base.OnBeginChanges(isAdded);
		}

		/// <summary>
		/// Copies nonzero single values to both range ends, e.g. DelayInDays 3 gives MinDelayInStep
		/// = MaxDelayInStep = 3. Zero counts as unset and leaves the range and the flag untouched.
		/// </summary>
		private void InitializeDelayRangeValues()
		{
			if (DelayInDays.Value != 0)
			{
				MinDelayInStep.Value = MaxDelayInStep.Value = DelayInDays.Value;
				_delayRangeInitialized = true;
			}

			if (Delay.Value != 0)
			{
				MinDelay.Value = MaxDelay.Value = Delay.Value;
				_delayRangeInitialized = true;
			}
		}

		/// <summary>
		/// Fills a zero single value from the range, preferring the minimum and falling back to the
		/// maximum when the minimum is zero, e.g. MinDelayInStep 0, MaxDelayInStep 5 gives
		/// DelayInDays 5. A nonzero single value is kept, and the range values are not cleared.
		/// </summary>
		private void InitializeCommonDelayValues()
		{
			var minDelayInStep = MinDelayInStep.Value != 0 ? MinDelayInStep.Value : MaxDelayInStep.Value;

			if (DelayInDays.Value == 0 && minDelayInStep != 0)
			{
				DelayInDays.Value = minDelayInStep;
			}

			var minDelay = MinDelay.Value != 0 ? MinDelay.Value : MaxDelay.Value;

			if (Delay.Value == 0 && minDelay != 0)
			{
				Delay.Value = minDelay;
			}
		}

		/// <summary>
		/// IsChanged is captured only when the edit is ended, and before the base call, so OnSave
		/// reports the state of this edit.
		/// </summary>
		protected override bool OnApplyingChanges(bool endChanges)
		{
			if (endChanges)
			{
				_isModified = IsChanged;
			}

			return base.OnApplyingChanges(endChanges);
		}

		protected override bool OnSaving()
		{
			// The range check runs before the base save, so min above max in either ticks or steps
			// throws before anything else happens.
			if (Reference.CanUseDelayRange && !ValidateDelayRange())
			{
				throw new InvalidOperationException(Texts.MaxDelayLessThanMinDelayErrorText);
			}

			if (!base.OnSaving())
			{
				return false;
			}

			// Only after a successful base save are the copied single values zeroed, leaving the
			// range pair as the stored delay.
			if (_delayRangeInitialized)
			{
				DelayInDays.Value = 0;
				Delay.Value = 0;
			}

			return true;
		}

		/// <summary>
		/// Both pairs must be ordered; equal ends are allowed, e.g. MinDelay = MaxDelay = 0.
		/// </summary>
		private bool ValidateDelayRange()
		{
			return MinDelay.Value <= MaxDelay.Value && MinDelayInStep.Value <= MaxDelayInStep.Value;
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);

			// Sent after the base save, with the modified flag captured in OnApplyingChanges; the
			// flags are then reset for the next edit.
			Reference.RaiseDependencyChanged(
				new DependencyChangedArgs
				{
					Dependency = this,
					IsAdded = isAdded,
					IsModified = _isModified,
				});

			_isModified = false;

			if (_delayRangeInitialized)
			{
				_delayRangeInitialized = false;
			}
		}

		protected override void OnDelete()
		{
			base.OnDelete();

			// IsDeleted in the args is true for both a hard delete and a move to the recycle bin.
			Reference.RaiseDependencyChanged(
				new DependencyChangedArgs()
				{
					Dependency = this,
					IsDeleted = IsDeleted || IsInRecycleBin,
				});
		}

		protected override void OnRestore()
		{
			base.OnRestore();

			// A restored dependency is reported with IsAdded and IsModified both true.
			Reference.RaiseDependencyChanged(
				new DependencyChangedArgs()
				{
					Dependency = this,
					IsAdded = true,
					IsModified = true,
				});
		}

		#endregion

		/// <summary>
		/// A null parameter returns right after the base call, without raising ParameterChanged.
		/// Otherwise the event is raised last, so handlers see the cleared cache or the
		/// recalculated delay.
		/// </summary>
		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			if(p == null)
			{
				return;
			}

			var fieldKey = p.ParameterInfo.Guid;

			if (fieldKey == FieldKeys.MasterTask)
			{
				_masterTask = null;
			}
			else if (fieldKey == FieldKeys.SlaveTask)
			{
				_slaveTask = null;
			}
			else if(fieldKey == FieldKeys.DependencyType && IsNew)
			{
				// Only for a new dependency does changing the type to a link type recompute the
				// delay from the current element dates; saved dependencies keep their delay.
				if(Type.IsLink())
				{
					RecalculateDelay();
				}
			}

			RaiseParameterChanged(p);
		}

		/// <summary>
		/// Editing is allowed only if the base allows it, the user may change the master element
		/// and it is not in Plan state, and the user may change the slave element. Each failure
		/// throws with a message or returns false, depending on throwOnError. An element that
		/// cannot be found skips its checks.
		/// </summary>
		protected override bool OnValidateEdit(bool throwOnError)
		{
			if (!base.OnValidateEdit(throwOnError))
			{
				return false;
			}

			var masterElement = GetMasterElement();

			if (masterElement != null)
			{
				if (!AccessRights.IsCommandAllowed(AccessType.Object.Change, masterElement))
				{
					if (throwOnError)
					{
						throw new InvalidOperationException(
							Messages.CannotEditDependency + Environment.NewLine +
							string.Format(Messages.NoAccessToChangeProjectElement, masterElement));
					}

					return false;
				}

				if (masterElement.State == ProjectElementState.Plan)
				{
					if (throwOnError)
					{
						throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.EditPlanProjectElementError, ToString()));
					}

					return false;
				}
			}

			var slaveElement = GetSlaveElement();

			if (slaveElement != null && !AccessRights.IsCommandAllowed(AccessType.Object.Change, slaveElement))
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(
						Messages.CannotEditDependency + Environment.NewLine +
						string.Format(Messages.NoAccessToChangeProjectElement, slaveElement));
				}

				return false;
			}

			return true;
		}

		protected override string ToStringBase()
		{
			return Type.GetString();
		}

		#region IDependency

		Guid IDependency.Id => SystemFields.Guid;

		Guid IDependency.MasterTask => MasterTask.Value;

		Guid IDependency.SlaveTask => SlaveTask.Value;

		bool IDependency.UseDelay => UseDelay.Value;

		bool IDependency.CanUseDelayRange => Reference.CanUseDelayRange;

		/// <summary>
		/// Falls back to Delay when MinDelay is zero and Delay is nonzero, so callers get a value
		/// in either storage form, e.g. MinDelay 0, Delay 36000000000 ticks gives one hour.
		/// </summary>
		TimeSpan IDependency.MinDelay => TimeSpan.FromTicks(MinDelay.Value == 0 && Delay.Value != 0 ? Delay.Value : MinDelay.Value);

		TimeSpan IDependency.MaxDelay => TimeSpan.FromTicks(MaxDelay.Value == 0 && Delay.Value != 0 ? Delay.Value : MaxDelay.Value);

		/// <summary>
		/// Same fallback for plan steps: MinDelayInStep 0 with DelayInDays 2 returns 2.
		/// </summary>
		int IDependency.MinDelayInStep => MinDelayInStep.Value == 0 && DelayInDays.Value != 0 ? DelayInDays.Value : MinDelayInStep.Value;

		int IDependency.MaxDelayInStep => MaxDelayInStep.Value == 0 && DelayInDays.Value != 0 ? DelayInDays.Value : MaxDelayInStep.Value;

		DependencyType IDependency.Type => Type;

		DateTime IDependency.ShiftDate(DateTime source, bool isMaxShift, bool changeMaster)
		{
			return CalculateNextDate(source, isMaxShift, changeMaster);
		}

		void IDependency.SetDelay(DateTime beginDate, DateTime endDate)
		{
			SetDelay(beginDate, endDate);
		}

		void IDependency.Delete()
		{
			Delete();
		}

		#endregion

		private ProjectElement GetMasterElement()
		{
			if (_masterTask != null)
			{
				return _masterTask;
			}

			return _masterTask = GetProjectElement(MasterTask.Value);
		}

		private ProjectElement GetSlaveElement()
		{
			if (_slaveTask != null)
			{
				return _slaveTask;
			}

			return _slaveTask = GetProjectElement(SlaveTask.Value);
		}

		/// <summary>
		/// Returns null when the project management reference is missing from the catalog, is not
		/// in Normal status, or no storage yields it; otherwise finds by GUID and returns the
		/// result only if it is a ProjectElement.
		/// </summary>
		private ProjectElement GetProjectElement(Guid projectElementGuid)
		{
			var info = Reference.Connection.ReferenceCatalog.Find(ProjectManagementReference.ReferenceId);

			if (info == null || info.ActivityStatus != GroupActivityStatus.Normal)
			{
				return null;
			}

			var reference = Reference.FindStorageInReference()?.Get(info, true);

			if (reference == null)
			{
				return null;
			}

			return reference.Find(projectElementGuid) as ProjectElement;
		}

		/// <summary>
		/// Проверяет элемент-ссылку для параметров перечислимого типа.
		/// </summary>
		/// <param name="param"></param>
		/// <returns>True, если в наборе параметров есть хотя бы один, не входящий в список нередактируемых значений.</returns>
		protected override bool ParameterHasValueOutsideUneditableValueList(Parameter param)
		{
			// For the type parameter, true when the stored integer matches none of the enum's
			// defined values; other parameters use the base check.
			if (param == DependencyType)
			{
				return AdvancedEnumsExtensions.EnumHelper<DependencyType>.AllValues.Cast<int>()
					.All(x => x != param.GetInt32());
			}

			return base.ParameterHasValueOutsideUneditableValueList(param);
		}

		/// <summary>
		/// Shifts source by the minimum or maximum delay (per isMaxShift) on the moved element's
		/// calendar, then snaps the result to working-day borders. changeMaster picks which element
		/// moves and negates the delay, so the master's date is found by going back from the
		/// slave's. No element or an unknown type returns source unchanged.
		/// </summary>
		private DateTime CalculateNextDate(DateTime source, bool isMaxShift, bool changeMaster)
		{
			var element = changeMaster ? GetMasterElement() : GetSlaveElement();

			if (element == null)
			{
				return source;
			}

			bool isStart;

			// isStart tells whether the moved element's start or end is the linked end: for
			// FinishToStart, moving the slave targets its start, moving the master targets its
			// end.
			switch ((DependencyType)DependencyType.Value)
			{
				case Model.Types.DependencyType.StartToStart:
					isStart = true;
					break;

				case Model.Types.DependencyType.StartToFinish:
					isStart = changeMaster;
					break;

				case Model.Types.DependencyType.FinishToFinish:
					isStart = false;
					break;

				case Model.Types.DependencyType.FinishToStart:
					isStart = !changeMaster;
					break;

				default:
					return source;
			}

			var dependency = (IDependency)this;

			int delayInStep;
			TimeSpan delay;

			if (isMaxShift)
			{
				delayInStep = dependency.MaxDelayInStep;
				delay = dependency.MaxDelay;
			}
			else
			{
				delayInStep = dependency.MinDelayInStep;
				delay = dependency.MinDelay;
			}

			// E.g. MinDelayInStep 2 with changeMaster true becomes -2, two steps back.
			if (changeMaster)
			{
				delayInStep = -delayInStep;
				delay = -delay;
			}

			// Without a project, time mode is used; planStepUnit is then null but is only read in
			// step mode.
			var isPlanInDays = element.Project?.PlanInDays ?? false;
			var planStepUnit = element.Project?.PlanStepUnit;
			var manager = element.WorkTimeManager;

			DateTime endDate;

			// Step mode adds whole steps and rounds to a step start or end; time mode adds the
			// tick delay on the work-time calendar.
			if (isPlanInDays)
			{
				endDate = PlanInStepWorktimeCalculator.CalcTaskEndTime(manager, source, delayInStep, planStepUnit);
				endDate = RoundDateByStepBorder(isStart, endDate, planStepUnit);
			}
			else
			{
				endDate = manager.CalcTaskEndTime(source, delay);
			}

			// The element's current linked date decides the snapping below: on a working-day
			// start, a result on a day end is moved on; on a day end, a result on a day start is
			// moved back.
			var border = isStart ? element.StartDate.Value : element.EndDate.Value;
			
			var workDayStart = manager.GetWorkDayStart(border);
			var workDayEnd = manager.GetWorkDayEnd(border);

			if (isPlanInDays)
			{
				workDayStart = RoundDateByStepBorder(isStart, workDayStart, planStepUnit);
				// The day end is rounded from one tick earlier, so rounding applies to the last
				// instant inside the day.
				workDayEnd = RoundDateByStepBorder(isStart, workDayEnd.AddTicks(-1), planStepUnit);
			}

			// Comparisons ignore milliseconds. A result exactly on its day's end becomes the next
			// work time, rounded again in step mode.
			if (DateTimeComparison.WithoutMilliseconds(border, workDayStart))
			{
				var checkingEndDate = manager.GetWorkDayEnd(endDate);

				if(isPlanInDays)
				{
					checkingEndDate = RoundDateByStepBorder(isStart, checkingEndDate.AddTicks(-1), planStepUnit);
				}

				if (DateTimeComparison.WithoutMilliseconds(endDate, checkingEndDate))
				{
					endDate = manager.GetNextWorkTime(endDate);

					if (isPlanInDays)
					{
						endDate = RoundDateByStepBorder(isStart, endDate, planStepUnit);
					}

					return endDate;
				}

				return endDate;
			}

			// Mirror case: a result exactly on its day's start goes through GetValidEndDate, and
			// in step mode is rounded from one tick earlier.
			if (DateTimeComparison.WithoutMilliseconds(border, workDayEnd))
			{
				var checkingEndDate = manager.GetWorkDayStart(endDate);

				if (isPlanInDays)
				{
					checkingEndDate = RoundDateByStepBorder(isStart, checkingEndDate, planStepUnit);
				}

				if (DateTimeComparison.WithoutMilliseconds(endDate, checkingEndDate))
				{
					endDate = manager.GetValidEndDate(endDate);

					if (isPlanInDays)
					{
						endDate = RoundDateByStepBorder(isStart, endDate.AddTicks(-1), planStepUnit);
					}

					return endDate;
				}
			}

			// A border on neither edge, or a result not on a boundary, is returned as computed.
			return endDate;
		}

		private static DateTime RoundDateByStepBorder(bool isStart, DateTime date, Unit planStepUnit)
		{
			return isStart
				? PlanInStepWorktimeCalculator.RoundStartDate(date, planStepUnit)
				: PlanInStepWorktimeCalculator.RoundEndDate(date, planStepUnit);
		}

		/// <summary>
		/// Stores the working-time distance from beginDate to endDate as the delay, using the
		/// master's project settings and calendar; nothing happens without a master. For reversed
		/// dates the duration is measured from the earlier date and both parts are negated, giving
		/// a negative delay.
		/// </summary>
		private void SetDelay(DateTime beginDate, DateTime endDate)
		{
			var masterElement = GetMasterElement();

			if (masterElement == null)
			{
				return;
			}

			WorkTimeCalculator.DurationValue duration;

			if (beginDate <= endDate)
			{
				duration = WorkTimeCalculator.CalculateDuration(beginDate, endDate, masterElement.Project.PlanInDays,
					masterElement.Project.PlanInDaysCalculationMode, masterElement.Project.PlanStepUnit,
					masterElement.WorkTimeManager);
			}
			else
			{
				duration = WorkTimeCalculator.CalculateDuration(endDate, beginDate, masterElement.Project.PlanInDays,
					masterElement.Project.PlanInDaysCalculationMode, masterElement.Project.PlanStepUnit,
					masterElement.WorkTimeManager);

				duration = new WorkTimeCalculator.DurationValue
				{
					Days = -duration.Days,
					TimeSpan = TimeSpan.FromTicks(-duration.TimeSpan.Ticks)
				};
			}

			// Ticks and steps are written together; with ranges, both ends get the same value.
			this.Modify(
				dependency =>
				{
					if(Reference.CanUseDelayRange)
					{
						dependency.MinDelay.Value = dependency.MaxDelay.Value = duration.TimeSpan.Ticks;
						dependency.MinDelayInStep.Value = dependency.MaxDelayInStep.Value = duration.Days;
					}
					else
					{
						dependency.Delay.Value = duration.TimeSpan.Ticks;
						dependency.DelayInDays.Value = duration.Days;
					}
				});
		}

		/// <summary>
		/// Asks the project manager to comply dependencies starting from this link's master
		/// element; nothing happens without a manager.
		/// </summary>
		internal void Comply()
		{
			var manager = Reference.ProjectManager;

			if (manager == null)
			{
				return;
			}

			var element = manager.GetProjectElement(MasterTask.Value);
			manager.ComplyService.ComplyDependencies(element);
		}

		/// <summary>
		/// Recalculates the delay.
		/// </summary>
		public void RecalculateDelay()
		{
			var masterElement = GetMasterElement();
			var slaveElement = GetSlaveElement();

			if (masterElement == null || slaveElement == null)
			{
				return;
			}

			var project = masterElement.Project;

			if (project == null)
			{
				return;
			}

			var workTimeManager = masterElement.WorkTimeManager;

			if (workTimeManager == null)
			{
				return;
			}

			DateTime masterDate;

			switch ((DependencyType)DependencyType.Value)
			{
				case Model.Types.DependencyType.StartToStart:
				case Model.Types.DependencyType.StartToFinish:
					masterDate = masterElement.StartDate.Value;
					break;

				case Model.Types.DependencyType.FinishToStart:
				case Model.Types.DependencyType.FinishToFinish:
					masterDate = masterElement.EndDate.Value;
					break;

				default:
					return;
			}

			DateTime slaveDate;

			switch ((DependencyType)DependencyType.Value)
			{
				case Model.Types.DependencyType.StartToStart:
				case Model.Types.DependencyType.FinishToStart:
					slaveDate = slaveElement.StartDate.Value;
					break;

				case Model.Types.DependencyType.StartToFinish:
				case Model.Types.DependencyType.FinishToFinish:
					slaveDate = slaveElement.EndDate.Value;
					break;

				default:
					return;
			}

			var canUseDelayRange = Reference.CanUseDelayRange;

			// Step mode writes only the step count and time mode only ticks; the other unit keeps
			// its old value.
			if (project.PlanInDays)
			{
				var delayInDays = WorkTimeCalculator.CalculateDuration(masterDate, slaveDate, true, project.PlanInDaysCalculationMode, project.PlanStepUnit, workTimeManager).Days;

				if (canUseDelayRange)
				{
					MinDelayInStep.Value = MaxDelayInStep.Value = delayInDays;
				}
				else
				{
					DelayInDays.Value = delayInDays;
				}
			}
			else
			{
				var duration = WorkTimeCalculator.CalculateDuration(masterDate, slaveDate, false, project.PlanInDaysCalculationMode, null, workTimeManager);

				var delay = duration.TimeSpan.Ticks;

				if (canUseDelayRange)
				{
					MinDelay.Value = MaxDelay.Value = delay;
				}
				else
				{
					Delay.Value = delay;
				}
			}
		}

		#region Handlers

		/// <summary>
		/// The args carry the parameter's info; nothing is sent without subscribers.
		/// </summary>
		private void RaiseParameterChanged(Parameter parameter)
		{
			var handler = ParameterChanged;

			if (handler != null)
			{
				handler(this, new ParameterChangedEventArgs(parameter.ParameterInfo));
			}
		}

		#endregion

		#region DependenciesType Class

		public new DependenciesType Class => (DependenciesType)base.Class;

		#endregion

		#region Свойства параметров

		/// <summary>
		/// Each accessor fetches the parameter by its field key and casts it to the typed
		/// parameter.
		/// </summary>
		public GuidParameter MasterProject => (GuidParameter)this[FieldKeys.MasterProject];

		public GuidParameter SlaveProject => (GuidParameter)this[FieldKeys.SlaveProject];

		public GuidParameter MasterTask => (GuidParameter)this[FieldKeys.MasterTask];

		public GuidParameter SlaveTask => (GuidParameter)this[FieldKeys.SlaveTask];

		public Int32Parameter DependencyType => (Int32Parameter)this[FieldKeys.DependencyType];

		/// <summary>
		/// Delay, MinDelay and MaxDelay hold TimeSpan ticks; DelayInDays and the step pairs hold
		/// plan-step counts.
		/// </summary>
		public Int64Parameter Delay => (Int64Parameter)this[FieldKeys.Delay];

		public Int32Parameter DelayInDays => (Int32Parameter)this[FieldKeys.DelayInDays];

		public BooleanParameter UseDelay => (BooleanParameter)this[FieldKeys.UseDelay];

		public Int64Parameter MinDelay => (Int64Parameter)this[FieldKeys.MinDelay];

		public Int64Parameter MaxDelay => (Int64Parameter)this[FieldKeys.MaxDelay];

		public Int32Parameter MinDelayInStep => (Int32Parameter)this[FieldKeys.MinDelayInStep];

		public Int32Parameter MaxDelayInStep => (Int32Parameter)this[FieldKeys.MaxDelayInStep];

		#endregion

		/// <summary>
		/// Keys that identify each parameter; OnParameterChanged compares the changed parameter's
		/// GUID against them.
		/// </summary>
		public new class FieldKeys
		{
			public static readonly Guid MasterProject = new Guid("087648ca-6269-4e7f-8e5a-9fabbab5fafd");
			public static readonly Guid SlaveProject = new Guid("a5590629-9469-4c39-87e6-169b60678abb");
			public static readonly Guid MasterTask = new Guid("17feb793-7656-475a-b7b0-61672ba813fa");
			public static readonly Guid SlaveTask = new Guid("5baf8272-f639-4fc8-af65-6f0af32647fd");
			public static readonly Guid DependencyType = new Guid("45bc3bf0-88cf-4b46-b951-b1e07a5d7fcb");
			public static readonly Guid Delay = new Guid("0e02ae45-6905-4e2f-827e-038f27e3c3e6");
			public static readonly Guid DelayInDays = new Guid("2ce4ce56-66d5-4fe8-a902-32f215512c33");
			public static readonly Guid UseDelay = new Guid("2cba2996-ce87-43cd-8ada-7452eae5dd4d");
			public static readonly Guid MinDelay = new Guid("a5ba7c8c-d8e3-4d65-9535-cce0b7ebdf88");
			public static readonly Guid MaxDelay = new Guid("c6a442f2-77a2-4ed4-9a42-99186b55b1f5");
			public static readonly Guid MinDelayInStep = new Guid("d760219c-bae9-4ef0-896d-a80d3ecf10ef");
			public static readonly Guid MaxDelayInStep = new Guid("06d6ac8b-34f4-43c0-a518-e9f3fd814187");
		}
	}
}
