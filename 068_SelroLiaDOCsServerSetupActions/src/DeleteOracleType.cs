/*
 * Drops a named type from the gateway's schema on Oracle only; on other server types it returns
 * without running anything.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteOracleType : SetupAction
	{
		public DeleteOracleType( string typeName )
		{
			_TypeName = typeName;
		}

		protected override void Run( DatabaseSession session )
		{
			DatabaseGateway gateway = session.Database;

			if ( gateway.DatabaseServer != DatabaseServerType.Oracle )
				return;

			// The type name is qualified with the gateway's schema, for example SCHEMA.TYPENAME.
			var query = $"DROP TYPE {gateway.Schema}.{_TypeName}";

			session.Database.ExecuteNonQuery( query, -1, string.Empty );
		}

		private readonly string _TypeName;
	}
}
