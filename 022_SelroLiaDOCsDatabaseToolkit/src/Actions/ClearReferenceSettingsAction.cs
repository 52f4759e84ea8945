/*
 * Clears reference settings for a parameter group, identified by GUID, and for every group in its
 * tree. It loads the tree with all child groups and passes their IDs to
 * SettingsGateway.ClearReferenceSettings. An unknown GUID yields an empty tree and no change.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ClearReferenceSettingsAction : SetupAction
	{
		private Guid _guid;

		public ClearReferenceSettingsAction(Guid guid)
		{
			_guid = guid;
		}

		protected override void Run(DatabaseSession session)
		{
			ParameterGroupsGateway gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var parameters = gateway
				.GetParameterGroupTree(new GuidKey(0, _guid), LoadChildParameterGroupsMode.All, true);

			// An empty tree means no matching group, so nothing is cleared.
			if (parameters.Count == 0)
				return;

			SettingsGateway settingsGateway = new SettingsGateway(gateway);
			settingsGateway.ClearReferenceSettings(parameters.Select(gr => gr.Key.Id), true);
		}

		public override string ToString()
		{
			return GetType().Name;
		}

		public override bool Visible { get { return false; } }
	}
}
