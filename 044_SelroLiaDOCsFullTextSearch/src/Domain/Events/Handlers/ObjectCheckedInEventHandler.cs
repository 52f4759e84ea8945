/*
 * Keeps the full-text index in step when objects are checked in, but only when the flag given at
 * construction is on. Handle resolves the event's reference parameter group and builds an object
 * repository for it into a field that the helpers read. It then processes each object id in turn.
 * For each object it loads the latest version and collects the reference group plus the object's
 * class groups that have indexing parameters. It then refreshes or removes the editing-version
 * entry, depending on whether the object is still checked out, and finally re-indexes the loaded
 * version in every such group.
 */
using System.Linq;
using SelroLia.DOCs.FullTextSearch.Extensions;

namespace SelroLia.DOCs.FullTextSearch.Domain.Events.Handlers
{
    public class ObjectCheckedInEventHandler
    {
        private readonly Domain.Services.Objects.IParameterGroupRepository _parameterGroupRepository;
        private readonly Domain.Services.Objects.IObjectDocumentService _indexingService;
        private readonly Domain.Services.Objects.IObjectRepositoryFactory _objectRepositoryFactory;
        /// <summary>
        /// Not readonly: it is replaced on every Handle call and read by GetObjectInLatestVersion
        /// and IndexObjectVersion, so those helpers work only after Handle has set it for the
        /// current event.
        /// </summary>
        private Domain.Services.Objects.IObjectRepository _objectRepository;
        private bool _fullTextSearchingEnabled;

        public ObjectCheckedInEventHandler(Domain.Services.Objects.IObjectDocumentService indexingService, Domain.Services.Objects.IParameterGroupRepository parameterGroupRepository, Domain.Services.Objects.IObjectRepositoryFactory objectRepositoryFactory, bool fullTextSearchingEnabled)
        {
            _parameterGroupRepository = parameterGroupRepository;
            _indexingService = indexingService;
            _objectRepositoryFactory = objectRepositoryFactory;
            _fullTextSearchingEnabled = fullTextSearchingEnabled;
        }

        public void Handle(SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events.ObjectCheckedInEventArgs @event)
        {
            if (!_fullTextSearchingEnabled)
                return;

            var mainParameterGroup = _parameterGroupRepository.GetById(@event.ReferenceGroupId);
            // One repository is built per event and reused for every object id in it.
            _objectRepository = _objectRepositoryFactory.Create(mainParameterGroup);
            
            foreach (var objectId in @event.ObjectIds)
                HandleCheckedInObject(new Domain.Models.Objects.ObjectId(objectId), mainParameterGroup);
        }

        private void HandleCheckedInObject(Domain.Models.Objects.ObjectId objectId, SelroLia.DOCs.Data.ParameterGroup mainParameterGroup)
        {
            var @object = GetObjectInLatestVersion(objectId, mainParameterGroup);
            // The reference group always comes first. Groups without indexing parameters are
            // dropped, so an object whose groups have none gets no index writes.
            var parameterGroups = GetAllParameterGroups(@object, mainParameterGroup).Where(t => t.HasIndexingParameters()).ToArray();

            // If the object is checked out, the actual version (version -1) is indexed in each
            // group. If it is not, any stored entry for the editing version is deleted instead.
            if (@object.IsCheckedOut)
                IndexActualObjectVersion(objectId, parameterGroups);
            else
                DeleteEditingVersionFromIndex(objectId, parameterGroups);

            // This runs in both branches, after the editing-version step, using the Id and Version
            // of the object just loaded.
            IndexLatestObjectVersion(@object.ObjectVersion, parameterGroups);
        }

        private void DeleteEditingVersionFromIndex(Domain.Models.Objects.ObjectId objectId, SelroLia.DOCs.Data.ParameterGroup[] parameterGroups)
        {
            // Exists and Delete receive only the id, version 0 and the checked-out flag set to
            // true. No parameters are loaded for this.
            var empty = Domain.Models.Objects.ObjectData.CreateEmpty(Domain.Models.Objects.ObjectVersion.CreateLatestVersion(objectId), true);
            foreach (var parameterGroup in parameterGroups)
                DeleteEditingVersionFromIndex(empty, parameterGroup);
        }

        private void DeleteEditingVersionFromIndex(Domain.Models.Objects.ObjectData objectData, SelroLia.DOCs.Data.ParameterGroup parameterGroup)
        {
            var parameterGroupId = new Domain.Models.Objects.ParameterGroupId(parameterGroup.Key.Guid);
            // Delete is called only when Exists reports an entry, so groups never indexed for this
            // object are skipped.
            if (_indexingService.Exists(objectData, parameterGroupId))
                _indexingService.Delete(objectData, parameterGroupId);
        }

        private System.Collections.Generic.List<SelroLia.DOCs.Data.ParameterGroup> GetAllParameterGroups(Domain.Models.Objects.ObjectData @object, SelroLia.DOCs.Data.ParameterGroup referenceGroup)
        {
            // ClassId.Value throws InvalidOperationException when the loaded object has no class
            // id.
            var parameterGroups = _parameterGroupRepository.GetByClassId(@object.ClassId.Value);

            var result = new System.Collections.Generic.List<SelroLia.DOCs.Data.ParameterGroup>();
            // There is no deduplication: if the class groups include the reference group, it
            // appears twice and is processed twice.
            result.Add(referenceGroup);
            result.AddRange(parameterGroups);
            return result;
        }

        private Domain.Models.Objects.ObjectData GetObjectInLatestVersion(Domain.Models.Objects.ObjectId objectId, SelroLia.DOCs.Data.ParameterGroup mainParameterGroup)
        {
            var version = Domain.Models.Objects.ObjectVersion.CreateLatestVersion(objectId);
            return _objectRepository.GetById(version, mainParameterGroup);
        }

        private void IndexLatestObjectVersion(Domain.Models.Objects.ObjectVersion objectVersion, SelroLia.DOCs.Data.ParameterGroup[] parameterGroups)
        {
            foreach (var parameterGroup in parameterGroups)
                IndexObjectVersion(objectVersion, parameterGroup);
        }

        private void IndexActualObjectVersion(Domain.Models.Objects.ObjectId objectId, SelroLia.DOCs.Data.ParameterGroup[] parameterGroups)
        {
            var objectVersion = Domain.Models.Objects.ObjectVersion.CreateActualVersion(objectId);
            foreach (var parameterGroup in parameterGroups)
                IndexObjectVersion(objectVersion, parameterGroup);
        }

        private void IndexObjectVersion(Domain.Models.Objects.ObjectVersion objectVersion, SelroLia.DOCs.Data.ParameterGroup parameterGroup)
        {
            // Data is fetched separately for each group, with that group passed to the repository
            // along with the version.
            var objectData = _objectRepository.GetById(objectVersion, parameterGroup);
            var parameterGroupId = new Domain.Models.Objects.ParameterGroupId(parameterGroup.Key.Guid);
            _indexingService.Index(objectData, parameterGroupId);
        }
    }
}
