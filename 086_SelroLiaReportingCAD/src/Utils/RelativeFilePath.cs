using System;
using System.IO;

namespace SelroLia.Reporting.Utils
{
	/// <summary>
	/// Relative file paths for the links a report document keeps.
	/// </summary>
	internal static class RelativeFilePath
	{
		/// <summary>
		/// The path of <paramref name="path"/> relative to <paramref name="folder"/> (a folder path
		/// ending with a separator), with backslashes, e.g. "C:\Reports\" and "C:\Reports\Parts\a.grb" give "Parts\a.grb".
		/// </summary>
		internal static String CalculateRelativePath(String folder, String path)
		{
			var relative = new Uri(Path.GetFullPath(folder)).MakeRelativeUri(new Uri(Path.GetFullPath(path)));
			return Uri.UnescapeDataString(relative.ToString()).Replace('/', '\\');
		}
	}
}
