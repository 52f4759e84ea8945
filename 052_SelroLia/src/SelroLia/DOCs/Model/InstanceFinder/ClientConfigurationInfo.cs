/*
 * Reads the ProgramFolder value from the wrapped configuration key, finds the first known client
 * executable present in that folder, and records that executable's file version; each result is
 * null when its input is missing.
 */
using System.Diagnostics;
using System.IO;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.InstanceFinder
{
    public class ClientConfigurationInfo
    {
        public readonly ConfigurationKeyInfo Key;
        public readonly string ProgramFolder;
        public readonly string ExePath;
        public readonly string ExeVersion;

        public ClientConfigurationInfo(ConfigurationKeyInfo key)
        {
            Key = key;
            ProgramFolder = key.Key.GetValue("ProgramFolder")?.ToString();
            // GetRunPath reads ProgramFolder and GetFileVersion reads ExePath, so these three
            // assignments must stay in this order.
            ExePath = GetRunPath();
            ExeVersion = GetFileVersion();
        }

        #region

        /// <summary>
        /// Probed in this order; the first name that exists in the folder wins.
        /// </summary>
        static readonly string[] _exeFileNames = new[]
        {
            "SelroLia.DOCs.Client.exe",
            "SelroLia.DOCs.exe",
            "SelroLia.DOCs.Lite.exe",
        };

        string GetFileVersion()
        {
            return ExePath.IsNotNullOrEmpty() ? FileVersionInfo.GetVersionInfo(ExePath).FileVersion : null;
        }

        string GetRunPath()
        {
            if (ProgramFolder is null)
                return null;
            foreach (var item in _exeFileNames)
            {
                var fileName = Path.Combine(ProgramFolder, item);
                if (File.Exists(fileName))
                    return fileName;
            }
            return null;
        }

        #endregion
    }
}
