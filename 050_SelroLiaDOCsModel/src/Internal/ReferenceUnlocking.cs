/*
 * Releases server-side locks on reference objects in batches. GetMap keeps the objects whose
 * CanUnlock is true and groups them by parameter group id. One unlock request is then sent per
 * group with the object ids, and afterwards each object's client view is reset. The synchronous
 * and asynchronous methods follow the same order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Internal
{
	internal static class ReferenceUnlocking
	{
		public static void Unlock( IEnumerable<ReferenceObject> objects )
		{
			Dictionary<int, List<ReferenceObject>> map = GetMap( objects );
			if ( map.Count == 0 )
				return;

			// The connection of the first object found serves every group. Each list in the map
			// holds at least one object, so indexing 0 is valid.
			ServerConnection serverConnection = map.Values.First()[ 0 ].Reference.Connection;
			foreach ( KeyValuePair<int, List<ReferenceObject>> objectsPair in map )
			{
				int parameterGroupId = objectsPair.Key;
				List<ReferenceObject> objectCollection = objectsPair.Value;

				int[] unlockObjectIds = new int[ objectCollection.Count ];
				for ( int i = 0; i < objectCollection.Count; i++ )
					unlockObjectIds[ i ] = objectCollection[ i ].Id;

				// Views are reset only after this call returns. If the call throws, the loop
				// stops, and later groups are neither sent nor reset.
				serverConnection.Server.UnlockReferenceData( parameterGroupId, unlockObjectIds, null );

				foreach ( ReferenceObject obj in objectCollection )
					obj.ResetClientView();
			}
		}

		public static async ValueTask UnlockAsync( IEnumerable<ReferenceObject> objects, CancellationToken token )
		{
			Dictionary<int, List<ReferenceObject>> map = GetMap( objects );
			if ( map.Count == 0 )
				return;

			ServerConnection serverConnection = map.Values.First()[ 0 ].Reference.Connection;
			foreach ( KeyValuePair<int, List<ReferenceObject>> objectsPair in map )
			{
				int parameterGroupId = objectsPair.Key;
				List<ReferenceObject> objectCollection = objectsPair.Value;

				int[] unlockObjectIds = new int[ objectCollection.Count ];
				for ( int i = 0; i < objectCollection.Count; i++ )
					unlockObjectIds[ i ] = objectCollection[ i ].Id;

				await serverConnection.Server.UnlockReferenceDataAsync( parameterGroupId, unlockObjectIds, token ).ConfigureAwait( false );
				foreach ( ReferenceObject obj in objectCollection )
					obj.ResetClientView();
			}
		}

		private static Dictionary<int, List<ReferenceObject>> GetMap( IEnumerable<ReferenceObject> objects )
		{
			if ( objects is null )
				return new Dictionary<int, List<ReferenceObject>>();

			// Each group list is pre-sized to the whole input count when it is known, otherwise to
			// 4, so a list's capacity can exceed the number of objects it ends up holding.
			int count = objects is ICollection<ReferenceObject> c ? c.Count : 4;
			Dictionary<int, List<ReferenceObject>> map = new Dictionary<int, List<ReferenceObject>>();

			foreach ( ReferenceObject obj in objects )
			{
				// Null entries and objects that cannot be unlocked are dropped. If every object is
				// dropped, the map is empty and no server call is made.
				if ( obj is object && obj.CanUnlock )
				{
					int parameterGroupId = obj.Reference.ParameterGroup.Id;
					if ( !map.TryGetValue( parameterGroupId, out List<ReferenceObject> objectCollection ) )
						map.Add( parameterGroupId, objectCollection = new List<ReferenceObject>( count ) );

					objectCollection.Add( obj );
				}
			}

			return map;
		}
	}
}
