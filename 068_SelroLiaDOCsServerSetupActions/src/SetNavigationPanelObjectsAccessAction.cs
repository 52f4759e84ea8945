/*
 * Gives two fixed navigation panel records their own object access: a reference object View entry
 * with no user, and an Administrate entry for the administrators group. The access cache is
 * initialized first because the entries read group ids from it. The navigation panel parameter
 * group and the two records are then loaded through a ReferenceGateway. The same entries are
 * written to each record with force: true.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class SetNavigationPanelObjectsAccessAction : SetupAction
	{
		public SetNavigationPanelObjectsAccessAction()
		{
		}

		protected override void Run(DatabaseSession session)
		{
			AccessCache.Instance.Initialize(session.Database);

			var accessGateway = new AccessGateway(session.Database, DefaultSession);

			// Both entries are the records' own object access.
			var accessObjects = new[]
			{
				new AccessObject { AccessTypeID = AccessTypeID.Object, InheritedFrom = AccessInheritedFrom.Own, GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.ReferenceObject.View] },
				new AccessObject { AccessTypeID = AccessTypeID.Object, InheritedFrom = AccessInheritedFrom.Own, UserId = UsersGateway.AdministratorsGroupId, GroupId = AccessCache.Instance.AccessGroups[SystemAccessGroups.ReferenceObject.Administrate] }
			};

			var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var navPanel = gateway.GetParameterGroup(SystemParameterGroups.NavigationPanel, true);
			var navPanelGateway = new ReferenceGateway(session.Database, DefaultSession, navPanel.Key.Id);
			var mainPanel = navPanelGateway.GetRecord(new GuidKey(new Guid("6b44ad8d-b427-470d-8d28-4a30cd36ed45")), new DataLoadSettings());
			// The second record is loaded with settings that add the Normal state, while the first
			// uses default load settings.
			var rootPanelLoadSettings = new DataLoadSettings();
			rootPanelLoadSettings.AddState(ReferenceDataObject.States.Normal);
			var rootPanel = navPanelGateway.GetRecord(new GuidKey(new Guid("e8036c0b-76f0-4a36-b93a-ff33060bb738")), rootPanelLoadSettings);
			// Both calls pass the navigation panel group id together with the record id, so the
			// entries land on those two records only.
			accessGateway.SetAccess(navPanel.Key.Id, mainPanel.Key.Id, 0, accessObjects, null, force: true);
			accessGateway.SetAccess(navPanel.Key.Id, rootPanel.Key.Id, 0, accessObjects, null, force: true);
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.SetNavigationPanelObjectsAccessAction;
	}
}
