/*
 * Lock kinds for references; AddObject, value 0, is the only member.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal enum ReferenceLockType
    {
        AddObject
    }
}
