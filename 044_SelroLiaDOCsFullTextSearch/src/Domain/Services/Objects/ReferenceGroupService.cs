/*
 * Rebuilds the search indices of a reference group. For each parameter group that supports
 * indexing, any existing index is deleted, and a new one is created only if the group still has
 * indexing parameters. A group that has lost all of them ends up with no index.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    using System.Linq;
    using Extensions;
    using Models.Objects;

    public class ReferenceGroupService
    {
        private IParameterGroupIndexService _indexService;

        public ReferenceGroupService(IParameterGroupIndexService indexService)
        {
            _indexService = indexService;
        }

        public void RecreateIndicies(ReferenceGroup referenceGroup)
        {
            foreach (var parameterGroup in referenceGroup.ParameterGroups.Where(t => t.SupportsIndexing()))
            {
                RecreateIndex(parameterGroup);
            }
        }

        private void RecreateIndex(SelroLia.DOCs.Data.ParameterGroup parameterGroup)
        {
            if (_indexService.Exists(parameterGroup))
            {
                _indexService.Delete(parameterGroup);
            }
            
            if (parameterGroup.HasIndexingParameters())
            {
                _indexService.Create(parameterGroup);
            }
        }
    }
}
