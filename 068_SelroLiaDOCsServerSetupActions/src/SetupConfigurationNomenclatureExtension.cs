using System.Linq;
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Whether this setup installs the nomenclature: the setup configuration file lists the
	/// nomenclature reference under a configuration that the setup includes (the inclusion rule
	/// ActionsFactory uses when it imports references).
	/// </summary>
	internal static class SetupConfigurationNomenclatureExtension
	{
		internal static bool IsNomenclatureIncluded(this SetupConfiguration configuration)
		{
			var configurationFile = ConfigurationFile.Load(configuration.Context.ConfigurationFilePath);

			return configurationFile.References
				.Where(reference => reference.Special == SpecialReference.Nomenclature)
				.Any(reference => reference.Any(config => configuration.Configurations.Any(c => c.Caption == config.Caption && c.Included)));
		}
	}
}
