using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.References.ProjectManagement
{
	/// <summary>
	/// Контрольная точка (веха) проекта. Её дата задаётся либо явно, либо сдвигом от начала или
	/// окончания родительского элемента.
	/// </summary>
	public class ControlPointReferenceObject : ProjectElement
	{
		/// <summary>
		/// Способ задания даты контрольной точки.
		/// </summary>
		public enum OffsetTypeEnum
		{
			/// <summary>
			/// Дата задаётся пользователем и от родителя не зависит.
			/// </summary>
			Date = 0,

			/// <summary>
			/// Сдвиг после начала родительского элемента.
			/// </summary>
			ForAfter = 1,

			/// <summary>
			/// Сдвиг до окончания родительского элемента.
			/// </summary>
			ForBefore = 2
		}

		internal ControlPointReferenceObject(ProjectManagementReference reference)
			: base(reference)
		{
		}

		public Int32Parameter OffsetType => (Int32Parameter)this[FieldKeys.OffsetType];

		/// <summary>
		/// Сдвиг в тиках рабочего времени.
		/// </summary>
		public Int64Parameter Offset => (Int64Parameter)this[FieldKeys.Offset];

		/// <summary>
		/// Сдвиг в шагах плана (для проектов, планируемых в днях).
		/// </summary>
		public Int32Parameter OffsetInStep => (Int32Parameter)this[FieldKeys.OffsetInStep];

		/// <summary>
		/// Сдвиг относительно родителя со знаком: отрицательный для сдвига до окончания.
		/// </summary>
		public TimeSpan GetOffset(bool planInSteps)
		{
			TimeSpan offset = planInSteps && WorkTimeManager != null
				? WorkTimeManager.ConvertDaysToTimeSpan(Parent?.StartDate.Value ?? StartDate.Value, OffsetInStep.Value)
				: TimeSpan.FromTicks(Offset.Value);

			return (OffsetTypeEnum)OffsetType.Value == OffsetTypeEnum.ForBefore ? -offset : offset;
		}

		/// <summary>
		/// Дата контрольной точки по датам родителя: сдвиг по рабочему времени от начала или
		/// назад от окончания; у точки с явной датой дата не меняется.
		/// </summary>
		public DateTime CalcTimeFromParent(DateTime parentStart, DateTime parentEnd)
		{
			var offsetType = (OffsetTypeEnum)OffsetType.Value;
			if (offsetType == OffsetTypeEnum.Date)
				return StartDate.Value;

			var manager = WorkTimeManager;
			bool planInSteps = Project?.PlanInDays.Value ?? false;
			TimeSpan offset = GetOffset(planInSteps).Duration();

			if (offsetType == OffsetTypeEnum.ForBefore)
				return manager != null ? manager.CalculateTaskStartTime(parentEnd, offset) : parentEnd - offset;

			return manager != null ? manager.CalcTaskEndTime(parentStart, offset) : parentStart + offset;
		}

		/// <summary>
		/// Пересчитывает сдвиг по текущим датам точки и родителя (после смены шага плана).
		/// </summary>
		public void RecalcOffset()
		{
			var parent = Parent;
			var offsetType = (OffsetTypeEnum)OffsetType.Value;
			if (parent == null || offsetType == OffsetTypeEnum.Date)
				return;

			DateTime from = offsetType == OffsetTypeEnum.ForBefore ? StartDate.Value : parent.StartDate.Value;
			DateTime to = offsetType == OffsetTypeEnum.ForBefore ? parent.EndDate.Value : StartDate.Value;
			var duration = WorkTimeCalculator.CalculateDuration(from, to, this, WorkTimeManager, null);
			Offset.Value = duration.TimeSpan.Ticks;
			OffsetInStep.Value = duration.Days;
		}

		/// <summary>
		/// Ставит дату точки по родителю; точка не имеет длительности.
		/// </summary>
		public void RecalcParameters()
		{
			var parent = Parent;
			if (parent == null)
				return;

			DateTime date = CalcTimeFromParent(parent.StartDate.Value, parent.EndDate.Value);
			StartDate.Value = date;
			EndDate.Value = date;
		}
	}
}
