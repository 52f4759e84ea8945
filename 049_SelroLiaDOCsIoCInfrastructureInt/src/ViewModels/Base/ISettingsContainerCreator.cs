using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Создатель контейнера настроек
    /// </summary>
    public interface ISettingsContainerCreator
    {
        /// <summary>
        /// Создает контейнер настроек
        /// </summary>
        void CreateSettings();
    }
}
