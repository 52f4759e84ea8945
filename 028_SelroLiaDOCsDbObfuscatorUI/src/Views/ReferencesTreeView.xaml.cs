/*
 * WPF user control defined by its XAML markup, with no extra code-behind behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using SelroLia.DOCs.DbObfuscatorUI.ViewModels;

namespace SelroLia.DOCs.DbObfuscatorUI.Views
{
    /// <summary>
    /// Interaction logic for ReferencesTreeView.xaml
    /// </summary>
    public partial class ReferencesTreeView : UserControl
    {
        public ReferencesTreeView()
        {
            // Must run first so that children named in the XAML exist.
            InitializeComponent();
        }
    }
}
