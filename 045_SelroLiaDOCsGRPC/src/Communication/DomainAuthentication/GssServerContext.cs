/*
 * Runs the server side of a GSS token exchange. Accept feeds each client token to one GssServer
 * and returns the reply, and once the exchange completes it records whether a Windows user SID was
 * obtained. The identity getters work only after completion and before disposal, and they read
 * what the wrapped server resolved. LdapUrl comes from the second constructor or the property, and
 * only GetLinuxUserId checks it.
 */
using GssKerberos.Gss;
using System;

namespace SelroLia.DOCs.GRPC.Communication.DomainAuthentication
{
	/// <summary>
	/// Аутентификация пользователей через AD или LDAP на основе Linux-библиотек
	/// </summary>
	internal class GssServerContext : IAuthServerContext, IDisposable
	{
		#region private fields
		private readonly GssServer _gssServer;
		private bool _disposedValue;
		#endregion

		#region public properties
		/// <inheritdoc/>
		public string LdapUrl { get; set; } = string.Empty;
		#endregion

		/// <summary>
		/// Конструктор для Windows-сервера
		/// </summary>
		public GssServerContext()
		{
			_gssServer = new GssServer();
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="ldapUrl">Адрес LDAP</param>
		public GssServerContext(string ldapUrl) : this()
		{
			LdapUrl = ldapUrl;
		}

		#region public methods
		/// <inheritdoc/>
		public bool Completed { get; private set; }

		/// <inheritdoc/>
		public bool IsWindowsDomain { get; private set; }

		/// <inheritdoc/>
		public byte[] Accept(byte[] token)
		{
			var returnToken = _gssServer.Accept(token);

			if (_gssServer.Completed)
			{
				Completed = true;
				// A non-empty SID from the wrapped server marks the peer as a Windows domain user,
				// and a null or empty SID leaves this false.
				IsWindowsDomain = !string.IsNullOrEmpty(_gssServer.WindowsUserSid);
				return returnToken!;
			}
			else
			{
				Completed = false;
				// Before completion, a null reply token counts as a failure because the client
				// would have nothing to continue with.
				return returnToken ?? throw new InvalidOperationException("Token confirmation error on the server");
			}
		}

		/// <inheritdoc/>
		public string GetWindowsUserSid()
		{
			if (_disposedValue)
				throw new InvalidOperationException("Disposed");

			if (!Completed)
				throw new InvalidOperationException("Аутентификация не выполнена");

			return _gssServer.WindowsUserSid;
		}

		/// <inheritdoc/>
		public string GetLinuxUserId()
		{
			if (_disposedValue)
				throw new InvalidOperationException("Disposed");

			if (!Completed)
				throw new InvalidOperationException("Аутентификация не выполнена");

			if (string.IsNullOrEmpty(LdapUrl))
				throw new InvalidOperationException("Не задан адрес LDAP");

			if (string.IsNullOrEmpty(_gssServer.Principal))
				throw new InvalidOperationException("Principal неизвестен");

			throw new NotSupportedException();
		}
		#endregion

		#region IDisposable Support
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					_gssServer.Dispose();
				}

				_disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
