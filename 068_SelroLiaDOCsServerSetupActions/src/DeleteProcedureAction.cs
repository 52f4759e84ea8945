/*
 * Builds the SQL that drops a dbo-schema stored procedure on SQL Server, and only when that
 * procedure exists; for other server types no query is produced.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources.Strings;

using static SelroLia.DOCs.Database.DatabaseGateway;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteProcedureAction : QueryAction
	{
		public DeleteProcedureAction( string procName, string resource ) 
			: base( resource, SqlValidatorMode.None )
		{
			_procName = procName;
		}

		protected override string GetQuery( DatabaseSession session )
		{
			// OBJECT_ID is queried first. DROP PROCEDURE is returned only when that result is
			// non-null, and null is returned both for an absent procedure and for any other server
			// type.
			if ( DatabaseServer == DatabaseServerType.SqlServer )
			{
				object result = Database.ExecuteScalar( string.Format( "SELECT OBJECT_ID('[dbo].[{0}]')", _procName ), timeout: -1 );
				return result != null ? string.Format( "DROP PROCEDURE [dbo].[{0}]", _procName ) : null;
			}

			return null;
		}

		public override string ActionComment
		{
			get { return string.Format( Texts.DeleteProcedureAction, _procName ); }
		}

		private readonly string _procName;
	}
}
