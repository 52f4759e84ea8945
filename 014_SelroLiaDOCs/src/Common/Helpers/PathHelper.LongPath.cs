using System;
using System.IO;

namespace SelroLia.DOCs.Common.Helpers
{
    /// <summary>
    /// Paths longer than the classic Windows limit.
    /// </summary>
    public static partial class PathHelper
    {
        private const string LongPathPrefix = @"\\?\";
        private const string LongUncPathPrefix = @"\\?\UNC\";
        private const int MaxShortPath = 260;

        /// <summary>
        /// The full path, on Windows in its "\\?\" form when it is longer than the classic limit,
        /// so that file functions accept it. Elsewhere the full path as it is. A path that can't
        /// be made full throws, or with <paramref name="throwException"/> false comes back
        /// unchanged.
        /// </summary>
        public static string GetLongPath( string path, bool throwException = true )
        {
            if ( string.IsNullOrEmpty(path) || path.StartsWith(LongPathPrefix, StringComparison.Ordinal) )
                return path;

            string fullPath;
            try
            {
                fullPath = Path.GetFullPath(path);
            }
            catch ( Exception ex ) when ( !throwException && (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException || ex is System.Security.SecurityException) )
            {
                return path;
            }

            if ( Path.DirectorySeparatorChar != '\\' || fullPath.Length < MaxShortPath )
                return fullPath;

            return fullPath.StartsWith(@"\\", StringComparison.Ordinal)
                ? LongUncPathPrefix + fullPath.Substring(2)
                : LongPathPrefix + fullPath;
        }

        /// <summary>
        /// True when both paths name the same file, whether given in "\\?\" form or not (case
        /// ignored on Windows).
        /// </summary>
        public static bool IsLongPathEquals( string path1, string path2 )
        {
            StringComparison comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return string.Equals(RemoveLongPathPrefix(path1), RemoveLongPathPrefix(path2), comparison);
        }

        private static string RemoveLongPathPrefix( string path )
        {
            if ( path == null )
                return null;
            if ( path.StartsWith(LongUncPathPrefix, StringComparison.OrdinalIgnoreCase) )
                return @"\\" + path.Substring(LongUncPathPrefix.Length);
            if ( path.StartsWith(LongPathPrefix, StringComparison.Ordinal) )
                return path.Substring(LongPathPrefix.Length);
            return path;
        }
    }
}
