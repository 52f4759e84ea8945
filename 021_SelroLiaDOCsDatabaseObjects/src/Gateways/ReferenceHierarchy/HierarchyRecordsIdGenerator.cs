/*
 * Hands out new `Id` values for hierarchy link records, one counter per hierarchy group held in a
 * static dictionary. Only the first call for a group, or the first after a reset, queries the
 * table through `IncrementedMax` of the id field. Later calls count on from the cached value.
 * Example: the query returns 100, so the call returns 100 and stores 101, and the next call
 * returns 101 without querying. The lock serialises access to the shared dictionary.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	internal static class HierarchyRecordsIdGenerator
	{
		private static readonly Dictionary<int, int> _groupNewObjectIds = new Dictionary<int, int>();

		public static int GetNewLinkId( ParameterGroup hierarchyGroup, Gateway gateway, bool reset = false )
		{
			lock( _groupNewObjectIds )
			{
				if( !_groupNewObjectIds.TryGetValue( hierarchyGroup.Key.Id, out int newObjectId ) )
				{
					var query = SelectQueryBuilder
						.Create( hierarchyGroup, gateway.Database )
						.SetQueryName( "D8A059F7-9F0C-48E0-9AB4-FF141A94F7C4" )
						.AddField( gateway.SysFunc.IncrementedMax( SystemFields.Id ) );
					newObjectId = query.ExecuteInt( true );
				}

				// A reset still returns the value but drops the counter, so the next call queries
				// again.
				if( reset )
				{
					_groupNewObjectIds.Remove( hierarchyGroup.Key.Id );
				}
				else
				{
					_groupNewObjectIds[ hierarchyGroup.Key.Id ] = newObjectId + 1;
				}

				return newObjectId;
			}
		}
	}
}
