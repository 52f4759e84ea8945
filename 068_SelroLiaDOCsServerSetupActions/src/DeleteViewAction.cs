/*
 * Deletes the stored settings of the one view whose Guid was given to the constructor, using
 * SettingsGateway.DeleteSettings under the default session, and leaves the session argument of Run
 * unused.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using System;

	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.DatabaseObjects.Gateways;
	using SelroLia.DOCs.ServerResources;
	using Strings = SelroLia.DOCs.ServerResources.Strings;

	class DeleteViewAction : SetupAction
	{
		private readonly Guid _viewGuid;

		public DeleteViewAction(Guid viewGuid)
		{
			_viewGuid = viewGuid;
		}

		public override string ActionComment => Strings.Texts.DeleteViewAction;

		protected override void Run(DatabaseSession session)
		{
			var settingsGateway = new SettingsGateway(Database, DefaultSession);
			settingsGateway.DeleteSettings(_viewGuid);
		}
	}
}
