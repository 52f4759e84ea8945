/*
 * Finds the restrictive lists that the current user may see for a given library reference, then
 * collects the library elements those lists link to, keeping only lists whose product
 * applicability fits the current configuration. Each public operation exists in an async and a
 * synchronous form that follow the same steps. The first step checks whether any restrictive list
 * links to an element of the library reference at all, returns an empty result if none does, and
 * otherwise searches lists with a filter built around the current user. The second step narrows
 * those lists by applicability records and an optional product exclusion, then returns the
 * distinct linked elements belonging to the library's element reference. The only shared state is
 * the server connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
    public class RestrictiveListsManager
    {
        /// <summary>
        /// Server connection through which every method creates or obtains the references it
        /// queries; it is set once in the constructor.
        /// </summary>
        private readonly ServerConnection _connection;

        public RestrictiveListsManager(ServerConnection serverConnection)
        {
            _connection = serverConnection;
        }

        /// <summary>
        /// Получить ограничительные списки относящиеся к справочнику библиотек. 
        /// </summary>
        /// <param name="libraryReferenceGuid">идентификатор справочника библиотек.</param>
        /// <param name="configurationSettings">настройки конфигурации.</param>
        public async ValueTask<IEnumerable<RestrictiveListsReferenceObject>> GetRestrictiveListsAsync(Guid libraryReferenceGuid, bool supportConfigurationSettings, ConfigurationSettings configurationSettings, CancellationToken cancellationToken)
        {
            // A new reference instance is created per call, so the object loading done by the
            // check below happens on this instance and not on one shared between calls.
            var restrictiveListsReference = await _connection.CreateReferenceAsync<RestrictiveListsReference>(cancellationToken).ConfigureAwait(false);

            // Returns an empty array, not null, when no restrictive list links to any element of
            // the requested library reference.
            if (!await HasLibraryInRestrictiveListsAsync(libraryReferenceGuid, restrictiveListsReference, cancellationToken).ConfigureAwait(false))
                return Array.Empty<RestrictiveListsReferenceObject>();

            if (!supportConfigurationSettings)
                return await GetRestrictiveListsForReferenceWithoutConfiguratorAsync(restrictiveListsReference, cancellationToken).ConfigureAwait(false);

            using (Filter userFilter = GetCurrentUserFilter(restrictiveListsReference))
            {
                restrictiveListsReference.ParameterGroup.FindRelation(RestrictiveListsReferenceObject.RelationKeys.Users);

                // OfType drops any found object that is not a RestrictiveListsReferenceObject, so
                // callers get only typed lists.
                return (await restrictiveListsReference.FindAsync(userFilter, token: cancellationToken).ConfigureAwait(false)).OfType<RestrictiveListsReferenceObject>();
            }
        }

        /// <summary>
        /// Loads every object of the restrictive lists reference with the LibraryElements relation
        /// included, then walks the lists and returns true on the first one that links to an
        /// element whose reference's parameter group Guid equals libraryReferenceGuid; false if no
        /// list does or there are no lists.
        /// </summary>
        private async ValueTask<bool> HasLibraryInRestrictiveListsAsync(Guid libraryReferenceGuid, RestrictiveListsReference restrictiveListsReference, CancellationToken cancellationToken)
        {
            // Works on a clone of the load settings so that adding the relation does not alter the
            // reference's own LoadSettings.
            var loadSettingsForFind = restrictiveListsReference.LoadSettings.Clone();
            await loadSettingsForFind.AddRelationAsync(RestrictiveListsReferenceObject.RelationKeys.LibraryElements, cancellationToken).ConfigureAwait(false);
            await restrictiveListsReference.Objects.LoadAsync(loadSettingsForFind, -1, token: cancellationToken).ConfigureAwait(false);

            foreach (RestrictiveListsReferenceObject restrictiveList in restrictiveListsReference.Objects)
            {
                var libraryElementsLinks = await restrictiveList.GetObjectsAsync(RestrictiveListsReferenceObject.RelationKeys.LibraryElements, cancellationToken).ConfigureAwait(false);            
                if (libraryElementsLinks.Any(le => le.Reference.ParameterGroup.Guid == libraryReferenceGuid))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Synchronous counterpart of HasLibraryInRestrictiveListsAsync with the same
        /// load-then-scan logic.
        /// </summary>
        private bool HasLibraryInRestrictiveLists(Guid libraryReferenceGuid, RestrictiveListsReference restrictiveListsReference)
        {
            var loadSettingsForFind = restrictiveListsReference.LoadSettings.Clone();
            loadSettingsForFind.AddRelation(RestrictiveListsReferenceObject.RelationKeys.LibraryElements);
            restrictiveListsReference.Objects.Load(loadSettingsForFind, -1);

            foreach (var restrictiveList in restrictiveListsReference.Objects)
            {
                if (restrictiveList.GetObjects(RestrictiveListsReferenceObject.RelationKeys.LibraryElements).Any(le => le.Reference.ParameterGroup.Guid == libraryReferenceGuid))                
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Получить ограничительные списки относящиеся к справочнику библиотек. 
        /// </summary>
        /// <param name="libraryReferenceGuid">идентификатор справочника библиотек.</param>
        /// <param name="configurationSettings">настройки конфигурации.</param>
        public IEnumerable<RestrictiveListsReferenceObject> GetRestrictiveLists(Guid libraryReferenceGuid, bool supportConfigurationSettings, ConfigurationSettings configurationSettings)
        {
            // Synchronous counterpart of GetRestrictiveListsAsync; it builds the reference
            // directly from the connection instead of through CreateReferenceAsync.
            var restrictiveListsReference = new RestrictiveListsReference(_connection);

            if (!HasLibraryInRestrictiveLists(libraryReferenceGuid, restrictiveListsReference))
                return Array.Empty<RestrictiveListsReferenceObject>();

            if (!supportConfigurationSettings)
                return GetRestrictiveListsForReferenceWithoutConfigurator(restrictiveListsReference);

            using (Filter userFilter = GetCurrentUserFilter(restrictiveListsReference))
            {
                restrictiveListsReference.ParameterGroup.FindRelation(RestrictiveListsReferenceObject.RelationKeys.Users);

                return restrictiveListsReference.Find(userFilter).OfType<RestrictiveListsReferenceObject>();
            }
        }

        private IEnumerable<RestrictiveListsReferenceObject> GetRestrictiveListsForReferenceWithoutConfigurator(RestrictiveListsReference restrictiveListsReference)
        {
            using (Filter userRestrictiveListFilter = GetCurrentUserFilter(restrictiveListsReference))
                return restrictiveListsReference.Find(userRestrictiveListFilter).OfType<RestrictiveListsReferenceObject>();
        }

        private async ValueTask<IEnumerable<RestrictiveListsReferenceObject>> GetRestrictiveListsForReferenceWithoutConfiguratorAsync(RestrictiveListsReference restrictiveListsReference, CancellationToken cancellationToken)
        {
            using (Filter userRestrictiveListFilter = GetCurrentUserFilter(restrictiveListsReference))
                return (await restrictiveListsReference.FindAsync(userRestrictiveListFilter, token: cancellationToken).ConfigureAwait(false)).OfType<RestrictiveListsReferenceObject>();
        }

        /// <summary>
        /// Builds a filter that matches a restrictive list when its Users link is the current user,
        /// when any child object reached through Users is the current user, or when Users is empty.
        /// Returns null when the reference has no Users relation; the callers' using blocks accept
        /// a null filter.
        /// </summary>
        private Filter GetCurrentUserFilter(RestrictiveListsReference restrictiveListsReference)
        {
            ParameterGroup groupUsers = restrictiveListsReference.ParameterGroup.FindRelation(RestrictiveListsReferenceObject.RelationKeys.Users);
            if (groupUsers == null)
                return null;

            var filter = new Filter(restrictiveListsReference.ParameterGroup.ReferenceInfo);

            var term = new ReferenceObjectTerm
            {
                Path = new Model.Search.Path.ReferencePath(restrictiveListsReference.ParameterGroup.ReferenceInfo),
                Operator = ComparisonOperator.IsCurrentUser
            };
            // The path runs from the restrictive lists reference through the Users relation, so
            // IsCurrentUser is tested on the linked user objects.
            term.Path.AddGroup(groupUsers);

            var chlidrenUsersTerm = new ReferenceObjectTerm(LogicalOperator.Or)
            {
                Path = new Model.Search.Path.ReferencePath(restrictiveListsReference.ParameterGroup.ReferenceInfo),
                Operator = ComparisonOperator.IsCurrentUser
            };
            chlidrenUsersTerm.Path.AddGroup(groupUsers);
            // Extends the path to all child objects of the linked users, so the current user also
            // matches when found below a linked object.
            chlidrenUsersTerm.Path.AddAllChildObjects();

            // Lists with no users linked count as visible to everyone through this Or term.
            var emptyTerm = new ReferenceObjectTerm(LogicalOperator.Or)
            {
                Path = new Model.Search.Path.ReferencePath(restrictiveListsReference.ParameterGroup.ReferenceInfo),
                Operator = ComparisonOperator.IsNull
            };
            emptyTerm.Path.AddGroup(groupUsers);

            // The first term carries no logical operator and the next two are joined by Or, so any
            // one of the three conditions is enough.
            filter.Terms.Add(term);
            filter.Terms.Add(chlidrenUsersTerm);
            filter.Terms.Add(emptyTerm);

            return filter;
        }

        
        /// <summary>
        /// For example, with lists A, B and C where only A and B have applicability records and
        /// only A's record fits the current configuration, A is kept because it fits, B is dropped,
        /// and C is kept because it has no records; the result is the elements of A and C that
        /// belong to the library's element reference.
        /// </summary>
        public async Task<IEnumerable<ReferenceObject>> GetObjectsFromRestrictiveListsAsync(LibraryReferenceObject libraryObject, ConfigurationSettings configurationSettings, IEnumerable<RestrictiveListsReferenceObject> restrictiveLists, CancellationToken cancellationToken)
        {
            // Missing settings, a null library object, or a null or empty list collection all give
            // an empty array.
            if (configurationSettings == null || libraryObject == null || restrictiveLists.IsNullOrEmpty())
                return Array.Empty<ReferenceObject>();

            // Resolves the library's entry in the reference catalog and creates its reference;
            // only links into this reference are returned at the end.
            var libraryElementsReference = await (await _connection.GetReferenceCatalogAsync(cancellationToken).ConfigureAwait(false)).Find(libraryObject.Library).CreateReferenceAsync(cancellationToken).ConfigureAwait(false);
            var productsParameterGroup = configurationSettings.Product;
            
            var restrictiveListsGuids = restrictiveLists.Select(rl => rl.Guid);
            var productsApplicabilityReference = await _connection.References.GetProductsApplicabilityAsync(cancellationToken).ConfigureAwait(false);
            // Applicability records for all given lists are fetched in one call, keyed by each
            // list's Guid.
            var applicabilities = await productsApplicabilityReference.GetApplicabilityAsync(restrictiveListsGuids, cancellationToken).ConfigureAwait(false);
            // This is a lazy async sequence; nothing is filtered until it is enumerated, and each
            // AnyAsync below enumerates it from the start.
            var applicabilitiesCurrentConfiguration = GetBelongsApplicabilitiesAsync(applicabilities, productsApplicabilityReference.ParameterGroup, configurationSettings, cancellationToken);

            var restrictiveListsNotEmptyApplicability = await restrictiveLists.WhereAsync(async (rl, t) => await applicabilitiesCurrentConfiguration.AnyAsync(a => a.ObjectGuid.GetGuid() == rl.Guid, t).ConfigureAwait(false), cancellationToken).ToListAsync(cancellationToken).ConfigureAwait(false);
            // A list is kept here only when no applicability record at all refers to its Guid,
            // whatever the configuration.
            var restrictiveListsWithEmptyApplicability = restrictiveLists.Where(rl => applicabilities.All(a => a.ObjectGuid.GetGuid() != rl.Guid));

            // Union merges the two groups and removes duplicates, giving one collection of lists
            // that either fit the configuration or have no applicability.
            List<RestrictiveListsReferenceObject> allRestrictiveLists = restrictiveListsNotEmptyApplicability.Union(restrictiveListsWithEmptyApplicability).ToList();

            // The product exclusion runs only when the settings ask for it and a product is set.
            if (configurationSettings.ApplyProductFilter && configurationSettings.Product != null)
            {
                // The parameter group is taken from the first input list's reference, since all
                // lists come from the same restrictive lists reference.
                ParameterGroup applicabilityParameterGroup = restrictiveLists.FirstOrDefault().Reference.ParameterGroup;
                List<int> exceptRestrictiveListsIds = await configurationSettings.GetExcludedByApplicabilityObjectIdsAsync(applicabilityParameterGroup, ApplicabilityGroupType.Object, cancellationToken).ConfigureAwait(false);

                // Drops lists whose Id is among the object ids the configuration excludes by
                // applicability.
                allRestrictiveLists.RemoveAll(rl => exceptRestrictiveListsIds.Contains(rl.Id));
            }

            // Flattens the library element links of the remaining lists, keeps those whose
            // reference equals the library's element reference, and Distinct removes elements
            // linked from more than one list.
            return allRestrictiveLists.SelectMany(rl => rl.LibraryElementsLink.Where(le => le.Reference.Equals(libraryElementsReference))).Distinct();
        }

        /// <summary>
        /// Builds a filter on the applicability parameter group, lets the configuration settings
        /// append their conditions to it, and yields each applicability record the filter matches
        /// in memory; the filter is disposed when enumeration ends.
        /// </summary>
        private static async IAsyncEnumerable<IntervalReferenceObject> GetBelongsApplicabilitiesAsync(List<IntervalReferenceObject> applicabilities, ParameterGroup parameterGroup, ConfigurationSettings configurationSettings, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            using (Filter currentConfigurationSettingsFilter = new Filter(parameterGroup))
            {
                await configurationSettings.AppendToFilterAsync(currentConfigurationSettingsFilter, (ParameterGroup)null, cancellationToken).ConfigureAwait(false);

                foreach (var applicability in applicabilities)
                {
                    if (currentConfigurationSettingsFilter.Match(applicability))
                        yield return applicability;
                }
            }
        }

        /// <summary>
        /// Synchronous counterpart of GetBelongsApplicabilitiesAsync; also lazy, so the filter is
        /// built anew on each enumeration.
        /// </summary>
        private static IEnumerable<IntervalReferenceObject> GetBelongsApplicabilities(List<IntervalReferenceObject> applicabilities, ParameterGroup parameterGroup, ConfigurationSettings configurationSettings)
        {
            using (Filter currentConfigurationSettingsFilter = new Filter(parameterGroup))
            {
                configurationSettings.AppendToFilter(currentConfigurationSettingsFilter, (ParameterGroup)null);

                foreach (var applicability in applicabilities)
                {
                    if (currentConfigurationSettingsFilter.Match(applicability))
                        yield return applicability;
                }
            }
        }

        /// <summary>
        /// Resolves the library's element reference and delegates to the overload below, which
        /// returns an empty result for null settings.
        /// </summary>
        public IEnumerable<ReferenceObject> GetObjectsFromRestrictiveLists(LibraryReferenceObject libraryObject, ConfigurationSettings configurationSettings, IEnumerable<RestrictiveListsReferenceObject> restrictiveLists)
        {            
            if (libraryObject == null || restrictiveLists.IsNullOrEmpty())
                return Array.Empty<ReferenceObject>();

            var libraryElementsReference = _connection.ReferenceCatalog.Find(libraryObject.Library).CreateReference();

            return GetObjectsFromRestrictiveLists(restrictiveLists, libraryElementsReference, configurationSettings);
        }

        /// <summary>
        /// Synchronous form of the applicability narrowing; it takes the element reference directly
        /// and compares links by reference Id rather than by Equals.
        /// </summary>
        public IEnumerable<ReferenceObject> GetObjectsFromRestrictiveLists(IEnumerable<RestrictiveListsReferenceObject> restrictiveLists, Reference libraryElementsReference, ConfigurationSettings configurationSettings)
        {
            if (configurationSettings == null || libraryElementsReference == null || restrictiveLists.IsNullOrEmpty())
                return Array.Empty<ReferenceObject>();

            var productsParameterGroup = configurationSettings.Product;

            var restrictiveListsGuids = restrictiveLists.Select(rl => rl.Guid);
            var productsApplicabilityReference = _connection.References.ProductsApplicability;
            var applicabilities = productsApplicabilityReference.GetApplicability(restrictiveListsGuids);
            var applicabilitiesCurrentConfiguration = GetBelongsApplicabilities(applicabilities, productsApplicabilityReference.ParameterGroup, configurationSettings);

            // The index parameter of this Where overload is ignored; Any re-runs the lazy matching
            // sequence for each list.
            var restrictiveListsNotEmptyApplicability = restrictiveLists.Where((rl, t) => applicabilitiesCurrentConfiguration.Any(a => a.ObjectGuid.GetGuid() == rl.Guid)).ToList();
            var restrictiveListsWithEmptyApplicability = restrictiveLists.Where(rl => applicabilities.All(a => a.ObjectGuid.GetGuid() != rl.Guid));

            List<RestrictiveListsReferenceObject> allRestrictiveLists = restrictiveListsNotEmptyApplicability.Union(restrictiveListsWithEmptyApplicability).ToList();

            if (configurationSettings.ApplyProductFilter && configurationSettings.Product != null)
            {
                ParameterGroup applicabilityParameterGroup = restrictiveLists.FirstOrDefault().Reference.ParameterGroup;
                List<int> exceptRestrictiveListsIds = configurationSettings.GetExcludedByApplicabilityObjectIds(applicabilityParameterGroup, ApplicabilityGroupType.Object);

                allRestrictiveLists.RemoveAll(rl => exceptRestrictiveListsIds.Contains(rl.Id));
            }

            // Loads each remaining list's library element links before they are read below.
            foreach (var restrictiveList in allRestrictiveLists)
            {
                restrictiveList.LibraryElementsLink.Load();
            }

            // Keeps links whose reference Id equals the library element reference's Id, and
            // Distinct removes elements linked from several lists.
            return allRestrictiveLists.SelectMany(rl => rl.LibraryElementsLink.Where(le => le.Reference.Id == libraryElementsReference.Id)).Distinct();
        }
    }
}
