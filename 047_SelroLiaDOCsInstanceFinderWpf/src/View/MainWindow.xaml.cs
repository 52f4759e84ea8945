using System.Windows;

namespace SelroLia.DOCs.InstanceFinder.Wpf.View
{
	/// <summary>
	/// The main window: the clients and servers tabs with the commands of the main view model.
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}
	}
}
