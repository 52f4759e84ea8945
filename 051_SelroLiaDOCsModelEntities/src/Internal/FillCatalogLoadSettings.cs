/*
 * Produces data-layer load settings for a catalog folder. It checks its arguments and rejects a
 * master group whose activity status is not Normal with ReferenceIsNotActiveException. It then
 * builds the folder's server filter, creates the settings with that filter and fills in the
 * catalog folders.
 */
using System;
using CatalogFolder = SelroLia.DOCs.Model.References.Catalogs.CatalogFolder;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using DataEntityLoadSettings = SelroLia.DOCs.Data.EntityLoadSettings;

namespace SelroLia.DOCs.Model.Entities.Internal;

internal static class FillCatalogLoadSettings
{
	public static DataEntityLoadSettings CreateLoadSettings(
		EntityLoadSettings loadSettings, CatalogFolder catalogFolder)
	{
		if (loadSettings is null)
			throw new ArgumentNullException(nameof(loadSettings));

		if (catalogFolder is null)
			throw new ArgumentNullException(nameof(catalogFolder));

		var parameterGroup = loadSettings.MasterGroup;
		if (parameterGroup.ActivityStatus != GroupActivityStatus.Normal)
			throw new ReferenceIsNotActiveException(parameterGroup.Name);

		var catalogServerFilter = FillCatalogFilters.CreateFullServerFilter(loadSettings, catalogFolder);

		return CreateLoadSettings(
			catalogFolder, loadSettings, catalogServerFilter);
	}

	private static DataEntityLoadSettings CreateLoadSettings(CatalogFolder catalogFolder,
		EntityLoadSettings loadSettings, LoadSettingsFilter? serverFilter)
	{
		// The settings must exist before FillCatalogFolders, which receives them together with the
		// folder.
		var settings = FillLoadSettings.CreateLoadSettings(loadSettings, serverFilter);

		CatalogFolderLoader.FillCatalogFolders(settings, catalogFolder, false);

		return settings;
	}
}
