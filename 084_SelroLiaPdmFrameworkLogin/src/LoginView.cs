/*
 * Code-behind for the login window: a view model holds the login logic, and this class forwards to
 * it the text typed into the server and login combo boxes, progress reports, state changes and the
 * loading-mode flag. The constructor ties the window to a native owner handle. Initialize must run
 * before the window loads, because it creates the view model that the Loaded handler calls and
 * sets the data context. Closing through ILoginWindow can first wait for a disconnect. The
 * extension class turns GDI+ icons and bitmaps into WPF image sources.
 */
namespace SelroLia.PdmFramework.Login;

using JetBrains.Annotations;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SelroLia.DOCs.Common.Connection;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Icons;
using Bitmap = System.Drawing.Bitmap;
using Image = System.Windows.Controls.Image;

internal partial class LoginView : Window, ILoginWindow, System.Windows.Forms.IWin32Window, ILoginProgress, IDisposable
{
	private LoginViewModel _viewModel;
	private readonly WindowInteropHelper _winInteropHelper;
	private IConnectCallback _connectCallback;
	private LoginFormCallback _loginCallback;

	public LoginView(IConnectCallback connectCallback, LoginFormCallback loginCallback, IntPtr owner)
	{
		InitializeComponent();
		using var process = Process.GetCurrentProcess();
		// With no owner passed, the process main window is used; if that handle is also zero, the
		// window stays unowned and is shown in the taskbar.
		if (owner == IntPtr.Zero)
		{
			owner = process.MainWindowHandle;
		}

		new WindowInteropHelper(this).Owner = owner;
		Topmost = false;

		_connectCallback = connectCallback;
		_loginCallback = loginCallback;

		_settingsIcon.Source = Icons.WorkflowOpen.ToImageSource();

		_winInteropHelper = new WindowInteropHelper(this);
		ShowInTaskbar = owner == IntPtr.Zero;
	}

	internal void Initialize([NotNull] ConnectionParameterManager connections, bool reregister = false, Guid? activeConfiguration = null)
	{
		Connections = connections;

		_viewModel = new LoginViewModel(this, _connectCallback, _loginCallback, activeConfiguration);
		_viewModel.Initialize();

		// Loading mode starts only for auto-connect outside re-registration, so reregister true
		// always shows the input form.
		_viewModel.IsLoadingMode = !reregister && connections.AutoConnect;

		DataContext = _viewModel;
	}

	public ConnectionParameterManager Connections { get; private set; }

	private void OnLoginWindowLoaded(object sender, RoutedEventArgs e)
	{
		// The editable text box is a template part that exists only once the template is applied,
		// which is why hooking happens on Loaded; if it is missing, typed text is not forwarded.
		if (_cbServer.Template.FindName("PART_EditableTextBox", _cbServer) is TextBox serverTextBox)
		{
			serverTextBox.TextChanged += OnServerTextChanged;
		}

		if (_cbLogin.Template.FindName("PART_EditableTextBox", _cbLogin) is TextBox loginTextBox)
		{
			loginTextBox.TextChanged += OnLoginTextChanged;
		}

		_viewModel.OnWindowLoaded();
	}

	private void OnLoginTextChanged(object sender, TextChangedEventArgs e)
	{
		if (sender is not TextBox textBox)
		{
			return;
		}

		var text = textBox.Text;
		_viewModel.OnLoginTextChanged(text);
	}

	private void OnServerTextChanged(object sender, TextChangedEventArgs e)
	{
		if (sender is not TextBox textBox)
		{
			return;
		}

		var text = textBox.Text;
		_viewModel.OnServerTextChanged(text);
	}

	public IntPtr Handle => _winInteropHelper.Handle;

	bool ILoginWindow.IsLoadingMode
	{
		// Reads false and ignores writes while no view model exists, before Initialize or after
		// Dispose.
		get => _viewModel is {IsLoadingMode: true};
		set
		{
			if (_viewModel is not null)
			{
				_viewModel.IsLoadingMode = value;
			}
		}
	}

	/// <summary>
	/// Only drops references; the window itself stays open.
	/// </summary>
	public void Dispose()
	{
		_connectCallback = null;
		_loginCallback = null;
		_viewModel = null;
	}

	void ILoginWindow.OnError(string error, string caption, Exception exception) => ErrorMessageBox.Show(this, exception, error, caption);

	public void Report(string progress)
	{
		if (CheckAccess())
		{
			_viewModel.Report(progress);
		}
		else
		{
			// Off the UI thread the report is queued at Background priority, and the null check
			// covers a Dispose that runs before the queued call.
			Dispatcher.BeginInvoke(() => _viewModel?.Report(progress), DispatcherPriority.Background, []);
		}
	}

	void ILoginWindow.Close(bool dialogResult, IConnectCallback connectCallback)
	{
		if (connectCallback is not null)
		{
			// Blocks until the disconnect finishes before the dialog result is set.
			SelroLia.DOCs.Common.Extensions.TaskSyncCall.Execute(connectCallback.DisconnectAsync());
		}

		// Only the first result is kept; assigning DialogResult closes a window shown with
		// ShowDialog.
		DialogResult ??= dialogResult;
	}

	public void SetState(LoginState state)
	{
		_viewModel.SetState(state);
	}

	private void Image_MouseDown(object sender, MouseButtonEventArgs e)
	{
		if (e.ChangedButton is MouseButton.Left)
		{
			DragMove();
		}
	}
}

public static class ControlExtensions
{
	[System.Runtime.InteropServices.DllImport("gdi32.dll", SetLastError = true)]
	private static extern bool DeleteObject(IntPtr hObject);

	public static ImageSource ToImageSource(this Icon icon)
	{
		// GetHbitmap creates a GDI handle that the caller owns; the pixels are copied into the
		// BitmapSource, then the handle is deleted, and a failed delete throws with the last Win32
		// error.
		var ptr = icon.ToBitmap().GetHbitmap();
		var source = Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		if (!DeleteObject(ptr))
		{
			throw new Win32Exception();
		}

		return source;
	}

	public static ImageSource ToImageSource(this Bitmap bitmap)
	{
		// Same handle copy and release as the icon overload.
		var ptr = bitmap.GetHbitmap();
		var source = Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
		if (!DeleteObject(ptr))
		{
			throw new Win32Exception();
		}

		return source;
	}
}
