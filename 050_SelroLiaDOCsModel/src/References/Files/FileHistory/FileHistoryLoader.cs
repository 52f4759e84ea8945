/*
 * Loads the file download history through a log manager of the files-history kind. Its converter
 * is made per call with the connection and the given token, and it turns server table rows into
 * FileHistoryRecord objects.
 */
using System.Threading;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Logging;

namespace SelroLia.DOCs.Model.References.Files.FileHistory
{
	/// <summary>
	/// Менеджер журнала загрузок файлов: фильтры, загрузка и очистка записей журнала истории файлов.
	/// </summary>
	public sealed class FileHistoryLoader : SpecialLogManager<FileHistoryRecord>
	{
		public FileHistoryLoader(ServerConnection connection)
			: base(connection)
		{
		}

		protected override LogManagerType Type => LogManagerType.FilesHistory;

		internal override DataTableConverter<FileHistoryRecord> CreateConverter(CancellationToken token = default) => new SelroLia.DOCs.Model.Internal.Loaders.FileHistory.FileHistoryConverter(Connection, token);
	}
}
