/*
 * Indexes a newly created object version for full-text search when the feature flag is on. Handle
 * collects the event's reference parameter group plus the groups tied to the object's class, and
 * skips any group for which HasIndexingParameters is false. For each remaining group, Index loads
 * the object's data for that exact version from the repository. It then passes that data to the
 * document service under an id built from the group's Guid.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using ObjectVersion = SelroLia.DOCs.FullTextSearch.Domain.Models.Objects.ObjectVersion;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects;
using SelroLia.DOCs.FullTextSearch.Extensions;
using System.Collections.Generic;

namespace SelroLia.DOCs.FullTextSearch.Domain.Events.Handlers
{
    public class ObjectCreatedEventHandler
    {
        private readonly IParameterGroupRepository _parameterGroupRepository;
        private readonly IObjectDocumentService _indexingService;
        private readonly IObjectRepository _objectDocumentRepository;
        private readonly bool _fullTextSearchingEnabled;

        public ObjectCreatedEventHandler(IObjectDocumentService indexingService,
            IParameterGroupRepository parameterGroupRepository,
            IObjectRepository objectDocumentRepository,
            bool fullTextSearchingEnabled)
        {
            _parameterGroupRepository = parameterGroupRepository;
            _indexingService = indexingService;
            _objectDocumentRepository = objectDocumentRepository;
            _fullTextSearchingEnabled = fullTextSearchingEnabled;
        }

        public void Handle(ObjectCreatedEventArgs @event)
        {
            if (!_fullTextSearchingEnabled)
            {
                return;
            }

            // The version comes from the event, so the document reflects that specific version
            // rather than a latest-version lookup.
            var objectVersion = new ObjectVersion(@event.ObjectId, @event.ObjectVersion);

            var parameterGroups = new List<ParameterGroup>();

            // The reference group goes first, and no deduplication is done. A group that
            // GetByClassId also returns is indexed once per occurrence.
            var parameterGroup = _parameterGroupRepository.GetById(@event.ReferenceGroupId);
            parameterGroups.Add(parameterGroup);

            var additionalParameterGroups = _parameterGroupRepository.GetByClassId(@event.ClassId);
            parameterGroups.AddRange(additionalParameterGroups);

            foreach (var @group in parameterGroups)
            {
                if (@group.HasIndexingParameters())
                {
                    Index(objectVersion, @group);
                }
            }
        }

        private void Index(ObjectVersion objectVersion, ParameterGroup parameterGroup)
        {
            // Data is read once per group because the repository lookup takes the group as an
            // argument.
            var objectDocument = _objectDocumentRepository.GetById(objectVersion, parameterGroup);
            _indexingService.Index(objectDocument, new ParameterGroupId(parameterGroup.Key.Guid));
        }
    }
}
