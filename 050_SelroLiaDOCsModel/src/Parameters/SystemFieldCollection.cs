/*
 * Exposes system parameter values as a read-only dictionary keyed by SystemParameterType. A
 * subclass supplies a getter delegate per key in FillParameterValues. The key map is built on
 * first use and cached. Each value is produced by calling its getter at read time, so reads
 * reflect the current state rather than a snapshot. Every mutating member throws
 * NotSupportedException, while lookups, counts, enumeration and CopyTo all go through the cached
 * map.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Parameters
{
    public abstract class SystemFieldCollection : IDictionary<SystemParameterType, object>
    {
        /// <summary>
        /// This stays null until the first GetParameterValues call, and then the same dictionary is
        /// reused, so the set of keys is fixed after the first fill.
        /// </summary>
        private Dictionary<SystemParameterType, Func<object>> _parameterValues;

        protected abstract void FillParameterValues(Dictionary<SystemParameterType, Func<object>> parameterValues);

        internal abstract void Reset();

        protected Dictionary<SystemParameterType,Func<object>> GetParameterValues()
        {
            if (_parameterValues == null)
            {
                // The map is filled into a local dictionary before being assigned. If
                // FillParameterValues throws, the field stays null and the next call tries again.
                var parameterValues = new Dictionary<SystemParameterType, Func<object>>();
                FillParameterValues(parameterValues);
                _parameterValues = parameterValues;
            }
            return _parameterValues;
        }

        /// <summary>
        /// An unknown key returns null instead of throwing, just like a key whose getter returns
        /// null. ContainsKey tells the two apart.
        /// </summary>
        protected object GetValue(SystemParameterType parameter)
        {
            var parameterValues = GetParameterValues();
            if (!parameterValues.TryGetValue(parameter, out var getValue))
            {
                return null;
            }
            return getValue();
        }

        #region IDictionary<SystemParameterType,object> Members

        public void Add(SystemParameterType key, object value)
        {
            throw new NotSupportedException();
        }

        public bool Remove(SystemParameterType key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Возвращает признак наличия такого параметра
        /// </summary>
        /// <param name="key">Идентификатор параметра</param>
        /// <returns><b>true</b> - такой параметр есть, <b>false</b> - в противном случае</returns>
        public bool ContainsKey(SystemParameterType key)
        {
            return GetParameterValues().ContainsKey(key);
        }

        /// <summary>
        /// Возвращает коллекцию ключей (идентификаторов) всех системных параметров
        /// </summary>
        public ICollection<SystemParameterType> Keys => GetParameterValues().Keys;

        /// <summary>
        /// Возвращает значение указанного параметра, если такой параметр есть, и <b>false</b> - в противном случае
        /// </summary>
        /// <param name="key">Идентификатор параметра</param>
        /// <param name="value">Значение параметра</param>
        /// <returns>Результат выполнения метода</returns>
        public bool TryGetValue(SystemParameterType key, out object value)
        {
            if (GetParameterValues().TryGetValue(key, out var getValue))
            {
                // The getter is called on every lookup, and any exception it throws reaches the
                // caller.
                value = getValue();
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Возвращает коллекцию значений параметров для всех системных параметров
        /// </summary>
        public ICollection<object> Values
        {
            get
            {
                var parameterValues = GetParameterValues();
                // A new list is built on each access, calling every getter once in key order.
                var list = new List<object>(parameterValues.Count);
                foreach (var parameter in parameterValues.Keys)
                {
                    list.Add(GetValue(parameter));
                }
                return list;
            }
        }

        /// <summary>
        /// Возвращает значение параметра по идентификатору
        /// </summary>
        /// <param name="key">Идентификатор параметра</param>
        /// <exception cref="System.ArgumentException">Параметр с указанным идентификатором не найден</exception>
        /// <returns>Значение параметра с указанным идентфикатором, если такой параметр есть</returns>
        public object this[SystemParameterType key]
        {
            get
            {
                if (!TryGetValue(key, out var value))
                {
                    // Unlike GetValue and TryGetValue, the indexer throws ArgumentException for an
                    // unknown key.
                    throw new ArgumentException(string.Format(Messages.SystemParameterNotFoundError, key), nameof(key));
                }

                return value;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region ICollection<KeyValuePair<SystemParameterType,SystemParameter>> Members

        public bool Contains(KeyValuePair<SystemParameterType, object> item)
        {
            // Values are compared with object.Equals, so a boxed value that is equal by value
            // matches.
            return ContainsKey(item.Key) && Equals(GetValue(item.Key), item.Value);
        }

        public void CopyTo(KeyValuePair<SystemParameterType, object>[] array, int arrayIndex)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            if (arrayIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(arrayIndex));
            }
            if (Count > 0 && arrayIndex >= array.Length || Count > array.Length - arrayIndex)
            {
                throw new ArgumentException(@"Not enough space in array", nameof(array));
            }

            // Each value is computed while enumerating, at the moment it is copied.
            foreach (var item in this)
            {
                array.SetValue(item, arrayIndex++);
            }
        }

        /// <summary>
        /// Количество параметров
        /// </summary>
        public int Count => Keys.Count;

        /// <summary>
        /// This reports true, which matches the mutating members that all throw.
        /// </summary>
        public bool IsReadOnly => true;

        public void Add(KeyValuePair<SystemParameterType, object> item)
        {
            throw new NotSupportedException();
        }

        public bool Remove(KeyValuePair<SystemParameterType, object> item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IEnumerable<KeyValuePair<SystemParameterType,SystemParameter>> Members

        public IEnumerator<KeyValuePair<SystemParameterType, object>> GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Walks the keys of the cached map and computes the value each time Current is read.
        /// Reading Current twice for one key calls its getter twice.
        /// </summary>
        private struct Enumerator : IEnumerator<KeyValuePair<SystemParameterType, object>>
        {
            private readonly IEnumerator<SystemParameterType> _enumerator;
            private readonly SystemFieldCollection _owner;

            public Enumerator(SystemFieldCollection owner)
            {
                _owner = owner;
                _enumerator = owner.Keys.GetEnumerator();
            }

            #region IEnumerator<KeyValuePair<SystemParameterType,SystemParameter>> Members

            public KeyValuePair<SystemParameterType, object> Current
            {
                get
                {
                    var parameterType = _enumerator.Current;
                    return new KeyValuePair<SystemParameterType, object>(parameterType, _owner.GetValue(parameterType));
                }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                _enumerator.Dispose();
            }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current => Current;

            public bool MoveNext()
            {
                return _enumerator.MoveNext();
            }

            public void Reset()
            {
                // Reset only rewinds the key enumerator, because values are never cached.
                _enumerator.Reset();
            }

            #endregion
        }
    }
}
