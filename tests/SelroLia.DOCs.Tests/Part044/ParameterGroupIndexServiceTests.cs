/*
 * Tests ParameterGroupIndexService.Update against in-memory fakes of the index service, pipeline
 * service and bulk indexer, each of which only records what it is asked to do. Every test seeds
 * the fake index with the settings the server would report, calls Update with a group built by
 * Group, then reads back how many pipelines were created, which settings were sent as updates, and
 * whether the bulk indexer reindexed all objects or updated only certain parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Indices;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects.Pipelines;
using Xunit;

namespace SelroLia.DOCs.Tests.Part044
{
    /// <summary>
    /// Keeping a group's search index in step with its indexing fields: the index settings read
    /// back from the server are compared with the group's, and only added fields are sent.
    /// </summary>
    public class ParameterGroupIndexServiceTests
    {
        private static readonly Guid A = Guid.NewGuid();
        private static readonly Guid B = Guid.NewGuid();
        private static readonly Guid C = Guid.NewGuid();

        /// <summary>
        /// Exists is true whenever Current is set, so seeding Current makes Update treat the index
        /// as present; Create and Update only store their argument.
        /// </summary>
        private class FakeIndexService : IObjectIndexService
        {
            public IndexSettings Current;
            public readonly List<IndexSettings> Updates = new List<IndexSettings>();
            public IndexSettings Created;
            public bool Exists(ParameterGroupId parameterGroupId) => Current != null;
            public IndexSettings GetSettings(ParameterGroupId parameterGroupId) => Current;
            public void Create(ParameterGroupId parameterGroupId, IndexSettings settings) => Created = settings;
            public void Update(ParameterGroupId parameterGroupId, IndexSettings settings) => Updates.Add(settings);
            public void Delete(ParameterGroupId parameterGroupId) { }
        }

        private class FakePipelineService : IObjectPipelineService
        {
            public int Created;
            public void Create(ParameterGroupId parameterGroupId, PipelineSettings pipelineSettings) => Created++;
            public void Delete(ParameterGroupId parameterGroupId) { }
        }

        /// <summary>
        /// Indexed counts full reindexing calls, while Updated keeps the parameter list of the last
        /// partial update and stays null if none happened.
        /// </summary>
        private class FakeBulkIndexer : IObjectBulkIndexer
        {
            public int Indexed;
            public ICollection<ParameterId> Updated;
            public void IndexObjects(ParameterGroup parameterGroup) => Indexed++;
            public void UpdateObjects(ParameterGroup parameterGroup, ICollection<ParameterId> updatingParameters) => Updated = updatingParameters;
        }

        /// <summary>
        /// Builds a reference group whose parameters all have full-text search on, each keyed by
        /// its given Guid and a running integer from 100; only the Guids and types matter to the
        /// assertions.
        /// </summary>
        private static ParameterGroup Group(params (Guid Id, ParameterTypeId Type)[] parameters)
        {
            return new ParameterGroup
            {
                Key = new GuidKey(7, Guid.NewGuid()),
                GroupType = ParameterGroupType.Reference,
                Parameters = new ParameterInfoCollection(parameters.Select((t, i) => new ParameterInfo(t.Type)
                {
                    Key = new GuidKey(100 + i, t.Id),
                    IsFullTextSearchEnabled = true,
                })),
            };
        }

        private static IndexSettings Settings(params Guid[] ids) =>
            new IndexSettings(ids.Select(t => new ParameterId(t)).ToArray());

        [Fact]
        public void Update_sends_only_added_fields_and_fills_them_by_partial_update()
        {
            var index = new FakeIndexService { Current = Settings(A, B) };
            var pipeline = new FakePipelineService();
            var bulk = new FakeBulkIndexer();
            var service = new ParameterGroupIndexService(index, pipeline, bulk);

            // B is already in the index and C is new, so one pipeline is created and both the
            // settings update and the partial update carry only C, with no full reindex.
            service.Update(Group((B, ParameterTypeId.NVarChar), (C, ParameterTypeId.NVarChar)));

            Assert.Equal(1, pipeline.Created);
            Assert.Equal(new[] { new ParameterId(C) }, index.Updates.Single().Parameters);
            Assert.Equal(new[] { new ParameterId(C) }, bulk.Updated);
            Assert.Equal(0, bulk.Indexed);
        }

        [Fact]
        public void Update_with_the_same_fields_in_another_order_changes_nothing()
        {
            var index = new FakeIndexService { Current = Settings(B, A) };
            var pipeline = new FakePipelineService();
            var bulk = new FakeBulkIndexer();
            var service = new ParameterGroupIndexService(index, pipeline, bulk);

            // The same two Guids as the index in reversed order, with B now typed Int: nothing is
            // sent, so the comparison goes by parameter ids regardless of order.
            service.Update(Group((A, ParameterTypeId.NVarChar), (B, ParameterTypeId.Int)));

            Assert.Equal(0, pipeline.Created);
            Assert.Empty(index.Updates);
            Assert.Null(bulk.Updated);
        }

        [Fact]
        public void Update_adding_a_formatted_text_field_reindexes_all_objects()
        {
            var index = new FakeIndexService { Current = Settings(A) };
            var bulk = new FakeBulkIndexer();
            var service = new ParameterGroupIndexService(index, new FakePipelineService(), bulk);

            // Adding C typed XML, which the test name counts as formatted text, makes Update
            // reindex every object instead of sending a partial update.
            service.Update(Group((A, ParameterTypeId.NVarChar), (C, ParameterTypeId.XML)));

            Assert.Equal(1, bulk.Indexed);
            Assert.Null(bulk.Updated);
        }
    }
}
