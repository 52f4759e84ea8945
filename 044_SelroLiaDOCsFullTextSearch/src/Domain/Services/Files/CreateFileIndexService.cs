/*
 * Makes sure the full-text index for file contents exists. When the index is not found, it creates
 * an ingest pipeline and then the index, both under the same name.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Files
{
    using Infastructure.Elasticsearch;
    using Infastructure.Elasticsearch.Files;
    using ServerResources.Strings;

    public class CreateFileIndexService
    {
        private readonly FilePipelineService _filePipelineService;
        private readonly FileIndexService _fileIndexService;
        private readonly string _indexName = new IndexName(Texts.FileContentIndexName);

        public CreateFileIndexService(FilePipelineService filePipelineService, FileIndexService fileIndexService)
        {
            _filePipelineService = filePipelineService;
            _fileIndexService = fileIndexService;
        }
        
        public void Create()
        {
            // The existence check makes Create a no-op on repeat calls, but only the index is
            // checked, not the pipeline.
            if (_fileIndexService.Exists(_indexName))
            {
                return;
            }

            _filePipelineService.Create(_indexName);
            _fileIndexService.Create(_indexName);
        }
    }
}
