/*
 * Assigns a class to the event handlers of one parameter group that do not have a class yet. Run
 * first looks up the class's primary key by its GUID. Only if that key is positive does it update
 * the event handler rows whose group is the one selected by GUID and whose ClassID is still 0. The
 * action is hidden from the setup list.
 */
using System;

using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ChangeGroupEventHandlersClassAction : SetupAction
	{
		private Guid _groupGuid;
		private Guid _classGuid;

		public ChangeGroupEventHandlersClassAction( Guid groupGuid, Guid classGuid ) : base()
		{
			_groupGuid = groupGuid;
			_classGuid = classGuid;
		}

		protected override void Run( DatabaseSession session )
		{
			SelectQueryBuilder query = SelectQueryBuilder
				.Create( SystemTables.Classes, Database )
				.AddField( Classes.PK ).WithTerm( Classes.Guid, "=", Database.Escape( _classGuid ) );
			int classId = query.ExecuteInt();
			// A result that is not above zero skips the update, so handlers are never given a
			// non-positive class id.
			if( classId > 0 )
			{
				query = SelectQueryBuilder.Create( SystemTables.ParameterGroups, Database ).AddField( ParameterGroups.PK )
					.WithTerm( ParameterGroups.Guid, "=", Database.Escape( _groupGuid ) );
				// The group query is passed as a one-of term rather than run first, so an unknown
				// group GUID simply matches no rows. The ClassID = 0 term leaves handlers that
				// already have a class untouched.
				UpdateQueryBuilder.Create( SystemTables.EventHandlers, Database )
					.SetFieldValue( EventHandlers.ClassID, classId ).WithOneOfTerm( EventHandlers.GroupID, query )
						.WithTerm( EventHandlers.ClassID, "=", 0 )
							.ExecuteNonQuery();
			}
		}

		public override bool Visible
		{
			get
			{
				return false;
			}
		}

		public override string ActionComment
		{
			get
			{
				return Strings.Texts.ChangeGroupEventHandlersClassAction;
			}
		}
	}
}
