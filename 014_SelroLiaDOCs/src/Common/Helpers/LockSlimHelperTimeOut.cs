namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// 60000 ms is one minute. A TryEnter given this timeout returns false once it elapses instead
	/// of blocking indefinitely.
	/// </summary>
	internal static class LockSlimHelperTimeOut
	{
		/// <summary>
		/// The timeout ReadLockSlimHelper and WriteLockSlimHelper use when none is given, in ms.
		/// </summary>
		internal const int DefaultTryEnterMillisecondsTimeOut = 60000;
	}
}
