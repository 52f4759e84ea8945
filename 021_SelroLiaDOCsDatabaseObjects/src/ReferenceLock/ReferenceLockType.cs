/*
 * Internal lock kind with a single member, AddObject, valued 0.
 */
namespace SelroLia.DOCs.DatabaseObjects.ReferenceLock
{
    internal enum ReferenceLockType
    {
        AddObject
    }
}
