/*
 * Supplies new database row objects to the generic object-creation step of synchronization. The
 * constructor reads the DatabaseTypeInfo that CreateDataTable in DatabaseWriteHelper stores under
 * the table's "TypeInfo" tag. Create hands the work to that type info and ignores parentPath.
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
	internal sealed class DatabaseObjectCreatorResolver : ObjectCreatorResolver<PrimaryType, Synchronization.Database.DatabaseObject>
	{
		private readonly Synchronization.Database.DatabaseTypeInfo _typeInfo;

		public DatabaseObjectCreatorResolver(object additionalTypeData)
		{
			if (additionalTypeData is DynamicDataTable dataTable)
			{
				_typeInfo = (Synchronization.Database.DatabaseTypeInfo) dataTable.Tags["TypeInfo"];
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override Synchronization.Database.DatabaseObject Create(string parentPath = null)
		{
			return _typeInfo.CreateObject();
		}
	}
}
