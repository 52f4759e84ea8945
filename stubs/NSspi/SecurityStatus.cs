// Stand-in for the NSspi library (SSPI wrapper, Windows only): only the members 045 calls.
namespace NSspi
{
	/// <summary>
	/// SSPI status codes used by the callers.
	/// </summary>
	public enum SecurityStatus : uint
	{
		OK = 0x00000000,
		ContinueNeeded = 0x00090312,
		LogonDenied = 0x8009030C,
		Unsupported = 0x80090302,
	}
}
