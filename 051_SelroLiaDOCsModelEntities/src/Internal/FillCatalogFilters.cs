/*
 * Builds the full server filter for loading entities inside one catalog folder. It combines a
 * filter from the folder, the common filters from the load settings and, when needed, access
 * filters, using ObjectLoaderBase.BuildFilter.
 */
using System.Collections.Generic;
using CatalogFolder = SelroLia.DOCs.Model.References.Catalogs.CatalogFolder;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Internal.Loaders;

namespace SelroLia.DOCs.Model.Entities.Internal;

internal static class FillCatalogFilters
{
	public static LoadSettingsFilter CreateFullServerFilter(
		EntityLoadSettings loadSettings, CatalogFolder catalogFolder)
	{
		var parameterGroup = loadSettings.MasterGroup;
		var (serverFilterList, catalogServerFilter) = FillFiltersCore(loadSettings, catalogFolder);

		// System and administrator connections skip both access filters; other connections get the
		// group's filter, then the settings' master-side filter.
		if (!parameterGroup.Connection.IsSystem && !parameterGroup.Connection.IsAdministrator)
		{
			FillFilters.AddFilter(parameterGroup, serverFilterList, parameterGroup.GetAccessFilter());
			FillFilters.AddFilter(parameterGroup, serverFilterList,
				loadSettings.GetAccessFilter(isSlave: false));
		}

		var serverFilter = ObjectLoaderBase.BuildFilter(serverFilterList, catalogServerFilter, loadSettings.UseConfigurationSettings);

		return serverFilter;
	}

	private static (List<LoadSettingsFilter> List, LoadSettingsFilter? ServerFilter) FillFiltersCore(
		EntityLoadSettings loadSettings, CatalogFolder catalogFolder)
	{
		var serverFilter = CatalogFolderLoader.CreateModelFilter(catalogFolder);

		return FillFilters.FillFiltersCore(loadSettings, serverFilter);
	}
}
