using System;
using System.IO;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Tests.Helpers
{
    /// <summary>
    /// A service's settings file as its configuration class finds it off Windows, with a fresh
    /// temporary folder for the paths the settings name. The user's local application data is
    /// redirected into that folder; the machine-wide folder cannot be redirected under Mono, so a
    /// file already there is set aside and put back afterwards.
    /// </summary>
    internal sealed class SettingsFileScope : IDisposable
    {
        private readonly string _backupPath;
        private readonly string _previousDataHome;
        private readonly bool _redirected;

        public SettingsFileScope(string fileName, PathHelper.AppDataFolderType folderType)
        {
            TempFolder = Path.Combine(Path.GetTempPath(), "docs-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(TempFolder);

            if (folderType == PathHelper.AppDataFolderType.Local)
            {
                _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", TempFolder);
                _redirected = true;
            }

            FilePath = Path.Combine(PathHelper.GetProductAppDataFolder(folderType), fileName);
            if (File.Exists(FilePath))
            {
                _backupPath = FilePath + "." + Guid.NewGuid().ToString("N") + ".bak";
                File.Move(FilePath, _backupPath);
            }
        }

        public string TempFolder { get; }

        public string FilePath { get; }

        public void Dispose()
        {
            if (File.Exists(FilePath))
                File.Delete(FilePath);
            if (_backupPath != null)
                File.Move(_backupPath, FilePath);
            if (_redirected)
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            Directory.Delete(TempFolder, true);
        }
    }
}
