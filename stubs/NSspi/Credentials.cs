// Stand-in for the NSspi library (SSPI wrapper, Windows only): only the members 045 calls.
// SSPI does not exist off Windows; the credentials only keep the package name.
using System;

namespace NSspi.Credentials
{
	public abstract class Credential : IDisposable
	{
		protected Credential(string package)
		{
			PackageName = package;
		}

		public string PackageName { get; }

		public void Dispose()
		{
		}
	}

	public class ClientCurrentCredential : Credential
	{
		public ClientCurrentCredential(string package) : base(package)
		{
		}
	}

	public class ServerCurrentCredential : Credential
	{
		public ServerCurrentCredential(string package) : base(package)
		{
		}
	}
}
