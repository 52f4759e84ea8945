/*
 * Runs one maintenance SQL script that the repository keeps for the current database server type.
 * It does nothing when the ParameterGroups system table is absent. The script text is preprocessed
 * by the gateway before it is executed as a single non-query.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseToolkit.Properties;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Objects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class CreateLinkIndexesAction : SetupAction
	{
		public CreateLinkIndexesAction()
		{
		}

		public override string ToString()
		{
			return Properties.Resources.CreateLinkIndexesAction;
		}

		public override bool Visible
		{
			get
			{
				return true;
			}
		}

		protected override void Run(DatabaseSession session)
		{
			// The table check comes first, so a database without the ParameterGroups table never
			// reaches the repository lookup or the execution.
			if ( !TableExistsQuery.TableExists( SystemTable.ParameterGroups.EnumToString(), session.Database, RDBMSItemType.IsTable ) )
			{
				return;
			}

			DatabaseGateway gateway = session.Database;

			string sql = Repository.GetQuery( gateway.DatabaseServer, "Maintenance.CreateLinkIndexes" );

			// FixValue gets the gateway, the CommandTimeout setting name and 3600 for the span of
			// the using block, which covers both preprocessing and execution.
			using ( new FixValue<int>( gateway, "CommandTimeout", 3600 ) )
			{
				sql = gateway.Preprocessor.PreprocessSql( sql );

				gateway.ExecuteNonQuery( sql );
			}
		}
	}
}
