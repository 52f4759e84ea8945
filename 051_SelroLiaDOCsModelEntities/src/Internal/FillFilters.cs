/*
 * Builds the combined server-side filter used to load entities. It gathers into a list a
 * configuration-settings filter, the caller's model filter, access filters for ordinary
 * connections and an iterator continuation filter, then passes that list and the converted model
 * filter to ObjectLoaderBase.BuildFilter. Model filters are first checked against the expected
 * parameter group and validated in a macro context before conversion. The sync and async entry
 * points run the same steps in the same order. The async one differs only in awaiting the model
 * filter conversion and the group's access filter.
 */
namespace SelroLia.DOCs.Model.Entities.Internal
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Nomenclature;
	using SelroLia.DOCs.Model.Structure;
	using EntityLoadSettings = SelroLia.DOCs.Model.Entities.EntityLoadSettings;
	using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

	internal static class FillFilters
	{
		/// <summary>
		/// Создает полный фильтр, включая фильтр конфигурации, фильтр ограничений и фильтр итератора
		/// </summary>
		public static LoadSettingsFilter CreateFullServerFilter
		(
			EntityLoadSettings loadSettings,
			Model.Search.Filter modelFilter,
			bool isSlave,
			ReferenceObject rootObject = null,
			MacroContext formulaContext = null,
			ObjectIterator iterator = null
		)
		{
			ParameterGroup parameterGroup = loadSettings.ReferenceGroup;
			// The second item is the converted model filter or null. It goes to BuildFilter
			// separately even when it is also in the list.
			var (filters, filter) = FillFiltersCore(loadSettings, modelFilter, formulaContext);

			// System and administrator connections get no access filters from here. Every other
			// connection gets both the group's filter and the load settings' filter, in that
			// order.
			if (!parameterGroup.Connection.IsSystem &&
				!parameterGroup.Connection.IsAdministrator)
			{
				AddFilter(parameterGroup, filters, parameterGroup.GetAccessFilter(), rootObject);
				AddFilter(parameterGroup, filters, loadSettings.GetAccessFilter(isSlave), rootObject);
			}

			if (iterator != null)
			{
				// The iterator is checked against the current sort fields before anything else.
				// Only a positive LastId adds a data filter built from the iterator.
				iterator.ValidateRun(loadSettings.GetSortFields());

				if (iterator.LastId > 0)
				{
					filters.Add(iterator.CreateDataFilter(parameterGroup));
				}
			}

			return Model.Internal.Loaders.ObjectLoaderBase.BuildFilter(filters, filter, loadSettings.UseConfigurationSettings);
		}

		public static async ValueTask<LoadSettingsFilter> CreateFullServerFilterAsync
		(
			EntityLoadSettings loadSettings,
			Model.Search.Filter modelFilter,
			bool isSlave,
			CancellationToken token,
			ReferenceObject rootObject = null,
			MacroContext formulaContext = null,
			ObjectIterator iterator = null
		)
		{
			ParameterGroup parameterGroup = loadSettings.ReferenceGroup;
			var (filters, filter) = await FillFiltersCoreAsync(loadSettings, modelFilter, formulaContext, token)
				.ConfigureAwait(false);

			if (!parameterGroup.Connection.IsSystem &&
				!parameterGroup.Connection.IsAdministrator)
			{
				AddFilter(parameterGroup, filters, await parameterGroup.GetAccessFilterAsync(token).ConfigureAwait(false), rootObject);
				AddFilter(parameterGroup, filters, loadSettings.GetAccessFilter(isSlave), rootObject);
			}

			if (iterator != null)
			{
				iterator.ValidateRun(loadSettings.GetSortFields());

				if (iterator.LastId > 0)
				{
					filters.Add(iterator.CreateDataFilter(parameterGroup));
				}
			}

			return Model.Internal.Loaders.ObjectLoaderBase.BuildFilter(filters, filter, loadSettings.UseConfigurationSettings);
		}

		/// <summary>
		/// A configuration filter is built only when the caller's filter has no configuration terms
		/// of its own, or there is no filter at all. The master group must also be a reference that
		/// supports configuration settings, and settings must be present. For example, a filter
		/// whose ConfigurationSettingsTerms is set keeps its own terms, and no second configuration
		/// filter is added.
		/// </summary>
		private static bool CanUseConfigurationFilter(LoadSettingsFilter filter, EntityLoadSettings loadSettings)
		{
			return filter?.ConfigurationSettingsTerms == null
				&& loadSettings.MasterGroup.IsReference
				&& loadSettings.MasterGroup.SupportsConfigurationSettings
				&& loadSettings.ConfigurationSettings != null;
		}

		private static (List<LoadSettingsFilter>, LoadSettingsFilter) FillFiltersCore(EntityLoadSettings loadSettings,
			Model.Search.Filter modelFilter, MacroContext formulaContext)
		{
			LoadSettingsFilter serverFilter = modelFilter == null
				? null : CreateModelFilter(loadSettings.ReferenceGroup, modelFilter, formulaContext);

			return FillFiltersCore(loadSettings, serverFilter);
		}

		private static async ValueTask<(List<LoadSettingsFilter>, LoadSettingsFilter)> FillFiltersCoreAsync(
			EntityLoadSettings loadSettings, Model.Search.Filter modelFilter, MacroContext formulaContext, CancellationToken token)
		{
			LoadSettingsFilter serverFilter = modelFilter == null
				? null
				: await CreateModelFilterAsync(loadSettings.ReferenceGroup, modelFilter, formulaContext, token).ConfigureAwait(false);

			return FillFiltersCore(loadSettings, serverFilter);
		}

		public static (List<LoadSettingsFilter> filters, LoadSettingsFilter filter) FillFiltersCore(
			EntityLoadSettings loadSettings, LoadSettingsFilter filter)
		{
			var filters = new List<LoadSettingsFilter>(4);

			// The configuration filter is added before the model filter, so it always comes first
			// in the list.
			if (CanUseConfigurationFilter(filter, loadSettings))
			{
				var configurationFilter = loadSettings.ConfigurationSettings
					.ToLoadSettingsFilter(loadSettings.MasterGroup, null);
				filters.Add(configurationFilter);
			}

			if (filter != null)
			{
				// A model filter with no terms and no configuration terms is left out of the list.
				// It is still returned as the tuple's second item.
				if (filter.Terms.Items.Count > 0 || filter.ConfigurationSettingsTerms != null)
					filters.Add(filter);
			}
			return (filters, filter);
		}

		private static void ValidateModelFilter(ParameterGroup parameterGroup,
			Model.Search.Filter filter, ref MacroContext formulaContext)
		{
			if (filter == null)
				throw new ArgumentNullException(nameof(filter));

			// The filter must be built for the same group being loaded. Otherwise an
			// ArgumentException carrying the group name is thrown.
			if (filter.MasterGroup != parameterGroup)
				throw new ArgumentException(
					string.Format(SelroLia.DOCs.Resources.Strings.Messages.UnexpectedFilterMasterGroupError, parameterGroup.Name),
					nameof(filter));

			// The parameter is passed by ref, so a context created here flows back to the caller,
			// which uses it for conversion.
			formulaContext ??= new MacroContext(filter.MasterGroup);

			try
			{
				filter.Validate(formulaContext);
			}
			catch (Exception ex)
			{
				// Any validation failure is rethrown as an ArgumentException naming the filter
				// parameter, with the original exception kept as the inner exception.
				throw new ArgumentException(ex.Message, nameof(filter), ex);
			}
		}

		private static LoadSettingsFilter CreateModelFilter(ParameterGroup parameterGroup,
			Model.Search.Filter filter, MacroContext formulaContext)
		{
			ValidateModelFilter(parameterGroup, filter, ref formulaContext);
			return filter.ToLoadSettingsFilter(formulaContext);
		}

		private static ValueTask<LoadSettingsFilter> CreateModelFilterAsync(ParameterGroup parameterGroup,
			Model.Search.Filter filter, MacroContext formulaContext, CancellationToken token)
		{
			ValidateModelFilter(parameterGroup, filter, ref formulaContext);
			return filter.ToLoadSettingsFilterAsync(formulaContext, token);
		}

		public static void AddFilter(ParameterGroup parameterGroup,
			List<LoadSettingsFilter> filters, Model.Search.Filter modelFilter, ReferenceObject rootObject = null)
		{
			if (modelFilter == null)
				return;

			// When a root object is given, formulas are evaluated against that object; otherwise
			// they are evaluated against the group.
			var formulaContext = rootObject == null ? new MacroContext(parameterGroup) : new MacroContext(rootObject);

			// Unlike ValidateModelFilter, exceptions thrown here propagate without wrapping.
			modelFilter.Validate(formulaContext);

			var filter = modelFilter.ToLoadSettingsFilter(formulaContext);

			if (filter != null)
			{
				filters.Add(filter);
			}
		}

		public static void SetNomenclatureFilters(SelroLia.DOCs.Data.EntityLoadSettings settings, ReferenceObject rootObject)
		{
			// Any other root leaves the settings unchanged. For a nomenclature root, the settings
			// must be ReferenceLoadSettings, or the cast throws. A nonzero inserted product
			// structure id wins: for example, inserted 0 and product 12 gives 12.
			if (rootObject is NomenclatureReferenceObject nomenclatureReferenceObject)
			{
				((ReferenceLoadSettings)settings).ProductStructureId = nomenclatureReferenceObject.InsertedProductStructureId != 0
					? nomenclatureReferenceObject.InsertedProductStructureId
					: nomenclatureReferenceObject.ProductStructureId;
			}
		}
	}
}
