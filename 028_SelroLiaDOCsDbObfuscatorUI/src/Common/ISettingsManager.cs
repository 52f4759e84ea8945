using SelroLia.DOCs.DbObfuscatorCore;
using SelroLia.DOCs.DbObfuscatorUI.Models;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
    /// <summary>Менеджер настроек, сохраняет и загружает файл настроек и предустановленные параметры.</summary>
    public interface ISettingsManager
    {
        /// <summary> Загружает файл настроек по умолчанию.</summary>
        DdoSettings LoadDdoSettings();

        /// <summary> Загружает файл настроек по переданному абсолютному пути к файлу.</summary>
        /// <param name="filePath">Абсолютный путь к файлу.</param>
        DdoSettings LoadDdoSettings(string filePath);
        /// <summary>Сохранить настройки.</summary>
        /// <param name="ddoSettings">Настройки DdoSettings.</param>
        /// <param name="filePath">Файл сохранения.</param>
        void SaveDdoSettings(DdoSettings ddoSettings, string filePath);

        /// <summary> Получает настройки по умолчанию. </summary>
        DdoSettings GetDefaultDdoSettings();

        /// <summary> Загружает предустановленные запрещенные параметры. </summary>
        /// <returns> Настройки. </returns>
        ForbiddenRepository LoadForbiddenParameters();

        /// <summary> Папка по умолчанию. </summary>
        string DefaultInitialDirectory { get; }

        /// <summary> Путь к файлу настроек. </summary>
        string SettingsFilePath { get; }
        string DefaultSqlServerObfuscatorsPath { get; }
    }
}
