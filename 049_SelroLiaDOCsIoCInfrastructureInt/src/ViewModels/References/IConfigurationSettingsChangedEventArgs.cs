namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Аргументы для оповещения об изменении настроек конфигурации.
    /// </summary>
    public interface IConfigurationSettingsChangedEventArgs
    {
        /// <summary>
        /// Получает значение, которое говорит о том, что настройки не менялись, а только проинициализировались.
        /// </summary>
        bool SettingsInitialization { get; }
    }
}
