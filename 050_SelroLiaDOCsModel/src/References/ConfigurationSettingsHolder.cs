using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Класс для работы с конфигурациями в выборке.
	/// <para></para>
	/// Через этот класс можно изменить настройки выборки и блокировки (зависимые и основные объекты), группу линков для оптимального быстродействия.
	/// <para></para>
	/// <para>Пример:</para>
	/// <para>using var holder = new ConfigurationSettingsHolder(reference, true, ...);</para>
	/// <para>using (new ConfigurationSettingsHolder(reference, true, ...))</para>
	/// </summary>
	class ConfigurationSettingsHolder : IDisposable
	{
		/// <param name="configurationSettings">Специальные настройки конфигураций в блокировке. Если <paramref name="useConfigurationSettings"/> == false, параметр будет проигнорирован.</param>
		/// <param name="linkGroup">Группа линков для обращения к конфигурациям.</param>
		public ConfigurationSettingsHolder(Reference reference, bool useConfigurationSettings, ConfigurationSettings configurationSettings = null, ParameterGroup linkGroup = null)
		{
			// Current values are captured here, before the assignments below overwrite them, so
			// that Dispose can put them back.
			_reference = reference;
			_useConfigurationSettings = reference.LoadSettings.UseConfigurationSettings;
			_configurationSettings = reference.SpecialConfigurationSettings;
			_linkGroup = reference.ConfigurationSettingsLinkGroup;
			reference.ConfigurationSettings = configurationSettings;
			reference.LoadSettings.UseConfigurationSettings = useConfigurationSettings;
			reference.ConfigurationSettingsLinkGroup = linkGroup;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		#region Поля
		private readonly Reference _reference;
		private readonly bool _useConfigurationSettings;
		private readonly ConfigurationSettings _configurationSettings;
		private readonly ParameterGroup _linkGroup; 
		#endregion
		#region Метод обёртки для Dispose
		private bool disposedValue; // Для определения избыточных вызовов
		protected virtual void Dispose(bool disposing)
		{
			// A repeated Dispose does nothing, so later changes to the reference are never
			// overwritten by a second call.
			if (!disposedValue)
			{
				// Values are put back only on an explicit Dispose; a call with disposing false
				// leaves the reference unchanged.
				if (disposing)
				{
					_reference.LoadSettings.UseConfigurationSettings = _useConfigurationSettings;
					_reference.ConfigurationSettings = _configurationSettings;
					_reference.ConfigurationSettingsLinkGroup = _linkGroup;
				}
				disposedValue = true;
			}
		}
		#endregion
	}
}
