/*
 * Lists what can be decided for an item: add, move, remove or nothing.
 */
namespace SelroLia.DOCs.Model.Operations.Synchronization.SyncObject
{
    internal enum DecideAction
    {
        Add,
        Move,
        Remove,
        None
    }
}
