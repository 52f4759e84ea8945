/*
 * Declares a single method that returns the file representations an implementer offers.
 */
using System.Collections.Generic;

namespace SelroLia.PdmFramework.FileRepresentations
{
    public interface IFileRepresentationSupport
    {
        ICollection<FileRepresentation> GetFileRepresentations();
    }
}
