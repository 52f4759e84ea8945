using System;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// The update step of databases older than 17.4.0.63 that clears the parameter groups' default
	/// icon. Which stored icons count as the default one is not known to this edition, so a database
	/// old enough to need the step is refused while the step list is built, before any step runs,
	/// instead of being updated with the step left out.
	/// </summary>
	public class ClearDefaultParameterGroupIconAction : SetupAction
	{
		private const int FirstVersionWithoutStep = 170400063;

		public ClearDefaultParameterGroupIconAction()
		{
			throw new NotSupportedException($"Databases older than {FirstVersionWithoutStep} need the step that clears the default parameter group icon, which is not available in this setup.");
		}

		public override bool Visible => false;

		public override string ActionComment => nameof(ClearDefaultParameterGroupIconAction);
	}
}
