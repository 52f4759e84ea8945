using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
    /// <summary>
    /// Настройки интерфейса пользователя для навигационной панели структур объекта
    /// </summary>
    public interface INavigationBarSettings
    {
        /// <summary>
        /// Представление, которое выбрал пользователь
        /// </summary>
        Guid RepresentationId { get; set; }

        /// <summary>
        /// Признак того, что надо отображать навигационную панель
        /// </summary>
        bool ShowNavigationBar { get; set; }

        /// <summary>
        /// Путь выбранного элемента навигационной панели
        /// </summary>
        string NavigationBarSelectedItemPath { get; set; }

        /// <summary>
        /// Создает копию настроек
        /// </summary>
        INavigationBarSettings Clone();
    }
}
