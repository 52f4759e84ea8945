using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.References.Configurators;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления конфигуратора.
    /// </summary>
    public interface IConfiguratorViewModel
    {
        /// <summary>
        /// Lets the user pick another configurator in the window.
        /// </summary>
        bool AllowSelectConfigurator { get; set; }

        /// <summary>
        /// Lets the user pick a typical configuration.
        /// </summary>
        bool AllowSelectTypicalConfiguration { get; set; }

        Configurator Configurator { get; set; }

        ConfigurationSettings ConfigurationSettings { get; set; }

        /// <summary>
        /// Set when the settings differ from those last applied; ApplyChanges and CancelChanges
        /// deal with it.
        /// </summary>
        bool IsChanged { get; set; }

        /// <summary>
        /// Chosen typical configuration that serves as the source of the settings.
        /// </summary>
        TypicalConfigurationSettingsObject TypicalConfiguration { get; set; }

        /// <summary>
        /// Tree that shows the settings of the current configurator.
        /// </summary>
        IConfiguratorTreeViewModel Content { get; }

        /// <summary>
        /// Применяет изменения. Вызывается при нажатии на кнопку "Да" в окне конфигуратора.
        /// </summary>
        Task<bool> ApplyChanges(CancellationToken cancellationToken);

        /// <summary>
        /// Отменяет изменения настроек конфигурации.
        /// </summary>
        /// <param name="cancellationToken"> Токен отмены. </param>
        /// <returns> Признак успешного выполнения операции. </returns>
        Task<bool> CancelChanges(CancellationToken cancellationToken);
    }
}
