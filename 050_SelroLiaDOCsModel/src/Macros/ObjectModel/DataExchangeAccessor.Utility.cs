/*
 * Unwraps ObjectAccessor and HierarchyLinkAccessor values into the Object or HierarchyLink they
 * hold before the values reach a data exchange run. TryEscapeAccessorCore maps one value, passes
 * any other value through, and fails only on null. The EscapeAccessor overloads apply it to a
 * single value or to a sequence and drop every value it rejects.
 */
#nullable enable

using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{

    partial class DataExchangeAccessor
    {
        private static bool TryEscapeAccessorCore(object? refObject, out object obj)
        {
            if (refObject is ObjectAccessor objectAccessor)
            {
                obj = objectAccessor.Object;
                return true;
            }

            if (refObject is HierarchyLinkAccessor hierarchyLinkAccessor)
            {
                obj = hierarchyLinkAccessor.HierarchyLink;
                return true;
            }

            obj = refObject!;
            return obj is not null;
        }

        private static object[] EscapeAccessor(object? refObject)
        {
            if (!TryEscapeAccessorCore(refObject, out var value))
                return System.Array.Empty<object>();

            return new[] { value };
        }

        private static IReadOnlyList<object> EscapeAccessor(IEnumerable<object> objects)
        {
            // A list with no null and no IProxyValue item is returned as the same instance, with
            // no copy. A single such item sends the whole input through the loop below.
            if (objects is IReadOnlyList<object> readOnlyList &&
                !readOnlyList.Any(obj => obj is null || obj is IProxyValue))
            {
                return readOnlyList;
            }

            // For an array [a, null, x] the capacity is 3, because an array is an ICollection, and
            // the result holds two items.
            var list = new List<object>(capacity: objects is ICollection collection ? collection.Count : 8);

            foreach (var obj in objects)
            {
                if (TryEscapeAccessorCore(obj, out var value))
                    list.Add(value);
            }

            return list;
        }
    }
}
