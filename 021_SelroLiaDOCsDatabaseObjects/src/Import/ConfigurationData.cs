using System;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// A row of the "ConfigurationData" CTE of the import (XmlImportGateway.UpdateConfiguratorsInReferences):
	/// a reference and the configurator it is to get. The CTE columns are named after these properties.
	/// </summary>
	internal sealed class ConfigurationData
	{
		public Guid ReferenceGuid { get; set; }

		public Guid ReferenceConfigurator { get; set; }
	}
}
