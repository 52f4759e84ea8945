/*
 * Describes one collection change as added and removed item lists plus two flags set on reset.
 * Null lists are replaced by empty ones, so consumers can enumerate both without null checks; both
 * flags default to false.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.CollectionAdapters
{
    public class CollectionChangedArgs
    {
        public readonly List<object> AddedItems;
        public readonly List<object> RemovedItems;
        public readonly bool CalcAddedByMemory;
        public readonly bool CalcRemovedByMemory;

        public CollectionChangedArgs(List<object> addedItems = null, List<object> removedItems = null, bool calcAddedByMemory = false, bool calcRemovedByMemory = false)
        {
            AddedItems = addedItems ?? new List<object>();
            RemovedItems = removedItems ?? new List<object>();
            CalcAddedByMemory = calcAddedByMemory;
            CalcRemovedByMemory = calcRemovedByMemory;
        }
    }
}
