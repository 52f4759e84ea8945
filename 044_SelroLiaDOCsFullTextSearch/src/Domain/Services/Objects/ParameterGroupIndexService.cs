/*
 * Manages a parameter group's search index and ingest pipeline and keeps them in line with the
 * group's indexing parameters. Create builds both and then bulk-indexes every object of the group.
 * Update compares the desired and current index settings and extends the index with new parameters
 * only. Delete removes both. Index settings list every indexing parameter, while pipeline settings
 * list only those that can contain formatted text.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;
    using Indices;
    using Models.Objects;
    using Pipelines;
    using SelroLia.DOCs.Data;

    public class ParameterGroupIndexService : IParameterGroupIndexService
    {
        private readonly IObjectIndexService _indexService;
        private readonly IObjectPipelineService _pipelineService;
        private readonly IObjectBulkIndexer _objectBulkIndexer;

        public ParameterGroupIndexService(IObjectIndexService indexService, IObjectPipelineService pipelineService,
            IObjectBulkIndexer objectBulkIndexer)
        {
            _indexService = indexService;
            _pipelineService = pipelineService;
            _objectBulkIndexer = objectBulkIndexer;
        }

        public bool Exists(ParameterGroup parameterGroup)
        {
            var parameterGroupId = new ParameterGroupId(parameterGroup.Key);
            return _indexService.Exists(parameterGroupId);
        }

        public void Create(ParameterGroup parameterGroup)
        {
            var indexingParameters = parameterGroup.GetIndexingParameters();
            // A group without indexing parameters cannot get an index, so Create throws
            // InvalidOperationException.
            if (indexingParameters.Length == 0)
            {
                throw new InvalidOperationException();
            }

            var parameterGroupId = new ParameterGroupId(parameterGroup.Key);
            // The index and the pipeline are both created before the bulk load of the group's
            // objects starts.
            CreateIndex(parameterGroupId, indexingParameters);
            CreatePipeline(parameterGroupId, indexingParameters);

            _objectBulkIndexer.IndexObjects(parameterGroup);
        }

        private void CreateIndex(ParameterGroupId parameterGroupId, ICollection<ParameterInfo> indexingParameters)
        {
            var indexSettings = CreateIndexSettings(indexingParameters);
            _indexService.Create(parameterGroupId, indexSettings);
        }

        private void CreatePipeline(ParameterGroupId parameterGroupId, ICollection<ParameterInfo> parameters)
        {
            var pipelineSettings = CreatePipelineSettings(parameters);
            _pipelineService.Create(parameterGroupId, pipelineSettings);
        }

        private static PipelineSettings CreatePipelineSettings(ICollection<ParameterInfo> parameters)
        {
            return new PipelineSettings(parameters.Where(t => t.CanContainFormattedText())
                .Select(t => new ParameterId(t.Key)).ToArray());
        }

        private static IndexSettings CreateIndexSettings(ICollection<ParameterInfo> indexingParameters)
        {
            return new IndexSettings(indexingParameters.Select(t => new ParameterId(t.Key)).ToArray());
        }

        public void Update(ParameterGroup parameterGroup)
        {
            var indexingParameters = parameterGroup.GetIndexingParameters();
            if (!indexingParameters.Any())
            {
                throw new InvalidOperationException();
            }

            var parameterGroupId = new ParameterGroupId(parameterGroup.Key);
            var newIndexParameters = CreateIndexSettings(indexingParameters);
            var currentIndexSettings = _indexService.GetSettings(parameterGroupId);
            if (newIndexParameters.Equals(currentIndexSettings))
            {
                return;
            }

            // Once the settings differ, the pipeline is rebuilt from the full current parameter
            // list, even when the change only removes parameters.
            CreatePipeline(parameterGroupId, indexingParameters);
            // Only additions go further. With current {A, B} and desired {A, B, C}, what Exclude
            // leaves is C. With desired {A}, nothing is left, and the method returns without
            // updating the index.
            var addedParameters = newIndexParameters.Exclude(currentIndexSettings.Parameters);
            if (!addedParameters.Parameters.Any())
            {
                return;
            }
            
            _indexService.Update(parameterGroupId, addedParameters);

            // If any added parameter can contain formatted text, a full IndexObjects run covers
            // the group; otherwise UpdateObjects receives just the added parameter ids.
            if (HasFormattedTextParameter(addedParameters, indexingParameters))
            {
                _objectBulkIndexer.IndexObjects(parameterGroup);
                return;
            }
            
            _objectBulkIndexer.UpdateObjects(parameterGroup, addedParameters.Parameters);
        }

        private static bool HasFormattedTextParameter(IndexSettings indexSettings, ICollection<ParameterInfo> indexingParameters)
        {
            // True when any parameter that can contain formatted text has its id among the given
            // settings' parameters.
            return indexingParameters.Where(t => t.CanContainFormattedText())
                .Any(t => indexSettings.Parameters.Contains(new ParameterId(t.Key)));
        }

        public void Delete(ParameterGroup parameterGroup)
        {
            var parameterGroupId = new ParameterGroupId(parameterGroup.Key);
            // The index is deleted before the pipeline, and no existence check is made here;
            // ReferenceGroupService checks Exists before calling.
            _indexService.Delete(parameterGroupId);
            _pipelineService.Delete(parameterGroupId);
        }
    }
}
