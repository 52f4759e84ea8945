/*
 * Drops a named package from the gateway's schema, but only on Oracle; on any other server the
 * action does nothing. It is hidden from the setup list.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteOraclePackage : SetupAction
	{
		public DeleteOraclePackage( string packageName )
		{
			_PackageName = packageName;
		}

		public override bool Visible => false;

		protected override void Run( DatabaseSession session )
		{
			DatabaseGateway gateway = session.Database;

			// The method returns early for non-Oracle servers, so the action can be queued for
			// every server type.
			if ( gateway.DatabaseServer != DatabaseServerType.Oracle )
				return;

			var query = $"DROP PACKAGE {gateway.Schema}.{_PackageName}";

			// The timeout of -1 is passed through to the gateway, and the description is left
			// empty.
			session.Database.ExecuteNonQuery( query, -1, string.Empty );
		}

		private readonly string _PackageName;
	}
}
