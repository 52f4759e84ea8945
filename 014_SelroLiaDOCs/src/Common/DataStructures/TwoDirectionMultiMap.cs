using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.DataStructures
{
    /// <summary>
    /// A many-to-many set of (T1, T2) pairs, looked up from either side. Each pair is held once;
    /// a side whose last pair is removed disappears from its keys.
    /// </summary>
    public class TwoDirectionMultiMap<T1, T2>
    {
        private readonly Dictionary<T1, HashSet<T2>> _byT1 = new Dictionary<T1, HashSet<T2>>();
        private readonly Dictionary<T2, HashSet<T1>> _byT2 = new Dictionary<T2, HashSet<T1>>();

        /// <summary>
        /// Number of pairs.
        /// </summary>
        public int Count { get; private set; }

        public IEnumerable<T1> T1Keys => _byT1.Keys;

        public IEnumerable<T2> T2Keys => _byT2.Keys;

        /// <summary>
        /// The T1 values paired with the T2 value; empty when there are none.
        /// </summary>
        public IEnumerable<T1> this[T2 value] => GetByT2Values(value);

        /// <summary>
        /// Adds the pair; false when it is already there.
        /// </summary>
        public bool TryAdd(T1 t1, T2 t2)
        {
            if (!_byT1.TryGetValue(t1, out var t2s))
                _byT1.Add(t1, t2s = new HashSet<T2>());
            if (!t2s.Add(t2))
                return false;
            if (!_byT2.TryGetValue(t2, out var t1s))
                _byT2.Add(t2, t1s = new HashSet<T1>());
            t1s.Add(t1);
            Count++;
            return true;
        }

        /// <summary>
        /// Removes the pair; false when it was not there.
        /// </summary>
        public bool Remove(T1 t1, T2 t2)
        {
            if (!_byT1.TryGetValue(t1, out var t2s) || !t2s.Remove(t2))
                return false;
            if (t2s.Count == 0)
                _byT1.Remove(t1);
            var t1s = _byT2[t2];
            t1s.Remove(t1);
            if (t1s.Count == 0)
                _byT2.Remove(t2);
            Count--;
            return true;
        }

        /// <summary>
        /// Removes every pair in both directions.
        /// </summary>
        public void Clear()
        {
            _byT1.Clear();
            _byT2.Clear();
            Count = 0;
        }

        /// <summary>
        /// Removes every pair of the T2 value.
        /// </summary>
        public void RemoveByT2(T2 t2)
        {
            foreach (var t1 in GetByT2Values(t2).ToArray())
                Remove(t1, t2);
        }

        public IEnumerable<T2> GetByT1Values(T1 t1) => _byT1.TryGetValue(t1, out var t2s) ? t2s : Enumerable.Empty<T2>();

        public IEnumerable<T1> GetByT2Values(T2 t2) => _byT2.TryGetValue(t2, out var t1s) ? t1s : Enumerable.Empty<T1>();
    }
}
