using System.Collections.Generic;
using System.Threading.Tasks;

using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Database;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using SelroLia.DOCs.Synchronization.Web;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.Synchronization.Database
{
	/// <summary>
	/// Содержит данные выполнения операции получения объектов для запроса.
	/// </summary>
	internal sealed class DatabaseReadDataContainer
	{
		#region Fields

		/// <summary>
		/// Entries are keyed by the hash of the reference info, so two references with the same
		/// hash share one cached entry.
		/// </summary>
		private readonly Dictionary<int, LoadSettingsData> _loadSettings = new Dictionary<int, LoadSettingsData>();

		#endregion

		#region Methods

		/// <summary>
		/// Возвращает информацию по настройкам загрузки файлов, после выполнения загрузки добавляет информацию о ней.
		/// </summary>
		/// <param name="dataReferenceInfo">Ссылка на выгружаемые данные.</param>
		/// <returns>Информация по настройкам загрузки текущей выгрузки.</returns>
		public async ValueTask<LoadSettingsData> GetOrAddLoadSettingsAsync(SyncDataReferenceInfo dataReferenceInfo)
		{
			// Not thread-safe: two concurrent calls for the same key can both miss the cache, and
			// the second Add will then throw.
			var key = dataReferenceInfo.GetHashCode();

			if (_loadSettings.TryGetValue(key, out var value))
			{
				return value;
			}

			value = await LoadSettingsData.CreateAsync(dataReferenceInfo).ConfigureAwait(false);

			_loadSettings.Add(key, value);

			return value;
		}

		#endregion
	}
}
