/*
 * Keeps the full-text index in step with an updated object version when the feature flag is on.
 * Handle gathers the reference parameter group and the class's groups. For each group with
 * indexing parameters, IndexOrUpdate loads the object's data for the event's version. A missing
 * document, or a change to a parameter that can contain formatted text, triggers a full reindex;
 * otherwise only the changed indexing parameters are sent as a partial update.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using ObjectVersion = SelroLia.DOCs.FullTextSearch.Domain.Models.Objects.ObjectVersion;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects;
using SelroLia.DOCs.FullTextSearch.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.FullTextSearch.Domain.Events.Handlers
{
    public class ObjectUpdatedEventHandler
    {
        private readonly IParameterGroupRepository _parameterGroupRepository;
        private readonly IObjectDocumentService _indexingService;
        private readonly IObjectRepository _objectDocumentRepository;
        private readonly bool _fullTextSearchingEnabled;

        public ObjectUpdatedEventHandler(IObjectDocumentService indexingService,
            IParameterGroupRepository parameterGroupRepository,
            IObjectRepository objectDocumentRepository,
            bool fullTextSearchingEnabled)
        {
            _parameterGroupRepository = parameterGroupRepository;
            _indexingService = indexingService;
            _objectDocumentRepository = objectDocumentRepository;
            _fullTextSearchingEnabled = fullTextSearchingEnabled;
        }

        public void Handle(ObjectUpdatedEventArgs @event)
        {
            if (!_fullTextSearchingEnabled)
            {
                return;
            }

            foreach (var t in GetAllParametersGroup(@event))
            {
                if (t.HasIndexingParameters())
                {
                    IndexOrUpdate(@event, t);
                }
            }
        }

        /// <summary>
        /// Returns the reference group followed by the class's groups, with no deduplication.
        /// </summary>
        private List<ParameterGroup> GetAllParametersGroup(ObjectUpdatedEventArgs @event)
        {
            var innerParameterGroup = _parameterGroupRepository.GetById(@event.ReferenceGroupId);
            var parameterGroups = new List<ParameterGroup>();
            parameterGroups.Add(innerParameterGroup);

            var outerParameterGroup = _parameterGroupRepository.GetByClassId(@event.ClassId);
            parameterGroups.AddRange(outerParameterGroup);

            return parameterGroups;
        }

        private void IndexOrUpdate(ObjectUpdatedEventArgs @event, ParameterGroup parameterGroup)
        {
            // Intersects the group's indexing parameters with the ids the event lists as changed.
            // For example, a group indexing parameters 5 and 7 and an event listing 7 and 9 yields
            // only parameter 7.
            var updatedParameters = parameterGroup.GetIndexingParameters()
                .Where(t => @event.UpdatedParameters.Contains(t.Key.Id))
                .ToArray();

            var parameterGroupId = new ParameterGroupId(parameterGroup.Key.Guid);

            var objectVersion = new ObjectVersion(@event.ObjectId, @event.ObjectVersion);
            var objectData = _objectDocumentRepository.GetById(objectVersion, parameterGroup);

            // Existence is checked per group id. If no document exists yet, a partial update has
            // nothing to apply to, so the whole object is indexed.
            if (!_indexingService.Exists(objectData, parameterGroupId)
                || updatedParameters.Any(t => t.CanContainFormattedText()))
            {
                _indexingService.Index(objectData, parameterGroupId);
            }
            else
            {
                // When none of the group's indexing parameters changed, updatedParameters is empty
                // and Update still runs with data filtered by that empty set.
                var objectDataUpdate = objectData.FilterParametersBy(updatedParameters);
                _indexingService.Update(objectDataUpdate, parameterGroupId);
            }
        }
    }
}
