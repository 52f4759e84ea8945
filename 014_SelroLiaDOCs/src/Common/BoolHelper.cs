namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Boolean values as log lines show them.
	/// </summary>
	public static class BoolHelper
	{
		/// <summary>
		/// A check box: "[x]" for true, "[ ]" for false.
		/// </summary>
		public static string AsCheckable(this bool value) => value ? "[x]" : "[ ]";

		/// <summary>
		/// "Yes" or "No".
		/// </summary>
		public static string AsReadable(this bool value) => value ? "Yes" : "No";
	}
}
