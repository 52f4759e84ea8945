using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Files;
using SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions.Update.FullTextSearch
{
	/// <summary>Действие по созданию индекса файлов для полнотекстового поиска</summary>
	public class CreateFilesIndexFullTextSearchAction : DelegateAction
	{
		/// <summary>Действие по созданию индекса файлов для полнотекстового поиска</summary>
		/// <param name="connectionSettings">Параметры подключения к серверу полнотекстового поиска</param>
		public CreateFilesIndexFullTextSearchAction(FullTextSearchConnectionSettings connectionSettings)
			: base(CreateIndexDelegate(connectionSettings), Texts.CreatingFullTextSearchIndexByFileContent)
		{
		}

		/// <summary>
		/// The services are built inside the delegate, so no connection to the search server is
		/// made until the action runs.
		/// </summary>
		private static DelegateActionCallBack CreateIndexDelegate(FullTextSearchConnectionSettings connectionSettings)
		{
			return () =>
			{
				var pipelineService = new FilePipelineService(connectionSettings);
				var indexService = new FileIndexService(connectionSettings);
				var service = new CreateFileIndexService(pipelineService, indexService);
				// The pipeline service is passed in with the index service, so creating the index
				// sets up both.
				service.Create();
			};
		}
	}
}
