using System.Diagnostics;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Trace lines of the mail model, written to the debug output in debug builds.
	/// </summary>
	internal static class Debug
	{
		[Conditional("DEBUG")]
		public static void WriteLineIfConnectionLWD(string message)
		{
			System.Diagnostics.Debug.WriteLine(message, "Mail");
		}
	}
}
