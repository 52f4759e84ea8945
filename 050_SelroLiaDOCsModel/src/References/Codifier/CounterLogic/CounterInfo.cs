/*
 * Carries a counter's stored state and settings into the restart calculation, and carries back the
 * computed value and whether a restart happened.
 */
using System;

namespace SelroLia.DOCs.Model.References.Codifier.CounterLogic
{
	public class CounterInfo
	{
		public string Key { get; set; }
		
		public DateTime CurrentDate { get; set; }

		public DateTime LastRecordCreationDate { get; set; }

		public CounterRestartConditions RestartCondition { get; set; }

		public int CurrentCounterValue { get; set; }

		public int StartWith { get; set; }

		public int MaxCounterValue { get; set; }

		public int Step { get; set; }

		public int Day { get; set; }

		public int Month { get; set; }

		public DateTime RestartDate { get; set; }

		public bool NeedRestart { get; set; }
	}
}
