using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace SelroLia.DOCs.Common.Helpers.Configuration
{
	/// <summary>
	/// Reads appSettings values: first from the config file of the given assembly
	/// ("Assembly.dll.config" beside it), then from the running program's config file. A setting
	/// that is missing or does not parse gives the default value.
	/// </summary>
	public class ConfigurationManagerHelper
	{
		private readonly KeyValueConfigurationCollection _assemblySettings;

		/// <summary>
		/// Reads the running program's config file only.
		/// </summary>
		public ConfigurationManagerHelper() : this(null)
		{
		}

		public ConfigurationManagerHelper(Assembly assembly)
		{
			if (assembly == null || assembly.IsDynamic)
				return;

			try
			{
				string location = assembly.Location;
				if (!String.IsNullOrEmpty(location) && File.Exists(location + ".config"))
					_assemblySettings = ConfigurationManager.OpenExeConfiguration(location).AppSettings.Settings;
			}
			catch (ConfigurationErrorsException)
			{
				_assemblySettings = null;
			}
		}

		/// <summary>
		/// The application settings of the assembly's configuration file; null when it has none.
		/// </summary>
		public KeyValueConfigurationCollection AppConfig => _assemblySettings;

		public string GetStringSetting(string key, string defaultValue = null)
		{
			if (String.IsNullOrEmpty(key))
				throw new ArgumentNullException(nameof(key));

			string value = _assemblySettings?[key]?.Value;
			if (value == null)
			{
				try
				{
					value = ConfigurationManager.AppSettings[key];
				}
				catch (ConfigurationErrorsException)
				{
					value = null;
				}
			}

			return value ?? defaultValue;
		}

		public int GetInt32Setting(string key, int defaultValue = 0)
		{
			string value = GetStringSetting(key);
			return Int32.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;
		}

		public bool GetBoolSetting(string key, bool defaultValue = false)
		{
			string value = GetStringSetting(key)?.Trim();
			if (Boolean.TryParse(value, out bool result))
				return result;
			if (value == "1")
				return true;
			if (value == "0")
				return false;
			return defaultValue;
		}
	}
}
