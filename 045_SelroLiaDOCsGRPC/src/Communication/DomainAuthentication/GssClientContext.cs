using GssKerberos.Gss;
using System;

namespace SelroLia.DOCs.GRPC.Communication.DomainAuthentication
{
	/// <summary>
	/// Аутентификация пользователя через AD или LDAP на основе Linux-библиотек
	/// </summary>
	internal class GssClientContext : IAuthClientContext, IDisposable
	{
		private readonly GssClient _client;

		private bool _disposedValue;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="servicePrincipalName">SPN сервера</param>
		public GssClientContext(string servicePrincipalName)
		{
			_client = new GssClient(servicePrincipalName);
		}

		/// <inheritdoc/>
		public bool Completed { get; private set; }

		/// <inheritdoc/>
		public byte[] Initiate(byte[] token)
		{
			if (_disposedValue)
				throw new InvalidOperationException("disposed");

			// The library call advances the exchange one step and updates its own completion
			// state, which is read right after.
			var tmpToken = _client.Initiate(token);

			// On completion the final token from the library is returned for the server, or an
			// empty array when there is none, so empty means nothing more to send.
			if (_client.Completed)
			{
				Completed = true;
				return tmpToken ?? Array.Empty<byte>();
			}
			else
			{
				// Before completion every step must yield a token for the server; null ends the
				// exchange with an error.
				if (tmpToken == null)
					throw new InvalidOperationException("Authentication error");

				return tmpToken;
			}
		}

		#region IDisposable Support
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					_client.Dispose();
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
