// Stand-in for the NSspi library (SSPI wrapper, Windows only): only the members 045 calls.
// There is no SSPI here: constructing a context works (the callers check the platform right
// after), every token exchange fails with SSPIException(Unsupported).
using System;
using System.Security.Principal;
using NSspi.Credentials;

namespace NSspi.Contexts
{
	public abstract class Context : IDisposable
	{
		protected Context(Credential credential)
		{
			Credential = credential ?? throw new ArgumentNullException(nameof(credential));
		}

		public Credential Credential { get; }

		protected static SSPIException NotSupported()
		{
			return new SSPIException("SSPI is available on Windows only", SecurityStatus.Unsupported);
		}

		public void Dispose()
		{
		}
	}

	public class ClientContext : Context
	{
		public ClientContext(Credential credential, string serverPrinc, ContextAttrib requestedAttribs)
			: base(credential)
		{
		}

		public SecurityStatus Init(byte[] serverToken, out byte[] outToken)
		{
			outToken = null;
			throw NotSupported();
		}
	}

	public class ServerContext : Context
	{
		public ServerContext(Credential cred, ContextAttrib requestedAttribs, bool impersonationSetsThreadPrinciple)
			: base(cred)
		{
		}

		public SecurityStatus AcceptToken(byte[] clientToken, out byte[] nextToken)
		{
			nextToken = null;
			throw NotSupported();
		}

		public IIdentity GetRemoteIdentity()
		{
			throw NotSupported();
		}
	}
}
