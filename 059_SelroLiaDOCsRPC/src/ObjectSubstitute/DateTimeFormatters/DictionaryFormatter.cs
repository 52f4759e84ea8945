/*
 * Builds a new dictionary whose keys and values have each gone through
 * ObjectSubstituteConvert.Transform, so each element type uses its own formatter. The source
 * dictionary is left unchanged.
 */
namespace SelroLia.DOCs.RPC.ObjectSubstitute.DateTimeFormatters
{
    using System;
    using System.Collections.Generic;
    using ObjectSubstitute.Resolvers;

    internal sealed class DictionaryFormatter<TResolver, TKey, TValue> : Formatter<TResolver, Dictionary<TKey, TValue>>
        where TResolver : Resolver
    {
        public override FormatterMode Mode => FormatterMode.Convert;
        
        public override Dictionary<TKey, TValue>? Convert(Dictionary<TKey, TValue>? value, DateTimeKind toZone)
        {
            if (value is null)
                return null;

            // Presized to the source count. The source's comparer is not carried over, so the
            // default comparer for TKey applies.
            var result = new Dictionary<TKey, TValue>(value.Count);

            foreach (var pair in value)
            {
                var key = ObjectSubstituteConvert.Transform(pair.Key, toZone);
                var val = ObjectSubstituteConvert.Transform(pair.Value, toZone);

                // Because this assigns through the indexer, two keys that transform to equal
                // values collapse into one entry, and the later pair wins.
                result[key!] = val!;
            }

            return result;
        }

        public override void Modify(Dictionary<TKey, TValue>? value, DateTimeKind toZone)
        {
            throw new NotSupportedException();
        }
    }
}
