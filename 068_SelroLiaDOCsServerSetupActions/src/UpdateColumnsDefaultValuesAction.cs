/*
 * Runs a SQL script from the query repository that updates column default values. It works only on
 * SQL Server and runs with the command timeout raised to the long setup value.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit.Tables;
using SelroLia.DOCs.ServerResources;
using QueryRepository = SelroLia.DOCs.Queries.Repository;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    class UpdateColumnsDefaultValuesAction : SetupAction
    {
        public UpdateColumnsDefaultValuesAction()
        {            
            ActionGuid = new Guid( "27057488-C7BC-4A29-B620-C94AABC014BE" );
            ActionComment = Strings.Texts.UpdateColumnsDefaultValuesAction;
        }

        protected override void Run( DatabaseSession session )
        {
            // Any other database server type stops the action with PlatformNotSupportedException
            // before the script is loaded.
            if( session.Database.DatabaseServer != DatabaseServerType.SqlServer )
                throw new PlatformNotSupportedException();

            // The script is fetched with SqlValidatorMode.None and passed through the database
            // preprocessor before it is executed.
            string sqlText = QueryRepository.GetQuery( this.Database.DatabaseServer, "Toolkit.Columns.UpdateColumnsDefaultValues"
                , SelroLia.DOCs.Server.Common.Validators.SqlValidatorMode.None );
            // CommandTimeout is fixed to LongSetupOperationTimeout only for the scope of this
            // using block, which covers the single ExecuteNonQuery call.
            using( new FixValue<int>( this.Database, "CommandTimeout", Timeouts.LongSetupOperationTimeout, true ) )
                this.Database.ExecuteNonQuery( this.Database.Preprocessor.PreprocessSql( sqlText, null ) );
        }

    }
}
