namespace SelroLia.DOCs.Common.Helpers
{
    public static partial class PathHelper
    {
        /// <summary>
        /// The folder path with one closing separator. The separator is the one the path already
        /// uses ('/' for a path written with '/' only, otherwise '\'), as the path may be a
        /// database server's folder on another system.
        /// </summary>
        public static string PathAddBackslash( this string path )
        {
            if (string.IsNullOrEmpty(path) || path.EndsWith("\\") || path.EndsWith("/"))
                return path;
            return path + (path.Contains("/") && !path.Contains("\\") ? "/" : "\\");
        }

        /// <summary>
        /// The folder path without closing separators (a root such as "C:\" or "/" is kept).
        /// </summary>
        public static string PathRemoveBackslash( this string path )
        {
            if (string.IsNullOrEmpty(path))
                return path;
            string trimmed = path.TrimEnd('\\', '/');
            if (trimmed.Length == 0)
                return path.Substring(0, 1);
            return trimmed.EndsWith(":") ? trimmed + path[trimmed.Length] : trimmed;
        }
    }
}
