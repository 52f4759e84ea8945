/*
 * Reports whether a directory has no files or subdirectories, stopping at the first entry found.
 */
using System.IO;
using System.Linq;

namespace SelroLia.DOCs.FileServer
{
	static class DirectoryInfoExtension
    {
	    internal static bool IsEmpty (this DirectoryInfo directory)
	    {
		    return !directory.EnumerateFileSystemInfos ().Any ();
	    }
    }
}
