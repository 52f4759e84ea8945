/*
 * Code-behind of the main window that disposes its data context, when that context is IDisposable,
 * once the window has closed.
 */
using System;

namespace SelroLia.DOCs.DbObfuscatorUI.Views
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            Closed += MainWindow_Closed;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            (DataContext as IDisposable)?.Dispose();
        }
    }
}
