using System.Windows;
using SelroLia.DOCs.InstanceFinder.Wpf.Framework;
using SelroLia.DOCs.InstanceFinder.Wpf.View;

namespace SelroLia.DOCs.InstanceFinder.Wpf
{
	/// <summary>
	/// The instance finder: one window listing the installed clients and servers of the product.
	/// </summary>
	public partial class App : Application
	{
		private InstancesController _controller;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			_controller = new InstancesController(new DispatcherActionExecutor(new DispathcerWrapper(Dispatcher)));

			MainWindow = new MainWindow { DataContext = _controller.Main };
			MainWindow.Show();

			_controller.Start();
		}

		protected override void OnExit(ExitEventArgs e)
		{
			_controller?.Dispose();
			base.OnExit(e);
		}
	}
}
