/*
 * Indexes objects that have just been checked out, when the flag given at construction enables
 * full-text searching. Handle looks up the event's reference parameter group, creates an object
 * repository for it into a field shared by the helpers, and walks the event's object ids. Each
 * object is loaded in its latest version. If that load reports it checked out, its latest version
 * is indexed under the reference group and under every class group that has indexing parameters.
 * Objects not reported as checked out cause no index writes.
 */
using System.Linq;
using SelroLia.DOCs.FullTextSearch.Extensions;

namespace SelroLia.DOCs.FullTextSearch.Domain.Events.Handlers
{
    public class ObjectCheckedOutEventHandler
    {
        private readonly Domain.Services.Objects.IParameterGroupRepository _parameterGroupRepository;
        private readonly Domain.Services.Objects.IObjectDocumentService _indexingService;
        private readonly Domain.Services.Objects.IObjectRepositoryFactory _objectRepositoryFactory;
        /// <summary>
        /// This field is set by Handle for each event and read by the helpers, so they depend on
        /// Handle having run first.
        /// </summary>
        private Domain.Services.Objects.IObjectRepository _objectRepository;
        private bool _fullTextSearchingEnabled;

        public ObjectCheckedOutEventHandler(Domain.Services.Objects.IObjectDocumentService indexingService, Domain.Services.Objects.IParameterGroupRepository parameterGroupRepository, Domain.Services.Objects.IObjectRepositoryFactory objectRepositoryFactory, bool fullTextSearchingEnabled)
        {
            _parameterGroupRepository = parameterGroupRepository;
            _indexingService = indexingService;
            _objectRepositoryFactory = objectRepositoryFactory;
            _fullTextSearchingEnabled = fullTextSearchingEnabled;
        }

        public void Handle(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events.ObjectCheckedOutEventArgs @event)
        {
            if (!_fullTextSearchingEnabled)
                return;

            var mainParameterGroup = _parameterGroupRepository.GetById(@event.ReferenceGroupId);
            // One repository is built per event and reused for all of its object ids.
            _objectRepository = _objectRepositoryFactory.Create(mainParameterGroup);

            foreach (var objectId in @event.ObjectIds)
                HandleCheckedOutObject(new Domain.Models.Objects.ObjectId(objectId), mainParameterGroup);
        }

        private void HandleCheckedOutObject(Domain.Models.Objects.ObjectId objectId, SelroLia.DOCs.Data.ParameterGroup mainParameterGroup)
        {
            var @object = GetObjectInLatestVersion(objectId, mainParameterGroup);
            // The reference group comes first, and groups without indexing parameters are filtered
            // out.
            var parameterGroups = GetAllParameterGroups(@object, mainParameterGroup).Where(t => t.HasIndexingParameters()).ToArray();

            // Only checked-out objects are indexed; unlike the check-in path, nothing is deleted
            // here.
            if (@object.IsCheckedOut)
                IndexCheckedOutObjectVersion(objectId, parameterGroups);
        }

        private System.Collections.Generic.List<SelroLia.DOCs.Data.ParameterGroup> GetAllParameterGroups(Domain.Models.Objects.ObjectData @object, SelroLia.DOCs.Data.ParameterGroup referenceParameterGroup)
        {
            // ClassId.Value throws InvalidOperationException when the loaded object has no class
            // id.
            var parameterGroups = _parameterGroupRepository.GetByClassId(@object.ClassId.Value);

            var result = new System.Collections.Generic.List<SelroLia.DOCs.Data.ParameterGroup>();
            // A group returned both as the reference group and among the class groups is processed
            // twice.
            result.Add(referenceParameterGroup);
            result.AddRange(parameterGroups);
            return result;
        }

        private Domain.Models.Objects.ObjectData GetObjectInLatestVersion(Domain.Models.Objects.ObjectId objectId, SelroLia.DOCs.Data.ParameterGroup mainParameterGroup)
        {
            var version = Domain.Models.Objects.ObjectVersion.CreateLatestVersion(objectId);
            return _objectRepository.GetById(version, mainParameterGroup);
        }

        private void IndexCheckedOutObjectVersion(Domain.Models.Objects.ObjectId objectId, SelroLia.DOCs.Data.ParameterGroup[] parameterGroups)
        {
            // This uses version 0 from CreateLatestVersion, not the -1 actual version that the
            // check-in handler indexes for checked-out objects.
            var objectVersion = Domain.Models.Objects.ObjectVersion.CreateLatestVersion(objectId);
            foreach (var parameterGroup in parameterGroups)
                IndexObjectVersion(objectVersion, parameterGroup);
        }

        private void IndexObjectVersion(Domain.Models.Objects.ObjectVersion objectVersion, SelroLia.DOCs.Data.ParameterGroup parameterGroup)
        {
            var objectData = _objectRepository.GetById(objectVersion, parameterGroup);
            var parameterGroupId = new Domain.Models.Objects.ParameterGroupId(parameterGroup.Key.Guid);
            _indexingService.Index(objectData, parameterGroupId);
        }
    }
}
