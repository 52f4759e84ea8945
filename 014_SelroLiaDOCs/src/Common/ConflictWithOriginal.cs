/*
 * Numbered kinds of conflict between an object and its original, from None at zero to
 * UnknownVariant at 15, with no gaps between them.
 */
namespace SelroLia.DOCs.Common
{
    public enum ConflictWithOriginal
    {
        None = 0,
        Deleted = 1,
        Changed = 2,
        ApplicabilityChanged = 3,
        ConflictWithArchive = 4,
        DesignContextChangedOrDeleted = 5,
        DesktopChangedOrDeleted = 6,
        DuringSynchronization = 7,
        Extending = 8,
        Filling = 9,
        ModifiedObjectFromParent = 10,
        Narrowing = 11,
        ObjectRelation = 12,
        RelationshipType = 13,
        Structures = 14,
        UnknownVariant = 15
    }
}
