/*
 * Fills the CharacteristicsUsage table from existing link data. Run first asks
 * GetCharacteristicsOwners for each link parameter group whose slave group is the characteristic
 * objects group, together with its master table. Then, owner by owner, GetCharacteristicsUsages
 * reads the master-table rows that are joined through that link to characteristic objects whose
 * flag parameter equals false. AddCharacteristicsUsages writes each non-empty batch as one
 * multi-row insert. Both readers fetch the characteristic objects group again through a
 * ParameterGroupsGateway on DefaultSession.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.MetaData;
using SelroLia.DOCs.Database.Operators;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.SqlBuilding;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Update;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Common.SqlBuilding;
using SelroLia.DOCs.DatabaseToolkit.Tables;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    class UpdateCharacteristicsUsageAction : SetupAction
    {
        protected override void Run( DatabaseSession session )
        {
            List<CharacteristicsOwnersData> charDataList = GetCharacteristicsOwners();
            foreach( CharacteristicsOwnersData characteristicsOwnersData in charDataList )
            {
                List<CharacteristicsUsageData> charUsageList = GetCharacteristicsUsages( characteristicsOwnersData );
                // Owners with no matching usage rows are skipped, so no insert is ever built with
                // zero rows.
                if( charUsageList != null && charUsageList.Count > 0 )
                {
                    AddCharacteristicsUsages( charUsageList );
                }
            }
        }
        
        private List<CharacteristicsOwnersData> GetCharacteristicsOwners()
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway( this.Database, DefaultSession );
            Guid parameterGroupsGatewayId = SystemParameterGroups.CharacteristicObjects;
            ParameterGroup charClassGroup = parameterGroupsGateway.GetParameterGroup( parameterGroupsGatewayId, true );
            // Without the characteristic objects group there is nothing to link to, and the empty
            // list makes Run do nothing.
            if( charClassGroup == null )
                return new List<CharacteristicsOwnersData>();
            // Outer query: groups of type 5 whose table name differs from the database's
            // empty-string value and whose slave group is the characteristic objects group. Its
            // third field, MasterTableName, is supplied by the query joined below.
            SelectQueryBuilder selectQueryBuilder01 = SelectQueryBuilder
                .Create( SystemTables.ParameterGroups, this.Database )
                .AddFields( ParameterGroups.PK, ParameterGroups.TableName )
                .AddField( "MasterTableName" )
                .WithTerm( ParameterGroups.Type, OperationType.Equal, 5 )
                .WithTerm( ParameterGroups.TableName, OperationType.NotEqual, Database.ValuesManager.EmptyStringValue )
                .WithTerm( ParameterGroups.SlaveGroupID, OperationType.Equal, charClassGroup.Key.Id );

            // Inner query over groups of type 1 or 3. It renames PK and TableName to MasterPK and
            // MasterTableName so the join condition and the outer field list can refer to them by
            // alias.
            SelectQueryBuilder selectQueryBuilder02 = SelectQueryBuilder
                .Create( SystemTables.ParameterGroups, this.Database )
                .AddField( string.Empty, ParameterGroups.PK, "MasterPK" )
                .AddField( string.Empty, ParameterGroups.TableName, "MasterTableName" )
                .WithOneOfTerm( ParameterGroups.Type, new int[] { 1, 3 } );

            string charGroupsJoin = "MasterJoin";
            DatabaseNaming naming = Database.Naming;
            // The inner join keeps only link groups whose MasterGroupID equals a MasterPK from
            // that query, so each result row pairs a link group with its master group.
            selectQueryBuilder01.AddJoinQuery( selectQueryBuilder02, charGroupsJoin, JoinType.Inner )
                .On.AddTerm( naming.GetFieldName( "MasterPK" ), OperationType.Equal, naming.GetFieldName( ParameterGroups.MasterGroupID ) );

            using( DbDataReader dataReader = selectQueryBuilder01.ExecuteReader() )
            {
                List<CharacteristicsOwnersData> ownersList = new List<CharacteristicsOwnersData>();
                // Columns are read by position in the field order PK, TableName, MasterTableName.
                // The master table name becomes ReferenceName and the link group's own table name
                // becomes CharacteristicsLinkName.
                while( dataReader.Read() )
                {
                    int characteristicLinkId = dataReader.GetInt32( 0 );
                    string characteristicsLinkName = dataReader.GetString( 1 );
                    string referenceName = dataReader.GetString( 2 );
                    ownersList.Add( new CharacteristicsOwnersData( referenceName, characteristicsLinkName, characteristicLinkId ) );
                }

                return ownersList;
            }
        }
        // данные, используемые и заполняемые в CharacteristicsOwnersData
        private record struct CharacteristicsOwnersData( string ReferenceName, string CharacteristicsLinkName, int CharacteristicLinkId );

        private List<CharacteristicsUsageData> GetCharacteristicsUsages( CharacteristicsOwnersData data )
        {
            ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway( this.Database, DefaultSession );
            ParameterGroup charClassGroup = parameterGroupsGateway.GetParameterGroup( SystemParameterGroups.CharacteristicObjects, true );

            // A characteristic object is counted only when this parameter equals false, per the
            // filter on selectQueryBuilder03.
            var paremInfo = charClassGroup.Parameters.Find( SystemObjects.CharacteristicObjectsIsVariable );
            string linkName = data.CharacteristicsLinkName;
            ParameterGroup charLinkGroup = parameterGroupsGateway.FindParameterGroup( linkName );
            string tableName = data.ReferenceName;

            // Outer query over the owner's master table, found by name, selecting PK, TypeID and
            // SlaveID in that order.
            SelectQueryBuilder selectQueryBuilder01 =
            SelectQueryBuilder.Create( parameterGroupsGateway.FindParameterGroup( tableName ), Database )
                .AddFields( SystemFields.PK, SystemFields.TypeID )
                .AddField( LinkSystemFields.SlaveID );

            SelectQueryBuilder selectQueryBuilder02 =
                SelectQueryBuilder.Create( charLinkGroup, Database )
                    .AddFields( LinkSystemFields.MasterID, LinkSystemFields.SlaveID );

            SelectQueryBuilder selectQueryBuilder03 =
                SelectQueryBuilder.Create( charClassGroup, Database )
                    .AddField( SystemFields.PK )
                    .WithTerm( paremInfo, OperationType.Equal, Database.Escape( false ) );

            DatabaseNaming naming = Database.Naming;
            // Link rows are limited to those whose SlaveID is the PK of a characteristic object
            // that passes the flag filter. Master rows are then limited to those whose PK is a
            // MasterID of such a link. Example: master rows 10 and 11 with links 10→7, 11→8 and
            // 11→9, where only objects 7 and 9 pass, yield two rows, one for 10 and one for 11.
            selectQueryBuilder02.AddJoinQuery( selectQueryBuilder03, "CharacteristicObjectsJoin", JoinType.Inner )
                .On.AddTerm( naming.GetFieldName( LinkSystemFields.SlaveID ), OperationType.Equal, naming.GetFieldName( "CharacteristicObjectsJoin", SystemFields.PK ) );
            selectQueryBuilder01.AddJoinQuery( selectQueryBuilder02, "CharacteristicsLinkJoin", JoinType.Inner )
                .On.AddTerm( naming.GetFieldName( SystemFields.PK ), OperationType.Equal, naming.GetFieldName( "CharacteristicsLinkJoin", LinkSystemFields.MasterID ) );

            using( DbDataReader dataReader = selectQueryBuilder01.ExecuteReader() )
            {
                // Every row produced for this owner carries the same link group id, taken from the
                // owner record.
                int characteristicLinkId = data.CharacteristicLinkId;
                List<CharacteristicsUsageData> characteristicsUsageDataCollection = new List<CharacteristicsUsageData>();
                while( dataReader.Read() )
                {
                    // Values are read by position, matching the PK, TypeID, SlaveID field order of
                    // the outer query.
                    int characteristicId = dataReader.GetInt32( 0 );
                    int objectId = dataReader.GetInt32( 1 );
                    int classId = dataReader.GetInt32( 2 );
                    characteristicsUsageDataCollection.Add( new CharacteristicsUsageData( classId, characteristicLinkId, characteristicId, objectId ) );
                }
                return characteristicsUsageDataCollection;
            }
        }
        private void AddCharacteristicsUsages( List<CharacteristicsUsageData> characteristicsUsageDataCollection )
        {
            // The whole batch goes into one insert. UseMultipleOptions sets the row count, and
            // each SetFieldValues gets one column projected from the list in list order, so row i
            // takes the i-th element of every column.
            InsertQueryBuilder insertQueryBuilder = InsertQueryBuilder.Create( SystemTables.CharacteristicsUsage, Database );
            insertQueryBuilder.UseMultipleOptions( characteristicsUsageDataCollection.Count );
            insertQueryBuilder.SetFieldValues( CharacteristicsUsage.CharacteristicID, characteristicsUsageDataCollection.Select( d => d.CharacteristicId ), ParameterTypeId.Int );
            insertQueryBuilder.SetFieldValues( CharacteristicsUsage.LinkGroupID, characteristicsUsageDataCollection.Select( d => d.LinkGroupId ), ParameterTypeId.Int );
            insertQueryBuilder.SetFieldValues( CharacteristicsUsage.ObjectID, characteristicsUsageDataCollection.Select( d => d.ObjectId ), ParameterTypeId.Int );
            insertQueryBuilder.SetFieldValues( CharacteristicsUsage.ClassID, characteristicsUsageDataCollection.Select( d => d.ClassId ), ParameterTypeId.Int );

            insertQueryBuilder.ExecuteNonQuery( true, IsolationLevel.Unspecified );
        }
        // данные, используемые и заполняемые в CharacteristicsUsageData
        private record struct CharacteristicsUsageData( int CharacteristicId, int LinkGroupId, int ObjectId, int ClassId );
    }
}
