/*
 * Turns off desktop and recycle bin support for the master data servers reference, and is hidden
 * from the setup list. It returns early if the group is missing or desktop support is already off.
 * Objects matching the ProcessingTime and state filter get their check-out undone in one packet.
 * If the group is active, it is deactivated and reloaded before the two flags are cleared and
 * saved, and it is activated again at the end.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class ChangeMasterDataServersReferenceAction : SetupAction
	{
		public override string ActionComment => Strings.Texts.ChangeMasterDataServersReferenceAction;

		public override bool Visible => false;

		protected override void Run( DatabaseSession session )
		{
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway( Database, DefaultSession );

			ParameterGroup masterDataServers = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.MasterDataServers, true );
			if( masterDataServers == null || !masterDataServers.SupportsDesktop )
				return;

			SelectQueryBuilder query = SelectQueryBuilder.Create( masterDataServers, Database );
			query.AddField( SystemFields.Id );
			// Selects ids with a positive ProcessingTime in one of the normal states. These ids
			// form the packet passed to UndoCheckOut.
			query.Where.AddTerm( SystemFields.ProcessingTime, ">", 0 );
			query.Where.AddOneOfTerm( SystemFields.State, ReferenceDataObject.NormalStates );

			List<int> checkedObjectIdList = query.ExecuteList<int>();
			if( checkedObjectIdList.Count > 0 )
			{
				PacketOperationInfo packetInfo = new PacketOperationInfo();
				foreach( int checkedObjectId in checkedObjectIdList )
					packetInfo.AddObject( masterDataServers.Key.Id, checkedObjectId );

				DesktopUndoCheckOutGateway gateway = new DesktopUndoCheckOutGateway( Database, DefaultSession );
				gateway.UndoCheckOut( packetInfo );
			}

			if( masterDataServers.ActivityStatus == GroupActivityStatus.Normal )
			{
				parameterGroupsGateway.SetReferenceActivityStatus( masterDataServers, null, false, true );
				// The group is reloaded after the status change, so the object that gets saved
				// reflects that change.
				masterDataServers = parameterGroupsGateway.GetParameterGroup( masterDataServers.Key.Id, true );
			}

			masterDataServers.SupportsDesktop = masterDataServers.SupportsRecycleBin = false;
			parameterGroupsGateway.SaveParameterGroup( masterDataServers, 0, 0, null );

			// This runs whatever the starting status was, so the reference always ends with this
			// activation call applied.
			parameterGroupsGateway.SetReferenceActivityStatus( masterDataServers, null, true, true );
		}
	}
}
