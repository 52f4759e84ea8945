/*
 * Wraps a data-layer Settings record in a view whose identity fields are fixed at construction. It
 * also derives the setting's view type from the default configurations, the current configuration
 * and the owning user.
 */
using System;
using System.Collections.ObjectModel;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Configuration
{
    // Вид Настроек
    public class RawSettingsView
    {
        /// <summary>
        /// The settings argument is dereferenced immediately, so it must not be null.
        /// currentConfiguration is used only to compute Type.
        /// </summary>
        public RawSettingsView( SelroLia.DOCs.Data.Settings settings, Guid currentConfiguration )
        {
            Id = settings.Id;
            Name = settings.Name;
            ConfigurationUseType = (ConfigurationUseType)settings.ConfigurationUseType;
            Configurations = settings.Configurations.AsReadOnly();
            // Type and InSettingsContext keep public setters, so callers may change them after the
            // constructor has set them.
            Type = SettingsView<object>.GetViewType( settings.DefaultConfigurations, currentConfiguration, settings.UserId );
            // A setting counts as object-bound only when ObjectId is positive. Zero or a negative
            // value gives false.
            InSettingsContext = settings.ObjectId > 0;
        }

        // Уникальный идентификатор настройки
        public Guid Id { get; private set; }

        // Наименование
        public string Name { get; private set; }

        public ConfigurationUseType ConfigurationUseType { get; private set; }

        // Конфигурации, для которых нужно применять данную настройку
        public ReadOnlyCollection<Guid> Configurations { get; private set; }

        // Вид настройки (системная, пользовательская)
        public SettingsViewType Type { get; set; }

        public bool InSettingsContext { get; set; }
    }
}
