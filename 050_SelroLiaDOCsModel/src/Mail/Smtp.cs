/*
 * Outgoing mail server settings, built the same way as IMap. Setters mark the object modified only
 * on a real change, passwords are stored encrypted through IMap.SetBytePassword, Clone clears the
 * modified flag, and ToServerSettings writes the encrypted password back to an SmtpSettings.
 * DecryptPassword is the shared reverse step that both classes use to compare plaintext. Turning
 * off UseAuthentication, or turning on AuthenticationAsIncomingMail, clears the stored
 * credentials.
 */
using System.Security.Cryptography;
using System.Text;

using SelroLia.DOCs.Common.Mail;
using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
	public class Smtp
	{
		public Smtp(SmtpSettings data)
		{
			_serverName = data.ServerName;
			_login = data.Login;
			_password = data.Password;
			_useSSL = data.UseSSL;
			_useAuthentication = data.UseAuthentication;
			_authenticationType = data.AuthenticationType;
			_authenticationAsIncomingMail = data.AuthenticationAsIncomingMail;
			_port = data.Port;
			_copyToSent = data.CopyToSent;
			_askPassword = data.AskPassword;
		}

		/// <summary>
		/// Instances made this way default to using the incoming mail authentication; the public
		/// constructor takes that flag from the data.
		/// </summary>
		internal Smtp()
		{
			_authenticationAsIncomingMail = true;
		}

		public string SessionPassword
		{
			get => _sessionPassword is { Length: > 0 } ? "********" : string.Empty;
			set
			{
				if (value == null)
				{
					value = string.Empty;
				}

				if (value == DecryptPassword(_sessionPassword))
				{
					return;
				}

				IMap.SetBytePassword(value, ref _sessionPassword);
				SetModified();
			}
		}

		public bool AskPassword
		{
			get => _askPassword;
			set
			{
				if (_askPassword == value)
				{
					return;
				}

				_askPassword = value;
				SetModified();
			}
		}

		public string ServerName
		{
			get => _serverName;
			set 
			{
				if (_serverName == value)
				{
					return;
				}

				_serverName = value;
				SetModified();
			}
		}

		public string Login 
		{ 
			get => _login;
			set 
			{
				if (_login == value) 
				{
					return;
				}

				_login = value;
				SetModified();
			}
		}

		public string Password 
		{
			get => _password is { Length: > 0 } ? "********" : string.Empty;
			set
			{
				if (value == null)
				{
					value = string.Empty;
				}

				if (value == DecryptPassword(_password))
				{
					return;
				}

				IMap.SetBytePassword(value, ref _password);
				SetModified();
			}
		}

		internal byte[] _password;
		internal byte[] _sessionPassword;

		/// <summary>
		/// Reverses SetBytePassword: it decrypts with the RC2 decryptor and decodes the result as
		/// UTF-16. Null or empty bytes give an empty string.
		/// </summary>
		internal static string DecryptPassword(byte[] password)
		{
			if (password == null || password.Length == 0)
			{
				return string.Empty;
			}

			using (ICryptoTransform cryptoTransform = SmtpServerSettings.GetRC2().CreateDecryptor())
			{
				return Encoding.Unicode.GetString(cryptoTransform.TransformFinalBlock(password, 0, password.Length));
			}
		}

		public bool UseSSL
		{
			get => _useSSL;
			set
			{
				if (_useSSL == value)
				{
					return;
				}

				_useSSL = value;
				SetModified();
			}
		}

		public bool UseAuthentication 
		{
			get => _useAuthentication;
			set
			{
				if (_useAuthentication == value) 
				{
					return;
				}

				_useAuthentication = value;

				// Turning authentication off clears the login and stored password; the session
				// password is kept. Turning it back on does not restore them.
				if (!_useAuthentication)
				{
					_login = null;
					_password = null;
				}

				SetModified();
			}
		}

		public bool CopyToSent 
		{
			get => _copyToSent;
			set
			{
				if (_copyToSent == value) 
				{
					return;
				}

				_copyToSent = value;
				SetModified();
			}
		}
		
		/// <summary>
		/// The comparison runs before null is normalized. Example: with "" stored, setting null
		/// passes the check, stores "" again and marks the object modified.
		/// </summary>
		public string AuthenticationType
		{
			get => _authenticationType;
			set
			{
				if (_authenticationType == value)
				{
					return;
				}
				
				if (value == null)
				{
					value = string.Empty;
				}

				_authenticationType = value;
				SetModified();
			}
		}

		public bool AuthenticationAsIncomingMail 
		{
			get => _authenticationAsIncomingMail;
			set
			{
				if (_authenticationAsIncomingMail == value)
				{
					return;
				}

				_authenticationAsIncomingMail = value;

				// Switching to incoming-mail authentication clears the login and password and
				// resets AskPassword directly, without going through its setter. The session
				// password is kept.
				if (_authenticationAsIncomingMail) 
				{
					_login = null;
					_password = null;
					_askPassword = false;
				}

				SetModified();
			}
		}

		public int Port
		{
			get => _port;
			set
			{
				if (_port == value)
				{
					return;
				}

				_port = value;
				SetModified();
			}
		}

		/// <summary>
		/// True only when both the server name and the login are null or empty.
		/// </summary>
		public bool IsEmpty => string.IsNullOrEmpty(ServerName) && string.IsNullOrEmpty(Login);

		public bool IsModified => _isModified;

		/// <summary>
		/// The copy shares the password arrays and starts unmodified.
		/// </summary>
		public Smtp Clone()
		{
			return new Smtp
			{
				_askPassword = _askPassword,
				_authenticationAsIncomingMail = _authenticationAsIncomingMail,
				_useSSL = _useSSL,
				_serverName = _serverName,
				_port = _port,
				_password = _password,
				_authenticationType = _authenticationType,
				_copyToSent = _copyToSent,
				_isModified = false,
				_login = _login,
				_sessionPassword = _sessionPassword,
				_useAuthentication = _useAuthentication
			};
		}

		private void SetModified()
		{
			_isModified = true;
		}

		/// <summary>
		/// The encrypted bytes are sent rather than the masked Password; the session password is
		/// not included.
		/// </summary>
		public SmtpSettings ToServerSettings()
		{
			return new SmtpSettings
			{
				AskPassword = this.AskPassword,
				ServerName = this.ServerName,
				Login = this.Login,
				Password = this._password,
				Port = this.Port,
					
				UseSSL = this.UseSSL,
				UseAuthentication = this.UseAuthentication,
				AuthenticationType = this.AuthenticationType,
				AuthenticationAsIncomingMail = this.AuthenticationAsIncomingMail,
					
				CopyToSent = this.CopyToSent
			};
		}

		/// <summary>
		/// The default for instances made with the internal constructor; the public constructor
		/// overwrites it from the settings.
		/// </summary>
		private int _port = 25;

		private string _serverName;
		private string _login;
		private bool _useSSL;
		private bool _useAuthentication;
		private bool _isModified;
		private bool _authenticationAsIncomingMail;
		private string _authenticationType;
		private bool _copyToSent;
		private bool _askPassword;
	}
}
