using System;
using System.IO;

namespace SelroLia.DOCs.Common.Helpers
{
    public static partial class PathHelper
    {
        /// <summary>
        /// Whether the text can name a file system path: not empty, free of the characters the
        /// platform forbids in paths, and accepted by Path.GetFullPath. Whether it exists is not
        /// checked.
        /// </summary>
        public static bool IsValidPath( string path )
        {
            if ( string.IsNullOrWhiteSpace( path ) || path.IndexOfAny( Path.GetInvalidPathChars() ) >= 0 )
                return false;

            try
            {
                Path.GetFullPath( path );
                return true;
            }
            catch ( Exception ex ) when ( ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException || ex is System.Security.SecurityException )
            {
                return false;
            }
        }
    }
}
