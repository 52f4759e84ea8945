/*
 * Replaces a reference's GUID in two places: the group row in ParameterGroups, then the GroupGuid
 * column of ClassGroups. Both updates always run; if the old GUID is not found, they match
 * nothing. The action is hidden from the setup list.
 */
using System;

using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.Database.Terms;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ChangeReferenceGuidAction : SetupAction
	{
		private Guid _refOldGuid;
		private Guid _refNewGuid;

		public ChangeReferenceGuidAction( Guid refOldGuid, Guid refNewGuid )
		{
			_refOldGuid = refOldGuid;
			_refNewGuid = refNewGuid;
		}

		protected override void Run( DatabaseSession session )
		{
			UpdateQueryBuilder
				.Create( SystemTables.ParameterGroups, Database )
				.SetFieldValue( ParameterGroups.Guid, Database.Escape( _refNewGuid ) )
				.WithTerm( ParameterGroups.Guid, "=", Database.Escape( _refOldGuid ) )
				.ExecuteNonQuery();

			// The class-group rows are updated as well, so that they still point to the renamed
			// group; otherwise they would keep the old GUID.
			UpdateQueryBuilder
				.Create( SystemTables.ClassGroups, Database )
				.SetFieldValue( ClassGroups.GroupGuid, Database.Escape( _refNewGuid ) )
				.WithTerm( ClassGroups.GroupGuid, "=", Database.Escape( _refOldGuid ) )
				.ExecuteNonQuery();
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
				return Strings.Texts.ChangeReferenceGuidAction;
			}
		}
	}
}
