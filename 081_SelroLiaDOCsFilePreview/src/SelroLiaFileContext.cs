using System;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;

namespace SelroLia.DOCsFilePreview
{
    public class SelroLiaFileContext : FileContext
    {
        public override bool Equals(object obj)
        {
            if (!(obj is SelroLiaFileContext nfc))
            {
                // Other objects, null included, get base equality.
                return base.Equals(obj);
            }

            if (APILoader.Version >= new Version(17, 0, 5, 0) || (APILoader.Version >= new Version(16, 0, 61, 7) && APILoader.Version < new Version(17, 0, 0, 0)))
            {
                return base.Equals(obj);
            }

            // сравниваем только имя и режим только для чтения
            return string.Compare(this.PathName, nfc.PathName, StringComparison.OrdinalIgnoreCase) == 0 && this.ReadOnly == nfc.ReadOnly;
        }

        public override int GetHashCode()
        {
            // This mirrors the version test in Equals, so equal contexts always get equal hashes.
            if (APILoader.Version >= new Version(17, 0, 5, 0) || (APILoader.Version >= new Version(16, 0, 61, 7) && APILoader.Version < new Version(17, 0, 0, 0)))
            {
                return base.GetHashCode();
            }

            // Hashes the path without regard to letter case, matching Equals.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.PathName);
        }
    }
}
