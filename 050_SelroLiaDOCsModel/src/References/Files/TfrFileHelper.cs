/*
 * Decides whether a local file may be deleted: it, or for a .tfr file its companion file, must not
 * be in the given set.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelroLia.DOCs.Model.References.Files
{
    internal static class TfrFileHelper
    {
        private const string _tfrFileExtension = ".tfr";

        public static bool CanDelete(string localFile, HashSet<string> docsFiles)
        {
            if (!Path.GetExtension(localFile).Equals(_tfrFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                return !docsFiles.Contains(localFile);
            }

            // Strips only the .tfr extension, so dir\a.dat.tfr is checked as dir\a.dat.
            string path = Path.Combine(Path.GetDirectoryName(localFile), Path.GetFileNameWithoutExtension(localFile));
            return !docsFiles.Contains(path);
        }
    }
}
