using System.ComponentModel;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.Configurators;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс, описывающий модель представления настройки конфигуратора.
    /// </summary>
    public interface ICustomizeConfigurationSettingsViewModel :
        IConfiguratorViewModel,
        ILayoutViewModel,
        IViewModelWithInitialization,
        IViewModel,
        IDialogOwnerWindowSource,
        ISupportDefaultCommand,
        ISupportReadOnly,
        INotifyPropertyChanged
    {
        /// <summary>
        /// Shows the confirm and cancel buttons; turn it off when the view is embedded in a host
        /// that has its own.
        /// </summary>
        bool ShowButtons { get; set; }

        ///<summary>
        ///Задаёт тип конфигуратора.
        ///</summary>
        void Initialize(Configurator configurator, ConfigurationSettings settings);

        /// <summary>
        /// Инициализирует необходимые объекты модели представления.
        /// </summary>
        /// <param name="owner"> Объект-владелец модели представления. </param>
        /// <param name="connection"> Подключение к серверу. </param>
        void Initialize(IViewModel owner, ServerConnection connection);

        /// <summary>
        /// Switches between read-only display and editing of the settings.
        /// </summary>
        void SetIsReadOnly(bool isReadOnly);

        /// <summary>
        /// Returns the settings as they are edited now, including changes that are not applied yet.
        /// </summary>
        ConfigurationSettings GetSettings();
    }
}
