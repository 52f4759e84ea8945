/*
 * Turns a file reference object into the StoredObject snapshot used by the storage move code.
 */
namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal static class FileReferenceObjectExtension
    {
        internal static StoredObject ToStoredObject(this FileReferenceObject @object)
        {
            // Only FileObject instances count as having a file body; ToString is passed as a
            // delegate, so the display name is computed whenever StoredObject.ToString runs.
            return new StoredObject(
                @object.Id,
                @object.IsCheckedOutByCurrentUser,
                @object is FileObject,
                @object.ToString);
        }
    }
}
