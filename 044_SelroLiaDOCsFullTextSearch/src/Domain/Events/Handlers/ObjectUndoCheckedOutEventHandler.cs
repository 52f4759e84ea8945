/*
 * Removes the checked-out (editing) copy of objects from the full-text index after a check-out is
 * undone, when the feature flag is on. Handle resolves the reference parameter group, builds an
 * object repository for it and stores it in a field that the private helpers read, so they work
 * only after Handle has set it. For each object id it loads the latest version to learn the class,
 * then gathers the reference group plus the class's groups that have indexing parameters. It
 * deletes the checked-out document from each of those groups' indices where one exists.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using ObjectVersion = SelroLia.DOCs.FullTextSearch.Domain.Models.Objects.ObjectVersion;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Objects;
using SelroLia.DOCs.FullTextSearch.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.FullTextSearch.Domain.Events.Handlers
{
    public class ObjectUndoCheckedOutEventHandler
    {
        private readonly IParameterGroupRepository _parameterGroupRepository;
        private readonly IObjectDocumentService _indexingService;
        private readonly IObjectRepositoryFactory _objectRepositoryFactory;
        private readonly bool _fullTextSearchingEnabled;

        /// <summary>
        /// Set at the start of each Handle call and read by GetObjectInLatestVersion. It holds the
        /// repository built for the most recent call.
        /// </summary>
        private IObjectRepository _objectRepository;

        public ObjectUndoCheckedOutEventHandler(IObjectDocumentService indexingService,
            IParameterGroupRepository parameterGroupRepository,
            IObjectRepositoryFactory objectRepositoryFactory, bool fullTextSearchingEnabled)
        {
            _parameterGroupRepository = parameterGroupRepository;
            _indexingService = indexingService;
            _objectRepositoryFactory = objectRepositoryFactory;
            _fullTextSearchingEnabled = fullTextSearchingEnabled;
        }

        public void Handle(ObjectUndoCheckedOutEventArgs @event)
        {
            if (!_fullTextSearchingEnabled)
            {
                return;
            }

            var parameterGroup = _parameterGroupRepository.GetById(@event.ReferenceGroupId);
            _objectRepository = _objectRepositoryFactory.Create(parameterGroup);

            foreach (var objectId in @event.ObjectIds)
            {
                HandleUndoCheckedOutObject(new ObjectId(objectId), parameterGroup);
            }
        }

        private void HandleUndoCheckedOutObject(ObjectId objectId, ParameterGroup referenceParameterGroup)
        {
            ObjectData @object;
            // A missing object ends processing for this id only; the loop in Handle continues with
            // the next id.
            if (!TryGetObjectInLatestVersion(objectId, referenceParameterGroup, out @object))
            {
                return;
            }

            var allParameterGroups = GetAllParameterGroups(@object, referenceParameterGroup)
                .Where(t => t.HasIndexingParameters())
                .ToArray();

            DeleteEditingVersionFromIndex(objectId, allParameterGroups);
        }

        /// <summary>
        /// Only ObjectNotFoundException is turned into false. Any other exception from the
        /// repository propagates and stops the remaining ids of the event.
        /// </summary>
        private bool TryGetObjectInLatestVersion(ObjectId objectId, ParameterGroup referenceParameterGroup, out ObjectData objectData)
        {
            try
            {
                objectData = GetObjectInLatestVersion(objectId, referenceParameterGroup);
                return true;
            }
            catch (ObjectNotFoundException)
            {
                objectData = null;
                return false;
            }
        }

        private ObjectData GetObjectInLatestVersion(ObjectId objectId, ParameterGroup mainParameterGroup)
        {
            var objectVersion = ObjectVersion.CreateLatestVersion(objectId);
            return _objectRepository.GetById(objectVersion, mainParameterGroup);
        }

        /// <summary>
        /// The reference group is placed first, followed by the class's groups in the order the
        /// repository returns them.
        /// </summary>
        private List<ParameterGroup> GetAllParameterGroups(ObjectData @object, ParameterGroup referenceParameterGroup)
        {
            var parameterGroups = _parameterGroupRepository.GetByClassId(@object.ClassId.Value);

            return new List<ParameterGroup>
            {
                referenceParameterGroup
            }
            .Concat(parameterGroups)
            .ToList();
        }

        private void DeleteEditingVersionFromIndex(ObjectId objectId, ParameterGroup[] parameterGroups)
        {
            // Deletion needs no real object data. An empty ObjectData for the latest version with
            // isCheckedOut set to true serves as the key for the editing copy, and this one
            // instance is reused for all groups.
            var objectData = ObjectData.CreateEmpty(ObjectVersion.CreateLatestVersion(objectId), isCheckedOut: true);

            foreach (var parameterGroup in parameterGroups)
            {
                DeleteEditingVersionFromIndex(objectData, parameterGroup);
            }
        }

        private void DeleteEditingVersionFromIndex(ObjectData objectData, ParameterGroup parameterGroup)
        {
            var parameterGroupId = new ParameterGroupId(parameterGroup.Key.Guid);

            // Checking existence first means groups that never held the editing copy are skipped
            // rather than sent a delete.
            if (_indexingService.Exists(objectData, parameterGroupId))
            {
                _indexingService.Delete(objectData, parameterGroupId);
            }
        }
    }
}
