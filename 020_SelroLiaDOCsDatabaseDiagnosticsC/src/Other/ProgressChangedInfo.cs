/*
 * A mutable progress report that holds an action name and step counters, with ToString formatting
 * all three for logging.
 */
using System;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Other
{
	public sealed class ProgressChangedInfo
	{
		public string ActionName { get; set; } = string.Empty;

		public ProgressChangedInfo()
		{
		}

		/// <summary>
		/// A name-only report sets both CurrentStep and TotalSteps to 0, while the parameterless
		/// constructor keeps ActionName as an empty string.
		/// </summary>
		public ProgressChangedInfo(string actionName) : this(actionName, 0, 0)
		{
		}

		public ProgressChangedInfo(string actionName, long currentStep, long totalSteps)
		{
			ActionName = actionName;
			CurrentStep = currentStep;
			TotalSteps = totalSteps;
		}

		public long CurrentStep { get; set; }

		public long TotalSteps { get; set; }

		public override string ToString()
		{
			return String.Format("ProgressChangedInfo: ActionName='{0}'; CurrentStep={1}; TotalSteps={2}", ActionName, CurrentStep, TotalSteps);
		}
	}
}
