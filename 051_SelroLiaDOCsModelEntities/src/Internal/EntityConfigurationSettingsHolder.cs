using System;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Entities.Internal
{
	/// <summary>
	/// Switches the use of configuration settings (and the special settings) of an entity load
	/// settings until disposed, then puts the previous values back, as ConfigurationSettingsHolder
	/// does for a reference.
	/// </summary>
	internal sealed class EntityConfigurationSettingsHolder : IDisposable
	{
		private readonly EntityLoadSettings _loadSettings;
		private readonly bool _useConfigurationSettings;
		private readonly ConfigurationSettings _configurationSettings;
		private bool _disposed;

		/// <param name="configurationSettings">The special settings while held; ignored by loads when
		/// <paramref name="useConfigurationSettings"/> is false.</param>
		public EntityConfigurationSettingsHolder(EntityLoadSettings loadSettings, bool useConfigurationSettings,
			ConfigurationSettings configurationSettings = null)
		{
			// The current values are captured before they are overwritten, so that Dispose can put
			// them back.
			_loadSettings = loadSettings;
			_useConfigurationSettings = loadSettings.UseConfigurationSettings;
			_configurationSettings = loadSettings.SpecialConfigurationSettings;
			loadSettings.ConfigurationSettings = configurationSettings;
			loadSettings.UseConfigurationSettings = useConfigurationSettings;
		}

		public void Dispose()
		{
			// A repeated Dispose does nothing, so later changes are never overwritten.
			if (_disposed)
				return;

			_disposed = true;
			_loadSettings.ConfigurationSettings = _configurationSettings;
			_loadSettings.UseConfigurationSettings = _useConfigurationSettings;
		}
	}
}
