/*
 * Deletes the parameter group identified by a GUID. Around the delete, it switches off the
 * reference activity status of the group's master group, or of the group itself when it has no
 * master. A missing group is skipped without error.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteParameterGroupAction : SetupAction
	{
		public DeleteParameterGroupAction( Guid guid )
		{
			_guid = guid;
		}

		protected override void Run( DatabaseSession session )
		{
			ParameterGroupsGateway gateway = new ParameterGroupsGateway( Database, DefaultSession );
			ParameterGroup group = gateway.GetParameterGroup( _guid );
			if ( group == null )
				return;

			// The master is resolved before the delete, because after the delete the group can no
			// longer be used to find it.
			ParameterGroup master = gateway.GetMasterGroup( group );
			if ( master == null )
				gateway.SetReferenceActivityStatus( group.Key.Id, false );
			else
				gateway.SetReferenceActivityStatus( master.Key.Id, false );

			gateway.DeleteParameterGroup( group.Key.Id, true );

			// Activity is restored only on a separate master. When the group had no master it has
			// just been deleted, so there is nothing left to reactivate.
			if ( master != null && group.Key.Id != master.Key.Id )
				gateway.SetReferenceActivityStatus( master.Key.Id, true );
		}

		public override bool Visible => false;

		public override string ActionComment
		{
			get { return string.Format( Texts.DeleteParameterGroupAction, _guid.ToString() ); }
		}

		private Guid _guid;
	}
}
