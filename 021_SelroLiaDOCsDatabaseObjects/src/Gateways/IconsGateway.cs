/*
 * Reads icon images stored as byte arrays for parameter groups, classes, catalog folders, dialog
 * groups, dialog pages and working pages. GetTableFields turns an IconType into a table name and
 * the names of its key, icon and Guid columns, and the query methods build SELECT statements from
 * those names. A single parameter-group lookup instead goes through ParameterGroupsGateway, so
 * that an object instance shows its master group's icon. The bulk lookups by id or Guid read the
 * icon column directly and do not follow that redirect.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public class IconsGateway : Gateway
    {
        public IconsGateway( DatabaseGateway database, ClientSessionData session ) : base( database, session ) { }

        public byte[] GetIcon( IconType type, int objectId )
        {
            if ( type == IconType.ParameterGroup )
            {
                // Если берем иконку у группы параметров, то может быть 2 случая:
                // 1. Это экземпляр объекта, тогда иконка берется у группы, на которую ссылается экземпляр
                // 2. Это классика DOCs, тогда иконка берется у самой группы
                ParameterGroupsGateway gateway = new ParameterGroupsGateway( this );
                var group = gateway.GetParameterGroup( objectId, false, false );

                // A group that implements object instances and carries instance data is replaced
                // by the group its MasterReferenceID points to; only one such step is taken.
                if ( group?.IsObjectsInstancesImpl == true && group.ObjectsInstancesData != null )
                {
                    group = gateway.GetParameterGroup( group.ObjectsInstancesData.MasterReferenceID, false, false );
                }

                // Returns null when a lookup finds no group; otherwise returns the icon of the
                // final group.
                return group?.Icon;
            }

            // Every other type reads the icon straight from the mapped table, filtered by primary
            // key.
            GetTableFields( type, out string tableName, out string keyField, out string iconField, out string guidField );

            SelectQueryBuilder qb = SelectQueryBuilder.Create( Table( tableName ), Database );
            qb.AddField( iconField );
            qb.Where.AddTerm( Field( keyField ), "=", objectId );

            using ( new DatabaseSession( Database ) )
            {
                // The scalar is converted with a direct cast here, unlike the "as byte[]" used in
                // the bulk methods.
                return (byte[])qb.ExecuteScalar( false );
            }
        }

        /// <summary>
        /// Bulk version keyed by primary key. One query fetches the key and icon for all given ids,
        /// and ids with no matching row are simply absent from the returned dictionary.
        /// </summary>
        public Dictionary<int, byte[]> GetIcons( IconType type, ICollection<int> objectIds )
        {
            Dictionary<int, byte[]> icons = new Dictionary<int, byte[]>();

            GetTableFields( type, out string tableName, out string keyField, out string iconField, out string guidField );

            SelectQueryBuilder qb = SelectQueryBuilder.Create( Table( tableName ), Database );
            qb.AddField( keyField );
            qb.AddField( iconField );

            qb.Where.AddOneOfTerm( Field( keyField ), objectIds );

            using ( new DatabaseSession( Database ) )
            using ( var dataReader = qb.ExecuteReader() )
            {
                while ( dataReader.Read() )
                {
                    // Column 0 is the key and column 1 is the icon, matching the AddField order.
                    // "as byte[]" yields null for any value that is not a byte array, such as a
                    // database null.
                    icons.Add( dataReader.GetInt32( 0 ), dataReader.GetValue( 1 ) as byte[] );
                }
            }

            return icons;
        }

        /// <summary>
        /// Works like the id-based overload but selects and filters by the Guid column, so the
        /// result is keyed by object Guid.
        /// </summary>
        public Dictionary<Guid, byte[]> GetIcons( IconType type, ICollection<Guid> objectGuids )
        {
            Dictionary<Guid, byte[]> icons = new Dictionary<Guid, byte[]>();

            GetTableFields( type, out string tableName, out string keyField, out string iconField, out string guidField );

            SelectQueryBuilder qb = SelectQueryBuilder.Create( Table( tableName ), Database );
            qb.AddField( guidField );
            qb.AddField( iconField );

            qb.Where.AddOneOfTerm( Field( guidField ), objectGuids );

            using ( new DatabaseSession( Database ) )
            using ( var dataReader = qb.ExecuteReader() )
            {
                while ( dataReader.Read() )
                {
                    // Dictionary.Add throws if the reader returns the same Guid twice.
                    icons.Add( dataReader.GetGuid( 0 ), dataReader.GetValue( 1 ) as byte[] );
                }
            }

            return icons;
        }

        /// <summary>
        /// Maps each supported IconType to its table and to the names of its key, icon and Guid
        /// columns, turning the enum members into strings with EnumToString.
        /// </summary>
        private static void GetTableFields( IconType type, out String table, out String keyField, out String iconField, out String guidField )
        {
            switch ( type )
            {
                case IconType.ParameterGroup:
                    table = SystemTables.ParameterGroups.EnumToString();
                    keyField = Fields.ParameterGroups.PK.EnumToString();
                    iconField = Fields.ParameterGroups.Icon.EnumToString();
                    guidField = Fields.ParameterGroups.Guid.EnumToString();
                    break;
                case IconType.ClassObject:
                    table = SystemTables.Classes.EnumToString();
                    keyField = Fields.Classes.PK.EnumToString();
                    iconField = Fields.Classes.Icon.EnumToString();
                    guidField = Fields.Classes.Guid.EnumToString();
                    break;
                case IconType.CatalogFolder:
                    table = SystemTables.CatalogFolders.EnumToString();
                    keyField = Fields.CatalogFolders.PK.EnumToString();
                    iconField = Fields.CatalogFolders.Icon.EnumToString();
                    guidField = Fields.CatalogFolders.Guid.EnumToString();
                    break;
                case IconType.DialogGroup:
                    table = SystemTables.DialogGroups.EnumToString();
                    keyField = Fields.DialogGroups.PK.EnumToString();
                    iconField = Fields.DialogGroups.Icon.EnumToString();
                    guidField = Fields.DialogGroups.Guid.EnumToString();
                    break;
                case IconType.DialogPage:
                    table = SystemTables.DialogPages.EnumToString();
                    keyField = Fields.DialogPages.PK.EnumToString();
                    iconField = Fields.DialogPages.Icon.EnumToString();
                    guidField = Fields.DialogPages.Guid.EnumToString();
                    break;
                case IconType.WorkingPage:
                    table = SystemTables.WorkingPages.EnumToString();
                    keyField = Fields.WorkingPages.PK.EnumToString();
                    iconField = Fields.WorkingPages.Icon.EnumToString();
                    guidField = Fields.WorkingPages.Guid.EnumToString();
                    break;
                // Any other IconType value is rejected with an exception carrying the type's name,
                // so no query is built for an unmapped type.
                default:
                    throw new InvalidOperationException( type.EnumToString() );
            }
        }
    }
}
