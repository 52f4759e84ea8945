using System.Collections.Generic;
using System.IO;

namespace SelroLia.DOCs.Common.Extensions
{
	public static class PathExtensions
	{
		/// <summary>
		/// The path with "." segments dropped and each ".." folded into the folder before it, as the
		/// shell's PathCanonicalize does: @"..\a\.\b\..\c" gives @"..\a\c". Leading ".." segments of a
		/// relative path stay.
		/// </summary>
		public static string GetCanonicalPath(this string path)
		{
			if (string.IsNullOrEmpty(path))
				return path;

			var segments = new List<string>();
			foreach (var segment in path.Split('\\', '/'))
			{
				if (segment == ".")
					continue;
				if (segment == ".." && segments.Count > 0 && segments[segments.Count - 1] != ".." && segments[segments.Count - 1] != string.Empty)
				{
					segments.RemoveAt(segments.Count - 1);
					continue;
				}
				segments.Add(segment);
			}
			return string.Join(Path.DirectorySeparatorChar.ToString(), segments);
		}

		/// <summary>
		/// The path with both kinds of slash turned into this system's separator and no separator at
		/// its end: "C:/Data/" gives @"C:\Data" on Windows.
		/// </summary>
		public static string NormalizePath(this string path)
		{
			if (string.IsNullOrEmpty(path))
				return path;

			return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
		}
	}
}
