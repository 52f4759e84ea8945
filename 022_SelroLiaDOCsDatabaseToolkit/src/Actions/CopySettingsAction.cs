using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class CopySettingsAction : SetupAction
	{
		private Guid _groupGuid;
		private string _sourceInterface;
		private string _destInterface;

		public CopySettingsAction(Guid groupGuid, string sourceInterface, string destInterface)
		{
			_groupGuid = groupGuid;
			_sourceInterface = sourceInterface;
			_destInterface = destInterface;
		}

		/// <summary>
		/// Copies every view setting of a parameter group from the source interface to the
		/// destination interface. It looks the group up by GUID, loads its views for the source
		/// interface, then saves each one under a new Id with the destination interface.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			var settingsGateway = new SettingsGateway(session.Database, DefaultSession);

			int groupId = settingsGateway.GetRecordId(SystemTables.ParameterGroups, Fields.ParameterGroups.PK, Fields.ParameterGroups.Guid, _groupGuid);

			//	Если группа параметров не существует
			if (groupId < 1)
				return;

			var settingsCollection = settingsGateway.GetViews(groupId, _sourceInterface, null, null, 0, Guid.Empty, 0, true);

			foreach (var settings in settingsCollection)
			{
				// A fresh Id and the new interface are assigned before saving, so each saved item
				// carries its own identity rather than the source's.
				settings.Id = Guid.NewGuid();
				settings.Interface = _destInterface;
				settingsGateway.SaveSettings(settings, true);
			}
		}

		public override bool Visible { get { return false; } }
	}
}
