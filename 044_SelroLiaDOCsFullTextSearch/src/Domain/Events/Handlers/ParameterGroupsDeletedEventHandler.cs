/*
 * Removes the full-text index and the indexing pipeline of each deleted parameter group when the
 * feature flag is on. An empty id list does nothing.
 */
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Indices;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Pipelines;
using System.Linq;

namespace SelroLia.DOCs.FullTextSearch.Domain.Events.Handlers
{
    public class ParameterGroupsDeletedEventHandler
    {
        private readonly IObjectIndexService _indexService;
        private readonly IObjectPipelineService _pipelineService;
        private readonly bool _fullTextSearchingEnabled;

        public ParameterGroupsDeletedEventHandler(IObjectIndexService indexService, IObjectPipelineService pipelineService, bool fullTextSearchingEnabled)
        {
            _indexService = indexService;
            _pipelineService = pipelineService;
            _fullTextSearchingEnabled = fullTextSearchingEnabled;
        }

        public void Handle(ParameterGroupsDeletedEventArgs eventArgs)
        {
            if (!_fullTextSearchingEnabled)
            {
                return;
            }

            // The projection is lazy and runs once, inside the foreach below.
            var deletedParameterGroupIds = eventArgs.DeletedGroupIds.Select(t => new ParameterGroupId(t));

            foreach (var parameterGroupId in deletedParameterGroupIds)
            {
                // The index is deleted only if it exists, while the pipeline delete is called for
                // every id regardless. A group without an index still has its pipeline removed.
                if (_indexService.Exists(parameterGroupId))
                {
                    _indexService.Delete(parameterGroupId);
                }

                _pipelineService.Delete(parameterGroupId);
            }
        }
    }
}
