/*
 * A database sync-data loader exposed as one shared Instance. The protected constructor allows
 * subclasses but prevents creation from outside.
 */
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData.Database;

namespace SelroLia.DOCs.Synchronization.SyncData.DatabaseTransform
{
	internal class DatabaseTransformSyncDataLoader : DatabaseSyncDataLoader
	{
		internal static DatabaseTransformSyncDataLoader Instance { get; } = new DatabaseTransformSyncDataLoader();

		protected DatabaseTransformSyncDataLoader()
		{

		}
	}
}
