/*
 * Builds a setup action that indexes the files of one storage for full-text search. Nothing is
 * created until the delegate runs. It then wires a document service, file system access and a text
 * extractor into IndexFilesInStorageService and indexes the storage directory.
 */
using NLog;

using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;
using SelroLia.DOCs.FullTextSearch.Domain.Models.FileSystem;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files;
using SelroLia.DOCs.FullTextSearch.Infastructure.Formats;
using SelroLia.DOCs.FullTextSearch.Infastructure.WindowsFileSystem;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions.Update.FullTextSearch
{
	/// <summary>Действие по индексированию файлов для полнотекстового поиска</summary>
	public class IndexFilesFullTextSearchAction : DelegateAction
	{
		/// <summary>Действие по индексированию файлов для полнотекстового поиска</summary>
		/// <param name="storage">Файловое хранилище</param>
		/// <param name="connectionSettings">Параметры подключения к серверу полнотекстового поиска</param>
		public IndexFilesFullTextSearchAction(Storage storage, FullTextSearchConnectionSettings connectionSettings)
			: base(IndexFilesInStorageDelegate(storage, connectionSettings), string.Format(Texts.IndexingFilesForFullTextSearchInStorage, storage.Name))
		{
		}

		private static DelegateActionCallBack IndexFilesInStorageDelegate(Storage storage, FullTextSearchConnectionSettings connectionSettings)
		{
			return () =>
			{
				// The configured HttpMaxContentLength, given in megabytes, is converted to bytes.
				// That one limit goes to both the document service and the indexing service.
				var maxContentLength = new MegabyteCount(FileFullTextSearchOptions.HttpMaxContentLength).ToBytes();

				var fileDocumentService = new FileDocumentService(connectionSettings, maxContentLength);
				var fileSystem = new FileSystem();
				// The extractor and the indexing service both log through NLogHelper.Log.
				var indexedTextExtractor = new IndexedTextExtractor(NLogHelper.Log);
				var service = new IndexFilesInStorageService(fileDocumentService, fileSystem, indexedTextExtractor, NLogHelper.Log, maxContentLength);
				// storage.Path is read when the action runs, not when it is constructed.
				var directoryInfo = new DirectoryInfo(storage.Path);
				var fileStorage = new FileStorage(directoryInfo);

				service.Index(fileStorage);
			};
		}
	}
}
