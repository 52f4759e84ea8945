/*
 * Keeps a report context's configuration settings as a serialized string and hands out a Reference
 * with the deserialized settings applied. Changing the string raises a reload flag; the next read
 * of ConfigurationSettings or Reference rebuilds from it, and because the flag is shared,
 * whichever getter deserializes first clears it.
 */
using System;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.References.Nomenclature.Categories;
using SelroLia.DOCs.References.StructureTypes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Reporting
{
	internal class ReportContextManagerWithConfigurationSettings
	{
		private readonly ReportGenerationContext _context;
		private Reference _reference;
		private readonly ConfigurationSettings _initialConfigurationSettings;
		private ConfigurationSettings _configurationSettings;
		private string _configurationSettingsInfo;
		private bool _needReloadConfigurationSettings;

		internal ReportContextManagerWithConfigurationSettings(ReportGenerationContext context)
		{
			_context = context;
			Reference reference = ((ISupportReferenceWithConfigurationSettings)_context).Reference;
			// Captured at construction so ResetConfigurationSettings can put back the settings the
			// reference had then.
			_initialConfigurationSettings = reference.ConfigurationSettings;
		}

		internal Reference Reference
		{
			get
			{
				if ((_reference == null) || _needReloadConfigurationSettings)
				{
					// Read through the interface, which in the preview context returns
					// base.Reference rather than the override that calls back into this manager.
					_reference = (_context as ISupportReferenceWithConfigurationSettings)?.Reference;
					if (_reference != null && ConfigurationSettings != null)
					{
						_reference.ConfigurationSettings = ConfigurationSettings;
					}
					_needReloadConfigurationSettings = false;
				}
				return _reference;
			}
		}

		internal ConfigurationSettings ConfigurationSettings
		{
			get
			{
				if (_configurationSettings == null || _needReloadConfigurationSettings)
				{
					if (!String.IsNullOrEmpty(ConfigurationSettingsInfo))
					{
						_configurationSettings = ReportConfigurationSettingsData.Deserialize(ServerGateway.Connection, ConfigurationSettingsInfo);
						// Each deserialization turns off deleted-link display, whatever the stored
						// value.
						_configurationSettings.ShowDeletedInDesignContextLinks = false;
						_needReloadConfigurationSettings = false;
					}
				}
				return _configurationSettings;
			}
			set
			{
				// Setting a value changes the string, so the next get returns a fresh copy
				// deserialized from it, not this object.
				_configurationSettings = value;
				ConfigurationSettingsInfo = ReportConfigurationSettingsData.Serialize(ServerGateway.Connection, _configurationSettings);
			}
		}

		internal string ConfigurationSettingsInfo
		{
			get { return _configurationSettingsInfo; }
			set
			{
				if (!Object.Equals(_configurationSettingsInfo, value))
				{
					// Only a change counts; an empty value clears the flag and leaves the last
					// deserialized settings in place.
					_needReloadConfigurationSettings = !String.IsNullOrEmpty(value);
					_configurationSettingsInfo = value;
				}
			}
		}

		internal void ResetConfigurationSettings()
		{
            Reference.ConfigurationSettings = _initialConfigurationSettings;
		}
	}
}
