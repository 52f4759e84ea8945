/*
 * Groups three credential-view maintenance queries: creating view templates, creating views and
 * dropping views. Each query is sent straight to Database, without opening a session or passing
 * the client session.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.AccessRights
{
	using System;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Server.Common.Validators;

	/// <summary>
	/// Each method runs the repository query named by its string, with no arguments and
	/// SqlValidatorMode.None.
	/// </summary>
	public class CredentialAccessRightsGateway : Gateway
	{

		/// <summary>
		/// Builds the gateway from an existing parent gateway, rather than from an explicit
		/// database and client session as the second constructor does.
		/// </summary>
		public CredentialAccessRightsGateway( Gateway parentGateway )
			: base( parentGateway )
		{
		}

		public CredentialAccessRightsGateway( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		public void CreateCredentialViewsTemplates()
		{
			RepositoryQueriesExecutor.Perform( Database, "CreateCredentialViewsTemplates", SqlValidatorMode.None, null, Array.Empty<object>() );
		}

		public void CreateCredentialViews()
		{
			RepositoryQueriesExecutor.Perform( Database, "CreateCredentialViews", SqlValidatorMode.None, null, Array.Empty<object>() );
		}

		public void DropCredentialViews()
		{
			RepositoryQueriesExecutor.Perform( Database, "DropCredentialViews", SqlValidatorMode.None, null, Array.Empty<object>() );
		}
	}
}
