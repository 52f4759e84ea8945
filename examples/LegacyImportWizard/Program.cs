using System;
using System.Windows.Forms;
using SelroLia.DOCs.Converter;

namespace LegacyImportWizard
{
    /// <summary>
    /// Opens the legacy database import wizard as a host does, as the application's form.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new LegacyForm());
        }
    }
}
