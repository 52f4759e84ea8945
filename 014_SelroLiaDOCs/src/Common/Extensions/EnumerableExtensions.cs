/*
 * Extension methods over sequences: conversion into collections, walking linked chains and graphs,
 * merging of sorted inputs, min/max and median helpers, de-duplication by key, and materializers
 * that avoid copies. The graph walks are layered: the single-item overloads wrap the start with
 * AsEnumerable, the nested-sequence overloads flatten children through SkipNulls, and every
 * FlattenManyUnique ends in FlattenMany with a HashSet history, which runs on FlattenAggregated.
 * The public Take* methods hand back the input itself when it already has the wanted type and
 * otherwise fall through to the private *Internal copiers. MergeOrdered splits many sorted inputs
 * into halves and joins pairs with its two-way overload.
 */
namespace SelroLia.DOCs.Common.Extensions
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using SelroLia.DOCs.Common.DataStructures;

    public static class EnumerableExtensions
    {
        /// <summary>
        /// ToDictionary runs first, so a duplicate key throws ArgumentException before the
        /// concurrent dictionary is built.
        /// </summary>
        public static ConcurrentDictionary<TKey, TValue> ToConcurrentDictionary<TKey, TValue>(
            this IEnumerable<TValue> items, Func<TValue, TKey> keySelector) =>
            new ConcurrentDictionary<TKey, TValue>(items.ToDictionary(keySelector));

        /// <summary>
        /// Items whose selected values are equal collapse into one entry, so the set can be smaller
        /// than the input.
        /// </summary>
        public static HashSet<TOut> ConvertToHashSet<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> selector) =>
            items.Select(selector).ToHashSet();

        /// <summary>
        /// Runs eagerly over the whole sequence, unlike Do, which only attaches the action lazily.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach(var item in items)
                action(item);
        }

        /// <summary>
        /// Stops at the first false and skips the remaining items; an empty sequence gives true.
        /// </summary>
        public static bool TrueForAll<T>(this IEnumerable<T> items, Func<T, bool> action)
        {
            var result = true;
            foreach(var item in items)
            {
                result = result && action(item);
                if(!result)
                    return false;
            }
            return result;
        }

        public static bool AllAndNotEmpty<T>(this IEnumerable<T> items, Func<T, bool> action) =>
            !items.IsNullOrEmpty() && items.All(action);

        /// <summary>
        /// Runs the tasks one after another, each awaited before the next starts;
        /// ConfigureAwait(true) resumes on the captured context.
        /// </summary>
        public static async Task ForEach<T>(this IEnumerable<T> items, Func<T, Task> action)
        {
            foreach(var item in items)
                await action(item).ConfigureAwait(true);
        }

        /// <summary>
        /// Follows a linked chain until nextGetter returns default(T), which is null for reference
        /// types and the zero value for value types, so a zero-valued start yields nothing.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this T startObj, Func<T, T> nextGetter) =>
            startObj.Flatten(nextGetter, x => !Equals(x, default(T)));

        /// <summary>
        /// Lazy: the start value is tested first, and nextGetter is called only after the previous
        /// value has been consumed.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this T startObj, Func<T, T> nextGetter, Func<T, bool> predicate)
        {
            var next = startObj;
            while(predicate(next))
            {
                yield return next;
                next = nextGetter(next);
            }
        }

        /// <summary>
        /// Each yielded value is folded into seed before nextGetter runs, so nextGetter always sees
        /// an accumulator that includes the value just returned.
        /// </summary>
        public static IEnumerable<T> FlattenAggregated<T, TAggregated>(
            this T startObj,
            TAggregated seed,
            Func<T, TAggregated, T> nextGetter,
            Func<TAggregated, T, TAggregated> combiner,
            Func<T, bool> predicate)
        {
            var next = startObj;
            while(predicate(next))
            {
                yield return next;
                seed = combiner(seed, next);
                next = nextGetter(next, seed);
            }
        }

        /// <summary>
        /// Each inner sequence is flattened, and a null inner sequence is dropped by SkipNulls
        /// before SelectMany.
        /// </summary>
        public static IEnumerable<T> FlattenManyUnique<T, TKey>(this T startSequence, Func<T, IEnumerable<IEnumerable<T>>> nextGetter, Func<T, TKey> keyGetter) =>
           startSequence.AsEnumerable().FlattenManyUnique(nextGetter, keyGetter);

        public static IEnumerable<T> FlattenManyUnique<T, TKey>(this T startSequence, Func<T, bool> predicate, Func<T, IEnumerable<IEnumerable<T>>> nextGetter, Func<T, TKey> keyGetter) =>
           startSequence.AsEnumerable().FlattenManyUnique(predicate, nextGetter, keyGetter);

        public static IEnumerable<T> FlattenManyUnique<T, TKey>(this IEnumerable<T> startSequence, Func<T, IEnumerable<IEnumerable<T>>> nextGetter, Func<T, TKey> keyGetter) =>
            startSequence.FlattenManyUnique(x => nextGetter(x).SkipNulls().SelectMany(y => y), keyGetter);

        public static IEnumerable<T> FlattenManyUnique<T, TKey>(this IEnumerable<T> startSequence, Func<T, bool> predicate, Func<T, IEnumerable<IEnumerable<T>>> nextGetter, Func<T, TKey> keyGetter) =>
            startSequence.FlattenManyUnique(predicate, x => nextGetter(x).SkipNulls().SelectMany(y => y), keyGetter);

        public static IEnumerable<T> FlattenManyUnique<T, TKey>(this T startSequence, Func<T, IEnumerable<T>> nextGetter, Func<T, TKey> keyGetter) =>
            startSequence.AsEnumerable().FlattenManyUnique(nextGetter, keyGetter);

        public static IEnumerable<T> FlattenManyUnique<T, TKey>(this T startSequence, Func<T, bool> predicate, Func<T, IEnumerable<T>> nextGetter, Func<T, TKey> keyGetter) =>
            startSequence.AsEnumerable().FlattenManyUnique(predicate, nextGetter, keyGetter);

        /// <summary>
        /// Uses a predicate that accepts everything, so only the key history limits the walk.
        /// </summary>
        public static IEnumerable<T> FlattenManyUnique<T, TKey>(this IEnumerable<T> startSequence, Func<T, IEnumerable<T>> nextGetter, Func<T, TKey> keyGetter) =>
            startSequence.FlattenManyUnique(_ => true, nextGetter, keyGetter);

        /// <summary>
        /// Walks breadth-first and visits each key once. The predicate filters the start items and
        /// every child, so rejected items are neither returned nor expanded. Example with start A,
        /// A→B,C; B→C,D; C→A: the levels are [A], [B,C], [D], and then an empty level, so the
        /// output is A,B,C,D. Distinct(keyGetter) is still needed because two parents on the same
        /// level can return the same new child before the history has it.
        /// </summary>
        public static IEnumerable<T> FlattenManyUnique<T, TKey>(this IEnumerable<T> startSequence, Func<T, bool> predicate, Func<T, IEnumerable<T>> nextGetter, Func<T, TKey> keyGetter)
        {
            return startSequence.Where(predicate).FlattenMany<T, HashSet<TKey>, TKey>(
                x => nextGetter(x).Where(predicate),
                keyGetter,
                (x, h) => !h.Contains(keyGetter(x))).Distinct(keyGetter);
        }

        /// <summary>
        /// Treats each level as an array: the start array is level one, and the next level is every
        /// child of the current level that passes predicate against the history. The combiner adds
        /// the current level's keys before nextGetter runs, so back edges to earlier and current
        /// levels are cut. The walk stops at the first empty level. The start sequence is copied
        /// when this method is called, but the THistory is created inside SelectMany, so each
        /// enumeration starts with an empty history.
        /// </summary>
        public static IEnumerable<T> FlattenMany<T, THistory, THistoryItem>(
            this IEnumerable<T> startSequence,
            Func<T, IEnumerable<T>> nextGetter,
            Func<T, THistoryItem> historyItemGetter,
            Func<T, THistory, bool> predicate)
            where THistory : ICollection<THistoryItem>, new() =>
            new[] { startSequence.ToArray() }.SelectMany(s => s.FlattenAggregated(
                new THistory(),
                (x, h) => x.SelectMany(nextGetter).Where(y => predicate(y, h)).ToArray(),
                (h, x) =>
                {
                    foreach(var item in x)
                        h.Add(historyItemGetter(item));
                    return h;
                },
                x => x.Length > 0)).SelectMany(x => x);

        /// <summary>
        /// Same level-by-level walk without a history: it ends only when some level has no
        /// children, so cyclic input gives an endless sequence and shared children repeat.
        /// </summary>
        public static IEnumerable<T> FlattenMany<T>(this IEnumerable<T> startSequence, Func<T, IEnumerable<T>> nextGetter) =>
            startSequence.ToArray().Flatten(x => x.SelectMany(nextGetter).ToArray(), x => x.Length > 0).SelectMany(x => x);

        /// <summary>
        /// Children that are not of type T are dropped by SafeCast, and a null child collection
        /// counts as empty.
        /// </summary>
        public static IEnumerable<T> FlattenMany<T>(this IEnumerable<T> startSequence, Func<T, IEnumerable> nextGetter) =>
            startSequence.FlattenMany(x => nextGetter(x).SafeCast<T>());

        public static IEnumerable<T> FlattenMany<T>(this T startSequence, Func<T, IEnumerable> nextGetter) =>
            startSequence.AsEnumerable().FlattenMany(x => nextGetter(x).SafeCast<T>());

        /// <summary>
        /// Lazy single-element sequence, built only when it is enumerated.
        /// </summary>
        public static IEnumerable<T> AsEnumerable<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// Compares with default(T), so for value types it also removes zero values, not only
        /// nulls.
        /// </summary>
        public static IEnumerable<T> SkipNulls<T>(this IEnumerable<T> items) => items.Where(x => !Equals(x, default(T)));

        /// <summary>
        /// A null source yields an empty sequence, and elements that are not T (null included) are
        /// skipped.
        /// </summary>
        public static IEnumerable<T> SafeCast<T>(this IEnumerable items)
        {
            if(items == null)
                yield break;
            foreach(var item in items)
                if(item is T t)
                    yield return t;
        }

        /// <summary>
        /// Uses the set semantics of LINQ Except: every occurrence of the item is removed, and
        /// duplicates among the remaining items collapse too.
        /// </summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> items, T exceptedItem) =>
            items.Except(exceptedItem.AsEnumerable());

        public static IEnumerable<T> Concat<T>(this IEnumerable<T> items, T addedItem) =>
            items.Concat(addedItem.AsEnumerable());

        /// <summary>
        /// direction -1 makes the shared loop keep smaller values; defaultValue is returned only
        /// for an empty sequence.
        /// </summary>
        public static T MinOrDefault<T, TSource>(this IEnumerable<TSource> items, Func<TSource, T> valueGetter, T defaultValue = default) =>
            MaxMinOrDefault(items, valueGetter, defaultValue, -1);

        public static T MaxOrDefault<T, TSource>(this IEnumerable<TSource> items, Func<TSource, T> valueGetter, T defaultValue = default) =>
            MaxMinOrDefault(items, valueGetter, defaultValue, +1);

        /// <summary>
        /// The first value always replaces the default, and a later one wins only when direction
        /// times the comparison is strictly positive, so ties keep the earliest value. For the
        /// minimum of 3,1,1: 3 is taken, -1 * Compare(1,3) = 1 &gt; 0 replaces it, and the second 1
        /// gives 0 and is kept out.
        /// </summary>
        private static T MaxMinOrDefault<T, TSource>(this IEnumerable<TSource> items, Func<TSource, T> valueGetter, T defaultValue, int direction)
        {
            var comparer = Comparer<T>.Default;
            var first = false;
            var result = defaultValue;
            foreach(var item in items)
            {
                var value = valueGetter(item);
                if(!first)
                {
                    result = value;
                    first = true;
                    continue;
                }
                if(direction * comparer.Compare(value, result) > 0)
                {
                    result = value;
                }
            }
            return result;
        }

        public static T MinItem<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keyGetter, T defaultValue = default) =>
            MaxMinItem(items, keyGetter, defaultValue, -1);

        public static T MaxItem<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keyGetter, T defaultValue = default) =>
            MaxMinItem(items, keyGetter, defaultValue, +1);

        /// <summary>
        /// Like MaxMinOrDefault but returns the item and compares its key; with the minimum over
        /// keys 5,2,2 the result is the second item, because the third only ties.
        /// </summary>
        private static T MaxMinItem<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keyGetter, T defaultValue, int direction)
        {
            var comparer = Comparer<TKey>.Default;
            var first = false;
            var result = defaultValue;
            TKey resultKey = default;
            foreach(var item in items)
            {
                var key = keyGetter(item);
                if(!first)
                {
                    result = item;
                    resultKey = key;
                    first = true;
                    continue;
                }
                if(direction * comparer.Compare(key, resultKey) > 0)
                {
                    result = item;
                    resultKey = key;
                }
            }
            return result;
        }

        /// <summary>
        /// The action runs lazily, once per item each time the result is enumerated, and never for
        /// items that are not reached.
        /// </summary>
        public static IEnumerable<T> Do<T>(this IEnumerable<T> items, Action<T> action) =>
            items.Select(x =>
            {
                action(x);
                return x;
            });

        /// <summary>
        /// LINQ Distinct keeps the first item for each key.
        /// </summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> items, Func<T, TKey> getter) =>
            items.Distinct(new DelegateComparer<T, TKey>(getter));

        /// <summary>
        /// Materializes the input and does a linear scan per item, so the cost grows with the
        /// square of the count; the first instance of each reference is kept in order.
        /// </summary>
        public static IEnumerable<T> DistinctByReferenceEquals<T>(this IEnumerable<T> items)
        {
            var itemsArray = items.ToArray();
            var resultList = new List<T>(itemsArray.Length);
            foreach(var item in itemsArray)
                if(!resultList.Any(x => ReferenceEquals(x, item)))
                    resultList.Add(item);
            return resultList;
        }

        /// <summary>
        /// The key set is created inside the iterator, so each enumeration starts empty; an item is
        /// yielded when TryAdd reports success.
        /// </summary>
        public static IEnumerable<T> DistinctChunked<T, TKey>(this IEnumerable<T> items, Func<T, TKey> getter)
        {
            var distinctSet = new ChunkedHashSet<TKey>(1_000);
            foreach(var item in items)
            {
                var key = getter(item);
                if(distinctSet.TryAdd(key))
                    yield return item;
            }
        }

        /// <summary>
        /// Arrays count as equal only when they have the same length and equal keys position by
        /// position.
        /// </summary>
        public static IEnumerable<T[]> Distinct<T, TKey>(this IEnumerable<T[]> items, Func<T, TKey> getter) =>
            items.Distinct(new ArrayDelegateEqualityComparer<T, TKey>(getter, null));

        /// <summary>
        /// Returns one item per repeated key, the second occurrence. Keys a,b,a,a,b give the items
        /// at positions 2 and 4.
        /// </summary>
        public static IList<T> Duplicates<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keyGetter)
        {
            var set = new HashSet<TKey>();
            var result = new List<T>();
            var duplicatesSet = new HashSet<TKey>();
            foreach(var item in items)
            {
                var key = keyGetter(item);
                if(!set.Add(key))
                {
                    if(duplicatesSet.Add(key))
                        result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Compares and hashes items by the selected key; a null equality comparer or comparer
        /// falls back to the default for TKey.
        /// </summary>
        public sealed class DelegateComparer<T, TKey> : IEqualityComparer<T>, IEqualityComparer, IComparer<T>, IComparer
        {
            private readonly Func<T, TKey> _keyGetter;
            private readonly IEqualityComparer<TKey> _equalityComparer;
            private readonly IComparer<TKey> _comparer;

            public DelegateComparer(Func<T, TKey> keyGetter, IEqualityComparer<TKey> equalityComparer = null, IComparer<TKey> comparer = null)
            {
                _keyGetter = keyGetter;
                _equalityComparer = equalityComparer ?? EqualityComparer<TKey>.Default;
                _comparer = comparer ?? Comparer<TKey>.Default;
            }

            public bool Equals(T x, T y) => _equalityComparer.Equals(_keyGetter(x), _keyGetter(y));

            public int GetHashCode(T obj) => _equalityComparer.GetHashCode(_keyGetter(obj));

            /// <summary>
            /// Two objects are equal only if both are T, so a pair of nulls counts as unequal here.
            /// </summary>
            public bool Equals(object x, object y) => x is T tx && y is T ty && Equals(tx, ty);

            public int GetHashCode(object obj) => obj is T t ? GetHashCode(t) : obj.GetHashCode();

            /// <summary>
            /// Casts both arguments, so a value that is not T throws InvalidCastException.
            /// </summary>
            public int Compare(object x, object y) => Compare((T)x, (T)y);

            public int Compare(T x, T y) => _comparer.Compare(_keyGetter(x), _keyGetter(y));
        }

        private class ArrayDelegateEqualityComparer<T, TKey> : IEqualityComparer<T[]>
        {
            private readonly Func<T, TKey> _keyGetter;
            private readonly IEqualityComparer<TKey> _comparer;

            public ArrayDelegateEqualityComparer(Func<T, TKey> keyGetter, IEqualityComparer<TKey> comparer)
            {
                _keyGetter = keyGetter;
                _comparer = comparer ?? EqualityComparer<TKey>.Default;
            }

            public bool Equals(T[] x, T[] y)
            {
                if(x.Length != y.Length)
                    return false;
                for(int i = 0; i < x.Length; i++)
                    if(!_comparer.Equals(_keyGetter(x[i]), _keyGetter(y[i])))
                        return false;
                return true;
            }

            /// <summary>
            /// Folds the key hashes in order as (result * 397) ^ next in unchecked int arithmetic.
            /// Hashes 1 and 2 give 397 ^ 2 = 399; an empty array hashes to 0.
            /// </summary>
            public int GetHashCode(T[] obj)
            {
                if(obj.Length == 0)
                    return 0;
                var result = _comparer.GetHashCode(_keyGetter(obj[0]));
                for(int i = 1; i < obj.Length; i++)
                    result = result * 397 ^ _comparer.GetHashCode(_keyGetter(obj[i]));
                return result;
            }
        }

        public static ChunkedList<T> ToChunkedList<T>(this IEnumerable<T> items, int chunkSizePower = 10)
        {
            var result = new ChunkedList<T>(chunkSizePower);
            result.AddRange(items);
            return result;
        }

        /// <summary>
        /// Every input must already be sorted by key under the same comparer. The outer sequence is
        /// copied when the method is called; inputs are split in halves and merged as pairs, so
        /// five inputs become (1+2) merged with (1+2), which limits each item to a logarithmic
        /// number of merge steps.
        /// </summary>
        public static IEnumerable<TItem> MergeOrdered<TItem, TKey>(
                this IEnumerable<IEnumerable<TItem>> itemsEnumerable,
                Func<TItem, TKey> keyGetter,
                IComparer<TKey> comparer = null)
        {
            var items = itemsEnumerable as IEnumerable<TItem>[] ?? itemsEnumerable.ToArray();
            if(items.Length == 0)
                return Array.Empty<TItem>();
            if(items.Length == 1)
                return items[0];
            if(items.Length == 2)
                return items[0].MergeOrdered(items[1], keyGetter, comparer);
            var middle = items.Length / 2;
            return items.Take(middle).MergeOrdered(keyGetter, comparer).MergeOrdered(items.Skip(middle).MergeOrdered(keyGetter, comparer), keyGetter, comparer);
        }

        /// <summary>
        /// A stable two-way merge: on equal keys the item from a comes first, because b wins only
        /// when the comparison is strictly greater than zero.
        /// </summary>
        public static IEnumerable<TItem> MergeOrdered<TItem, TKey>(
                this IEnumerable<TItem> a,
                IEnumerable<TItem> b,
                Func<TItem, TKey> keyGetter,
                IComparer<TKey> comparer = null)
        {
            comparer = comparer ?? Comparer<TKey>.Default;
            using var enumeratorA = a.GetEnumerator();
            using var enumeratorB = b.GetEnumerator();
            if(!enumeratorA.MoveNext())
            {
                while(enumeratorB.MoveNext())
                {
                    yield return enumeratorB.Current;
                }
                yield break;
            }
            // A has already advanced to its first item, so that Current is emitted before the rest
            // of A is drained.
            if(!enumeratorB.MoveNext())
            {
                yield return enumeratorA.Current;
                while(enumeratorA.MoveNext())
                {
                    yield return enumeratorA.Current;
                }
                yield break;
            }
            var hasA = true;
            var hasB = true;
            while(hasA && hasB)
            {
                var itemA = enumeratorA.Current;
                var itemB = enumeratorB.Current;
                if(comparer.Compare(keyGetter(itemA), keyGetter(itemB)) > 0)
                {
                    yield return itemB;
                    hasB = enumeratorB.MoveNext();
                }
                else
                {
                    yield return itemA;
                    hasA = enumeratorA.MoveNext();
                }
            }
            // The side that still has items already holds an unread Current from its last
            // MoveNext, so that value goes out before the drain loop.
            if(hasA)
            {
                yield return enumeratorA.Current;
                while(enumeratorA.MoveNext())
                {
                    yield return enumeratorA.Current;
                }
            }
            else
            {
                yield return enumeratorB.Current;
                while(enumeratorB.MoveNext())
                {
                    yield return enumeratorB.Current;
                }
            }
        }

        /// <summary>
        /// Null selector results are skipped; creator gets null when no values remain, which keeps
        /// Average from seeing an empty list.
        /// </summary>
        public static TOut Median<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, double?> selector, Func<double?, TOut> creator)
        {
            var values = items.Select(selector).SkipNulls().Select(x => x.Value).ToList();

            return values.Count == 0
                ? creator(null)
                : creator(values.Median());
        }

        /// <summary>
        /// Sorts in place, so a List&lt;double&gt; passed in is reordered. It drops Count / 4
        /// values, rounded down, from each end and averages the rest: 8 values keep the middle 4
        /// and 5 values keep the middle 3. Three values would give a cut of 0, so the cut is forced
        /// to 1 to leave only the middle one. An empty input makes Average throw.
        /// </summary>
        public static double Median(this IEnumerable<double> items)
        {
            var values = items as List<double> ?? items.ToList();
            values.Sort();

            double divisor = values.Count / 4;
            int cut = (int)Math.Floor(divisor);

            if(values.Count == 3)
                cut = 1;

            return values.Skip(cut).Take(values.Count - cut * 2).Average();
        }

        /// <summary>
        /// Kahan summation: c keeps the low-order bits lost when y is added to sum, and they are
        /// subtracted from the next item. The expression t - sum - y must stay in this form,
        /// because simplifying it to zero removes the correction.
        /// </summary>
        public static double KahanSum(this IEnumerable<double> items)
        {
            var sum = 0d;
            var c = 0d;
            foreach(var item in items)
            {
                var y = item - c;
                var t = sum + y;
                c = t - sum - y;
                sum = t;
            }
            return sum;
        }

        /// <summary>
        /// Returns the same array when the input already is one, so writes to the result change the
        /// source.
        /// </summary>
        public static T[] TakeArray<T>(this IEnumerable<T> items) =>
            items as T[] ?? items.ToArrayInternal();

        /// <summary>
        /// An array holding the single item.
        /// </summary>
        public static T[] IntoArray<T>(this T item) => new[] { item };

        /// <summary>
        /// When the input is not an IList&lt;T&gt;, a non-empty ICollection&lt;T&gt; becomes a
        /// fixed-size array, so Add on the result throws NotSupportedException.
        /// </summary>
        public static IList<T> TakeIList<T>(this IEnumerable<T> items) =>
            items as IList<T> ?? items.ToIListInternal();

        /// <summary>
        /// Always copies, even from a List&lt;T&gt;, so sorting never changes the source; Sort uses
        /// the default comparer for T.
        /// </summary>
        public static IList<T> TakeIListWithOrderBy<T>(this IEnumerable<T> items)
        {
            var list = items.ToListInternal();
            list.Sort();
            return list;
        }

        public static List<T> TakeList<T>(this IEnumerable<T> items) =>
            items as List<T> ?? items.ToListInternal();

        public static ICollection<T> TakeCollection<T>(this IEnumerable<T> items) =>
            items as ICollection<T> ?? items.ToIListInternal();

        public static IReadOnlyCollection<T> TakeReadOnlyCollection<T>(this IEnumerable<T> items) =>
            items as IReadOnlyCollection<T> ?? items.ToIReadOnlyListInternal();

        /// <summary>
        /// The (T) cast for each element throws InvalidCastException when an element is not T.
        /// </summary>
        public static IReadOnlyCollection<T> TakeReadOnlyCollection<T>(this IEnumerable<object> items) =>
            items as IReadOnlyCollection<T> ?? items.ToIReadOnlyListInternal<T>();

        public static IReadOnlyList<T> TakeReadOnlyList<T>(this IEnumerable<T> items) =>
            items as IReadOnlyList<T> ?? items.ToIReadOnlyListInternal();

        /// <summary>
        /// A null input yields nothing, but a non-null input must have at least one item, because
        /// First throws otherwise. The source is enumerated twice. 1,2,3 gives (1,2),(2,3).
        /// </summary>
        public static IEnumerable<(T, T)> TakePairs<T>(this IEnumerable<T> items)
        {
            if(items != null)
            {
                var previousItem = items.First();
                foreach(var item in items.Skip(1))
                {
                    yield return (previousItem, item);
                    previousItem = item;
                }
            }
        }

        /// <summary>
        /// Presizes from the collection count when one is known and starts at 8 otherwise; an empty
        /// collection gets the shared Array.Empty instance.
        /// </summary>
        private static T[] ToArrayInternal<T>(this IEnumerable<T> items)
        {
            int capacity;
            if(items is ICollection<T> collection)
            {
                capacity = collection.Count;
                if(capacity == 0)
                    return Array.Empty<T>();

                var result = new T[capacity];
                collection.CopyTo(result, 0);
                return result;
            }
            if(items is ICollection nonGenericCollection)
            {
                capacity = nonGenericCollection.Count;
                if(capacity == 0)
                    return Array.Empty<T>();
            }
            else
            {
                capacity = 8;
            }
            var list = new List<T>(capacity);
            foreach(var element in items)
                list.Add(element);
            return list.ToArray();
        }

        /// <summary>
        /// An empty input gives a new List&lt;T&gt;, but a non-empty ICollection&lt;T&gt; gives an
        /// array, so the result is growable only in the first case.
        /// </summary>
        private static IList<T> ToIListInternal<T>(this IEnumerable<T> items)
        {
            int capacity;
            if(items is ICollection<T> collection)
            {
                capacity = collection.Count;
                if(capacity == 0)
                    return new List<T>();
                var result = new T[capacity];
                collection.CopyTo(result, 0);
                return result;
            }
            if(items is ICollection nonGenericCollection)
            {
                capacity = nonGenericCollection.Count;
                if(capacity == 0)
                    return new List<T>();
            }
            else
            {
                capacity = 8;
            }
            var list = new List<T>(capacity);
            foreach(var element in items)
                list.Add(element);
            return list;
        }

        /// <summary>
        /// A non-generic ICollection supplies only a capacity; its items are still copied one by
        /// one through the generic enumerator.
        /// </summary>
        private static IReadOnlyList<T> ToIReadOnlyListInternal<T>(this IEnumerable<T> items)
        {
            int capacity;
            if(items is ICollection<T> collection)
            {
                capacity = collection.Count;
                if(capacity == 0)
                    return Array.Empty<T>();
                var result = new T[capacity];
                collection.CopyTo(result, 0);
                return result;
            }
            if(items is ICollection nonGenericCollection)
            {
                capacity = nonGenericCollection.Count;
                if(capacity == 0)
                    return Array.Empty<T>();
            }
            else
            {
                capacity = 8;
            }
            var list = new List<T>(capacity);
            foreach(var element in items)
                list.Add(element);
            return list;
        }

        private static IReadOnlyList<T> ToIReadOnlyListInternal<T>(this IEnumerable<object> items)
        {
            int capacity;
            if(items is ICollection<T> collection)
            {
                capacity = collection.Count;
                if(capacity == 0)
                    return Array.Empty<T>();
                var result = new T[capacity];
                collection.CopyTo(result, 0);
                return result;
            }

            if(items is ICollection nonGenericCollection)
            {
                capacity = nonGenericCollection.Count;
                if(capacity == 0)
                    return Array.Empty<T>();
            }
            else
            {
                capacity = 8;
            }
            var list = new List<T>(capacity);
            foreach(var element in items)
                list.Add((T)element);
            return list;
        }
        
        /// <summary>
        /// Always returns a new list, even for List&lt;T&gt; input; the collection count is used
        /// only as the initial capacity.
        /// </summary>
        private static List<T> ToListInternal<T>(this IEnumerable<T> items)
        {
            int capacity;
            if(items is ICollection<T> collection)
            {
                capacity = collection.Count;
                if(capacity == 0)
                    return new List<T>();
            }
            else if(items is ICollection nonGenericCollection)
            {
                capacity = nonGenericCollection.Count;
                if(capacity == 0)
                    return new List<T>();
            }
            else
            {
                capacity = 8;
            }
            var list = new List<T>(capacity);
            foreach(var element in items)
                list.Add(element);
            return list;
        }
    }
}
