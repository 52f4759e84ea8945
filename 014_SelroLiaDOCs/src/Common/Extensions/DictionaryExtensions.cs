/*
 * Extension methods for dictionaries: conditional inserts, lookups with a fallback, finding and
 * removing keys by predicate, and building a child-to-parent map. The get-or-add helpers and the
 * value overload of TryAdd first check whether the target is a ConcurrentDictionary and, if so,
 * hand off to its own atomic members. Otherwise they check for the key and then call Add as two
 * separate steps. The WriteLock variants wrap those steps in a lock on the dictionary instance.
 * RemoveAll collects the matching keys through FindAll into a list before removing any of them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;


// ReSharper disable once CheckNamespace

namespace SelroLia.DOCs.Common.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns true as soon as any dictionary key equals any entry of comparedStrings under the
        /// given comparison, so an empty dictionary or list gives false. For example, keys {"A"}
        /// and list {"a"} give true with OrdinalIgnoreCase but false with the default Ordinal.
        /// </summary>
        public static bool ContainsKeyStringFrom(this Dictionary<string, string> stringsList, List<string> comparedStrings, StringComparison comparison = StringComparison.Ordinal)
        {
            if (stringsList == null)
                throw new ArgumentNullException(nameof(stringsList));
            if (comparedStrings == null)
                throw new ArgumentNullException(nameof(comparedStrings));

            foreach (var srcString in stringsList.Keys)
            {
                if (comparedStrings.FindIndex(comparedString => String.Equals(comparedString, srcString, comparison)) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The factory runs only when the key is absent, so no value is built for a duplicate key.
        /// Unlike the value overload, this one has no ConcurrentDictionary branch, so the check and
        /// the Add are separate steps even on a concurrent target.
        /// </summary>
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
        {
            if (dictionary.ContainsKey(key))
            {
                return false;
            }

            dictionary.Add(key, factory());
            return true;
        }
        
        public static bool TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // ConcurrentDictionary's own TryAdd is atomic, so another thread cannot insert the key
            // between the check and the add.
            if (dictionary is ConcurrentDictionary<TKey, TValue> concurrentDictionary)
            {
                return concurrentDictionary.TryAdd(key, value);
            }

            if (dictionary.ContainsKey(key))
            {
                return false;
            }

            dictionary.Add(key, value);
            return true;
        }
        
        // Method for not threadsafe but fast
        public static TValue GetOrAdd<TValue, TKey>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
        {
            if (dictionary is ConcurrentDictionary<TKey, TValue> concurrentDictionary)
            {
                // ConcurrentDictionary may call the factory more than once under contention, but
                // it stores and returns only one result.
                return concurrentDictionary.GetOrAdd(key, _ => factory());
            }

            // On a plain dictionary, the factory runs once per missing key, and later calls return
            // the first stored value.
            if (!dictionary.TryGetValue(key, out TValue item))
            {
                item = factory();
                dictionary.Add(key, item);
            }

            return item;
        }

        // Method for not threadsafe but fast
        public static TValue GetOrAdd<TValue, TKey>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary is ConcurrentDictionary<TKey, TValue> concurrentDictionary)
            {
                return concurrentDictionary.GetOrAdd(key, value);
            }

            // If the key is already present, the passed value is discarded and the existing one is
            // returned. For example, {k:1} with GetOrAdd(k, 2) returns 1 and leaves the dictionary
            // unchanged.
            if (!dictionary.TryGetValue(key, out TValue item))
            {
                item = value;
                dictionary.Add(key, item);
            }

            return item;
        }

        // Method for threadsafe (use locks) but slow
        public static TValue GetOrAddWithWriteLock<TValue, TKey>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
        {
            if (dictionary is ConcurrentDictionary<TKey, TValue> concurrentDictionary)
            {
                return concurrentDictionary.GetOrAdd(key, _ => factory());
            }

            // The lock only excludes code that locks the same dictionary instance. The factory
            // runs inside the lock, so a slow factory holds up other callers.
            lock (dictionary)
            {
                if (!dictionary.TryGetValue(key, out TValue item))
                {
                    item = factory();
                    dictionary.Add(key, item);
                }

                return item;
            }
        }
        
        // Method for threadsafe (use locks) but slow
        public static TValue GetOrAddWithWriteLock<TValue, TKey>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary is ConcurrentDictionary<TKey, TValue> concurrentDictionary)
            {
                return concurrentDictionary.GetOrAdd(key, value);
            }
            
            // This has the same locking rule as the factory overload, but with no factory call
            // held inside the lock.
            lock (dictionary)
            {
                if (!dictionary.TryGetValue(key, out TValue item))
                {
                    item = value;
                    dictionary.Add(key, item);
                }

                return item;
            }
        }

        /// <summary>
        /// A stored value equal to default is still returned as found. For example, {"a":0} with
        /// defaultValue 5 returns 0.
        /// </summary>
        public static TValue GetDictValueOrDefault<TValue, TKey>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            if (!dictionary.TryGetValue(key, out TValue value))
            {
                return defaultValue;
            }

            return value;
        }
        
        // Работает только для таких структур:
        // 1 Корень - Ребенок 1
        //          - Ребенок 2
        //              - Ребенок 2.1
        //          - Ребенок 3
        //              - Ребенок 3.1
        //              - Ребенок 3.2
        //          
        //          но НЕ
        // 1 Корень1 - Ребенок1
        //          - Ребенок2
        //              - Ребенок2.1
        // 2 Корень2 - Ребенок3.
        //          - Ребенок4
        //          - Ребенок2
        //              - Ребенок2.1
        //
        // поэтому для 2ой структуры нужно будет написать другой метод generics
        public static Dictionary<TChild, TParent> ToChildToParentMap<TChild, TParent>(
            this IEnumerable<TParent> items,
            Func<TParent, IEnumerable<TChild>> childGetter)
        {
            // Pairs each parent with each of its direct children and keys the result by child. For
            // example, P with children {A, B} yields {A:P, B:P}. ToDictionary throws if the same
            // child appears under two parents.
            return items.SelectMany(x => childGetter(x).Select(y => new
                {
                    x,
                    y,
                }))
                .ToDictionary(x => x.y, x => x.x);
        }

        // возвращает ключи для значений, удовлетворяющим условию
        public static List<TKey> FindAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, TValue, bool> predicate)
        {
            // The predicate sees both key and value. The keys are copied into a new list, so the
            // caller can change the dictionary afterwards.
            return dictionary.Where(item =>  predicate(item.Key, item.Value)).Select(item => item.Key).ToList();
        }
        
        // возвращает ключи для значений, удовлетворяющим условию
        public static List<TKey> FindAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, bool> predicate)
        {
            // Only the key is tested; the value never reaches the predicate.
            return dictionary.Where(item =>  predicate(item.Key)).Select(item => item.Key).ToList();
        }

        // возвращает ключи для значений, удовлетворяющим условию
        public static List<TKey> FindAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate)
        {
            return dictionary.Where(item => predicate(item.Value)).Select(item => item.Key).ToList();
        }

        // удаляет из словаря все значения, удовлетворяющие условию
        public static void RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, bool> predicate)
        {
            // FindAll finishes enumerating and builds the key list before any Remove runs, so the
            // dictionary is not changed mid-enumeration.
            dictionary.FindAll(predicate).ForEach(x => dictionary.Remove(x));
        }
        
        public static void RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate)
        {
            dictionary.FindAll(predicate).ForEach(x => dictionary.Remove(x));
        }
        
        public static void RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<TKey, TValue, bool> predicate)
        {
            dictionary.FindAll(predicate).ForEach(x => dictionary.Remove(x));
        }

        /// <summary>
        /// Lets a KeyValuePair, such as one taken from enumerating another dictionary, be added
        /// directly. A duplicate key behaves as the target's own Add does.
        /// </summary>
        public static void Add<TKey, TValue>(this IDictionary<TKey, TValue> dic, KeyValuePair<TKey, TValue> kvp)
        {
            dic.Add(kvp.Key, kvp.Value);
        }

    }
}
