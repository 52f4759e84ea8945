/*
 * Set of objects in two layers: the generic one adds, removes and tests typed objects, while the
 * base one gives the count, lists items as any requested type and removes by version key.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References
{
    internal interface IObjectHashSet<TObject>
        : IObjectHashSet
    {
        bool Add(
            TObject @object);

        bool Remove(
            TObject @object);

        bool Contains(
            TObject @object);
    }

    internal interface IObjectHashSet
    {
        int Count { get; }

        IEnumerable<TResult> GetItems<TResult>();

        bool Remove(
            VersionKey key);
    }
}
