/*
 * Grants the same two access entries on two records of the navigation panel reference: the
 * unattached-objects group and the drafts group. One entry is a view entry with no user set; the
 * other is an administrate entry for the administrators group. Run fills the system access cache,
 * builds the entries and loads the navigation panel parameter group. It then reads both records by
 * fixed GUID keys from that reference and calls SetAccess once per record. Hidden from the list.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class SetNavigationPanelObjectsAccessAction : SetupAction
	{
		public SetNavigationPanelObjectsAccessAction()
		{
		}


		protected override void Run(DatabaseSession session)
		{
			AccessCache.InitializeSystemCache(session.Database);

			AccessGateway accessContext = new AccessGateway(session.Database, DefaultSession);
			AccessObject[] accesses = new[] { 
				new AccessObject
				{ 
					AccessTypeID = AccessTypeID.Group,
					InheritedFrom = AccessInheritedFrom.Groups,
					GroupId = AccessCache.AccessGroups[SystemAccessGroups.ReferenceObject.View]
				},
				new AccessObject
				{ 
					AccessTypeID = AccessTypeID.Group,
					InheritedFrom = AccessInheritedFrom.Groups,
					UserId = AccessCache.AdministratorsGroupId, 
					GroupId = AccessCache.AccessGroups[SystemAccessGroups.ReferenceObject.Administrate] 
				},
			};

			ParameterGroup navigationPanelObjectsGroup = new ParameterGroupsGateway(session.Database, DefaultSession).GetParameterGroup(SystemParameterGroups.NavigationPanel, false, true);

			#region Открепленные

			ReferenceGateway navigationPanelObjectsGroupContext = new ReferenceGateway(session.Database, ((PrimaryKey)navigationPanelObjectsGroup.Key).Id, DefaultSession);

			ReferenceDataObject unattachedObjectsGroup = navigationPanelObjectsGroupContext.GetRecord(new GuidKey(new Guid("6b44ad8d-b427-470d-8d28-4a30cd36ed45")), new DataLoadSettings(), false, AccessRightsMode.Base);

			#endregion

			#region Черновики

			// Просто получить группу черновиков
			DataLoadSettings loadSetting = new DataLoadSettings();
			// The drafts record is read with the IsDraftGroup state added to its load settings,
			// while the unattached record uses default settings.
			loadSetting.AddState(ReferenceDataObject.States.IsDraftGroup);
			ReferenceDataObject draftsObjectsGroup = navigationPanelObjectsGroupContext.GetRecord(new GuidKey(new Guid("e8036c0b-76f0-4a36-b93a-ff33060bb738")), loadSetting, false, AccessRightsMode.Base);

			#endregion

			// Each call targets one record by the parameter group's primary key id and the
			// record's primary key id, with the same entry array.
			accessContext.SetAccess(((PrimaryKey)navigationPanelObjectsGroup.Key).Id, ((PrimaryKey)unattachedObjectsGroup.Key).Id, 0, accesses, null, false);
			accessContext.SetAccess(((PrimaryKey)navigationPanelObjectsGroup.Key).Id, ((PrimaryKey)draftsObjectsGroup.Key).Id, 0, accesses, null, false);
		}


		public override bool Visible { get { return false; } }
	}
}
