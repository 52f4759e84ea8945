/*
 * Backs the login window with bindable state and two commands. It reads saved servers and users
 * from the window's connection manager and reaches the server only through the connect callback.
 * Initialize fills the lists. OnWindowLoaded then either connects at once in loading mode or
 * fetches the server's configurations, and the view passes typed server and login text in through
 * OnServerTextChanged and OnLoginTextChanged. ConnectAsync builds the parameters and connects,
 * then saves them with the server's password hash, lets the callback load the client and closes
 * the window. State decides whether both commands can run, so each state change makes WPF requery
 * the commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Connection;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.PdmFramework.Login.Properties;

namespace SelroLia.PdmFramework.Login
{
	/// <summary>
	/// State and actions of the login window: the saved servers and users, the parameters entered,
	/// the configurations the server offers, and the connect that saves the parameters and loads the
	/// client through the connect callback.
	/// </summary>
	internal sealed class LoginViewModel : INotifyPropertyChanged
	{
		private readonly ILoginWindow _window;
		private readonly IConnectCallback _connectCallback;
		private readonly LoginFormCallback _loginCallback;
		/// <summary>
		/// When set, it overrides the configuration saved for the last user each time a server is
		/// selected.
		/// </summary>
		private readonly Guid? _activeConfiguration;
		/// <summary>
		/// A new source is made for each connect, and the previous one is disposed first. Its token
		/// goes to both of the callback's connect steps.
		/// </summary>
		private CancellationTokenSource _cancellation;

		private string _serverName;
		private string _login;
		private bool _rememberLogin;
		private bool _rememberPassword;
		private bool _autoConnect;
		private Guid _configuration;
		private bool _isLoadingMode;
		private string _progress;
		private LoginState _state;

		// The proxy and transport of the server being entered, as saved or as chosen in its
		// settings window.
		private string _proxyAddress;
		/// <summary>
		/// Set to 0 whenever no proxy is set.
		/// </summary>
		private int _proxyPort;
		private CommunicationMode? _communication;
		private CompressionAlgorithm? _compression;
		private DataSerializerAlgorithm? _dataSerializer;

		// The saved hash of the user's password, used while no password is typed.
		private string _savedPassword;

		public LoginViewModel( ILoginWindow window, IConnectCallback connectCallback, LoginFormCallback loginCallback, Guid? activeConfiguration )
		{
			_window = window;
			_connectCallback = connectCallback;
			_loginCallback = loginCallback;
			_activeConfiguration = activeConfiguration;

			// The command parameter is the PasswordBox itself; anything else gives a null typed
			// password, so the saved hash is used if there is one. The returned task is discarded.
			ConnectCommand = new RelayCommand( p => _ = ConnectAsync( (p as PasswordBox)?.Password ), _ => State == LoginState.Input );
			SettingsCommand = new RelayCommand( _ => ShowSettings(), _ => State == LoginState.Input );
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public ObservableCollection<string> Servers { get; } = new ObservableCollection<string>();

		public ObservableCollection<string> Logins { get; } = new ObservableCollection<string>();

		public ObservableCollection<IConfiguration> Configurations { get; } = new ObservableCollection<IConfiguration>();

		public ICommand ConnectCommand { get; }

		public ICommand SettingsCommand { get; }

		public string ServerName
		{
			get => _serverName;
			set => Set( ref _serverName, value );
		}

		public string Login
		{
			get => _login;
			set => Set( ref _login, value );
		}

		public bool RememberLogin
		{
			get => _rememberLogin;
			set => Set( ref _rememberLogin, value );
		}

		public bool RememberPassword
		{
			get => _rememberPassword;
			set => Set( ref _rememberPassword, value );
		}

		public bool AutoConnect
		{
			get => _autoConnect;
			set => Set( ref _autoConnect, value );
		}

		/// <summary>
		/// Key of the client configuration to connect with; <see cref="Guid.Empty"/> for the whole one.
		/// </summary>
		public Guid Configuration
		{
			get => _configuration;
			set => Set( ref _configuration, value );
		}

		public bool IsLoadingMode
		{
			get => _isLoadingMode;
			set => Set( ref _isLoadingMode, value );
		}

		public string Progress
		{
			get => _progress;
			private set => Set( ref _progress, value );
		}

		public LoginState State
		{
			get => _state;
			private set
			{
				if ( Set( ref _state, value ) )
				{
					// RelayCommand's CanExecuteChanged is wired to RequerySuggested. Without this
					// call, the buttons would keep their old enabled state until WPF requeries on
					// its own.
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		/// <summary>
		/// Fills the lists from the saved connections: the last used server with its last user
		/// first.
		/// </summary>
		public void Initialize()
		{
			var connections = _window.Connections;

			// The manager's RememberMe and RememberAll map to RememberLogin and RememberPassword.
			RememberLogin    = connections.RememberMe;
			RememberPassword = connections.RememberAll;
			AutoConnect      = connections.AutoConnect;

			Servers.Clear();
			foreach ( var server in connections.Servers )
			{
				Servers.Add( server.ServerName );
			}

			// On an empty list FirstOrDefault gives null. SelectServer(null) then clears the
			// proxy, the transport and the logins, and leaves Login empty.
			SelectServer( connections.Servers.FirstOrDefault()?.ServerName );
		}

		/// <summary>
		/// In loading mode (auto-connect) the saved parameters are connected with at once.
		/// </summary>
		public void OnWindowLoaded()
		{
			if ( IsLoadingMode )
			{
				// The password is null, so the saved hash that SelectServer found for the last
				// user is what gets sent.
				_ = ConnectAsync( null );
			}
			else
			{
				_ = LoadConfigurationsAsync();
			}
		}

		/// <summary>
		/// The client configurations the server offers the user; the list stays empty while the
		/// server can't be asked.
		/// </summary>
		private async Task LoadConfigurationsAsync()
		{
			// The list is cleared before the early return, so a previous server's configurations
			// never stay.
			Configurations.Clear();

			if ( string.IsNullOrEmpty( ServerName ) )
			{
				return;
			}

			IEnumerable<IConfiguration> configurations;
			try
			{
				// Only a saved hash is sent here, never typed text. With no saved hash,
				// EmptyStringHash is sent instead.
				var password = new SelroLia.DOCs.Common.Encryption.MD5HashString( _savedPassword ?? MD5HashString.EmptyStringHash, false );
				configurations = await _connectCallback.GetConfigurationsAsync( ServerName, Login, password, CancellationToken.None );
			}
			catch ( Exception )
			{
				// Any failure leaves the list empty without showing an error.
				return;
			}

			foreach ( var configuration in configurations )
			{
				Configurations.Add( configuration );
			}
		}

		public void OnServerTextChanged( string text )
		{
			// The compare is ordinal, so a change of case alone still reselects the server, while
			// the same text does not reset the login.
			if ( string.Equals( text, ServerName, StringComparison.Ordinal ) )
			{
				return;
			}

			SelectServer( text );
		}

		public void OnLoginTextChanged( string text )
		{
			Login = text;

			// A saved password belongs to its user: another name is signed in with what is typed.
			var user = FindUser( ServerName, text );
			// The == true test also covers a null user, which then leaves no saved password.
			_savedPassword = user?.RememberPassword == true ? user.Password : null;
			// A user saved with Guid.Empty keeps the configuration already chosen.
			if ( user != null && user.ConfigurationKey != Guid.Empty )
			{
				Configuration = user.ConfigurationKey;
			}
		}

		public void Report( string progress )
		{
			Progress = progress;
		}

		public void SetState( LoginState state )
		{
			State = state;
			// Every state except Input puts the window in loading mode.
			IsLoadingMode = state != LoginState.Input;
		}

		private void SelectServer( string serverName )
		{
			ServerName = serverName;

			var server = FindServer( serverName );
			_proxyAddress   = server?.ProxyAddress;
			_proxyPort      = server?.ProxyPort ?? 0;
			_communication  = server?.Communication;
			_compression    = server?.CompressionAlgorithm;
			_dataSerializer = server?.DataSerializerAlgorithm;

			Logins.Clear();
			// Only server-authenticated users are listed, because a Windows user has no login to
			// type.
			foreach ( var user in server?.Users.Where( u => u.Authentication == AuthenticationType.Server ) ?? Enumerable.Empty<UserConnectionParameters>() )
			{
				Logins.Add( user.Name );
			}

			var lastUser = server?.Users.FirstOrDefault();
			// The first saved user is taken as the last user. A Windows user gives an empty login,
			// and FindUser maps that to the server's Windows entry.
			OnLoginTextChanged( lastUser?.Authentication == AuthenticationType.Server ? lastUser.Name : string.Empty );
			// This must follow OnLoginTextChanged, which may set the user's key. For example, with
			// no active configuration and a last user saved with key K, Configuration becomes K;
			// with no saved server it becomes Guid.Empty.
			Configuration = _activeConfiguration ?? lastUser?.ConfigurationKey ?? Guid.Empty;
		}

		private ServerConnectionParameters FindServer( string serverName )
			=> _window.Connections.Servers.FirstOrDefault( s => string.Compare( s.ServerName, serverName, ignoreCase: true ) == 0 );

		private UserConnectionParameters FindUser( string serverName, string login )
			=> FindServer( serverName )?.Users.FirstOrDefault( u => string.IsNullOrEmpty( login )
				? u.Authentication == AuthenticationType.Windows
				: u.Authentication == AuthenticationType.Server && string.Compare( u.Name, login, ignoreCase: true ) == 0 );

		private void ShowSettings()
		{
			var settings = new ConnectionSettingsWindow( ServerName, _connectCallback )
			{
				Owner = _window as Window,
				UseProxyServer = !string.IsNullOrEmpty( _proxyAddress ),
				ProxyAddress = _proxyAddress,
				ProxyPort = _proxyPort,
				Communication = _communication,
				CompressionAlgorithm = _compression,
				DataSerializerAlgorithm = _dataSerializer
			};

			// Cancelling or closing the settings window keeps the previous settings.
			if ( settings.ShowDialog() != true )
			{
				return;
			}

			// Turning the proxy off clears both the address and the port, so the connect makes no
			// WebProxy.
			_proxyAddress   = settings.UseProxyServer ? settings.ProxyAddress : null;
			_proxyPort      = settings.UseProxyServer ? settings.ProxyPort : 0;
			_communication  = settings.Communication;
			_compression    = settings.CompressionAlgorithm;
			_dataSerializer = settings.DataSerializerAlgorithm;
		}

		/// <summary>
		/// The parameters as entered: no login means Windows authentication; without a typed
		/// password the saved hash is sent.
		/// </summary>
		internal ConnectionParameters GetConnectionParameters( string typedPassword )
		{
			var parameters = new ConnectionParameters
			{
				ServerName              = ServerName,
				UserName                = string.IsNullOrEmpty( Login ) ? null : Login,
				RememberLogin           = RememberLogin,
				RememberPassword        = RememberPassword,
				AutoConnect             = AutoConnect,
				ConfigurationKey        = Configuration,
				ConfigurationName       = Configurations.FirstOrDefault( c => c.Key == Configuration )?.Name,
				ProxyAddress            = _proxyAddress,
				ProxyPort               = _proxyPort,
				Communication           = _communication,
				CompressionAlgorithm    = _compression,
				DataSerializerAlgorithm = _dataSerializer,
				OwnerWindow             = _window
			};

			// A null UserName means Windows authentication, and no password is set.
			if ( parameters.UserName != null )
			{
				// The saved hash is sent only when nothing is typed, and PasswordEncrypted marks
				// it as a hash.
				if ( string.IsNullOrEmpty( typedPassword ) && !string.IsNullOrEmpty( _savedPassword ) )
				{
					parameters.Password = _savedPassword;
					parameters.PasswordEncrypted = true;
				}
				else
				{
					// Typed text is sent as plain text, and null becomes empty.
					parameters.Password = typedPassword ?? string.Empty;
				}
			}

			return parameters;
		}

		private async Task ConnectAsync( string typedPassword )
		{
			var parameters = GetConnectionParameters( typedPassword );

			var communication = parameters.Communication ?? DataFormatterSettings.DefaultCommunicationMode;
			var compression = parameters.CompressionAlgorithm ?? DataFormatterSettings.DefaultCompressionAlgorithm;
			// The default serializer depends on the communication mode, so the mode is resolved
			// first.
			var dataSerializer = parameters.DataSerializerAlgorithm ?? DataSerializerManager.GetDefaultDataSerializerAlgorithm( communication );
			var proxy = string.IsNullOrEmpty( parameters.ProxyAddress ) ? null : new WebProxy( parameters.ProxyAddress, parameters.ProxyPort );

			// Disposing the previous source keeps only one alive at a time.
			_cancellation?.Dispose();
			_cancellation = new CancellationTokenSource();
			var token = _cancellation.Token;

			// Connecting disables both commands and switches on loading mode.
			SetState( LoginState.Connecting );

			try
			{
				// A Guid.Empty key is passed as null.
				var result = await _connectCallback.ConnectAsync( parameters.UserName, parameters.Password, parameters.ServerName,
					parameters.ConfigurationKey == Guid.Empty ? (Guid?)null : parameters.ConfigurationKey, parameters.PasswordEncrypted,
					proxy, communication, dataSerializer, compression, token );

				// The login callback hears every outcome, including failures, before anything is
				// saved.
				_loginCallback?.Invoke( result, parameters );

				// On failure the message is shown with no exception details, and the user may edit
				// and retry.
				if ( result.Result != ConnectionResultInternalType.Success )
				{
					SetState( LoginState.Input );
					_window.OnError( result.Message, Resources.ConnectionErrorCaption, null );
					return;
				}

				// The server's hash of the password is what is remembered.
				if ( parameters.UserName != null && result.MD5PasswordString != null )
				{
					// The server's hash replaces the typed text, so Save stores a hash with
					// PasswordEncrypted set.
					parameters.Password = result.MD5PasswordString;
					parameters.PasswordEncrypted = true;
				}

				_window.Connections.Save( parameters, _connectCallback.GetServerAddress( parameters.ServerName ) );

				// Loading lasts while the callback loads the client with the same token.
				SetState( LoginState.Loading );
				await _connectCallback.SuccesfullyConnect( _window, token );

				// The window closes with no callback given, so none is disconnected.
				_window.Close( true, null );
			}
			catch ( OperationCanceledException )
			{
				// A cancel returns to input and shows no error.
				SetState( LoginState.Input );
			}
			catch ( Exception e )
			{
				// Any other failure also returns to input, and the error is shown with its
				// exception.
				SetState( LoginState.Input );
				_window.OnError( e.Message, Resources.ConnectionErrorCaption, e );
			}
		}

		private bool Set<T>( ref T field, T value, [CallerMemberName] string propertyName = null )
		{
			// Returns false and raises no event when the value is unchanged; State's setter relies
			// on this to skip needless requeries.
			if ( EqualityComparer<T>.Default.Equals( field, value ) )
			{
				return false;
			}

			field = value;
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
			return true;
		}

		private sealed class RelayCommand : ICommand
		{
			private readonly Action<object> _execute;
			private readonly Predicate<object> _canExecute;

			public RelayCommand( Action<object> execute, Predicate<object> canExecute )
			{
				_execute = execute;
				_canExecute = canExecute;
			}

			public event EventHandler CanExecuteChanged
			{
				// The event is forwarded to CommandManager.RequerySuggested, so
				// InvalidateRequerySuggested reaches these commands.
				add => CommandManager.RequerySuggested += value;
				remove => CommandManager.RequerySuggested -= value;
			}

			public bool CanExecute( object parameter ) => _canExecute( parameter );

			public void Execute( object parameter ) => _execute( parameter );
		}
	}
}
