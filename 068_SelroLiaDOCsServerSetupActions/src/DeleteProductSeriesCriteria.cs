/*
 * Deletes the records of the criteria reference group whose class is the product-series type. It
 * looks up the class key by its GUID in the Classes table, selects the ids of the group's records
 * with that class id, and deletes them through a reference gateway. It exits early if the group is
 * missing or no records match.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal class DeleteProductSeriesCriteria : SetupAction
	{
		private static readonly Guid _criteriaGroupGuid = new Guid( "36fa7674-58cc-4e54-9c2d-e4de7a07a104" );
		private static readonly Guid _productSeriasTypeGuid = new Guid( "03e89a0b-d519-47cd-a221-95ccd774fe23" );

		protected override void Run( DatabaseSession session )
		{
			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway( Database, DefaultSession );

			ParameterGroup parameterGroup = groupsGateway.GetParameterGroup( _criteriaGroupGuid, true, true, true, true );
			if ( parameterGroup is null )
				return;

			// An empty list skips creating the reference gateway and the delete call.
			List<int> existingIds = GetExistingCriteriaIds( parameterGroup, Database );
			if ( existingIds.Count == 0 )
				return;

			ReferenceGateway gateway = new ReferenceGateway( groupsGateway, parameterGroup );
			gateway.DeleteRecords( existingIds, true );
		}

		private static List<int> GetExistingCriteriaIds( ParameterGroup parameterGroup, DatabaseGateway database )
		{
			string tableName = database.Naming.GetTableName( SystemTables.Classes );

			// This is the primary key of the Classes row whose GUID equals the product-series type
			// GUID, and it is used as the class id filter below.
			int existenceId = SelectQueryBuilder.Create( tableName, database )
				.AddField( Classes.PK )
				.WithTerm( Classes.Guid, OperationType.Equal, database.Escape( _productSeriasTypeGuid ) )
				.ExecuteInt();

			// Returns the system Id of every record in the group whose ClassId equals that key.
			return SelectQueryBuilder.Create( parameterGroup, database )
				.AddField( Common.SystemFields.Id )
				.WithTerm( Common.SystemFields.ClassId, OperationType.Equal, existenceId )
				.ExecuteList<int>();
		}
	}
}
