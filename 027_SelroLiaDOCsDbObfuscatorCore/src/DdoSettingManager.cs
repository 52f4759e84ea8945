using System;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.DbObfuscatorCore.Properties;

namespace SelroLia.DOCs.DbObfuscatorCore
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DbObfuscatorCore.Properties.Resources;

    /// <summary>
    /// Класс отвечающий за загрузку и сохранение настроек обфускации.
    /// </summary>
    public static class DdoSettingManager
    {
        #region Методы

        /// <summary>
        /// Метод загрузки настроек.
        /// </summary>
        /// <param name="settingsFilePath">Путь и имя файла с настройками.</param>
        public static DdoSettings Load(string settingsFilePath)
        {
            // Any path not ending in ".xml" (case-insensitive, trailing spaces ignored) is read as
            // binary.
            var isBin = !settingsFilePath.TrimEnd().EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase);
            if (File.Exists(settingsFilePath))
            {
                var settings = isBin
                    ? BinarySerializerHelper.OpenBinary<DdoSettings>(settingsFilePath)
                    : XmlHelper.DeserializeFromFile<DdoSettings>(settingsFilePath);

                // Если пользователь использует аутентификацию средствами ОС
                // обнуляем логин и пароль
                if (settings.Database.UseWindowsIdentity)
                {
                    settings.Database.User = null;
                    settings.Database.Password = null;
                }
                return settings;
            }
            // A missing file throws rather than returning default settings.
            throw new FileNotFoundException(Resources.FileNotLoad, settingsFilePath);
        }

        /// <summary>
        /// Format is chosen by the flag, not by the file extension as in Load, so a binary file
        /// saved under ".xml" will not load back.
        /// </summary>
        public static void Save(DdoSettings settings, string fileName, bool asBinary = false)
        {
            if (asBinary)
            {
                BinarySerializerHelper.SaveBinary(fileName, settings);
                return;
            }
            XmlHelper.Serialize(fileName, settings);
        }
        #endregion
    }
}
