/*
 * Wraps an SSPI client security context so a caller can run a token exchange with a server one
 * round at a time. The constructor uses Kerberos credentials of the current user when an SPN is
 * given, or Negotiate when it is null or empty, and rejects non-Windows platforms. Each Initiate
 * call passes in the server's latest token and returns the next token to send, and Completed turns
 * true once the library reports OK.
 */
using NSspi;
using NSspi.Contexts;
using NSspi.Credentials;
using System;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.GRPC.Communication.DomainAuthentication
{
	/// <summary>
	/// Реализует принцип аутентификации с технологией SSPI
	/// </summary>
	internal class SspiClientContext : IAuthClientContext, IDisposable
	{
		private const ContextAttrib _clientAttributes =
			ContextAttrib.InitIntegrity | ContextAttrib.ReplayDetect | ContextAttrib.SequenceDetect |
			ContextAttrib.MutualAuth | ContextAttrib.Delegate | ContextAttrib.Confidentiality;

		private readonly ClientContext _clientContext;
		private bool _disposedValue;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="servicePrincipalName">Целевой SPN сервера</param>
		public SspiClientContext(string servicePrincipalName)
		{
			var credential = new ClientCurrentCredential(string.IsNullOrEmpty(servicePrincipalName) ? "Negotiate" : "Kerberos");

			_clientContext = new ClientContext(credential, servicePrincipalName, _clientAttributes);

			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				throw new InvalidOperationException("Only Windows");
		}

		#region public methods
		/// <inheritdoc/>
		public bool Completed { get; private set; }

		/// <inheritdoc/>
		public byte[] Initiate(byte[] token)
		{
			if (_disposedValue)
				throw new InvalidOperationException("disposed");

			var ss = _clientContext.Init(token, out var outToken);

			// OK ends the exchange and returns the final token for the server, or an empty array
			// when there is none.
			if (ss == SecurityStatus.OK)
			{
				Completed = true;
				return outToken ?? Array.Empty<byte>();
			}
			else
			{
				Completed = false;

				// ContinueNeeded means the server must answer again; every other status ends the
				// exchange with an exception.
				if (ss == SecurityStatus.ContinueNeeded)
				{
					return outToken!;
				}
				else
				{
					throw new InvalidOperationException("Ошибка аутентификации");
				}
			}
		}
		#endregion

		#region IDisposable Support
		/// <summary>
		/// The flag makes repeated calls no-ops, and it also makes any later Initiate call throw.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					_clientContext.Dispose();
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
