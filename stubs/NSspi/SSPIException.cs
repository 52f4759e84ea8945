// Stand-in for the NSspi library (SSPI wrapper, Windows only): only the members 045 calls.
using System;

namespace NSspi
{
	public class SSPIException : Exception
	{
		public SSPIException(string message, SecurityStatus errorCode)
			: base(message)
		{
			ErrorCode = errorCode;
		}

		public SecurityStatus ErrorCode { get; }
	}
}
