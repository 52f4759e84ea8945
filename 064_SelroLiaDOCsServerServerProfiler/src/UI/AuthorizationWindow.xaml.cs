using System;
using System.Windows;
using DevExpress.Xpf.Core;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
	/// <summary>
	/// The profiler's first window: the application server and the administrator's login. Connect
	/// registers the profiler on the server (the server checks the login and the administrator's
	/// rights) and opens the profiler window on it; without a server the profiler window opens
	/// offline, for trace and statistics files.
	/// </summary>
	public partial class AuthorizationWindow : Window, IDisposable
	{
		public AuthorizationWindow()
		{
			InitializeComponent();
			_serverEdit.Text = Environment.MachineName;
		}

		private void OnConnectClick(object sender, RoutedEventArgs e)
		{
			ServerProfilerService profiler;
			try
			{
				profiler = _windowsAuthenticationCheck.IsChecked == true
					? new ServerProfilerService(_serverEdit.Text)
					: new ServerProfilerService(_serverEdit.Text, _loginEdit.Text, _passwordEdit.Password);
			}
			catch (Exception exception)
			{
				DXMessageBox.Show(this, exception.Message, Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			Open(new ProfilerWindow(profiler));
		}

		private void OnOfflineClick(object sender, RoutedEventArgs e)
		{
			Open(new ProfilerWindow());
		}

		private void OnCancelClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Open(ProfilerWindow profilerWindow)
		{
			Application.Current.MainWindow = profilerWindow;
			profilerWindow.Show();
			Close();
		}

		public void Dispose()
		{
		}
	}
}
