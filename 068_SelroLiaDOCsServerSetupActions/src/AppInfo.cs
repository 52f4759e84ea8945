using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Application facts that setup messages name.
	/// </summary>
	internal static class AppInfo
	{
		/// <summary>
		/// Product name as messages show it (e.g. "database ... is not a database of ...").
		/// </summary>
		public static string ProductName => ProductDetails.FullName;
	}
}
