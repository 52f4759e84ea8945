/*
 * Builds the SQL that drops a dbo-schema function on SQL Server, and only when that function
 * exists; for every other server type it returns no query.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources.Strings;

using static SelroLia.DOCs.Database.DatabaseGateway;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteFunctionAction : QueryAction
	{
		public DeleteFunctionAction( string functionName, string resource )
			: base( resource, SqlValidatorMode.None )
		{
			_functionName = functionName;
		}

		protected override string GetQuery( DatabaseSession session )
		{
			// Looks up the function's OBJECT_ID first. The DROP FUNCTION text is returned only
			// when that scalar result is non-null, so an absent function yields null rather than a
			// failing drop.
			if ( DatabaseServer == DatabaseServerType.SqlServer )
			{
				object result = Database.ExecuteScalar( string.Format( "SELECT OBJECT_ID('[dbo].[{0}]')", _functionName ), timeout: -1 );
				return result != null ? string.Format( "DROP FUNCTION [dbo].[{0}]", _functionName ) : null;
			}

			return null;
		}

		public override string ActionComment
		{
			get { return string.Format( Texts.DeleteFunctionAction, _functionName ); }
		}

		private readonly string _functionName;
	}
}
