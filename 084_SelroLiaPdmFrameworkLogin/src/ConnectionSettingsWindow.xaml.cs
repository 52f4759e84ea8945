/*
 * Dialog for advanced connection settings: proxy address and port, communication mode, compression
 * and data serializer. The constructor asks the connect callback which options the named server
 * supports, then fills each combo box with a leading "by default" entry whose value is null,
 * followed by the supported values. The public properties read and write those selections, with
 * null meaning the default entry. On OK, the closing handler refuses to close while a proxy is
 * enabled without an address. The window also implements the Windows Forms IWin32Window, so it can
 * be passed as an owner to Windows Forms APIs.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Connection;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.PdmFramework.Login.Properties;

namespace SelroLia.PdmFramework.Login
{
	public partial class ConnectionSettingsWindow : System.Windows.Forms.IWin32Window
	{
		/// <summary>
		/// InitializeServer must run before the item arrays are added to the combo boxes; index 0
		/// is then the default entry.
		/// </summary>
		internal ConnectionSettingsWindow( string serverName, IConnectCallback connectCallback )
		{
			DXHelper.DisableDXStyling( this );

			InitializeComponent();
			Icon = Icons.WorkflowOpen.ToImageSource();

			_winInteropHelper = new WindowInteropHelper( this );
			_serverName = serverName;
			_connectCallback = connectCallback;

			InitializeServer();

			foreach ( var item in _communicationItems )
			{
				_communicationEdit.Items.Add( item );
			}

			foreach ( var item in _compressionItems )
			{
				_compressionEdit.Items.Add( item );
			}

			foreach ( var item in _dataSerializerItems )
			{
				_dataSerializerEdit.Items.Add( item );
			}

			_communicationEdit.SelectedIndex = 0;
			_compressionEdit.SelectedIndex = 0;
			_dataSerializerEdit.SelectedIndex = 0;
		}

		public bool UseProxyServer
		{
			get { return _useProxyCheck.IsChecked ?? false; }
			set { _useProxyCheck.IsChecked = value; }
		}

		public string ProxyAddress
		{
			get { return _addressEdit.Text; }
			set { _addressEdit.Text = value; }
		}

		public int ProxyPort
		{
			// Parses the text box; text that is not an integer makes Convert.ToInt32 throw.
			get { return Convert.ToInt32( _portEdit.Text ); }
			set { _portEdit.Text = value.ToString(); }
		}

		public CommunicationMode? Communication
		{
			get 
			{
				var communicationItem = _communicationEdit.SelectedItem as CommunicationItem;
				return communicationItem?.Value;
			}
			// Null matches the default entry, and a value the server does not offer falls back to
			// index 0, which is also the default entry.
			set 
			{
				var communicationItem = _communicationEdit.Items.OfType<CommunicationItem>().FirstOrDefault( i => i.Value == value );
				if ( communicationItem == null )
				{
					_communicationEdit.SelectedIndex = 0;
				}
				else
				{
					_communicationEdit.SelectedItem = communicationItem;
				}
			}
		}

		public CompressionAlgorithm? CompressionAlgorithm
		{
			get 
			{
				var compressionItem = _compressionEdit.SelectedItem as CompressionItem;
				return compressionItem?.Value;
			}
			// Same lookup as Communication: null or an unoffered value selects the default entry.
			set 
			{
				var compressionItem = _compressionEdit.Items.OfType<CompressionItem>().FirstOrDefault( i => i.Value == value );
				if ( compressionItem == null )
				{
					_compressionEdit.SelectedIndex = 0;
				}
				else
				{
					_compressionEdit.SelectedItem = compressionItem;
				}
			}
		}

		public DataSerializerAlgorithm? DataSerializerAlgorithm
		{
			get 
			{
				var dataSerializerItem = _dataSerializerEdit.SelectedItem as DataSerializerItem;
				return dataSerializerItem?.Value;
			}
			// Same lookup as Communication: null or an unoffered value selects the default entry.
			set 
			{
				var dataSerializerItem = _dataSerializerEdit.Items.OfType<DataSerializerItem>().FirstOrDefault( i => i.Value == value );
				if ( dataSerializerItem == null )
				{
					_dataSerializerEdit.SelectedIndex = 0;
				}
				else
				{
					_dataSerializerEdit.SelectedItem = dataSerializerItem;
				}
			}
		}

		private void InitializeServer()
		{
			// Without a callback or a server description, every enum value is offered.
			var serverDescription = _connectCallback?.GetServerDescription( _serverName );

			// A server that fixes its communication mode offers only that mode.
			var communicationModes = serverDescription?.Communication is null ? 
				AdvancedEnumsExtensions.EnumHelper<CommunicationMode>.AllValues : new [] { serverDescription.Communication.Value };

			var compressionAlghoritms = serverDescription?.CompressionAlgorithms ?? AdvancedEnumsExtensions.EnumHelper<CompressionAlgorithm>.AllValues;
			var dataSerializerAlgorithms = serverDescription?.DataSerializerAlgorithms ?? AdvancedEnumsExtensions.EnumHelper<DataSerializerAlgorithm>.AllValues;

			var communicationDefault = serverDescription?.Communication ?? DataFormatterSettings.DefaultCommunicationMode;
			var compressionAlgorithmDefault = DataFormatterSettings.DefaultCompressionAlgorithm;
			
			// The default label must name an algorithm the server supports, so compression falls
			// back to None.
			if ( !compressionAlghoritms.Contains( compressionAlgorithmDefault ) )
			{
				compressionAlgorithmDefault = SelroLia.DOCs.Common.CompressionAlgorithm.None;
			}

			var dataSerializerAlgorithmDefault = DataFormatterSettings.DefaultDataSerializerAlgorithm;

			// An unsupported serializer default is replaced by the default serializer for the
			// chosen communication mode.
			if ( !dataSerializerAlgorithms.Contains( dataSerializerAlgorithmDefault ) )
			{
				dataSerializerAlgorithmDefault = DataSerializerManager.GetDefaultDataSerializerAlgorithm( communicationDefault );
			}

			var communicationDefaultString = string.Format( Properties.Resources.ByDefaultTemplate, communicationDefault.EnumToString() );
			var compressionAlgorithmDefaultString = string.Format( Properties.Resources.ByDefaultTemplate, compressionAlgorithmDefault.GetName() );
			var dataSerializerAlgorithmDefaultString = string.Format( Properties.Resources.ByDefaultTemplate, dataSerializerAlgorithmDefault.GetName() );

			// The item classes do not override equality, so Union keeps every item and acts as a
			// concatenation with the default entry first.
			_communicationItems = new[] { new CommunicationItem( communicationDefaultString ) }.Union(
				communicationModes.Select( c => new CommunicationItem( c ) ) ).ToArray();

			_compressionItems = new[] { new CompressionItem( compressionAlgorithmDefaultString ) }.Union(
				compressionAlghoritms.Select( a => new CompressionItem( a ) ) ).ToArray();

			_dataSerializerItems = new[] { new DataSerializerItem( dataSerializerAlgorithmDefaultString ) }.Union( 
				dataSerializerAlgorithms.Select( a => new DataSerializerItem( a ) ) ).ToArray();
		}

		#region Обработчики событий

		private void OnWindowLoaded( object sender, RoutedEventArgs e )
		{
			UpdateControlsState();
		}

		private void UpdateControlsState()
		{
			// Proxy address and port are editable only while the proxy check box is set.
			_addressEdit.IsEnabled = UseProxyServer;
			_portEdit.IsEnabled = UseProxyServer;

		}

		private void OnUseProxyCheckedChanged( object sender, RoutedEventArgs e )
		{
			UpdateControlsState();
		}

		private void OnBtOkClick( object sender, RoutedEventArgs e )
		{
			// Window_Closing still validates the input and can keep the window open.
			DialogResult = true;
			Close();
		}

		private void OnBtCancelClick( object sender, RoutedEventArgs e )
		{
			DialogResult = false;
			Close();
		}

		#endregion

		private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			// Only OK is validated; Cancel always closes.
			if ( DialogResult == true && UseProxyServer && string.IsNullOrWhiteSpace( ProxyAddress ) )
			{
				MessageBox.Show( this, Properties.Resources.ProxyAddressIsNotSpecifiedMessage, Title, MessageBoxButton.OK, MessageBoxImage.Hand );
				e.Cancel = true;
			}
		}

		#region IWin32Window members

		public IntPtr Handle
		{
			// Zero until the window's native handle exists, that is, before it is shown.
			get { return _winInteropHelper.Handle; }
		}

		#endregion

		private readonly WindowInteropHelper _winInteropHelper;
		private readonly string _serverName;
		private readonly IConnectCallback _connectCallback;
		private CommunicationItem[] _communicationItems;
		private CompressionItem[] _compressionItems;
		private DataSerializerItem[] _dataSerializerItems;

		private void OnPortEditPreviewTextInput( object sender, TextCompositionEventArgs e )
		{
			// Only the first character of each text input is checked; anything that is not a digit
			// is rejected.
			if ( !char.IsDigit( e.Text, 0 ) )
			{
				e.Handled = true;
			}
		}
	}

	/// <summary>
	/// Combo box entry: the name-only constructor builds the "by default" entry with a null Value,
	/// and the enum constructor builds a concrete mode shown by its display name.
	/// </summary>
	public sealed class CommunicationItem
	{
		internal CommunicationItem( string name )
		{
			Name = name;
		}

		internal CommunicationItem( CommunicationMode algorithm )
		{
			Name = algorithm.EnumToString();
			Value = algorithm;
		}

		public string Name { get; }
		public CommunicationMode? Value { get; }

		/// <summary>
		/// The combo boxes display this text.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Same shape as CommunicationItem, for compression algorithms.
	/// </summary>
	public sealed class CompressionItem
	{
		internal CompressionItem( string name )
		{
			Name = name;
		}

		internal CompressionItem( CompressionAlgorithm algorithm )
		{
			Name = algorithm.GetName();
			Value = algorithm;
		}

		public string Name { get; }
		public CompressionAlgorithm? Value { get; }

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Same shape as CommunicationItem, for data serializer algorithms.
	/// </summary>
	public sealed class DataSerializerItem
	{
		internal DataSerializerItem( string name )
		{
			Name = name;
		}

		internal DataSerializerItem( DataSerializerAlgorithm algorithm )
		{
			Name = algorithm.GetName();
			Value = algorithm;
		}

		public string Name { get; }
		public DataSerializerAlgorithm? Value { get; }

		public override string ToString()
		{
			return Name;
		}
	}
}
