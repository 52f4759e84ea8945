// Stand-in for the GssKerberos library (GSS-API Kerberos wrapper): only the members 045 calls.
// No Kerberos is set up here: the objects can be created, every token exchange fails.
using System;

namespace GssKerberos.Gss
{
	public sealed class GssClient : IDisposable
	{
		public GssClient(string principal)
		{
			Principal = principal;
		}

		public string Principal { get; }

		public bool Completed { get; private set; }

		public byte[] Initiate(byte[] token)
		{
			throw new NotSupportedException("GSS Kerberos is not available");
		}

		public void Dispose()
		{
		}
	}

	public sealed class GssServer : IDisposable
	{
		public bool Completed { get; private set; }

		public string Principal { get; private set; }

		public string WindowsUserSid { get; private set; }

		public byte[] Accept(byte[] token)
		{
			throw new NotSupportedException("GSS Kerberos is not available");
		}

		public void Dispose()
		{
		}
	}
}
