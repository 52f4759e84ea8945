/*
 * Turns user-chosen loading settings into search terms and server load options. The settings cover
 * the date, the design context, the product with its design or version number, option values,
 * categories, the structure type, structure variants, and revision-selection and custom criteria.
 * AppendToFilter and its instance and async variants first decide from the link group whether
 * terms target objects, hierarchy links or both. They then build a ReferencePaths set and add one
 * nested Or group to the filter's terms, dropping it again when nothing was added.
 * AppendToLoadSettingsFilter converts those terms, revision terms, structure type, activity date
 * and applicability data into a data-layer LoadSettingsFilter. CreateApplicabilitySettingsData,
 * which also drives the excluded-id queries, and criterion filters are read while the criterion's
 * reference holds a lazily created default settings instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Configurators;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsClassifier;
using SelroLia.DOCs.Model.References.Nomenclature.StructureVariants;
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.Configurators;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.References.StructureVariants;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Client.Async;

using LoadSettingsFilter = SelroLia.DOCs.Data.Search.LoadSettingsFilter;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// Most Apply flags only gate whether the matching value is used. The values themselves stay
    /// stored while their flag is off, so switching a flag back on brings back the earlier choice.
    /// </summary>
    public class ConfigurationSettings
    {
        #region private fields

        /// <summary>
        /// Backing field for SelectRevisionsTermsObject. Assigning through the property also
        /// overwrites SelectRevisionsTerms with the object's FiltersGroup.
        /// </summary>
        private ReferenceFiltersGroupObject _selectRevisionsTermsObject;

        /// <summary>
        /// Backing field for Product. Assigning a different product through the property rebuilds
        /// _productFilterData, which keeps the two in step.
        /// </summary>
        private Nomenclature.ProductsClassifierReferenceObject _product;
        /// <summary>
        /// At most one of these two flags is true at a time. Each setter clears the other flag when
        /// it is set to true.
        /// </summary>
        private bool _applyProductDesignNumber;
        private bool _applyProductVersionNumber;
        /// <summary>
        /// A number may be non-zero only while a product is selected, or the setters throw. Zero
        /// means not set: CreateApplicabilitySettingsData turns the matching Apply flag off in the
        /// sent data when its number is 0.
        /// </summary>
        private int _productDesignNumber;
        private int _productVersionNumber;

        /// <summary>
        /// Never holds a main design context, because the DesignContext setter stores null in its
        /// place.
        /// </summary>
        private Nomenclature.DesignContextObject _designContext;

        /// <summary>
        /// Supplies the project, product and modification sent to the server when
        /// ApplyProductFilter is on. It starts as an empty instance, so reading it before any
        /// product is chosen does not fail.
        /// </summary>
        private Nomenclature.ProductsClassifier.ProductFilterData _productFilterData = new();

        /// <summary>
        /// Created lazily by GetDefault and then reused. It is the settings instance held on a
        /// criterion's reference while that criterion's configuration terms are read.
        /// </summary>
        private ConfigurationSettings _defaultConfigurationSettings;

        #endregion

        /// <summary>
        /// Read only when ApplyOptionValues is on. CreateProductOptionData marks a value code as
        /// true when its value object is contained in this list.
        /// </summary>
        public List<Nomenclature.ProductOptionValuesReferenceObject> OptionValues { get; set; } = new();

        /// <summary>
        /// When false, the design-context subgroup also requires the deleted-in-context flag to be
        /// false. The default of true adds no such term.
        /// </summary>
        public bool ShowDeletedInDesignContextLinks { get; set; } = true;

        /// <summary>
        /// Each entry with Apply set and a non-null Value contributes the filters from its value's
        /// configuration terms; see GetCustomCriteriaFilters.
        /// </summary>
        public List<CustomCriteriaValue> CustomCriteriaValues { get; } = new();
        /// <summary>
        /// Used only for the nomenclature reference, while ApplyCategoriesFilter is on and
        /// ShowAllCategories is off.
        /// </summary>
        public Nomenclature.CategoriesFilterData Categories { get; } = new();

        private ConfigurationSettings()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException on a null connection. The revision-terms collection and the
        /// structure-variant data are created only when the catalog holds the nomenclature
        /// reference. Otherwise both stay null, so code reading SelectRevisionsTerms or
        /// StructureVariants must allow for null.
        /// </summary>
        public ConfigurationSettings(ServerConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));

            if (connection.ReferenceCatalog.Find(SpecialReference.Nomenclature) != null)
            {
                SelectRevisionsTerms = new FilterDataCollection();
                StructureVariants = new StructureVariantFilterData(connection);
            }
        }

        /// <summary>
        /// Chains to the connection constructor, so the null check and the nomenclature-dependent
        /// setup run before the active structure is stored.
        /// </summary>
        public ConfigurationSettings(ServerConnection connection, StructureTypesReferenceObject activeStructure)
            : this(connection)
        {
            ActiveStructure = activeStructure;
        }

        /// <summary>
        /// Lists, categories and a loose revision-terms collection are copied into new instances.
        /// Product, design context, typical configuration, structure variants and criterion values
        /// are shared with the source by reference. other must not be null, because
        /// other.Connection is read by the chained constructor before anything else.
        /// </summary>
        public ConfigurationSettings(ConfigurationSettings other)
            : this(other.Connection)
        {
            // The fields are assigned directly, bypassing the Product setter, so the source's
            // already-built filter data is shared instead of being rebuilt.
            _product        = other._product;
            _productFilterData = other._productFilterData;


            TypicalConfiguration  = other.TypicalConfiguration;
            DesignContext         = other.DesignContext;
            ApplyProductFilter    = other.ApplyProductFilter;
            ApplyCategoriesFilter = other.ApplyCategoriesFilter;
            ApplyTerms            = other.ApplyTerms;
            ApplyDate             = other.ApplyDate;
            ApplyDesignContext    = other.ApplyDesignContext;
            ApplyOptionValues     = other.ApplyOptionValues;
            ShowDeletedInDesignContextLinks = other.ShowDeletedInDesignContextLinks;

            ActiveStructure       = other.ActiveStructure;

            Date                  = other.Date;
            Categories            = new Nomenclature.CategoriesFilterData(other.Categories);
            ApplyStructureVariants = other.ApplyStructureVariants;
            // The source's structure-variant data is shared. A new instance is created only when
            // the source has none, so the copy gets one even where the base constructor skipped
            // it.
            StructureVariants =      other.StructureVariants ?? new StructureVariantFilterData(other.Connection);
            // This assignment also sets SelectRevisionsTerms from the object's FiltersGroup,
            // replacing the collection made by the base constructor. A null object sets it to
            // null.
            SelectRevisionsTermsObject = other.SelectRevisionsTermsObject;

            // When the source has no terms object, the line above has just cleared
            // SelectRevisionsTerms. It is rebuilt here as a copy of the source's collection, or
            // left null if the source had none.
            if (SelectRevisionsTermsObject == null && other.SelectRevisionsTerms != null)
            {
                SelectRevisionsTerms = new FilterDataCollection(other.SelectRevisionsTerms);
            }

            // Product is already set through _product, so these setters cannot throw. Without a
            // product the numbers stay 0 and both flags stay false. Copying design then version
            // keeps the at-most-one-true rule, since the source already obeys it.
            if (Product != null)
            {
                ProductDesignNumber = other.ProductDesignNumber;
                ProductVersionNumber = other.ProductVersionNumber;
                ApplyProductDesignNumber = other.ApplyProductDesignNumber;
                ApplyProductVersionNumber = other.ApplyProductVersionNumber;
            }

            SerialNumber       = other.SerialNumber;

            // OptionValues has a public setter, so the source may have replaced its list with
            // null.
            if (other.OptionValues != null)
            {
                OptionValues.AddRange(other.OptionValues);
            }

            // The criterion objects themselves are shared, not cloned, so changing an entry's
            // Apply or values affects both instances.
            CustomCriteriaValues.AddRange(other.CustomCriteriaValues);
            SelectRevisionsFilterCriteriaValue = other.SelectRevisionsFilterCriteriaValue;
        }

        internal bool DisableCheckByActiveDate { get; set; }

        #region Public properties

        /// <summary>
        /// Set only by the constructors. Every server call, the path lookups and the default
        /// settings use it.
        /// </summary>
        public ServerConnection Connection { get; private set; }

        public Nomenclature.TypicalConfigurationSettingsObject TypicalConfiguration { get; set; }

        public bool ApplyProductFilter { get; set; }

        /// <summary>
        /// Reassigning the same reference keeps the existing filter data. Changing the product does
        /// not reset the design or version numbers, so non-zero numbers can remain after the
        /// product is set to null.
        /// </summary>
        public Nomenclature.ProductsClassifierReferenceObject Product
        {
            get => _product;
            set
            {
                if (_product != value)
                {
                    _product = value;
                    _productFilterData = Nomenclature.ProductsClassifier.Helpers.ProductsClassifierReferenceObjectHelper
                            .CreateProductFilterData(value);
                }
            }
        }

        /// <summary>
        /// Turning this on turns ApplyProductVersionNumber off. Turning it off leaves the other
        /// flag alone, so both can be false but never both true.
        /// </summary>
        public bool ApplyProductDesignNumber
        {
            get => _applyProductDesignNumber;
            set
            {
                if (value)
                {
                    _applyProductVersionNumber = false;
                }
                _applyProductDesignNumber = value;
            }
        }

        /// <summary>
        /// Mirror of ApplyProductDesignNumber: setting true clears the design-number flag, setting
        /// false clears nothing else.
        /// </summary>
        public bool ApplyProductVersionNumber
        {
            get => _applyProductVersionNumber;
            set
            {
                if (value)
                {
                    _applyProductDesignNumber = false;
                }

                _applyProductVersionNumber = value;
            }
        }

        /// <summary>
        /// Non-zero values need a selected product, otherwise InvalidOperationException is thrown.
        /// Zero is accepted in every case, so the number can always be cleared.
        /// </summary>
        public int ProductDesignNumber
        {
            get => _productDesignNumber;

            set
            {
                if (Product == null && value != 0)
                {
                    throw new InvalidOperationException(Texts.ProductIsNotSelected);
                }

                _productDesignNumber = value;
            }
        }

        /// <summary>
        /// Same rule as ProductDesignNumber: a non-zero value without a product throws.
        /// </summary>
        public int ProductVersionNumber
        {
            get => _productVersionNumber;

            set
            {
                if (Product == null && value != 0)
                {
                    throw new InvalidOperationException(Texts.ProductIsNotSelected);
                }

                _productVersionNumber = value;
            }
        }

        public Nomenclature.ProductsInstancesReferenceObject SerialNumber { get; set; }
        public bool ApplyOptionValues { get; set; }

        public bool ApplyDesignContext { get; set; }

        /// <summary>
        /// A main context is stored as null, so null here covers both no context and the main
        /// context. AddDesignContextGroup maps either case to context id 0.
        /// </summary>
        public Nomenclature.DesignContextObject DesignContext
        {
            get => _designContext;
            set => _designContext = value?.IsMain == true ? null : value;
        }

        /// <summary>
        /// Null whenever ApplyDesignContext is off, so applicability data gets a context only when
        /// the context takes part in filtering.
        /// </summary>
        public Nomenclature.DesignContextObject ActiveDesignContext => !ApplyDesignContext ? null : DesignContext;

        public bool ApplyDate { get; set; }
        /// <summary>
        /// Holds either the value of Texts.TodayText or a boxed DateTime, and FilterDate resolves
        /// it. Any other non-null value makes FilterDate throw InvalidCastException.
        /// </summary>
        public object Date { get; set; }

        /// <summary>
        /// There is no separate flag: structure-type filtering is on exactly when an active
        /// structure is set.
        /// </summary>
        public bool ApplyStructureType => ActiveStructure != null;

        public StructureTypesReferenceObject ActiveStructure { get; set; }

        [Obsolete("Use ApplyStructureType intead")]
        public bool ApplyStructureTypes { get; set; }

        [Obsolete("Use ActiveStructure intead")]
        public StructureTypesData ActiveStructures { get; set; }

        /// <summary>
        /// Both of these obsolete enumerations return null in every case.
        /// </summary>
        [Obsolete("Use ActiveStructure intead")]
        public IEnumerable<StructureTypesReferenceObject> VisibleStructures => null;

        [Obsolete("Use Active structure intead")]
        public IEnumerable<StructureTypesReferenceObject> EditableStructures => null;

        /// <summary>
        /// The revision-selection criterion. When Apply is set and Value is non-null, its
        /// configuration terms yield the revision filters built by GetSelectRevisionsFilterData.
        /// </summary>
        public CustomCriteriaValue SelectRevisionsFilterCriteriaValue { get; set; }

        /// <summary>
        /// Null when Date is null. The today marker resolves to DateTime.Today on each read, so a
        /// stored today follows the calendar; any other value is unboxed as DateTime.
        /// </summary>
        public DateTime? FilterDate => Date == null ? null : new DateTime?(Date.Equals(Texts.TodayText) ? DateTime.Today : (DateTime)Date);

        public bool ApplyStructureVariants { get; set; }

        /// <summary>
        /// May be null, as the constructors show. CreateApplicabilitySettingsData sends an empty id
        /// list in that case.
        /// </summary>
        public StructureVariantFilterData StructureVariants { get; set; }


        /// <summary>
        /// Passes when design-context filtering is off or no context is stored, which includes a
        /// main context because it is stored as null. Otherwise the context's own edit check
        /// decides, and it receives throwOnError.
        /// </summary>
        public bool ValidateDesignContextEdit(bool throwOnError = true)
        {
            return !ApplyDesignContext ||
                DesignContext == null ||
                DesignContext.ValidateEditByCurrentUser(throwOnError);
        }

        /// <summary>
        /// Kept only for compatibility; it performs no check and returns true.
        /// </summary>
        [Obsolete("Always return true")]
        public bool ValidateDateEdit(bool throwOnError = true)
        {
            return true;
        }
        #endregion

        #region Select revisions

        public bool ApplyCategoriesFilter { get; set; }

        /// <summary>
        /// Besides this flag, the load-settings methods also require
        /// SelectRevisionsFilterCriteriaValue to be non-null before they add revision terms.
        /// </summary>
        public bool ApplyTerms { get; set; }

        /// <summary>
        /// Assigning null also clears SelectRevisionsTerms. Assigning SelectRevisionsTerms directly
        /// afterwards does not touch this object, so the two can then differ.
        /// </summary>
        public ReferenceFiltersGroupObject SelectRevisionsTermsObject
        {
            get => _selectRevisionsTermsObject;
            set
            {
                _selectRevisionsTermsObject = value;
                SelectRevisionsTerms = value?.FiltersGroup;
            }
        }

        public FilterDataCollection SelectRevisionsTerms { get; set; }
        #endregion

        /// <summary>
        /// Adds the settings' terms to filter.Terms in place. The link group and the filter's
        /// master group decide which path sets are built.
        /// </summary>
        public virtual void AppendToFilter(Filter filter, ParameterGroup linkGroup)
        {
            var (loadPathsByObjects, loadPathsByHierarchyLinks) = GetLoadPathsParameters(linkGroup, filter.MasterGroup);

            AppendToFilterCore(filter, loadPathsByObjects, loadPathsByHierarchyLinks);
        }

        /// <summary>
        /// Chooses whether terms target objects, hierarchy links or both. No link group yields
        /// both, a non-complex group yields objects only, and a hierarchy table yields links only.
        /// For other complex groups the ends of the link decide. Example: a complex group R with
        /// the link's slave group equal to R.HierarchyGroup gives (false, true).
        /// </summary>
        private static (bool loadPathsObjects, bool loadPathsHierarchy) GetLoadPathsParameters(ParameterGroup linkGroup, ParameterGroup mainGroup)
        {
            bool loadPathsObjects, loadPathsHierarchy;

            if (linkGroup == null)
            {
                loadPathsObjects = loadPathsHierarchy = true;
            }
            else if (mainGroup.HierarchyType != ReferenceHierarchyType.Complex)
            {
                loadPathsObjects = true;
                loadPathsHierarchy = false;
            }
            else if (mainGroup.IsHierarchyTable)
            {
                loadPathsObjects = false;
                loadPathsHierarchy = true;
            }
            else
            {
                // The link joins the reference itself, so only the object paths are needed.
                var linkSlaveGroup = linkGroup.SlaveGroup;
                var linkMasterGroup = linkGroup.MasterGroup;

                if (mainGroup == linkSlaveGroup || mainGroup == linkMasterGroup)
                {
                    loadPathsObjects = true;
                    loadPathsHierarchy = false;
                }
                else
                {
                    // The link joins the reference's hierarchy group, so only link paths are
                    // needed. A link touching neither loads both.
                    var mainGroupHierarchy = mainGroup.HierarchyGroup;

                    if (mainGroupHierarchy == linkSlaveGroup || mainGroupHierarchy == linkMasterGroup)
                    {
                        loadPathsObjects = false;
                        loadPathsHierarchy = true;
                    }
                    else
                    {
                        loadPathsObjects = loadPathsHierarchy = true;
                    }
                }
            }

            return (loadPathsObjects, loadPathsHierarchy);
        }

        /// <summary>
        /// For an instances reference, filter.MasterGroup is replaced in place by the description
        /// of the instances' master reference. Both path sets are then requested, and linkGroup
        /// plays no part. InvalidOperationException is thrown when that description cannot be
        /// reached. Other references go through AppendToFilter unchanged.
        /// </summary>
        public virtual void AppendToInstanceFilter(Filter filter, ParameterGroup linkGroup, CancellationToken token = default)
        {
            if (!filter.MasterGroup.IsObjectsInstancesImpl)
            {
                AppendToFilter(filter, linkGroup);
                return;
            }
            var mainGroup = filter.MasterGroup.InstancesGroupInfo?.MasterReference?.Description ??
                                        throw new InvalidOperationException(nameof(AppendToInstanceFilter));

            var actualGroup = mainGroup;

            // The caller's filter is modified, so from here on its MasterGroup is the master
            // reference, not the instances group.
            filter.MasterGroup = actualGroup;

            AppendToFilterCore(filter, true, true);
        }

        /// <summary>
        /// Adds an outer Or group holding an inner Or group, and each active setting adds its own
        /// And subgroup to the inner one. For non-complex references the subgroups use object
        /// paths; for complex ones they use hierarchy-link paths. The outer group is removed again
        /// when the inner one stays empty.
        /// </summary>
        private void AppendToFilterCore(Filter filter, bool loadPathsObjects, bool loadPathsHierarchy)
        {
            CreateReferencePathsForParameterGroup(filter.MasterGroup, loadPathsObjects, loadPathsHierarchy,
                out var pathsObjects, out var pathsHierarchy);

            var terms = filter.Terms;

            var contextGroup        = terms.AddGroup(LogicalOperator.Or, TermGroupItemType.DigitalStructure);
            var contextFilterGroup  = contextGroup.AddGroup(LogicalOperator.Or, TermGroupItemType.DigitalStructure);

            // ApplyDate with a null Date adds no date terms.
            if (ApplyDate)
            {
                if (FilterDate.HasValue)
                {
                    if (filter.MasterGroup.HierarchyType != ReferenceHierarchyType.Complex
                        && pathsObjects != null)
                    {
                        AddDatesGroup(contextFilterGroup, pathsObjects);
                    }
                    else if (pathsHierarchy != null)
                    {
                        AddDatesGroup(contextFilterGroup, pathsHierarchy);
                    }
                }
            }

            // Unlike dates, design-context terms are added even when no context is chosen; they
            // then restrict objects to context id 0.
            if (ApplyDesignContext)
            {
                if (filter.MasterGroup.HierarchyType != ReferenceHierarchyType.Complex
                    && pathsObjects != null)
                {
                    AddDesignContextGroup(contextFilterGroup, pathsObjects);
                }
                else if (pathsHierarchy != null)
                {
                    AddDesignContextGroup(contextFilterGroup, pathsHierarchy);
                }
            }

            // Categories apply only to the nomenclature reference and only at link level, because
            // CategoriesLinkPath is built only in hierarchy-link mode.
            if (filter.MasterGroup.Guid == SystemParameterGroups.Nomenclature && ApplyCategoriesFilter
                && !Categories.ShowAllCategories && pathsHierarchy != null)
            {
                AddCategoriesGroup(contextFilterGroup, pathsHierarchy);
            }

            if (ApplyStructureType)
            {
                if (filter.MasterGroup.HierarchyType != ReferenceHierarchyType.Complex
                    && pathsObjects != null)
                {
                    AddStructureTypeGroup(contextFilterGroup, pathsObjects);
                }
                else if (pathsHierarchy != null)
                {
                    AddStructureTypeGroup(contextFilterGroup, pathsHierarchy);
                }
            }

            // When no setting contributed, the outer group is taken out so the caller's terms keep
            // only what they had before.
            if (contextFilterGroup.Count == 0)
            {
                terms.Remove(contextGroup);
            }
            else
            {
                contextGroup.Normalize();
            }
        }

        /// <summary>
        /// Same path selection as AppendToFilter. The only awaited work is the server lookup of
        /// design-context substitutes.
        /// </summary>
        public virtual async ValueTask AppendToFilterAsync(Filter filter, ParameterGroup linkGroup, CancellationToken token = default)
        {
            var (loadPathsByObjects, loadPathsByHierarchyLinks) = GetLoadPathsParameters(linkGroup, filter.MasterGroup);

            await AppendToFilterCoreAsync(filter, loadPathsByObjects, loadPathsByHierarchyLinks, token)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Mirrors AppendToInstanceFilter, including the in-place change of filter.MasterGroup and
        /// the exception when no master description exists.
        /// </summary>
        public virtual async ValueTask AppendToInstanceFilterAsync(Filter filter, ParameterGroup linkGroup, CancellationToken token = default)
        {
            if (!filter.MasterGroup.IsObjectsInstancesImpl)
            {
                await AppendToFilterAsync(filter, linkGroup, token)
                    .ConfigureAwait(false);
                return;
            }
            var mainGroup = filter.MasterGroup.InstancesGroupInfo?.MasterReference?.Description
                            ?? throw new InvalidOperationException(nameof(AppendToInstanceFilterAsync));
            
            var actualGroup = mainGroup;

            filter.MasterGroup = actualGroup;

            await AppendToFilterCoreAsync(filter, true, true, token)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Async counterpart of AppendToFilterCore, with the same group nesting and the same
        /// removal of an empty outer group.
        /// </summary>
        private async Task AppendToFilterCoreAsync(Filter filter, bool loadPathsObjects, bool loadPathsHierarchy,
            CancellationToken token)
        {
            CreateReferencePathsForParameterGroup(filter.MasterGroup,
                loadPathsObjects, loadPathsHierarchy,
                out var pathsObjects, out var pathsHierarchy);

            var terms = filter.Terms;

            var contextGroup = terms.AddGroup(LogicalOperator.Or, TermGroupItemType.DigitalStructure);
            var contextFilterGroup = contextGroup.AddGroup(LogicalOperator.Or, TermGroupItemType.DigitalStructure);

            if (ApplyDate)
            {
                if (FilterDate.HasValue)
                {
                    if (filter.MasterGroup.HierarchyType != ReferenceHierarchyType.Complex
                        && pathsObjects != null)
                    {
                        AddDatesGroup(contextFilterGroup, pathsObjects);
                    }
                    else if (pathsHierarchy != null)
                    {
                        AddDatesGroup(contextFilterGroup, pathsHierarchy);
                    }
                }
            }

            if (ApplyDesignContext)
            {
                if (filter.MasterGroup.HierarchyType != ReferenceHierarchyType.Complex
                    && pathsObjects != null)
                {
                    await AddDesignContextGroupAsync(contextFilterGroup, pathsObjects, token)
                        .ConfigureAwait(false);
                }
                else if (pathsHierarchy != null)
                {
                    await AddDesignContextGroupAsync(contextFilterGroup, pathsHierarchy, token)
                        .ConfigureAwait(false);
                }
            }

            if (filter.MasterGroup.Guid == SystemParameterGroups.Nomenclature && ApplyCategoriesFilter
                && !Categories.ShowAllCategories && pathsHierarchy != null)
            {
                AddCategoriesGroup(contextFilterGroup, pathsHierarchy);
            }

            // The test order differs from the synchronous version, but each reference kind gets
            // the same paths, since non-complex references never have hierarchy paths.
            if (ApplyStructureType)
            {
                if (filter.MasterGroup.HierarchyType == ReferenceHierarchyType.Complex
                    && pathsHierarchy != null)
                {
                    AddStructureTypeGroup(contextFilterGroup, pathsHierarchy);
                }
                else if (filter.MasterGroup.HierarchyType != ReferenceHierarchyType.Complex
                    && pathsObjects != null)
                {
                    AddStructureTypeGroup(contextFilterGroup, pathsObjects);
                }
            }

            if (contextFilterGroup.Count == 0)
            {
                terms.Remove(contextGroup);
            }
            else
            {
                contextGroup.Normalize();
            }
        }

        /// <summary>
        /// Sends the applicability data for the given group and group type to the server and
        /// returns the ids it reports as excluded. The call blocks until the server answers.
        /// </summary>
        public List<int> GetExcludedByApplicabilityObjectIds(ParameterGroup referenceGroup,
            Nomenclature.ApplicabilityGroupType applicabilityGroupType)
            => Connection
                .Server
                .GetExcludedIds(CreateApplicabilitySettingsData(referenceGroup, applicabilityGroupType));

        /// <summary>
        /// Async form of GetExcludedByApplicabilityObjectIds with the same request data; the token
        /// is passed to the server call.
        /// </summary>
        public async ValueTask<List<int>> GetExcludedByApplicabilityObjectIdsAsync(ParameterGroup referenceGroup,
            Nomenclature.ApplicabilityGroupType applicabilityGroupType, CancellationToken cancellationToken)
            => await Connection
                .Server
                .GetExcludedIdsAsync(CreateApplicabilitySettingsData(referenceGroup, applicabilityGroupType), cancellationToken)
                .ConfigureAwait(false);

        /// <summary>
        /// Builds load settings for the products-applicability reference group, with no link group.
        /// Returns null when the connection exposes no such group.
        /// </summary>
        internal ObjectLoadSettings GetApplicabilityLoadSettings()
        {
            var applicabilityGroup = Connection.References.ProductsApplicability.ParameterGroup;

            if (applicabilityGroup == null)
                return null;

            var filter = ToLoadSettingsFilter(applicabilityGroup, null);

            return new ObjectLoadSettings
            {
                Filter = filter
            };
        }

        /// <summary>
        /// Fetches the applicability reference info asynchronously first; the rest matches
        /// GetApplicabilityLoadSettings.
        /// </summary>
        internal async Task<ObjectLoadSettings> GetApplicabilityLoadSettingsAsync(CancellationToken token)
        {
            var applicabilityInfo = await Connection.References.GetProductsApplicabilityAsync(token)
                .ConfigureAwait(false);

            var applicabilityGroup = applicabilityInfo.ParameterGroup;

            if (applicabilityGroup == null)
                return null;

            var filter = await ToLoadSettingsFilterAsync(applicabilityGroup, null, token)
                .ConfigureAwait(false);

            return new ObjectLoadSettings
            {
                Filter = filter
            };
        }

        #region Private methods

        #region Filter creation

        /// <summary>
        /// With no context or a main one, only objects with context id 0 pass. Otherwise objects of
        /// the chosen context, its Parent chain or context 0 pass. Objects the server lists for
        /// that context are excluded, and deleted-in-context objects too when
        /// ShowDeletedInDesignContextLinks is off.
        /// </summary>
        private void AddDesignContextGroup(TermGroup group, ReferencePaths paths)
        {
            // References without design-context support get no subgroup at all.
            if (!paths.ReferenceGroup.SupportsDesignContexts)
                return;

            var contextGroup = group.AddGroup(LogicalOperator.And, TermGroupItemType.DigitalStructure);

            if (DesignContext == null || DesignContext.IsMain)
            {
                contextGroup.AddTerm(paths.DesignContextIdPath, ComparisonOperator.Equal, 0);
            }
            else
            {
                var contextIdList = GetDesignContextHierarchy(DesignContext);
                // Distinct drops repeated ids from the context chain before they go into the
                // IsOneOf term.
                contextGroup.AddTerm(paths.DesignContextIdPath, ComparisonOperator.IsOneOf, contextIdList.Distinct());

                // The server lookup uses the filter date only while date filtering is on;
                // otherwise it gets null.
                var actualDate = ApplyDate ? FilterDate : null;

                var substitutes = Connection.Server.GetSubstitutesForDesignContext(paths.ReferenceGroup.Id, DesignContext.Id, actualDate);

                //  Строим условия без подразделений, которые заменили копиями
                if (substitutes != null && substitutes.Any())
                    contextGroup.AddTerm(paths.IdPath, ComparisonOperator.IsNotOneOf, substitutes);

                if (!ShowDeletedInDesignContextLinks)
                {
                    contextGroup.AddTerm(paths.DeletedInDesignContextPath, ComparisonOperator.Equal, false);
                }
            }
        }

        /// <summary>
        /// Async counterpart of AddDesignContextGroup; only the substitute lookup is awaited.
        /// </summary>
        private async ValueTask AddDesignContextGroupAsync(TermGroup group, ReferencePaths paths,
            CancellationToken token)
        {
            if (!paths.ReferenceGroup.SupportsDesignContexts)
                return;

            var contextGroup = group.AddGroup(LogicalOperator.And, TermGroupItemType.DigitalStructure);

            if (DesignContext == null || DesignContext.IsMain)
            {
                contextGroup.AddTerm(paths.DesignContextIdPath, ComparisonOperator.Equal, 0);
            }
            else
            {
                var contextIdList = GetDesignContextHierarchy(DesignContext);
                contextGroup.AddTerm(paths.DesignContextIdPath, ComparisonOperator.IsOneOf, contextIdList.Distinct());

                var actualDate = ApplyDate ? FilterDate : null;

                var substitutes = await Connection.Server.GetSubstitutesForDesignContextAsync(paths.ReferenceGroup.Id, DesignContext.Id, actualDate, token)
                    .ConfigureAwait(false);

                //  Строим условия без подразделений, которые заменили копиями
                if (substitutes != null && substitutes.Any())
                    contextGroup.AddTerm(paths.IdPath, ComparisonOperator.IsNotOneOf, substitutes);

                if (!ShowDeletedInDesignContextLinks)
                {
                    contextGroup.AddTerm(paths.DeletedInDesignContextPath, ComparisonOperator.Equal, false);
                }
            }
        }

        /// <summary>
        /// Puts 0 in front of the ids Flatten yields for the context and its Parent chain, so
        /// objects outside any context still match. Example: if Flatten yields ids 7 and 3, the
        /// result is [0, 7, 3].
        /// </summary>
        private static int[] GetDesignContextHierarchy(Nomenclature.DesignContextObject designContext)
        {
            var hierarchyArrayTemp = designContext.Flatten(p => p.Parent as Nomenclature.DesignContextObject, c => c.Parent != null)
                .Select(p => p.Id)
                .ToArray();

            var returnedArray = new int[hierarchyArrayTemp.Length + 1];
            returnedArray[0] = 0;
            Array.Copy(hierarchyArrayTemp, 0, returnedArray, 1, hierarchyArrayTemp.Length);

            return returnedArray;
        }

        /// <summary>
        /// Product fields are zero or empty unless ApplyProductFilter is on. Both numbers are
        /// always sent, but each is flagged only when its Apply flag is on and it is non-zero. Date
        /// and context go as null when their flags are off, and an on flag with no active context
        /// sends id 0. Example: design-number flag on with number 0 sends false and 0.
        /// </summary>
        private ApplicabilitySettingsData CreateApplicabilitySettingsData(ParameterGroup referenceGroup,
            Nomenclature.ApplicabilityGroupType applicabilityGroupType = Nomenclature.ApplicabilityGroupType.None)
        {
            var dataForService = new ApplicabilitySettingsData
            {
                ProjectID = ApplyProductFilter ? _productFilterData.ProjectID : 0,
                ProductID = ApplyProductFilter ? _productFilterData.ProductID : 0,
                ModificationString = ApplyProductFilter ? _productFilterData.ModificationString : string.Empty,
                ApplyProductDesignNumber = this.ApplyProductDesignNumber && this.ProductDesignNumber != 0,
                ApplyProductVersionNumber = this.ApplyProductVersionNumber && this.ProductVersionNumber != 0,
                DesignNumber = this.ProductDesignNumber,
                VersionNumber = this.ProductVersionNumber,
                FilterDate = ApplyDate ? FilterDate : null!,
                ApplicabilityGroupType = (int)applicabilityGroupType,
                LoadingStructureVariants = StructureVariants?.LoadingStructureVariants
                    .Select(sv => sv.Id).ToList() ?? new(),
                DesignContextID = ApplyDesignContext ? (ActiveDesignContext?.Id ?? 0) : null!,

                ReferenceGroupID = referenceGroup.Id,
                HierarchyGroupID = referenceGroup.HierarchyGroup?.Id ?? 0,
                ProductOptionData = CreateProductOptionData()
            };

            return dataForService;
        }


        /// <summary>
        /// Returns null when option filtering is off, or when nothing is selected and the helper's
        /// flag is false. Otherwise each option with possible values maps its value codes to
        /// included or not, where included means the value is in OptionValues. An option with no
        /// selected value falls back to the product's available values while the flag is true.
        /// Example: values R, G, B, none selected, only R available, gives R true, G false, B
        /// false.
        /// </summary>
        private Dictionary<string, Dictionary<string, bool>> CreateProductOptionData()
        {
            // Writes every value code with the delegate's answer and overwrites earlier entries,
            // so the fallback pass fully replaces the first. A null delegate gives false.
            static void FillDictionaryValues(IEnumerable<Nomenclature.ProductOptionValuesReferenceObject> optionValues,
                Dictionary<string, bool> valuesDictionary, Func<Nomenclature.ProductOptionValuesReferenceObject, bool> isIncludedDelegate)
            {
                foreach (var optionValue in optionValues)
                {
                    valuesDictionary[optionValue.Code] = isIncludedDelegate?.Invoke(optionValue) ?? false;
                }
            }

            if (!ApplyOptionValues)
            {
                return null;
            }

            // The out flag decides whether the available values are used as a fallback below; they
            // are read only when it is true.
            var avalableValues = Nomenclature.ProductsClassifier.Helpers.ProductsClassifierReferenceObjectHelper
               .GetAvalableProducOptionValues(this.Product, this.FilterDate, out var parametersHavePossibleValues);

            if (OptionValues.IsEmpty() && !parametersHavePossibleValues)
            {
                return null;
            }

            // The capacity is only a hint: the result holds one entry per option code, not one per
            // selected value.
            var returnedDictionary = new Dictionary<string, Dictionary<string, bool>>(OptionValues.Count);

            foreach (var option in Connection.References.ProductOptions.AllOptions)
            {
                var enumerator = option.PossibleOptionValues.OfType<Nomenclature.ProductOptionValuesReferenceObject>();

                // Options with no possible values of this type are left out of the result
                // entirely.
                if (enumerator.IsEmpty()) 
                    continue;

                var dictionaryValues = new Dictionary<string, bool>(enumerator.Count());

                FillDictionaryValues(enumerator, dictionaryValues, OptionValues.Contains);

                if (parametersHavePossibleValues) 
                {
                    //если в dictionaryValues все значения false, то оно не было заполнено затронутыми параметром,
                    //в этом случае заново заполняем, но только теми значениями, которые входят в допустимые для изделия
                    if (!dictionaryValues.Any(v => v.Value))
                    {
                        FillDictionaryValues(enumerator, dictionaryValues, avalableValues.Contains);
                    }
                }

                // When two options share a code, the first map is kept and later ones are dropped.
                if (!returnedDictionary.ContainsKey(option.Code))
                {
                    returnedDictionary.Add(option.Code, dictionaryValues);
                }
            }

            return returnedDictionary;

        }

        /// <summary>
        /// Keeps objects active at FilterDate: the start date is on or before it or unset, and the
        /// end date is after it or unset. The end day itself is excluded. Example: filter day 10,
        /// start day 1 and end day 10 fail the end check. Setting Or on each second term makes
        /// every subgroup read as compare or unset.
        /// </summary>
        private void AddDatesGroup(TermGroup group, ReferencePaths paths)
        {
            //Если путь не найден, то и дат нет
            if (paths.StartDatePath == null || paths.EndDatePath == null)
            {
                return;
            }

            var termDateGroup = group.AddGroup(LogicalOperator.And, TermGroupItemType.DigitalStructure);

            var startDateGroup = termDateGroup.AddGroup(LogicalOperator.And);
            startDateGroup.AddTerm(paths.StartDatePath, ComparisonOperator.LessThanOrEqual, FilterDate);
            startDateGroup.AddTerm(paths.StartDatePath, ComparisonOperator.Equal, null).LogicalOperator = LogicalOperator.Or;

            var endDateGroup = termDateGroup.AddGroup(LogicalOperator.And);
            endDateGroup.AddTerm(paths.EndDatePath, ComparisonOperator.GreaterThan, FilterDate);
            endDateGroup.AddTerm(paths.EndDatePath, ComparisonOperator.Equal, null).LogicalOperator = LogicalOperator.Or;
        }

        /// <summary>
        /// Adds nothing when there is no structure-type path, such as object paths of a complex
        /// reference, or no active structure.
        /// </summary>
        private void AddStructureTypeGroup(TermGroup group, ReferencePaths paths)
        {
            if (paths.StructureTypeIdPath == null ||
                ActiveStructure == null)
            {
                return;
            }

            var resultGroup = group.AddGroup(LogicalOperator.And, TermGroupItemType.DigitalStructure);
            resultGroup.AddTerm(paths.StructureTypeIdPath, ComparisonOperator.Equal, ActiveStructure.Id);
        }

        /// <summary>
        /// Matches objects linked to any selected category, plus objects with no category link when
        /// ShowEmptyCategories is set. With neither, the subgroup is still added but holds no
        /// terms.
        /// </summary>
        private void AddCategoriesGroup(TermGroup group, ReferencePaths paths)
        {
            var resultGroup = group.AddGroup(LogicalOperator.And, TermGroupItemType.DigitalStructure);

            if (Categories.ProductCategories != null && Categories.ProductCategories.Count > 0)
            {
                resultGroup.AddTerm(paths.CategoriesLinkPath, ComparisonOperator.IsOneOf, Categories.ProductCategories).
                    LogicalOperator = LogicalOperator.Or;
            }

            if (Categories.ShowEmptyCategories)
            {
                resultGroup.AddTerm(paths.CategoriesLinkPath, ComparisonOperator.IsNull, null).
                    LogicalOperator = LogicalOperator.Or;
            }
        }

        #endregion

        #region Filters with current date D_OBJ or D_VIS

        /// <summary>
        /// Метод возвращает фильтр для выбора ревизии, в нем будет пройдена проверка по актуальной версии (через подстановку в mothod)
        /// </summary>
        internal Filter GetSelectRevisionsFilterWithDate(ParameterGroup referenceGroup)
        {
            // Only the first revision filter whose main reference matches is used, and only if its
            // master group is this group. It is cloned before date terms are added, so the parsed
            // filter is left unchanged.
            var filterData = GetSelectRevisionsFilter(referenceGroup);

            if (filterData != null && referenceGroup == filterData.Filter.MasterGroup)
            {
                var paths = new ReferencePaths(filterData.Filter.MasterGroup);
                var newFilter = filterData.Filter.Clone();

                AppendCurrentDateToFilter(newFilter, paths);

                return newFilter;
            }

            return null;
        }

        /// <summary>
        /// Метод возвращает все фильтры для выбора ревизии, в них будет пройдена проверка по актуальной версии (через подстановку в mothod)
        /// </summary>
        internal IEnumerable<Filter> GetAllSelectRevisionsTermsWithDate(ParameterGroup referenceGroup)
        {
            // Unlike the single-result path, filters for any main reference come back here, each
            // cloned and dated with the paths of its own master group.
            var filters = GetAllSelectRevisionsFilter(referenceGroup);

            var result = new List<Filter>();

            foreach (var filterData in filters)
            {
                var paths = new ReferencePaths(filterData.Filter.MasterGroup);

                var newFilter = filterData.Filter.Clone();
                AppendCurrentDateToFilter(newFilter, paths);

                result.Add(newFilter);
            }

            return result;
        }

        /// <summary>
        /// Метод возвращает фильтры по нескольким критериям выбора ревизии
        /// </summary>
        private FilterData GetSelectRevisionsFilter(ParameterGroup referenceGroup)
        {
            return GetSelectRevisionsFilterData(referenceGroup).FirstOrDefault();
        }

        private List<FilterData> GetAllSelectRevisionsFilter(ParameterGroup referenceGroup)
        {
            return GetSelectRevisionsFilterData(referenceGroup, false);
        }

        /// <summary>
        /// Reads the revision criterion's rules while its reference holds the default settings for
        /// the span of the using block. Each rule is deserialized, gets the criterion's variable
        /// values and has its variables replaced by values. Rules that fail to deserialize are
        /// skipped. In single mode, rules for another reference are skipped and the first match
        /// returns. An off or empty criterion yields an empty list.
        /// </summary>
        private List<FilterData> GetSelectRevisionsFilterData(ParameterGroup referenceGroup, bool singleResult = true)
        {

            var result = new List<FilterData>();

            if (SelectRevisionsFilterCriteriaValue?.Apply == true 
                && SelectRevisionsFilterCriteriaValue.Value != null)
            {
                var possibleValue = SelectRevisionsFilterCriteriaValue.Value;

                using (possibleValue.Reference.ChangeAndHoldConfigurationSettings(GetDefault(Connection)))
                {
                    foreach (var rule in possibleValue.ConfigurationTerms.OfType<ConfigurationFilterTerm>())
                    {
                        var configurationFilter = Filter.Deserialize(rule.Term.Value, Connection);

                        if (configurationFilter != null)
                        {
                            if (singleResult)
                            {
                                var filterToCheckGuid = configurationFilter.MainReference?.Guid;
                                // Both sides are Guid?, so null matches only null, and a filter
                                // without a main reference matches only a null referenceGroup.
                                var referenceToCheckGuid = referenceGroup?.Guid;

                                if (filterToCheckGuid != referenceToCheckGuid)
                                {
                                    continue;
                                }
                            }

                            // Only variables that the filter defines receive values; keys it does
                            // not know are ignored.
                            foreach (var value in SelectRevisionsFilterCriteriaValue.VariableValues)
                            {
                                var variable = configurationFilter.Variables.Find(value.Key);

                                if (variable != null)
                                {
                                    variable.Value = value.Value;
                                }
                            }

                            configurationFilter.Terms.ReplaceVariablesByValues();

                            var filterData = new FilterData(configurationFilter) { LinkGroupGuid = rule.LinkGroup.Value };
                            result.Add(filterData);

                            if (singleResult == true)
                            {
                                return result;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns at once when there is no stage path; stage paths are built only for the
        /// nomenclature reference. Matching terms are snapshotted with ToArray first, because date
        /// terms are added to each term's owner while the loop runs.
        /// </summary>
        private void AppendCurrentDateToFilter(Filter filter, ReferencePaths paths)
        {
            if (paths.StagePath == null)
                return;

            foreach (var term in filter.Terms.OfType<ReferenceObjectTerm>().ToArray())
            {
                if (paths.StagePath.Equals(term.Path) && term.Operator == ComparisonOperator.Equal)
                {
                    AppendCurrentDateToTerm(term, paths);
                }
            }
        }

        /// <summary>
        /// Adds a stage-start term (on or before FilterDate) and a stage-end subgroup (after
        /// FilterDate or unset) to the term's owner. The owner is then asked to group these with
        /// the stage term. Nothing happens while FilterDate is null.
        /// </summary>
        private void AppendCurrentDateToTerm(ReferenceObjectTerm item, ReferencePaths paths)
        {
            if (!FilterDate.HasValue)
                return;

            var termItems = new List<TermGroupItem>();

            var itemGroup = item.Owner;

            termItems.Add(item);
            termItems.Add(itemGroup.AddTerm(paths.StageStartDatePath, ComparisonOperator.LessThanOrEqual, FilterDate));
            var groupFilter = itemGroup.AddGroup(LogicalOperator.And, TermGroupItemType.DigitalStructure);
            groupFilter.AddTerm(paths.StageEndDatePath, ComparisonOperator.GreaterThan, FilterDate);

            groupFilter.AddTerm(paths.StageEndDatePath, ComparisonOperator.Equal, null)
                .LogicalOperator = LogicalOperator.Or;
            termItems.Add(groupFilter);

            itemGroup.GroupTerms(termItems);
        }

        #endregion

        #region Filters data servicse

        /// <summary>
        /// Starts from an empty AND term group. AppendToLoadSettingsFilter fills only the other
        /// fields, so Terms stays empty here.
        /// </summary>
        internal LoadSettingsFilter ToLoadSettingsFilter(ParameterGroup referenceGroup, ParameterGroup linkGroup)
        {
            var result = new LoadSettingsFilter
            {
                Terms = new SelroLia.DOCs.Data.Search.TermGroup(SelroLia.DOCs.Data.Search.TermGroupItemType.Default)
                {
                    Operator = SelroLia.DOCs.Data.Search.LogicalOperator.AND,
                    Items = new List<SelroLia.DOCs.Data.Search.TermGroupItem>()
                }
            };

            AppendToLoadSettingsFilter(result, referenceGroup, linkGroup);

            return result;
        }

        internal async ValueTask<LoadSettingsFilter> ToLoadSettingsFilterAsync(ParameterGroup referenceGroup,
            ParameterGroup linkGroup, CancellationToken token)
        {
            var result = new LoadSettingsFilter
            {
                Terms = new SelroLia.DOCs.Data.Search.TermGroup(SelroLia.DOCs.Data.Search.TermGroupItemType.Default)
                {
                    Operator = SelroLia.DOCs.Data.Search.LogicalOperator.AND,
                    Items = new List<SelroLia.DOCs.Data.Search.TermGroupItem>()
                }
            };

            await AppendToLoadSettingsFilterAsync(result, referenceGroup, linkGroup, token)
                .ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Keyed by main reference id, so when several filters share a reference only the first is
        /// kept. A value may be null when conversion yields no filter.
        /// </summary>
        internal Dictionary<int, SelroLia.DOCs.Data.Search.TermGroup> GetAllSelectRevisionsTerms(ParameterGroup referenceGroup)
        {
            var filters = GetAllSelectRevisionsTermsWithDate(referenceGroup);

            var result = new Dictionary<int, SelroLia.DOCs.Data.Search.TermGroup>();

            var macroContext = new MacroContext(referenceGroup);

            foreach (var filter in filters)
            {
                if (!result.ContainsKey(filter.MainReference.Id))
                {
                    result.Add(filter.MainReference.Id, filter.ToLoadSettingsFilter(macroContext)?.Terms);
                }
            }

            return result;
        }

        internal void AppendToLoadSettingsFilter(SelroLia.DOCs.Data.Search.LoadSettingsFilter loadSettingsFilter, ParameterGroup referenceGroup, ParameterGroup linkGroup)
        {

            // The macro context is built for the requested group even when the local filter is
            // later retargeted to a master reference.
            var macroContext = new MacroContext(referenceGroup);

            // A fresh filter collects the configuration terms, so only their converted form
            // reaches the load filter.
            var localFilter = new Filter(referenceGroup);
            bool isInstanceGroup = referenceGroup.IsObjectsInstancesImpl;
            if(isInstanceGroup)
            {
                AppendToInstanceFilter(localFilter, linkGroup);
                // Set only on this branch, alongside terms that were built against the master
                // reference.
                loadSettingsFilter.UseInstanceConfigurationTerms = true;
            }
            else
            {
                AppendToFilter(localFilter, linkGroup);
            }

            // Null when conversion yields no filter.
            loadSettingsFilter.ConfigurationSettingsTerms = localFilter.ToLoadSettingsFilter(macroContext)?.Terms;


            // The revision filter is built only when the revision criterion has a rule for this
            // very group; otherwise this field becomes null.
            if (ApplyTerms && SelectRevisionsFilterCriteriaValue != null)
            {
                var filter = GetSelectRevisionsFilterWithDate(referenceGroup);
                loadSettingsFilter.SelectRevisionsTermGroup = filter?.ToLoadSettingsFilter(macroContext)?.Terms;
            }

            if (referenceGroup.SupportsStructureTypes)
            {
                // 0 stands for no active structure.
                loadSettingsFilter.StructureTypeId = ActiveStructure?.Id ?? 0;
            }

            if (CanUseActivityDatesInFilter(referenceGroup))
            {
                // Assigned null when ApplyDate is off, so any earlier value on the passed filter
                // is overwritten.
                loadSettingsFilter.ActivityDate = ApplyDate ? this.FilterDate : null;
            }

            // For instances, applicability is checked on the master reference's description, and
            // InvalidOperationException is thrown when it is missing.
            var applicabilityGroup = isInstanceGroup ? referenceGroup?.InstancesGroupInfo?.MasterReference?.Description
                                                       ?? throw new InvalidOperationException(nameof(AppendToLoadSettingsFilterAsync)) : referenceGroup;

            if (CanApplyApplicabilitySettings(applicabilityGroup))
            {
                loadSettingsFilter.ApplicabilitySettingsData = CreateApplicabilitySettingsData(applicabilityGroup);
            }
        }

        /// <summary>
        /// Produces one load filter per matching custom-criterion rule and drops conversions that
        /// yield null. The result is empty when no criterion applies.
        /// </summary>
        internal List<SelroLia.DOCs.Data.Search.LoadSettingsFilter> ToLoadSettingsCustomCriteriaFilters(ParameterGroup referenceGroup, ParameterGroup linkGroup)
        {
            var localFilters = GetCustomCriteriaFilters(referenceGroup, linkGroup);

            if (localFilters.Count == 0)
            {
                return new List<SelroLia.DOCs.Data.Search.LoadSettingsFilter>();
            }

            var macroContext = new MacroContext(referenceGroup);

            var result = new List<LoadSettingsFilter>();

            foreach (var localFilter in localFilters)
            {
                var loadSettingsFilter = localFilter.ToLoadSettingsFilter(macroContext);

                if (loadSettingsFilter != null)
                {
                    result.Add(loadSettingsFilter);
                }
            }

            return result;
        }

        /// <summary>
        /// Only criteria with Apply set and a value are read, each while its reference holds the
        /// default settings. Variable values are written into the rule's own filter, but only the
        /// clone has its variables replaced by values, so the rule's filter keeps its variables.
        /// </summary>
        private List<Filter> GetCustomCriteriaFilters(ParameterGroup referenceGroup, ParameterGroup linkGroup)
        {
            var criteria = CustomCriteriaValues.Where(v => v.Apply && v.Value != null).ToArray();

            if (criteria.Length == 0)
            {
                return new List<Filter>();
            }

            var result = new List<Filter>(criteria.Length);

            foreach (var criterion in criteria)
            {
                var possibleValue = criterion.Value;

                using (possibleValue.Reference.ChangeAndHoldConfigurationSettings(GetDefault(Connection)))
                {
                    foreach (var rule in possibleValue.ConfigurationTerms.OfType<ConfigurationFilterTerm>())
                    {
                        var configurationFilter = rule.ConfigurationFilter;

                        if (configurationFilter != null)
                        {
                            //Необходимо выбирать только условия фильтра, предназначенные для текущего справочника и соответствующие текущей связи
                            if (configurationFilter.MainReference?.Description == referenceGroup &&
                                (rule.LinkGroup.Value == Guid.Empty ||
                                 (linkGroup != null &&
                                  rule.LinkGroup.Value == linkGroup.Guid)))
                            {
                                foreach (var value in criterion.VariableValues)
                                {
                                    var variable = configurationFilter.Variables.Find(value.Key);

                                    if (variable != null)
                                    {
                                        variable.Value = value.Value;
                                    }
                                }

                                configurationFilter = configurationFilter.Clone();
                                configurationFilter.Terms.ReplaceVariablesByValues();

                                result.Add(configurationFilter);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// An instances reference qualifies through its master reference. A missing master yields
        /// false here rather than throwing.
        /// </summary>
        private static bool CanUseActivityDatesInFilter(ParameterGroup group)
        {
            if (group.SupportsActivityDates)
                return true;

            if (group.IsObjectsInstancesImpl)
                return group.InstancesGroupInfo?.MasterReference?.Description?.SupportsActivityDates == true;
            
            return false;
        }

        /// <summary>
        /// Same steps as AppendToLoadSettingsFilter, except that the master reference for instances
        /// is fetched asynchronously. Revision terms are still built synchronously.
        /// </summary>
        internal async ValueTask AppendToLoadSettingsFilterAsync(LoadSettingsFilter loadSettingsFilter,
            ParameterGroup referenceGroup, ParameterGroup linkGroup, CancellationToken token)
        {
            var macroContext = new MacroContext(referenceGroup);

            var localFilter = new Filter(referenceGroup);
            bool isInstanceGroup = referenceGroup.IsObjectsInstancesImpl;
            if(isInstanceGroup)
            {
                await AppendToInstanceFilterAsync(localFilter, linkGroup, token)
                    .ConfigureAwait(false);
                loadSettingsFilter.UseInstanceConfigurationTerms = true;
            }
            else
            {
                await AppendToFilterAsync(localFilter, linkGroup, token)
                    .ConfigureAwait(false);
            }
            loadSettingsFilter.ConfigurationSettingsTerms = localFilter.ToLoadSettingsFilter(macroContext)?.Terms;

            if (ApplyTerms && SelectRevisionsFilterCriteriaValue != null)
            {
                var filter = GetSelectRevisionsFilterWithDate(referenceGroup);

                loadSettingsFilter.SelectRevisionsTermGroup = filter?.ToLoadSettingsFilter(macroContext)?.Terms;
            }

            if (referenceGroup.SupportsStructureTypes)
            {
                loadSettingsFilter.StructureTypeId = ActiveStructure?.Id ?? 0;
            }

            if (CanUseActivityDatesInFilter(referenceGroup))
            {
                loadSettingsFilter.ActivityDate = ApplyDate ? this.FilterDate : null;
            }

            // The master reference and its description are awaited separately for instances, and
            // either one missing throws InvalidOperationException.
            ParameterGroup applicabilityGroup;
            if(isInstanceGroup)
            {
                var referenceInfo = await referenceGroup.InstancesGroupInfo.GetMasterReferenceAsync(
                        token)
                    .ConfigureAwait(false);
                var applicabilityInfo = referenceInfo ?? throw new InvalidOperationException("sourceRefrerence");
                applicabilityGroup = await applicabilityInfo
                                         .GetDescriptionAsync(token)
                                         .ConfigureAwait(false) ??
                                     throw new InvalidOperationException(
                                         "groupToCheckApplicabilitySettings");
            }
            else
            {
                applicabilityGroup = referenceGroup;
            }

            if (CanApplyApplicabilitySettings(applicabilityGroup))
            {
                loadSettingsFilter.ApplicabilitySettingsData = CreateApplicabilitySettingsData(applicabilityGroup);
            }
        }

        #endregion

        #region Equals

        /// <summary>
        /// Compares values even while their Apply flag is off. Example: two settings with ApplyDate
        /// off but different dates are not equal. Structure type, product numbers, option values
        /// and structure variants are not part of the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is not ConfigurationSettings cs)
            {
                return false;
            }

            // FilterDate is compared rather than Date, so a stored today marker and DateTime.Today
            // compare equal on the same day.
            if (this.ApplyDate != cs.ApplyDate ||
                !object.Equals(this.FilterDate, cs.FilterDate))
            {
                return false;
            }

            if (this.ApplyDesignContext != cs.ApplyDesignContext ||
                this.ShowDeletedInDesignContextLinks != cs.ShowDeletedInDesignContextLinks ||
                !object.Equals(this.DesignContext, cs.DesignContext))
            {
                return false;
            }

            if (this.ApplyCategoriesFilter != cs.ApplyCategoriesFilter ||
                !this.Categories.Equals(cs.Categories))
            {
                return false;
            }

            if (this.ApplyTerms != cs.ApplyTerms ||
                !object.Equals(this.SelectRevisionsTermsObject, cs.SelectRevisionsTermsObject) ||
                !object.Equals(this.SelectRevisionsTerms, cs.SelectRevisionsTerms))
            {
                return false;
            }

            if (this.ApplyProductFilter != cs.ApplyProductFilter ||
                !object.Equals(this.Product, cs.Product))
            {
                return false;
            }

            if (!object.Equals(this.TypicalConfiguration, cs.TypicalConfiguration))
            {
                return false;
            }

            // SequenceEqual makes the order matter and uses each CustomCriteriaValue's own Equals.
            if (!this.CustomCriteriaValues.SequenceEqual(cs.CustomCriteriaValues))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts at 1, and for each active part multiplies the running value by 397 and XORs in
        /// that part's hash. Parts whose flag is off are skipped. Example: with only
        /// ApplyProductFilter and a product set and ShowDeletedInDesignContextLinks false, the
        /// result is 397 XOR the product guid's hash.
        /// </summary>
        public override int GetHashCode()
        {
            var result = 1;

            if (this.ApplyDate)
            {
                if (this.FilterDate.HasValue)
                {
                    result = (result * 397) ^ this.FilterDate.Value.GetHashCode();
                }
            }

            if (this.ApplyDesignContext && this.DesignContext != null)
            {
                result = (result * 397) ^ this.DesignContext.Guid.GetHashCode();
            }

            if (this.ShowDeletedInDesignContextLinks)
            {
                // This flag shifts the value instead of mixing in a hash, so 1 becomes 797 minus
                // 3, that is 794.
                result = (result * 397) << 1;
            }

            if (this.ApplyCategoriesFilter)
            {
                result = (result * 397) ^ this.Categories.GetHashCode();
            }

            if (ApplyStructureType && ActiveStructure != null)
            {
                // Multiplied in directly rather than XORed, unlike the other parts.
                result *= ActiveStructure.GetHashCode();
            }

            if (this.ApplyTerms)
            {
                if (this.SelectRevisionsTermsObject != null)
                {
                    result = (result * 397) ^ this.SelectRevisionsTermsObject.Guid.GetHashCode();
                }
                else if (this.SelectRevisionsTerms != null)
                {
                    result = (result * 397) ^ this.SelectRevisionsTerms.GetHashCode();
                }
            }

            if (this.ApplyProductFilter && this.Product != null)
            {
                result = (result * 397) ^ this.Product.Guid.GetHashCode();
            }

            if (this.TypicalConfiguration != null)
            {
                result = (result * 397) ^ this.TypicalConfiguration.Guid.GetHashCode();
            }

            if (this.CustomCriteriaValues.Count > 0)
            {
                foreach (var customCriteriaValue in CustomCriteriaValues)
                {
                    result = (result * 397) ^ customCriteriaValue.GetHashCode();
                }
            }

            if (this.ApplyStructureVariants)
            {
                result = (result * 397) ^ this.StructureVariants.GetHashCode();
            }

            return result;
        }
        #endregion

        #region items classes

        /// <summary>
        /// Precomputes the paths the filter builders use for one reference group. Hierarchy-link
        /// mode, which is the HierarchyLink type or None on a complex reference, routes paths
        /// through the hierarchy group; object mode uses the group's own system parameters. A
        /// member stays null where the group lacks that parameter or feature.
        /// </summary>
        private class ReferencePaths
        {
            /// <summary>
            /// Path воссоздает ID справочника до иерархической связи, либо до объекта, в зависимости от типа справочника.
            /// </summary>
            public ReferencePath IdPath { get; }

            /// <summary>
            /// Path воссоздает Guid справочника до иерархической связи, либо до объекта, в зависимости от типа справочника.
            /// </summary>
            public ReferencePath GuidPath { get; }
            /// <summary>
            /// ChildrenIdPath is set only in hierarchy-link mode. The categories, stage and
            /// auto-select-revision paths are set only there and only for the nomenclature
            /// reference.
            /// </summary>
            public ReferencePath ChildrenIdPath { get; }
            public ReferencePath StagePath { get; }
            public ReferencePath DesignContextIdPath { get; }
            public ReferencePath DeletedInDesignContextPath { get; }
            public ReferencePath CategoriesLinkPath { get; }

            public ReferencePath StageStartDatePath { get; }

            public ReferencePath StageEndDatePath { get; }

            public ReferencePath StartDatePath { get; }

            public ReferencePath EndDatePath { get; }

            public ReferencePath AutoSelectRevisionPath { get; }

            public ReferencePath StructureTypeIdPath { get; }

            public ParameterGroup ReferenceGroup { get; }

            public ReferencePaths(ParameterGroup referenceGroup, Nomenclature.ApplicabilityGroupType applicabilityGroup = Nomenclature.ApplicabilityGroupType.None)
            {
                ReferenceGroup = referenceGroup;

                // Example: a complex reference builds one instance with Object, which takes the
                // else branch, and one with HierarchyLink, which takes this branch. A non-complex
                // reference passes None and also lands in the else branch.
                if (applicabilityGroup == Nomenclature.ApplicabilityGroupType.HierarchyLink ||
                    (applicabilityGroup == Nomenclature.ApplicabilityGroupType.None && referenceGroup.HierarchyType == ReferenceHierarchyType.Complex))
                {
                    IdPath = new ReferencePath(referenceGroup);
                    IdPath.AddGroup(referenceGroup.HierarchyGroup);
                    IdPath.AddParameter(referenceGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.HierarchyLinkId));

                    GuidPath = new ReferencePath(referenceGroup);
                    GuidPath.AddGroup(referenceGroup.HierarchyGroup);
                    GuidPath.AddParameter(referenceGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.Guid));

                    if (referenceGroup.HierarchyGroup.SystemParameters.Any(p => p.SystemType == SystemParameterType.StartDate))
                    {
                        StartDatePath = new ReferencePath(referenceGroup);
                        StartDatePath.AddGroup(referenceGroup.HierarchyGroup);
                        StartDatePath.AddParameter(referenceGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.StartDate));
                    }

                    if (referenceGroup.HierarchyGroup.SystemParameters.Any(p => p.SystemType == SystemParameterType.EndDate))
                    {
                        EndDatePath = new ReferencePath(referenceGroup);
                        EndDatePath.AddGroup(referenceGroup.HierarchyGroup);
                        EndDatePath.AddParameter(referenceGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.EndDate));
                    }

                    ChildrenIdPath = new ReferencePath(referenceGroup);
                    ChildrenIdPath.AddChildObjects();
                    ChildrenIdPath.AddParameter(referenceGroup.SystemParameters.Find(SystemParameterType.ObjectId));

                    if (referenceGroup.SupportsDesignContexts)
                    {
                        DesignContextIdPath = new ReferencePath(referenceGroup);
                        DesignContextIdPath.AddGroup(referenceGroup.HierarchyGroup);
                        DesignContextIdPath.AddParameter(referenceGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.DesignContextId));

                        DeletedInDesignContextPath = new ReferencePath(referenceGroup);
                        DeletedInDesignContextPath.AddGroup(referenceGroup.HierarchyGroup);
                        DeletedInDesignContextPath.AddParameter(referenceGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.DeletedInDesignContext));
                    }

                    if (referenceGroup.SupportsStructureTypes)
                    {
                        StructureTypeIdPath = new ReferencePath(referenceGroup);
                        StructureTypeIdPath.AddGroup(referenceGroup.HierarchyGroup);
                        StructureTypeIdPath.AddParameter(referenceGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.StructureTypeId));
                    }

                    // The nomenclature hierarchy group must have the categories relation, or
                    // construction throws InvalidOperationException.
                    if (referenceGroup.Guid == SystemParameterGroups.Nomenclature)
                    {
                        var categoriesLinkGroup = referenceGroup.HierarchyGroup.GetRelations()
                                .Find(Nomenclature.NomenclatureHierarchyLink.RelationKeys.Categories)
                            ?? throw new InvalidOperationException("categoriesLinkGroup");
                        CategoriesLinkPath = new ReferencePath(referenceGroup);
                        CategoriesLinkPath.AddGroup(referenceGroup.HierarchyGroup);
                        CategoriesLinkPath.AddGroup(categoriesLinkGroup);

                        StageStartDatePath = new ReferencePath(referenceGroup);
                        StageStartDatePath.AddObjectStages(true);
                        StageStartDatePath.AddObjectStageParameter(ObjectStageParameter.StartDate, true);

                        StageEndDatePath = new ReferencePath(referenceGroup);
                        StageEndDatePath.AddObjectStages(true);
                        StageEndDatePath.AddObjectStageParameter(ObjectStageParameter.EndDate, true);

                        StagePath = new ReferencePath(referenceGroup);
                        StagePath.AddObjectStages(true);
                        StagePath.AddObjectStageParameter(ObjectStageParameter.Stage, true);

                        AutoSelectRevisionPath = new ReferencePath(referenceGroup);
                        AutoSelectRevisionPath.AddGroup(referenceGroup.HierarchyGroup);
                        AutoSelectRevisionPath.AddParameter(referenceGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.AutoSelectRevision));
                    }
                }
                else
                {
                    IdPath = new ReferencePath(referenceGroup);
                    IdPath.AddParameter(referenceGroup.SystemParameters.Find(SystemParameterType.ObjectId));

                    GuidPath = new ReferencePath(referenceGroup);
                    GuidPath.AddParameter(referenceGroup.SystemParameters.Find(SystemParameterType.Guid));

                    if (referenceGroup.SystemParameters.Any(p => p.SystemType == SystemParameterType.StartDate))
                    {
                        StartDatePath = new ReferencePath(referenceGroup);
                        StartDatePath.AddParameter(referenceGroup.SystemParameters.Find(SystemParameterType.StartDate));
                    }

                    if (referenceGroup.SystemParameters.Any(p => p.SystemType == SystemParameterType.EndDate))
                    {
                        EndDatePath = new ReferencePath(referenceGroup);
                        EndDatePath.AddParameter(referenceGroup.SystemParameters.Find(SystemParameterType.EndDate));
                    }

                    // Object mode of a complex reference, with the Object type, gets no
                    // design-context paths, so its design-context terms come only from link-mode
                    // paths.
                    if (referenceGroup.SupportsDesignContexts && applicabilityGroup == Nomenclature.ApplicabilityGroupType.None)
                    {
                        DesignContextIdPath = new ReferencePath(referenceGroup);
                        DesignContextIdPath.AddParameter(referenceGroup.SystemParameters.Find(SystemParameterType.DesignContextId));

                        DeletedInDesignContextPath = new ReferencePath(referenceGroup);
                        DeletedInDesignContextPath.AddParameter(referenceGroup.SystemParameters.Find(SystemParameterType.DeletedInDesignContext));
                    }

                    // In object mode the structure-type path exists only for non-complex
                    // references.
                    if (referenceGroup.SupportsStructureTypes && referenceGroup.HierarchyType != ReferenceHierarchyType.Complex)
                    {
                        StructureTypeIdPath = new ReferencePath(referenceGroup);
                        StructureTypeIdPath.AddParameter(referenceGroup.SystemParameters.Find(SystemParameterType.StructureTypeId));
                    }
                }
            }
        }

        /// <summary>
        /// Non-complex references never get hierarchy paths, while complex ones get object-mode and
        /// link-mode paths as requested. Example: a complex reference with (false, true) gives a
        /// null pathsObjects and a link-mode pathsHierarchy.
        /// </summary>
        private void CreateReferencePathsForParameterGroup(ParameterGroup parameterGroup,
            bool loadPathsObjects, bool loadPathsHierarchy,
            out ReferencePaths pathsObjects, out ReferencePaths pathsHierarchy)
        {
            if (parameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
            {
                pathsObjects = loadPathsObjects
                    ? new ReferencePaths(parameterGroup, Nomenclature.ApplicabilityGroupType.Object)
                    : null;

                pathsHierarchy = loadPathsHierarchy
                    ? new ReferencePaths(parameterGroup, Nomenclature.ApplicabilityGroupType.HierarchyLink)
                    : null;

                return;
            }

            pathsObjects = loadPathsObjects
                ? new ReferencePaths(parameterGroup, Nomenclature.ApplicabilityGroupType.None)
                : null;
            pathsHierarchy = null;
        }

        #endregion

        /// <summary>
        /// Both tests above must pass first. Then, with both ApplyProductFilter and
        /// ApplyOptionValues off, no applicability data is attached, even if a date, numbers or a
        /// context are set.
        /// </summary>
        private bool CanApplyApplicabilitySettings(ParameterGroup referenceGroup)
        {
            //  Для самого правила применяемости - всегда false
            if (referenceGroup.Guid == SystemParameterGroups.ApplicabilityInProducts)
                return false;

            //  Если в справочнике отсутствует атрибут применяемости - false
            if (!referenceGroup.SupportsApplicability)
                return false;

            return ApplyProductFilter || ApplyOptionValues;
        }

        /// <summary>
        /// Created on first use with the given connection and cached. Later calls return the cached
        /// instance whatever connection is passed. Its filtering flags are off, while
        /// ShowDeletedInDesignContextLinks keeps its default of true.
        /// </summary>
        private ConfigurationSettings GetDefault(ServerConnection connection)
        {
            return _defaultConfigurationSettings ??= new ConfigurationSettings(connection)
            {
                ApplyCategoriesFilter = false,
                ApplyDate = false,
                ApplyProductFilter = false,
                ApplyTerms = false,
                ApplyDesignContext = false
            };
        }

        #endregion 
    }
}
