/*
 * Adds a conversion overload that also takes a prototype file for the created document.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters.Importers
{
    internal interface ITFlexImporter : IConverter
    {
        ICollection<string> Convert(string convertibleFile, string format, string saveFolder, string fileName, string prototypeFile);
    }
}
