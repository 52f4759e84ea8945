using System.IO;

namespace SelroLia.DOCs.Common.Helpers
{
    /// <summary>
    /// Path helpers for code that runs on Windows and on Linux/macOS.
    /// </summary>
    public static partial class PathHelper
    {
        /// <summary>
        /// The path with the separators of the running system ('\' on Windows, '/' elsewhere).
        /// </summary>
        public static string GetPlatformDependentPath( this string path )
        {
            if ( string.IsNullOrEmpty(path) )
                return path;

            return path.Replace(Path.DirectorySeparatorChar == '/' ? '\\' : '/', Path.DirectorySeparatorChar);
        }
    }
}
