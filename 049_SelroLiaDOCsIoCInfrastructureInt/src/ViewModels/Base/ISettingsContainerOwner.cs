using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Legacy;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.CustomSourceEditors;


namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    /// <summary>
    /// Базовый интерфейс для владельца хранилища настроек
    /// </summary>
    public interface ISettingsContainerOwner : ISettingsContainerCreator
    {
        /// <summary>
        /// Контейнер настроек
        /// </summary>
        ISettingsContainer Settings { get; }

        /// <summary>
        /// Признак использования только контейнера корневого вида
        /// </summary>
        bool SaveSettingsOnlyInRoot { get; }

        /// <summary>
        /// Загружает настройки
        /// </summary>
        void LoadSettings(CancellationToken cancellationToken);

        /// <summary>
        /// Async form of LoadSettings; ValueTask can finish synchronously, so await it only once.
        /// </summary>
        ValueTask LoadSettingsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Сохраняет настройки в контейнер
        /// </summary>
        void SaveSettings(CancellationToken cancellationToken);

        /// <summary>
        /// Async form of SaveSettings; the same single-await rule of ValueTask applies.
        /// </summary>
        ValueTask SaveSettingsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Применяет загруженные настройки
        /// </summary>
        Task ApplySettingsAsync(CancellationToken cancellationToken);
    }
}
