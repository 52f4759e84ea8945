/*
 * Runs the server side of an SSPI token exchange through NSspi on Windows, using the current
 * process credentials with the Negotiate package. Accept passes each client token to one server
 * context and returns the reply. On completion it checks whether the remote identity is a Windows
 * account with a SID. GetWindowsUserSid reads that identity again after completion, while LdapUrl
 * and GetLinuxUserId always return empty strings here.
 */
using NSspi;
using NSspi.Contexts;
using NSspi.Credentials;
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SelroLia.DOCs.GRPC.Communication.DomainAuthentication
{
	/// <summary>
	/// Реализует принцип аутентификации с технологией SSPI
	/// </summary>
	internal class SspiServerContext : IAuthServerContext, IDisposable
	{
		/// <summary>
		/// Mirrors the client's requested attributes, with AcceptIntegrity in place of
		/// InitIntegrity.
		/// </summary>
		private const ContextAttrib _serverAttributes =
			ContextAttrib.AcceptIntegrity | ContextAttrib.ReplayDetect | ContextAttrib.SequenceDetect |
			ContextAttrib.MutualAuth | ContextAttrib.Delegate | ContextAttrib.Confidentiality;

		private readonly ServerContext _serverContext;
		private bool _disposedValue;

		/// <summary>
		/// Конструктор
		/// </summary>
		public SspiServerContext()
		{
			var credential = new ServerCurrentCredential("Negotiate");

			_serverContext = new ServerContext(credential, _serverAttributes, true);

			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				throw new InvalidOperationException("Only Windows");
		}

		#region public methods
		/// <inheritdoc/>
		public bool Completed { get; private set; }

		/// <inheritdoc/>
		public bool IsWindowsDomain { get; private set; }

		/// <inheritdoc/>
		public string LdapUrl => string.Empty;

		/// <inheritdoc/>
		public byte[] Accept(byte[] token)
		{
			if (_disposedValue)
				throw new InvalidOperationException("disposed");

			var ss = _serverContext.AcceptToken(token, out var returnToken);
			
			if (ss == SecurityStatus.OK)
			{
				Completed = true;
				IsWindowsDomain = GetIsWindowsDomain(_serverContext);
				// The reply is returned even on OK, so a final token, if the package produced one,
				// still reaches the client.
				return returnToken!;
			}
			else
			{
				Completed = false;

				if (ss == SecurityStatus.ContinueNeeded)
					return returnToken!;
				else
					throw new ArgumentNullException("Token confirmation error on the server");
			}
		}

		private static bool GetIsWindowsDomain(ServerContext serverContext)
		{
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				return false;

			// True only when the remote identity is a WindowsIdentity with a non-null user SID;
			// any other identity type or a missing SID gives false.
			return (serverContext.GetRemoteIdentity() as WindowsIdentity)?.User != null;
		}

		/// <inheritdoc/>
		public string GetWindowsUserSid()
		{
			if (_disposedValue)
				throw new InvalidOperationException("disposed");

			if (!Completed)
				throw new InvalidOperationException("Аутентификация не выполнена");

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				return (_serverContext.GetRemoteIdentity() as WindowsIdentity)?.User?.ToString() ?? string.Empty;
			else
				return string.Empty;
		}

		public string GetLinuxUserId()
		{
			return string.Empty;
		}
		#endregion

		#region IDisposable Support
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				if (disposing)
				{
					_serverContext.Dispose();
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
