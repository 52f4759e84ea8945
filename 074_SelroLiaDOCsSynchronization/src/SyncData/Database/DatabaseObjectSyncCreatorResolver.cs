/*
 * Supplies new database row objects the same way as DatabaseObjectCreatorResolver, using the
 * DatabaseTypeInfo from the table's "TypeInfo" tag. It also keeps the table itself as a lock
 * object.
 */
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Entities;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;
using PrimaryType = SelroLia.DOCs.SqlMapper.Queries.TableInfo;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal sealed class DatabaseObjectSyncCreatorResolver : ObjectCreatorResolver<PrimaryType, Synchronization.Database.DatabaseObject>
	{
		private readonly DynamicDataTable _dataTable;
		private readonly Synchronization.Database.DatabaseTypeInfo _typeInfo;

		public DatabaseObjectSyncCreatorResolver(object additionalTypeData)
		{
			if (additionalTypeData is DynamicDataTable dataTable)
			{
				_dataTable = dataTable;
				_typeInfo = (Synchronization.Database.DatabaseTypeInfo) dataTable.Tags["TypeInfo"];
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override Synchronization.Database.DatabaseObject Create(string parentPath = null)
		{
			// Because the lock is taken on the table instance, concurrent Create calls for the
			// same table run one at a time, and any other code that locks the same table is
			// serialized with them.
			lock (_dataTable)
			{
				return _typeInfo.CreateObject();
			}
		}
	}
}
