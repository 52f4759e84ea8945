/*
 * Declares delegate shapes for copy, folder copy, delete, add and find operations; the copy and
 * delete delegates each take two flags, and the add delegate returns a working copy for an
 * absolute path.
 */
using SelroLia.PdmFramework.Repository.BaseTable;
using SelroLia.PdmFramework.Structure;

namespace SelroLia.PdmFramework.Repository
{
    public delegate void CopyDelegate(bool recursive, bool update);
    public delegate void CopyFolderDelegate(bool recursive, bool update);
    public delegate void DeleteDelegate(bool recursive, bool check);
    public delegate IWorkingCopy AddDelegate(AbsolutePath info, bool recursive);
    public delegate IRepositoryItem FindDelegate(IFileSystemPath info);
}
