/*
 * Deletes the given parameters from one parameter group. When no group GUID is supplied, it first
 * resolves the group from the first parameter. Status changes are made on the master group's id
 * when the group has a master. Before the first actual deletion, it switches the reference
 * activity status off and marks the in-memory group as needing regeneration. Once the loop ends,
 * any group not in the Normal status is switched back on. Parameter GUIDs that are not found in
 * the group are ignored.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteParametersFromGroupAction : SetupAction
	{
		/// <summary>
		/// Wraps a single parameter GUID into a one-element list.
		/// </summary>
		public DeleteParametersFromGroupAction( Guid guidGroup, Guid guidParameter )
			: this( guidGroup, new List<Guid>{ guidParameter } )
		{
		}
		
		public DeleteParametersFromGroupAction( Guid guidGroup, List<Guid> guidParameters )
		{
			_guidGroup = guidGroup;
			_guidParameters = guidParameters;
		}

		protected override void Run( DatabaseSession session )
		{
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway( Database, DefaultSession );
			ParametersGateway parametersGateway = new ParametersGateway( Database, DefaultSession );

			// An empty group GUID triggers a lookup. The nested select finds the GroupID of the
			// parameter whose GUID equals the first list entry, and the outer select returns the
			// GUID of the group with that key. The result is stored back in _guidGroup, so
			// ActionComment afterwards shows the resolved GUID, or Guid.Empty when nothing
			// matched.
			if ( _guidGroup == Guid.Empty && _guidParameters.Count > 0 )
			{
				var selectBuilder = SelectQueryBuilder.Create( SystemTables.Parameters, Database );
				selectBuilder.AddField( Parameters.GroupID );
				selectBuilder.Where.AddTerm( Parameters.Guid, "=", selectBuilder.Escape( _guidParameters[ 0 ] ) );

				var selectBuilder2 = SelectQueryBuilder.Create( SystemTables.ParameterGroups, Database );
				selectBuilder2.AddField( ParameterGroups.Guid );
				selectBuilder2.Where.AddOneOfTerm( ParameterGroups.PK, selectBuilder );

				_guidGroup = ValuesHelper.GetGuidValue( selectBuilder2.ExecuteScalar(), Guid.Empty );
			}

			ParameterGroup group = groupsGateway.GetParameterGroup( _guidGroup, true, true, true, true );
			if ( group == null || group.Parameters == null )
				return;

			ParameterGroup master = groupsGateway.GetMasterGroup( group );
			// Switching activity status uses the master's id when there is one, and the group's
			// own id otherwise.
			int groupId = master == null ? group.Key.Id : master.Key.Id;

			foreach ( Guid guidParameter in _guidParameters )
			{
				ParameterInfo info = group.Parameters.Find( guidParameter );

				if ( info != null )
				{
					// Only the first deletion finds the status Normal. Because the status then
					// becomes NeedRegenerate, the reference is switched off once per run, not once
					// per parameter.
					if ( group.ActivityStatus == GroupActivityStatus.Normal )
					{
						groupsGateway.SetReferenceActivityStatus( groupId, false );
						group.ActivityStatus = GroupActivityStatus.NeedRegenerate;
					}

					parametersGateway.DeleteParameterInfo( info.Key.Id );
				}
			}

			// This also switches activity on for a group that was not Normal on entry, even if
			// none of the GUIDs was found.
			if ( group.ActivityStatus != GroupActivityStatus.Normal )
				groupsGateway.SetReferenceActivityStatus( groupId, true );
		}

		public override bool Visible => false;

		public override string ActionComment
		{
			get { return string.Format( Texts.DeleteParametersFromGroupAction, _guidGroup.ToString() ); }
		}
		private Guid _guidGroup;
		private readonly List<Guid> _guidParameters;
	}
}
