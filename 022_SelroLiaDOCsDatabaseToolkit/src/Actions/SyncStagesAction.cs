/*
 * Runs the nomenclature stage sync script, but only when both the Nomenclature table and the
 * parameter groups system table exist. This lets it be a no-op on databases that have not yet been
 * converted.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class SyncStagesAction : SetupAction
	{
		public override bool Visible => true;

		public override string ToString()
		{
			return Properties.Resources.SyncStagesAction;
		}

		protected override void Run( DatabaseSession session )
		{
			if ( !TableExistsQuery.TableExists( "Nomenclature", session.Database, RDBMSItemType.IsTable ) )
				return;

			if ( !TableExistsQuery.TableExists( SystemTable.ParameterGroups.EnumToString(), session.Database, RDBMSItemType.IsTable ) )
				return;

			var dbGateway = session.Database;
			string query = Repository.GetQuery( dbGateway.DatabaseServer, "Converter.Nomenclature.SyncStages" );
			// Holds the gateway's CommandTimeout at 36000 inside a disposable scope that covers
			// only this long-running statement.
			using ( new FixValue<int>( dbGateway, nameof(dbGateway.CommandTimeout), 36000 ) )
		  {
		    dbGateway.ExecuteNonQuery( query, -1 );
		  }
		}
	}
}
