using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	public partial class XmlImportGateway
	{
		/// <summary>
		/// Writes the class group settings, view settings, dialogs and catalogs that the imports
		/// collected in the container instead of writing them (see CreateExternalReferenceData),
		/// once all packages are in. Each package's keys are swapped into the context while its
		/// data is written, so the ids of that package are resolved, and swapped back afterwards.
		/// References that no longer exist are skipped.
		/// </summary>
		public void UpdateExternalData(ImportContext context, ExternalDataContainer externalData)
		{
			if (externalData == null)
				return;

			var catalogsGateway = new CatalogsGateway(this);
			var settingsGateway = new SettingsGateway(this);

			foreach (ExternalReferenceDataContext package in externalData.ReferenceData)
			{
				context.SwapKeys(package);
				try
				{
					foreach (var pair in package)
					{
						ParameterGroup group = ParameterGroupsGateway.GetParameterGroup(pair.Key, true);
						if (group == null)
							continue;

						using (new ContextModeSwitch(context, group))
						{
							foreach (ClassGroupSettings settings in pair.Value.ClassGroupSettings)
								UpdateClassGroupSettings(settings, context);

							foreach (Settings viewSettings in pair.Value.Settings)
								UpdateSettings(viewSettings, context, settingsGateway);

							foreach (ParameterGroupDialogData dialogData in pair.Value.Dialogs)
								UpdateDialogData(dialogData, context);

							int oldReferenceId = context.FindOldObject(group.Key.Guid);
							foreach (Catalog catalog in pair.Value.Catalogs)
								UpdateCatalog(group.Key.Id, oldReferenceId, catalog, context, catalogsGateway);
						}
					}
				}
				finally
				{
					context.SwapKeys(package);
				}
			}
		}
	}
}
