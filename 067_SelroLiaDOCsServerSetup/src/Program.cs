using System.Windows.Forms;
using DevExpress.LookAndFeel;

namespace SelroLia.DOCs.ServerSetup
{
    /// <summary>
    /// What the setup's windows need before the first of them is made.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Visual styles and the default look of the DevExpress controls.
        /// </summary>
        public static void SetupDevExpressGui()
        {
            Application.EnableVisualStyles();
            UserLookAndFeel.Default.Style = LookAndFeelStyle.Skin;
        }
    }
}
