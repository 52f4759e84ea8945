/*
 * Builds a setup action that removes the files of one storage from the full-text search index. The
 * constructor only captures the storage and the connection settings. The index services and the
 * storage wrapper are created when the delegate runs.
 */
using NLog;

using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files;
using SelroLia.DOCs.FullTextSearch.Infastructure.WindowsFileSystem;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions.Update.FullTextSearch
{
	/// <summary>Действие по удалению файлов из индекса полнотекстового поиска</summary>
	public class DeleteFilesFromIndexFullTextSearchAction : DelegateAction
	{
		/// <summary>Действие по удалению файлов из индекса</summary>
		/// <param name="storage">Файловое хранилище</param>
		/// <param name="connectionSettings">Параметры подключения к серверу полнотекстового поиска</param>
		public DeleteFilesFromIndexFullTextSearchAction(Storage storage, FullTextSearchConnectionSettings connectionSettings)
			: base(DeleteFilesFromIndexDelegate(storage, connectionSettings), string.Format(Texts.DeletingFilesFromFullTextSearchIndex, storage.Name))
		{
		}

		/// <summary>
		/// storage.Name is read at construction for the description, while storage.Path is read
		/// only when the action executes.
		/// </summary>
		private static DelegateActionCallBack DeleteFilesFromIndexDelegate(Storage storage, FullTextSearchConnectionSettings connectionSettings)
		{
			return () =>
			{
				var documentBulkService = new FileDocumentBulkService(connectionSettings);
				var service =  new DeleteFilesFromIndexService(documentBulkService, 500);
				var directoryInfo = new DirectoryInfo(storage.Path);
				var fileStorage = new FileStorage(directoryInfo);
				// The service receives the storage root as a FileStorage built from storage.Path.
				service.DeleteFromIndex(fileStorage);
			};
		}
	}
}
