/*
 * WPF user control with no behaviour in code; everything it shows comes from XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelroLia.DOCs.DbObfuscatorUI.Views
{
    /// <summary>
    /// Interaction logic for ObfuscationPropertiesView.xaml
    /// </summary>
    public partial class ObfuscationPropertiesView : System.Windows.Controls.UserControl
    {
        public ObfuscationPropertiesView()
        {
            // Parses the control's XAML tree and attaches it to this instance.
            InitializeComponent();
        }
    }
}
