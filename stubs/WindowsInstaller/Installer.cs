// Stand-in for the Windows Installer automation interop (Interop.WindowsInstaller.dll): the
// Installer object opens a package file written in the stand-in format of MsiPackage.
using System;

namespace WindowsInstaller
{
    public enum MsiOpenDatabaseMode
    {
        msiOpenDatabaseModeReadOnly = 0,
        msiOpenDatabaseModeTransact = 1,
    }

    public interface Installer
    {
        Database OpenDatabase(string DatabasePath, object OpenMode);
    }

    public class WindowsInstallerClass : Installer
    {
        public virtual Database OpenDatabase(string DatabasePath, object OpenMode)
        {
            var mode = (MsiOpenDatabaseMode)Convert.ToInt32(OpenMode);
            return new DatabaseClass(DatabasePath, MsiPackage.Load(DatabasePath), mode == MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
        }
    }
}
