/*
 * Computes the path from one location to another through the shell's PathRelativePathTo call,
 * optionally passing the result through GetCanonicalPath.
 */
using System;
using System.Runtime.InteropServices;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.ShellExtension
{
	public class PathBuilder
	{
		[DllImport("Shlwapi.dll", CharSet = CharSet.Auto)]
		private static extern bool PathRelativePathTo([Out] System.Text.StringBuilder pszPath,
													[In] string pszFrom,
													[In] int dwAttrFrom,
													[In] string pszTo,
													[In] int dwAttrTo);

		/// <summary>
		/// The path of toPath relative to fromPath; a path that names an existing folder counts as
		/// a folder, any other as a file.
		/// </summary>
		public static string RelativePath(string fromPath, string toPath, bool makeCanonical)
		{
			return RelativePath(fromPath, System.IO.Directory.Exists(fromPath), toPath, System.IO.Directory.Exists(toPath), makeCanonical);
		}

		public static string RelativePath(string fromPath, bool fromPathIsDirectory, string toPath, bool toPathIsDirectory, bool makeCanonical)
		{
			if (fromPath == null)
				throw new ArgumentNullException("fromPath");

			if (toPath == null)
				throw new ArgumentNullException("toPath");

			// 260 characters is the buffer size the API writes into.
			var stringBuilder = new System.Text.StringBuilder(260);
			// 0x10 is the directory attribute and decides whether a path's last segment counts as
			// a folder: from file C:\a\b.txt to C:\a\c the result is .\c, but from folder C:\a\b
			// it is ..\c; null is returned when the call fails.
			if (!PathRelativePathTo(stringBuilder, fromPath, fromPathIsDirectory ? 0x10 : 0, toPath, toPathIsDirectory ? 0x10 : 0))
				return null;

			return !makeCanonical ? stringBuilder.ToString() : stringBuilder.ToString().GetCanonicalPath();
		}
	}
}
