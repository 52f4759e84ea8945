/*
 * Builds the queries that keep the characteristics-usage table in step with links from reference
 * records to the characteristic objects group. The constructor ties the builder to that one group
 * and to its IsVariable parameter. The insert and delete builders each append one query for one
 * record and one characteristic to a caller's Batch. Both share a validation step that checks
 * arguments and also decides whether the link group points at this group at all. The two select
 * methods return unexecuted builders that read usage rows by characteristic id.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Characteristics
{
    public class CharacteristicsUsageQueryBuilder
    {
        private readonly DatabaseGateway _database;
        private readonly ParameterGroup _characteristicObjectsGroup;
        /// <summary>
        /// IsVariable parameter of the characteristic objects group; the insert filters on it so
        /// that characteristics marked variable get no usage row.
        /// </summary>
        private readonly ParameterInfo _isVariableParameterInfo;

        public CharacteristicsUsageQueryBuilder( DatabaseGateway database, ParameterGroup characteristicObjectsGroup )
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull( database );
            _database = database;

            ArgumentsValidator.ThrowIfParameterGroupIsNull( characteristicObjectsGroup, nameof( characteristicObjectsGroup ) );
            _characteristicObjectsGroup = characteristicObjectsGroup;

            // Rejects any group but the system characteristic objects group, so the objects table
            // name and the IsVariable lookup below always refer to that group.
            if ( characteristicObjectsGroup.Key.Guid != SystemParameterGroups.CharacteristicObjects )
                throw new InvalidOperationException( "Guid" );

            // The group must arrive with its parameters loaded; a null Parameters list and a
            // missing IsVariable entry both end in the same exception.
            var isVariableParameterInfo = characteristicObjectsGroup.Parameters?.Find( SystemObjects.CharacteristicObjectsIsVariable );
            if ( isVariableParameterInfo == null )
                throw new InvalidOperationException( "Parameters" );
            _isVariableParameterInfo = isVariableParameterInfo;
        }

        public void BuildInsertCharacteristicsUsage(
            Batch batch,
            ReferenceDataObject master,
            ParameterGroup linkGroup,
            int characteristicId
        )
        {
            // A link group whose slave group is not the characteristics group makes this call a
            // silent no-op, so callers may pass any link group.
            if ( !ValidateUpdateCharacteristicsUsage( batch, master, linkGroup, characteristicId ) )
                return;

            var usageTableName = _database.Naming.GetTableName( SystemTables.CharacteristicsUsage );
            var objectsTableName = _database.Naming.GetTableName( _characteristicObjectsGroup.TableName );

            // INSERT ... SELECT: the four inserted values are constants, and the characteristic
            // objects table only decides, through the WHERE terms, how many rows are written; if
            // no row matches, nothing is inserted.
            var insert = InsertSelectQueryBuilder.Create( usageTableName, objectsTableName, _database )
                .SetQueryName( "2EAAACE1-6A40-4340-9044-DC1BBC07838D" );

            insert.AddInsertFields<Fields.CharacteristicsUsage>( new[]
            {
                Fields.CharacteristicsUsage.CharacteristicID,
                Fields.CharacteristicsUsage.LinkGroupID,
                Fields.CharacteristicsUsage.ObjectID,
                Fields.CharacteristicsUsage.ClassID,
            } );
            var select = insert.Select;
            select.AddValueField(
                characteristicId,
                select.Field<Fields.CharacteristicsUsage>( Fields.CharacteristicsUsage.CharacteristicID ),
                true
            );
            select.AddValueField(
                (linkGroup.Key as PrimaryKey).Id,
                select.Field<Fields.CharacteristicsUsage>( Fields.CharacteristicsUsage.LinkGroupID ),
                true
            );
            select.AddValueField(
                (master.Key as PrimaryKey).Id,
                select.Field<Fields.CharacteristicsUsage>( Fields.CharacteristicsUsage.ObjectID ),
                true
            );
            select.AddValueField(
                master.ClassId,
                select.Field<Fields.CharacteristicsUsage>( Fields.CharacteristicsUsage.ClassID ),
                true
            );

            // Example: for characteristic 12 with IsVariable true, no source row matches and
            // nothing is inserted; with IsVariable false, the row (12, link group id, master id,
            // master class id) is written.
            select
                .WithTerm( SystemFields.Id, OperationType.Equal, characteristicId )
                .WithTerm( _isVariableParameterInfo, OperationType.Equal, _database.Escape( false ) );

            batch.AddQuery( insert );
        }

        public void BuildDeleteCharacteristicsUsage(
            Batch batch,
            ReferenceDataObject master,
            ParameterGroup linkGroup,
            int characteristicId
        )
        {
            // The delete matches all four columns and has no IsVariable condition, so it removes
            // the usage row whatever the characteristic's current flag is.
            if ( !ValidateUpdateCharacteristicsUsage( batch, master, linkGroup, characteristicId ) )
                return;

            var delete = DeleteQueryBuilder.Create( SystemTables.CharacteristicsUsage, _database )
                .SetQueryName( "BBBC6E69-51CE-48A6-8CF1-355E8850A5C4" )
                .WithTerm( Fields.CharacteristicsUsage.CharacteristicID, OperationType.Equal, characteristicId )
                .WithTerm( Fields.CharacteristicsUsage.LinkGroupID, OperationType.Equal, (linkGroup.Key as PrimaryKey).Id )
                .WithTerm( Fields.CharacteristicsUsage.ObjectID, OperationType.Equal, (master.Key as PrimaryKey).Id )
                .WithTerm( Fields.CharacteristicsUsage.ClassID, OperationType.Equal, master.ClassId );

            batch.AddQuery( delete );
        }

        /// <summary>
        /// Returns the builder unexecuted; the caller runs it and gets the four fields in the
        /// listed order.
        /// </summary>
        public SelectQueryBuilder BuildSelectCharacteristicsUsageQuery( int characteristicId )
        {
            return SelectQueryBuilder.Create( SystemTables.CharacteristicsUsage, _database )
                .SetQueryName( "FF02419D-4391-447C-B95C-2266AB013A31" )
                .AddFields<Fields.CharacteristicsUsage>( new[]
                {
                    Fields.CharacteristicsUsage.CharacteristicID,
                    Fields.CharacteristicsUsage.LinkGroupID,
                    Fields.CharacteristicsUsage.ObjectID,
                    Fields.CharacteristicsUsage.ClassID,
                } )
                .WithTerm( Fields.CharacteristicsUsage.CharacteristicID, OperationType.Equal, characteristicId );
        }

        /// <summary>
        /// Same columns as the single-id overload, filtered with WithOneOfTerm over the whole
        /// collection.
        /// </summary>
        public SelectQueryBuilder BuildSelectCharacteristicsUsageQuery( IEnumerable<int> characteristicIdCollection )
        {
            return SelectQueryBuilder.Create( SystemTables.CharacteristicsUsage, _database )
                .SetQueryName( "44AEACE7-73A0-42A9-B7B8-0883DCCC5A63" )
                .AddFields<Fields.CharacteristicsUsage>( new[]
                {
                    Fields.CharacteristicsUsage.CharacteristicID,
                    Fields.CharacteristicsUsage.LinkGroupID,
                    Fields.CharacteristicsUsage.ObjectID,
                    Fields.CharacteristicsUsage.ClassID,
                } )
                .WithOneOfTerm( Fields.CharacteristicsUsage.CharacteristicID, characteristicIdCollection );
        }

        /// <summary>
        /// Throws for a null batch, master or link group, or for a zero characteristic id (here
        /// named slaveId); otherwise returns whether the link group's slave group is the
        /// characteristic objects group.
        /// </summary>
        private bool ValidateUpdateCharacteristicsUsage(
            Batch batch,
            ReferenceDataObject master,
            ParameterGroup linkGroup,
            int slaveId
        )
        {
            ArgumentsValidator.ThrowIfQueryIsNull( batch, nameof( batch ) );
            ArgumentsValidator.ThrowIfReferenceDataObjectIsNull( master, nameof( master ) );
            ArgumentsValidator.ThrowIfParameterGroupIsNull( linkGroup, nameof( linkGroup ) );
            ArgumentsValidator.ThrowIfObjectIdIsZero( slaveId, nameof( slaveId ) );

            return linkGroup.SlaveGroupId == ( _characteristicObjectsGroup.Key as PrimaryKey ).Id;
        }
    }
}
