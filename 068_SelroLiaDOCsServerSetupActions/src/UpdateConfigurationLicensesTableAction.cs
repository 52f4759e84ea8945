/*
 * Copies license assignments from the UserLicenses table into ClientConfigurationLicenses, binding
 * each one to the client configuration found by its Guid term. The action returns early if
 * UserLicenses does not exist or no configuration id is found. All source pairs are read into
 * memory first, then inserted one row at a time, each guarded by a select on the same three
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.CreationActions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.SqlBuilding;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseToolkit.Routines;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.Server.Common.ExceptionTypes;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class UpdateConfigurationLicensesTableAction : SetupAction
    {
        protected override void Run( DatabaseSession session )
        {
            // Existence is checked through TableExistCache, so a database without the UserLicenses
            // table leaves this action with nothing to copy.
            if( !TableExistCache.Instance.CheckTableExists( Database, "UserLicenses" ) )
                return;

            Int32 clientConfigurationId = SelectQueryBuilder.Create( SystemTables.ClientConfigurations, Database )
                .AddField( ClientConfigurations.PK )
                .WithTerm( ClientConfigurations.Guid, "=", Database.Escape( Guid.Empty ) )
                .ExecuteInt( false );

            // A negative result from ExecuteInt is treated as no matching configuration, and
            // nothing is copied.
            if( clientConfigurationId < 0 )
                return; // не должно быть таких случаев

            SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create( "UserLicenses", Database ).AddField( "LicenseID" ).AddField( "UserID" );

            List<KeyValuePair<Int32, Int32>> licenses = new List<KeyValuePair<Int32, Int32>>();

            // The reader is drained into the list and disposed before any insert runs, so reading
            // and writing never share an open reader.
            using( DbDataReader reader = selectQueryBuilder.ExecuteReader() )
            {
                while( reader.Read() )
                    licenses.Add( new KeyValuePair<Int32, Int32>( reader.GetInt32( 0 ), reader.GetInt32( 1 ) ) );
            }

            // Each pair becomes its own insert, with LicenseID as the key and UserID as the value.
            foreach( KeyValuePair<Int32, Int32> license in licenses )
            {
                InsertQueryBuilder insertQueryBuilder = InsertQueryBuilder.Create( SystemTables.ClientConfigurationLicenses, Database );
                insertQueryBuilder.SetFieldValue( ClientConfigurationLicenses.ConfigurationID, clientConfigurationId );
                insertQueryBuilder.SetFieldValue( ClientConfigurationLicenses.LicenseID, license.Key );
                insertQueryBuilder.SetFieldValue( ClientConfigurationLicenses.UserID, license.Value );
                
                // The guard select matches the configuration id, license id and user id being
                // inserted, tying the insert to whether that exact row already exists, so
                // rerunning the action targets the same three-value rows.
                insertQueryBuilder.CheckNotExistsSelect = SelectQueryBuilder.Create( SystemTables.ClientConfigurationLicenses, Database )
                .WithTerm( ClientConfigurationLicenses.ConfigurationID, "=", clientConfigurationId )
                .WithTerm( ClientConfigurationLicenses.LicenseID, "=", license.Key )
                .WithTerm( ClientConfigurationLicenses.UserID, "=", license.Value );

                insertQueryBuilder.ExecuteNonQuery( false, IsolationLevel.Unspecified );
            }
        }
        
        /// <summary>
        /// The action reports itself as not visible.
        /// </summary>
        public override Boolean Visible
        {
            get { return false; }
        }

        public override String ActionComment
        {
            get { return SelroLia.DOCs.ServerResources.Strings.Texts.UpdateConfigurationLicensesTableAction; }
        }
    }
}
