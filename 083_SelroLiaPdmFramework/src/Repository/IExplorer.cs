/*
 * Declares a factory delegate that builds a file reader for a path, along with readers that expose
 * a path collection or a root assembly hierarchy.
 */
using SelroLia.PdmFramework.Commands;
using SelroLia.PdmFramework.Repository.BaseTable;
using SelroLia.PdmFramework.Structure;

namespace SelroLia.PdmFramework.Repository
{
    public delegate IFileReader FileReaderFactory(AbsolutePath path);

    public interface IFileLinkCollection : IFileReader
    {
        AbsolutePathCollection Collection { get; }
    }

    public interface IAssemblyFileHierarchyReader : IFileLinkCollection, IFileReader
    {
        AbsolutePathHierarchy RootAssemblyFile { get; }
    }
}
