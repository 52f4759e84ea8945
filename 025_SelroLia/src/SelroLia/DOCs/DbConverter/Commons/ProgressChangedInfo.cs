/*
 * A mutable progress report holding an action name plus current and total step counts. The
 * one-argument constructor sets both counts to zero. The parameterless constructor leaves the name
 * as an empty string.
 */
namespace SelroLia.DOCs.DbConverter.Commons
{
	public sealed class ProgressChangedInfo
	{
		public string ActionName { get; set; } = string.Empty;

		public ProgressChangedInfo()
		{ }

		public ProgressChangedInfo(string actionName) : this(actionName, 0, 0)
		{ }

		public ProgressChangedInfo(string actionName, long currentStep, long totalSteps)
		{
			ActionName  = actionName;
			CurrentStep = currentStep;
			TotalSteps  = totalSteps;
		}

		public long CurrentStep { get; set; }
		public long TotalSteps  { get; set; }

		public override string ToString()
			=> $"ProgressChangedInfo: ActionName='{ActionName}'; CurrentStep={CurrentStep}; TotalSteps={TotalSteps}";
	}
}
