// Stand-in for msiexec.exe, the Windows Installer host program. The script msiexec.sh, copied as
// msiexec.exe, starts this assembly (Mono finds the script in the working folder or on PATH). It accepts
// "/i<package> [PROPERTY=value ...]", checks that the package opens, reports what it would
// install and exits with the installer's codes: 0 success, 1619 package cannot be opened,
// 1639 bad command line. It installs nothing.
using System;

namespace WindowsInstaller
{
    public static class Msiexec
    {
        public static int Main(string[] args)
        {
            string package = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith("/i", StringComparison.OrdinalIgnoreCase))
                {
                    package = args[i].Substring(2).Trim('"');
                    if (package.Length == 0 && i + 1 < args.Length)
                        package = args[++i].Trim('"');
                }
            }
            if (string.IsNullOrEmpty(package))
            {
                Console.Error.WriteLine("msiexec stand-in: usage: msiexec /i<package> [PROPERTY=value ...]");
                return 1639;
            }
            try
            {
                var summary = MsiPackage.Load(package).Summary;
                string subject;
                summary.TryGetValue(3, out subject);
                Console.WriteLine("msiexec stand-in: would install " + package + " (" + subject + "): " + string.Join(" ", args));
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("msiexec stand-in: cannot open " + package + ": " + e.Message);
                return 1619;
            }
        }
    }
}
