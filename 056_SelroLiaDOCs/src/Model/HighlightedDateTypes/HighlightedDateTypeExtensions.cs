/*
 * Flattens a highlighted date type into the single date types it is made of, walking composite
 * types depth first and yielding lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.References.HighlightedDateTypes;

namespace SelroLia.DOCs.Model.HighlightedDateTypes
{
    public static class HighlightedDateTypeExtensions
    {
        public static IEnumerable<SingleHighlightedDateType> GetSingleHighlightedDateTypesRecursive(this HighlightedDateType highlightedDateType)
        {
            if (highlightedDateType is CompositeHighlightedDateType compositeDateType)
            {
                // Each nested type is flattened recursively. OfType drops nested entries that are
                // not highlighted date types, so they add nothing.
                IEnumerable<SingleHighlightedDateType> result = compositeDateType
                    .NestedTypes
                    .OfType<HighlightedDateType>()
                    .SelectMany(t => GetSingleHighlightedDateTypesRecursive(t));

                foreach (var t in result)
                    yield return t;
            }
            else if (highlightedDateType is IntervalHighlightedDateType intervalType)
            {
                // An interval contributes exactly its start and end types, always in that order,
                // without further recursion.
                yield return intervalType.StartType;
                yield return intervalType.EndType;
            }
            else if (highlightedDateType is SingleHighlightedDateType type)
            {
                yield return type;
            }
            else
            {
                // Because the method is an iterator, this exception surfaces only when the
                // sequence is enumerated, not when the method is called.
                throw new NotSupportedException();
            }
        }
    }
}
