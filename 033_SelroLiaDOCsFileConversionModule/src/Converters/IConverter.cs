/*
 * Declares conversion from a source file into a format and folder, returning result strings.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters
{
    internal interface IConverter
    {
        ICollection<string> Convert(string convertibleFile, string format, string saveFolder, string fileName);
    }
}
