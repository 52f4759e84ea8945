using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Интерфейс управления подсказками с информацией о конфигурации.
    /// </summary>
    public interface IConfigurationInfoToolTip
    {        
        /// <summary>
        /// Updates the tooltip of the view model from the given settings.
        /// </summary>
        void UpdateConfigurationInfo(IViewModel viewModel, ConfigurationSettings configurationSettings);
    }
}
