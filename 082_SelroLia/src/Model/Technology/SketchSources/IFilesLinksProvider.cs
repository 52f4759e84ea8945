/*
 * Contract that returns all linked files as a read-only list.
 */
using System.Collections.Generic;

using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.SketchSources
{
    public interface IFilesLinksProvider
    {
        IReadOnlyList<IFileObject> GetAllLinkedFiles();
    }
}
