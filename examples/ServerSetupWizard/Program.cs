using System;
using System.Windows.Forms;
using SelroLia.DOCs.ServerSetup.Setup;

namespace ServerSetupWizard
{
    /// <summary>
    /// Opens the server setup wizard as a host does, through its factory, on the setup settings
    /// file given (as the setup console reads them).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: ServerSetup.exe <setup settings file>");
                return 1;
            }

            using (var wizard = MainFormFactory.CreateFromConfig(args[0]))
                wizard.ShowDialog();
            return 0;
        }
    }
}
