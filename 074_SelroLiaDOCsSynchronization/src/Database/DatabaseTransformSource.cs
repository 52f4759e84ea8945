/*
 * Reuses the connection-string helpers of DatabaseSource but names IDatabaseSource again, so that
 * interface calls get the transform loader.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.References.ParameterSyncRules;
using SelroLia.DOCs.Synchronization.SyncData.Database;
using SelroLia.DOCs.Synchronization.SyncData.DatabaseTransform;
using SelroLia.DOCs.Synchronization.SyncData.Engine;

namespace SelroLia.DOCs.Synchronization.Database
{
	/// <summary>
	/// Реализация работы с источником "Преобразование данных из базы данных".
	/// </summary>
	public sealed class DatabaseTransformSource : DatabaseSource, IDatabaseTransformSource, IDatabaseSource
	{
		#region Methods

		/// <summary>
		/// Calls made through IDatabaseSource land here rather than in the base class's explicit
		/// method.
		/// </summary>
		SyncDataLoader IDatabaseSource.GetLoader()
		{
			return DatabaseTransformSyncDataLoader.Instance;
		}

		#endregion
	}
}
