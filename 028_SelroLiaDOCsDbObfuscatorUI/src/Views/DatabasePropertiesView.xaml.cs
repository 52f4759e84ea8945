/*
 * WPF user control whose whole content is defined in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;


namespace SelroLia.DOCs.DbObfuscatorUI.Views
{
    /// <summary>
    /// Interaction logic for DatabasePropertiesView.xaml
    /// </summary>
    public partial class DatabasePropertiesView : UserControl
    {
        public DatabasePropertiesView()
        {
            // Builds that XAML content, so named elements are null before this call.
            InitializeComponent();
        }
    }
}
