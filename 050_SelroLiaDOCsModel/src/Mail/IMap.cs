/*
 * Holds the incoming mail server settings in the model layer. It is filled from an IMapSettings
 * and written back through ToServerSettings. Every setter compares the new value with the current
 * one and sets the modified flag only when something changed, so IsModified means a real edit
 * happened; Clone gives a copy with the flag cleared. Passwords are kept only as encrypted bytes:
 * setters encrypt with the RC2 transform from SmtpServerSettings, getters return a mask, and
 * comparisons decrypt through Smtp.DecryptPassword. AskPassword decides whether the stored
 * password or the session password is kept.
 */
using System.Security.Cryptography;
using System.Text;

using SelroLia.DOCs.Common.Mail;
using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
	public class IMap
	{
		public IMap(IMapSettings data)
		{
			this._serverName = data.ServerName;
			this._login = data.Login;
			this._password = data.Password;
			this._port = data.Port;
			this._sslMode = data.SSLMode.ToModel();
			this._moveToDeleted = data.MoveToDeleted;
			this._askPassword = data.AskPassword;
		}

		internal IMap()
		{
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

		public string SessionPassword
		{
			// The plaintext is never returned: any stored bytes give eight asterisks, and null or
			// empty bytes give an empty string.
			get => _sessionPassword is { Length: > 0 } ? "********" : string.Empty;
			set
			{
				if (value == null)
				{
					value = string.Empty;
				}

				// The comparison is on plaintext. DecryptPassword turns null bytes into an empty
				// string, so setting null or empty when nothing is stored changes nothing and does
				// not mark the object modified.
				if (value == Smtp.DecryptPassword(_sessionPassword))
				{
					return;
				}

				SetBytePassword(value, ref _sessionPassword);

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

				if (value == Smtp.DecryptPassword(_password))
				{
					return;
				}

				SetBytePassword(value, ref _password);

				SetModified();
			}
		}

		internal byte[] _password;
		internal byte[] _sessionPassword;

		/// <summary>
		/// Encodes the string as UTF-16 and encrypts it with a new RC2 encryptor, replacing the
		/// array behind the reference. The ref parameter lets this one helper fill either password
		/// field here and in Smtp.
		/// </summary>
		internal static void SetBytePassword(string newPassword, ref byte[] password)
		{
			using (ICryptoTransform cryptoTransform = SmtpServerSettings.GetRC2().CreateEncryptor())
			{
				var passwordToEncrypt = Encoding.Unicode.GetBytes(newPassword);
				password = cryptoTransform.TransformFinalBlock(passwordToEncrypt, 0, passwordToEncrypt.Length);
			}
		}
		
		/// <summary>
		/// Takes bytes that are already encrypted as they are, with no comparison, so it always
		/// marks the object modified.
		/// </summary>
		internal void SetPassword(byte[] password)
		{
			_password = password;

			SetModified();
		}

		public SSLMode SSLMode
		{
			get => _sslMode;
			set
			{
				if (_sslMode == value)
				{
					return;
				}

				_sslMode = value;
				SetModified();
			}
		}

		public bool MoveToDeleted
		{
			get => _moveToDeleted;
			set
			{
				if (_moveToDeleted == value)
				{
					return;
				}

				_moveToDeleted = value;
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

		public bool IsEmpty => string.IsNullOrEmpty(ServerName) && string.IsNullOrEmpty(Login);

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

				// Turning AskPassword on drops the stored password; turning it off drops the
				// session password. Only one of the two is kept at a time.
				if (_askPassword)
				{
					_password = null;
				}
				else
				{
					_sessionPassword = null;
				}

				SetModified();
			}
		}

		public bool IsModified
		{
			get => _isModified;
		}

		/// <summary>
		/// The copy shares the same password arrays. The setters here always assign a new array
		/// rather than writing into the old one.
		/// </summary>
		public IMap Clone()
		{
			return new IMap
			{
				_sessionPassword = _sessionPassword,
				_askPassword = _askPassword,
				_login = _login,
				_isModified = false,
				_moveToDeleted = _moveToDeleted,
				_password = _password,
				_port = _port,
				_serverName = _serverName,
				_sslMode = _sslMode
			};
		}

		private void SetModified()
		{
			_isModified = true;
		}

		/// <summary>
		/// Sends the encrypted bytes, not the masked Password text. The session password is not
		/// included.
		/// </summary>
		public IMapSettings ToServerSettings()
		{
			return new IMapSettings
			{
				ServerName = ServerName,
				Login = Login,
				Password = _password,
				Port = Port,
				SSLMode = SSLMode.ToServer(),
				AskPassword = AskPassword,
				MoveToDeleted = MoveToDeleted
			};
		}
		
		/// <summary>
		/// Used by instances made with the internal constructor; the public constructor overwrites
		/// it from the settings.
		/// </summary>
		private int _port = 110;

		private string _serverName;
		private string _login;
		private SSLMode _sslMode;
		private bool _isModified;
		private bool _moveToDeleted;
		private bool _askPassword;
	}
}
