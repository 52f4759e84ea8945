/*
 * Handles the revision side of a reference object: naming new revisions and sending the latest
 * revision name to the server, listing and filtering the revisions of one logical object, copying
 * signatures between revisions, reading remarks, and opening an edit session. Revision selection
 * starts in GetSelectRevisionsFilter, which builds a filter from the reference's configuration
 * settings. FillSelectRervisionFilter then adds terms that limit each branch to non-container
 * revisions of this logical object, and GetSelectedRevisions loads the objects that match.
 * TryBeginChanges keeps a stack of clone snapshots in _editData, and each nested call adds one
 * more. Sync and async variants follow the same steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.References.Configurators;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Remarks;
using SelroLia.DOCs.Model.References.Revisions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.Configurators;
#pragma warning disable CS0612

namespace SelroLia.DOCs.Model.References
{
    public partial class ReferenceObject : DesktopObject
    {
        /// <summary>
        /// Merges the names the server knows for the logical object with the names of unsaved
        /// objects in SaveSet, so two revisions created in one save set do not receive the same
        /// name. Throws when the reference has no revision support.
        /// </summary>
        private string GetNewRevisionName(Guid logicalObjectGuid, string sourceRevisionName, RevisionLevelObject revisionLevel, out string lastRevisionName)
        {
            if (!Reference.ParameterGroup.SupportsRevisions)
                throw new InvalidOperationException(String.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotSupportRevisionsError, Reference));

            List<string> existingNames = Reference.GetExistingRevisionNames(logicalObjectGuid);
            if (SaveSet != null)
            {
                List<string> saveSetNames = SaveSet
                    .Where(ro => ro.SystemFields.LogicalObjectGuid == logicalObjectGuid)
                    .Select(ro => ro.SystemFields.RevisionName)
                    .ToList();
                existingNames.AddRange(saveSetNames);
            }

            // With no level given, the first of the rule's sorted levels is used; if the rule has
            // no levels, null is passed on.
            RevisionLevelObject level = revisionLevel ?? Class.RevisionNamingRule.SortedRevisionLevels.FirstOrDefault();
            string newRevisionName = Class.RevisionNamingRule.GetNewRevisionName(existingNames, sourceRevisionName, level);
            // The new name is added before the last name is computed, so lastRevisionName takes
            // the revision just named into account.
            existingNames.Add(newRevisionName);
            lastRevisionName = Class.RevisionNamingRule.GetLastRevisionName(existingNames);
            return newRevisionName;
        }

        /// <summary>
        /// Collects one last-revision name per logical object guid and sends them to the server in
        /// a single call. The object's own guid is included when its base object is marked as the
        /// last revision. For an object that is not new, the old logical guid is also included,
        /// with its last name recomputed from the server's list. Nothing is sent when no entry was
        /// collected.
        /// </summary>
        private void UpdateLastRevisionNamesOnCreateRevision()
        {
            var lastRevisionNames = new Dictionary<Guid, string>();
            if (_baseObject.RevisionInfo.IsLastRevision)
                lastRevisionNames.Add(SystemFields.LogicalObjectGuid, SystemFields.RevisionName);

            if (!IsNew)
            {
                Guid oldLogicalObjectGuid = _baseObject.RevisionInfo.OldLogicalObjectGuid;
                Dictionary<Guid, List<string>> existingNames = Reference.Connection.Server.GetExistingRevisionNames(
                    Reference.Id, new List<Guid>(1) { oldLogicalObjectGuid }, true);
                // Only one guid was requested, so First() is that guid's list.
                if (!existingNames[oldLogicalObjectGuid].IsNullOrEmpty())
                    lastRevisionNames.Add(oldLogicalObjectGuid, Class.RevisionNamingRule.GetLastRevisionName(existingNames.First().Value));
            }

            if (lastRevisionNames.Count != 0)
                Reference.Connection.Server.UpdateLastRevisionNames(Reference.Id, lastRevisionNames);
        }

        /// <summary>
        /// Recomputes the last revision name of one logical object from the server's name list and
        /// writes it back. Returns without writing when the server returns no entries.
        /// </summary>
        internal void UpdateLastRevisionNames(Guid logicalObjectGuid)
        {
            Dictionary<Guid, List<string>> existingNames = Reference.Connection.Server.GetExistingRevisionNames(
                Reference.Id, new List<Guid>(1) { logicalObjectGuid }, true);
            if (existingNames.IsNullOrEmpty())
                return;

            string lastRevisionName = Class.RevisionNamingRule.GetLastRevisionName(existingNames.First().Value);
            Reference.Connection.Server.UpdateLastRevisionNames(Reference.Id, new Dictionary<Guid, string> { { logicalObjectGuid, lastRevisionName } });
        }

        /// <summary>
        /// Only the final update is awaited; the name lookup is the same synchronous server call as
        /// in UpdateLastRevisionNames.
        /// </summary>
        internal async ValueTask UpdateLastRevisionNamesAsync(Guid logicalObjectGuid, CancellationToken token = default)
        {
            Dictionary<Guid, List<string>> existingNames = Reference.Connection.Server.GetExistingRevisionNames(
                Reference.Id, new List<Guid>(1) { logicalObjectGuid }, true);
            if (existingNames.IsNullOrEmpty())
                return;

            string lastRevisionName = Class.RevisionNamingRule.GetLastRevisionName(existingNames.First().Value);
            await Reference.Connection.Server.UpdateLastRevisionNamesAsync(Reference.Id, new Dictionary<Guid, string> { { logicalObjectGuid, lastRevisionName } }).ConfigureAwait(false);
        }

        /// <summary>
        /// Возвращает имена всех существующих ревизий объекта.
        /// </summary>
        public List<string> GetExistingRevisionNames()
        {
            return Reference.GetExistingRevisionNames(SystemFields.LogicalObjectGuid);
        }

        /// <summary>
        /// Возвращает все ревизии объекта.
        /// </summary>
        public List<ReferenceObject> GetRevisions()
        {
            // Searches on the LogicalObjectGuid system parameter, so the result holds every object
            // of the reference that shares this object's logical guid.
            return Reference.Find(Reference.ParameterGroup.Parameters.Find(SystemParameterType.LogicalObjectGuid), SystemFields.LogicalObjectGuid);
        }

        /// <summary>
        /// Возвращает ревизии, выбранные фильтром настроек конфигурации.
        /// </summary>
        public ReadOnlyCollection<ReferenceObject> GetSelectedRevisions()
        {
            // The filter is disposed when the block ends. A null filter, meaning no configuration
            // filter or no configuration support, gives null rather than an empty collection.
            using (Filter filter = GetRevisionContainerFilter())
            {
                if (filter == null)
                    return null;

                // Configuration settings are switched off for the load because the selection rules
                // are already in the filter built above.
                var loadSettings = new LoadSettings(Reference.ParameterGroup)
                {
                    LoadAllHierarchyParameters = false,
                    UseConfigurationSettings = false
                };

                ReferenceObjectCollection loader = Reference.CreateLoader(filter, null, null);
                if (loader == null)
                    return null;

                loader.Load(loadSettings, 10000, 0);
                return loader.GetObjects();
            }
        }

        /// <summary>
        /// Same steps as GetSelectedRevisions, with the filter, the loader and the load awaited.
        /// </summary>
        public async Task<ReadOnlyCollection<ReferenceObject>> GetSelectedRevisionsAsync(CancellationToken cancellationToken = default)
        {
            using (Filter filter = await GetRevisionContainerFilterAsync(cancellationToken).ConfigureAwait(false))
            {
                if (filter == null)
                    return null;

                var loadSettings = new LoadSettings(Reference.ParameterGroup)
                {
                    LoadAllHierarchyParameters = false,
                    UseConfigurationSettings = false
                };

                ReferenceObjectCollection loader = await Reference.CreateLoaderAsync(filter, null, null, cancellationToken).ConfigureAwait(false);
                if (loader == null)
                    return null;

                await loader.LoadAsync(loadSettings, 10000, 0, cancellationToken).ConfigureAwait(false);
                return loader.GetObjects();
            }
        }

        /// <summary>
        /// Returns true only when this object is a revisions container, the reference supports
        /// configuration settings and a select-revisions filter can be built from them.
        /// </summary>
        public bool IsSelectRevisionFailed()
        {
            if (!SystemFields.IsRevisionsContainer || !Reference.ParameterGroup.SupportsConfigurationSettings)
                return false;

            return GetSelectRevisionsFilter() != null;
        }

        /// <summary>
        /// Each call deserializes the configured filter terms again, so callers get a filter they
        /// can modify. Each term is deserialized and skipped unless its main reference matches this
        /// reference's parameter group. Known variables are set from the criteria's variable values
        /// and then replaced by those values in the terms. The link group guid is stored in
        /// FilterData, but only the filter is returned.
        /// </summary>
        private Filter GetSelectRevisionsFilter()
        {
            FilterData filterData = null;
            CustomCriteriaValue criteriaValue = Reference.ConfigurationSettings.SelectRevisionsFilterCriteriaValue;
            // The criteria are used only when Apply is true and a value is present; otherwise the
            // result is null.
            if (criteriaValue?.Apply == true && !(criteriaValue.Value is null))
            {
                foreach (ConfigurationFilterTerm term in criteriaValue.Value.ConfigurationTerms.OfType<ConfigurationFilterTerm>())
                {
                    Filter filter = Filter.Deserialize(term.Term.Value, Reference.Connection);
                    if (filter == null || filter.MainReference?.Guid != Reference?.ParameterGroup?.Guid)
                        continue;

                    foreach (KeyValuePair<string, object> variableValue in criteriaValue.VariableValues)
                    {
                        // Variable names that the filter does not define are ignored.
                        Variable variable = filter.Variables.Find(variableValue.Key);
                        if (variable != null)
                            variable.Value = variableValue.Value;
                    }

                    filter.Terms.ReplaceVariablesByValues();
                    // Each matching term overwrites filterData, so the last matching term decides
                    // the result.
                    filterData = new FilterData(filter) { LinkGroupGuid = term.LinkGroup.Value };
                }
            }

            return filterData?.Filter;
        }

        /// <summary>
        /// Возвращает фильтр выбора ревизий для контейнера ревизий.
        /// </summary>
        public Filter GetRevisionContainerFilter()
        {
            // Returns null without support for configuration settings or without a select filter.
            // Object ids excluded by applicability are fetched only when the product filter is on
            // and a product is set.
            Filter selectRevisionFilter = GetSelectRevisionsFilter();
            if (!Reference.ParameterGroup.SupportsConfigurationSettings || selectRevisionFilter == null)
                return null;

            List<int> excludedObjectsIds = null;
            if (Reference.ConfigurationSettings.ApplyProductFilter && !(Reference.ConfigurationSettings.Product is null))
                excludedObjectsIds = Reference.ConfigurationSettings.GetExcludedByApplicabilityObjectIds(Reference.ParameterGroup, ApplicabilityGroupType.Object);

            FillSelectRervisionFilter(selectRevisionFilter, excludedObjectsIds);
            return selectRevisionFilter;
        }

        /// <summary>
        /// Async counterpart; only the lookup of excluded ids is awaited, and the select filter
        /// itself is built synchronously.
        /// </summary>
        public async Task<Filter> GetRevisionContainerFilterAsync(CancellationToken token = default)
        {
            Filter selectRevisionFilter = GetSelectRevisionsFilter();
            if (!Reference.ParameterGroup.SupportsConfigurationSettings || selectRevisionFilter == null)
                return null;

            List<int> excludedObjectsIds = null;
            if (Reference.ConfigurationSettings.ApplyProductFilter && !(Reference.ConfigurationSettings.Product is null))
                excludedObjectsIds = await Reference.ConfigurationSettings.GetExcludedByApplicabilityObjectIdsAsync(Reference.ParameterGroup, ApplicabilityGroupType.Object, token).ConfigureAwait(false);

            FillSelectRervisionFilter(selectRevisionFilter, excludedObjectsIds);
            return selectRevisionFilter;
        }

        /// <summary>
        /// Splits the top-level terms into branches, each starting at an item whose operator is
        /// Else, groups each branch, and puts a group of revision terms after it. Example: terms
        /// [A, B, Else C, D] become [group(A,B), R, group(C,D), R], where the last R is added with
        /// And.
        /// </summary>
        private void FillSelectRervisionFilter(Filter selectRevisionFilter, List<int> excludedObjectsIds)
        {
            // Restricts a branch to objects that are not revision containers and share this
            // object's logical guid, and drops excluded ids when the list is not empty.
            void FillSelectRevisionGroup(TermGroup foundRevisionsGroup)
            {
                foundRevisionsGroup.AddTerm(Reference.ParameterGroup.SystemParameters.Find(SystemParameterType.IsRevisionsContainer), ComparisonOperator.Equal, 0);
                foundRevisionsGroup.AddTerm(Reference.ParameterGroup.SystemParameters.Find(SystemParameterType.LogicalObjectGuid), ComparisonOperator.Equal, SystemFields.LogicalObjectGuid);
                if (!excludedObjectsIds.IsNullOrEmpty())
                    foundRevisionsGroup.AddTerm(Reference.ParameterGroup.SystemParameters.Find(SystemParameterType.ObjectId), ComparisonOperator.IsNotOneOf, excludedObjectsIds);
            }

            TermGroup terms = selectRevisionFilter.Terms;
            var currentItems = new List<TermGroupItem>();
            for (int i = 0; i < terms.Count; i++)
            {
                TermGroupItem item = terms[i];
                if (item.LogicalOperator != LogicalOperator.Else)
                {
                    currentItems.Add(item);
                    continue;
                }

                // The current branch is grouped before the revision group is inserted, so the
                // revision terms sit beside the branch as a whole.
                using (terms.GroupTerms(currentItems))
                {
                    // After grouping, n branch items occupy one slot, so i moves back n−1 and
                    // lands on the Else item again. The guard skips this step when the first item
                    // is Else, because 0−1 would move i forward.
                    if (currentItems.Count > 0)
                        i -= currentItems.Count - 1;

                    using (var revisionsGroup = new TermGroup(selectRevisionFilter))
                    {
                        FillSelectRevisionGroup(revisionsGroup);
                        // Inserting at i puts the revision group just before the Else item, and
                        // i++ points back at that item, which then starts the next branch.
                        terms.Insert(i, revisionsGroup);
                        i++;
                        currentItems.Clear();
                        currentItems.Add(item);
                    }
                }
            }

            // Closes the last branch the same way, appending its revision group with And.
            using (terms.GroupTerms(currentItems))
            using (TermGroup revisionsGroup = terms.AddGroup(LogicalOperator.And, TermGroupItemType.Default))
            {
                FillSelectRevisionGroup(revisionsGroup);
            }
        }

        /// <summary>
        /// Копирует подписи из другой ревизии этого же объекта.
        /// </summary>
        public bool CopySignaturesFromRevision(ReferenceObject sourceObject, bool throwOnError = false)
        {
            // Each failed check either returns false or throws, depending on throwOnError. The
            // source must be a revision of the same logical object. On success, the server copies
            // signatures from the source's id and version to this object's id and version.
            if (!Reference.ParameterGroup.SupportsRevisions)
            {
                if (!throwOnError)
                    return false;

                throw new InvalidOperationException(String.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotSupportRevisionsError, Reference));
            }

            if (SystemFields.LogicalObjectGuid != sourceObject.SystemFields.LogicalObjectGuid)
            {
                if (!throwOnError)
                    return false;

                throw new InvalidOperationException(String.Format(SelroLia.DOCs.Resources.Strings.Messages.ObjectIsNotRevisionOfCurrentObjectError, sourceObject, this));
            }

            Reference.Connection.Server.CopyObjectSignatures(Reference.Id, false, sourceObject.Id, sourceObject.SystemFields.Version, Id, SystemFields.Version);
            return true;
        }

        /// <summary>
        /// Возвращает замечания к объекту.
        /// </summary>
        public IReadOnlyCollection<RemarkReferenceObject> GetRemarks()
        {
            // Takes the remarks reference from the storage that holds this reference, or creates a
            // new one on the same connection when there is no storage.
            ReferencesStorage storage = Reference.FindStorageInReference();
            RemarksReference remarksReference = storage != null
                ? storage.Get<RemarksReference>(true)
                : new RemarksReference(Reference.Connection);
            return remarksReference.FindRemarks(this);
        }

        /// <summary>
        /// Returns true when an edit session starts or a nested one is entered. Returns false when
        /// OnBeginingChanges refuses, when the object is not actual (actualObject then holds the
        /// current object found by Id), when a reload fails or when ValidateEdit rejects the edit.
        /// Throws for stand-alone changing, for objects with a master server id, and for a
        /// non-master object that is no longer in the reference's loaded objects.
        /// </summary>
        private bool TryBeginChanges(bool throwOnError, out ReferenceObject actualObject, bool reload)
        {
            actualObject = null;
            if (!OnBeginingChanges())
                return false;

            if (StandAloneChanging)
                throw new InvalidOperationException();

            if (_baseObject.ObjectInfo.MasterServerId > 0)
                throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.NoRightsToEditObject);

            // Already editing: another snapshot is added and true is returned without reload or
            // validation.
            if (_editData != null)
            {
                _editData.Copies.Add((EditingObjectCopy)Clone());
                return true;
            }

            if (IsNotActual)
            {
                actualObject = Reference.Find(Id);
                return false;
            }

            // Objects with Id 0 skip the presence check and the reload.
            if (Id != 0)
            {
                // A non-master object must still be found in the freshly loaded object collection.
                if (!IsMaster)
                {
                    Reference.Objects.Load();
                    if (!Reference.Objects.Contains(this))
                        throw new ObjectNotActualException(this, null);
                }

                if (reload && !ReloadObject(throwOnError, IsMaster, out actualObject, null))
                    return false;

                // Links are reset only after a requested reload and only when there are no unsaved
                // changes, so pending edits are kept.
                if (!IsChanged && reload)
                    ResetLinks();
            }

            if (!ValidateEdit(throwOnError))
                return false;

            // The session records this object as the changing one and starts with one clone
            // snapshot; nested calls add more.
            _editData = new EditData { ChangingObject = this };
            _editData.Copies.Add((EditingObjectCopy)Clone());
            return true;
        }

        /// <summary>
        /// Returns the result and the actual object as a tuple, because async methods cannot have
        /// out parameters; the checks run in the same order as in TryBeginChanges.
        /// </summary>
        private async ValueTask<(bool, ReferenceObject)> TryBeginChangesAsync(bool throwOnError, bool reload, CancellationToken token = default)
        {
            ReferenceObject actualObject = null;
            if (!OnBeginingChanges())
                return (false, actualObject);

            if (StandAloneChanging)
                throw new InvalidOperationException();

            if (_baseObject.ObjectInfo.MasterServerId > 0)
                throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.NoRightsToEditObject);

            if (_editData != null)
            {
                _editData.Copies.Add((EditingObjectCopy)Clone());
                return (true, actualObject);
            }

            if (IsNotActual)
            {
                actualObject = await Reference.FindAsync(Id, token).ConfigureAwait(false);
                return (false, actualObject);
            }

            if (Id != 0)
            {
                if (!IsMaster)
                {
                    await Reference.Objects.LoadAsync(token).ConfigureAwait(false);
                    if (!Reference.Objects.Contains(this))
                        throw new ObjectNotActualException(this, null);
                }

                // After a reload, the reloaded object is returned when the reload fails and is
                // kept as the actual object when it succeeds.
                if (reload)
                {
                    (bool success, ReferenceObject reloadedObject) = await ReloadObjectAsync(throwOnError, IsMaster, null, token).ConfigureAwait(false);
                    if (!success)
                        return (false, reloadedObject);

                    actualObject = reloadedObject;
                }

                if (!IsChanged && reload)
                    ResetLinks();
            }

            if (!ValidateEdit(throwOnError))
                return (false, actualObject);

            _editData = new EditData { ChangingObject = this };
            _editData.Copies.Add((EditingObjectCopy)Clone());
            return (true, actualObject);
        }

        #region Перечисления

        /// <summary>
        /// Специальные операции, используемые при копировании объекта.
        /// </summary>
        [Flags]
        internal enum CopyToOptions
        {
            /// <summary>
            /// Без опций.
            /// </summary>
            None = 0,
            /// <summary>
            /// Выполнить проверку необходимости обновления копируемого объекта в случае если данные считаны из кэша.
            /// </summary>
            UpdateIfFromCache = 0x1,
            /// <summary>
            /// Копировать связи к объекту.
            /// </summary>
            CopyLinks = 0x2,
            /// <summary>
            /// Копировать иерархию.
            /// </summary>
            CopyHierarchy = 0x4,
            /// <summary>
            /// При копировании связей копировать:
            /// <para>- только объекты справочников, не имеющих родительских скриптов;</para>
            /// <para>- только указанные в наборах связей свойства.</para>
            /// </summary>
            CopyLightLinks = 0x8,
        }

        #endregion
    }
}
