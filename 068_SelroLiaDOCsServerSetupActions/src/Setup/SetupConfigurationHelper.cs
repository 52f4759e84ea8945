using System.Collections.Generic;
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.ServerSetup.Actions.Setup
{
	/// <summary>
	/// New setup configurations and the list of product configurations to install.
	/// </summary>
	public static partial class SetupConfigurationHelper
	{
		/// <summary>
		/// A configuration with default settings that will be saved as fileName and takes its
		/// product configurations from setupConfigurationFilePath.
		/// </summary>
		public static SetupConfiguration CreateTemplate(string fileName, string setupConfigurationFilePath)
		{
			return new SetupConfiguration
			{
				ConfigurationFile = new ConfigurationFile(),
				FileReferenceStorages = new List<SelroLia.DOCs.DatabaseToolkit.FileReferenceStorage>(),
				Context =
				{
					ConfigurationFilePath = setupConfigurationFilePath,
					SetupConfigurationFileName = fileName,
					PasswordsEncrypted = false,
				},
			};
		}
	}
}
