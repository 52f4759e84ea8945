/*
 * Keeps an editable copy of a source sequence alongside the source itself, so that changes can be
 * listed, discarded or accepted. Reset stores the given sequence as Source and copies it into
 * List. Every IList operation then reads or edits only List, and each successful edit sets
 * IsModified. Additions pass CanAddItem, which rejects null, read-only state and duplicates;
 * removals pass CanRemoveItem. Both checks are virtual hooks for derived types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model
{
    /// <summary>
    /// Коллекция со сбросом всех изменений или изменений списка объектов.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class StateCollection<T> : IList<T>
    {
        #region Constructors
        public StateCollection(IEnumerable<T> source)
        {
            Reset(source);
        }
        #endregion

        #region Properties
        // Источник объектов (исходная коллекция).
        private IEnumerable<T> Source { get; set; }

        // Копия исходной коллекции.
        private List<T> List { get; set; }


        /// <summary>
        /// Stays true after edits that cancel out, such as adding then removing the same item; only
        /// Reset clears it.
        /// </summary>
        public bool IsModified { get; protected set; }

        #endregion

        #region Methods

        /// <summary>
        /// Makes the current List the new baseline: Source becomes that List object and a fresh
        /// copy is taken, so GetAddedItems and GetDeletedItems then yield nothing.
        /// </summary>
        protected virtual void Commit() => Reset(List);

        public virtual void Rollback() => Reset(Source);

        internal virtual void Reset(IEnumerable<T> source)
        {
            // Source keeps the passed reference as is; only List is a copy.
            List = new List<T>(Source = source);
            IsModified = false;
        }

        public System.Collections.Generic.IEnumerable<T> GetAddedItems()
        {
            // Lazy set difference by default equality; e.g. Source {a,b} and List {b,c} give added
            // {c} and deleted {a}.
            return List.Except(Source);
        }

        public System.Collections.Generic.IEnumerable<T> GetDeletedItems()
        {
            return Source.Except(List);
        }

        /// <summary>
        /// Проверяет возможность добавления элемента кололекцию.
        /// </summary>
        /// <param name="item">Объект для добавления</param>
        protected virtual bool CanAddItem(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Returning false instead of throwing makes Add, Insert and the indexer silently
            // ignore duplicates and read-only state.
            return !IsReadOnly && !List.Contains(item);
        }

        /// <summary>
        /// Проверяет возможность удаления элемента из кололекции.
        /// </summary>
        /// <param name="item">Объект для удаления</param>
        protected virtual bool CanRemoveItem(T item)
        {
            return !IsReadOnly;
        }
        #endregion

        #region IList members

        public int IndexOf(T item)
        {
            return List.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            if (CanAddItem(item))
            {
                List.Insert(index, item);
                IsModified = true;
            }
        }

        /// <summary>
        /// Routing through Remove applies CanRemoveItem; an out-of-range index throws from List
        /// first.
        /// </summary>
        public void RemoveAt(int index) => Remove(List[index]);


        public T this[int index]
        {
            get => List[index];

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                // A value already present fails CanAddItem, including the element at this index,
                // so reassigning the same item changes nothing.
                if (CanRemoveItem(List[index]) && CanAddItem(value))
                {
                    List[index] = value;
                    IsModified = true;
                }
            }
        }

        #endregion

        #region ICollection members
        public void Add(T item)
        {
            if (CanAddItem(item))
            {
                List.Add(item);
                IsModified = true;
            }
        }

        public void Clear()
        {
            if (List.Count > 0)
            {
                // All or nothing: if any item may not be removed, nothing is cleared and no error
                // is raised.
                if (List.Any(item => !CanRemoveItem(item)))
                {
                    return;
                }

                List.Clear();
                IsModified = true;
            }
        }

        public bool Contains(T item)
        {
            return List.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            List.CopyTo(array, arrayIndex);
        }

        public int Count => List.Count;

        /// <summary>
        /// Получает значение, показывающее, является ли данная коллекция объектов
        /// справочника только для чтения.
        /// </summary>
        public bool IsReadOnly { get; protected set; } = false;

        public bool Remove(T item)
        {
            if (CanRemoveItem(item))
            {
                // False covers both a refused removal and an absent item.
                if (List.Remove(item))
                {
                    IsModified = true;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region IEnumerable methods

        public IEnumerator<T> GetEnumerator() => List.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

    }
}
