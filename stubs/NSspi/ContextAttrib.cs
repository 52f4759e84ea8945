// Stand-in for the NSspi library (SSPI wrapper, Windows only): only the members 045 calls.
using System;

namespace NSspi.Contexts
{
	/// <summary>
	/// SSPI context request flags (ISC_REQ_* / ASC_REQ_* values).
	/// </summary>
	[Flags]
	public enum ContextAttrib
	{
		Zero = 0,
		Delegate = 0x00000001,
		MutualAuth = 0x00000002,
		ReplayDetect = 0x00000004,
		SequenceDetect = 0x00000008,
		Confidentiality = 0x00000010,
		InitIntegrity = 0x00010000,
		AcceptIntegrity = 0x00020000,
	}
}
