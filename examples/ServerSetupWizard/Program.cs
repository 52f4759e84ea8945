using System;
using System.Windows.Forms;
using SelroLia.DOCs.ServerSetup.Setup;

namespace ServerSetupWizard
{
    /// <summary>
    /// Opens the server setup wizard as a host does, through its factory, on the setup settings
    /// file given (as the setup console reads them); without one (as the instance finder, 047,
    /// starts it from the server's folder) on the installed servers' own settings, as the factory's
    /// registry start does when it is given no key.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length > 1)
            {
                Console.Error.WriteLine("Usage: ServerSetup.exe [<setup settings file>]");
                return 1;
            }

            using (var wizard = args.Length == 1 ? MainFormFactory.CreateFromConfig(args[0]) : MainFormFactory.CreateFromRegistry(null, string.Empty))
                wizard.ShowDialog();
            return 0;
        }
    }
}
