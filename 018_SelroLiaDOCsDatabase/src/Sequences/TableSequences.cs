/*
 * Holds the sequences found for one table in a set guarded by a private lock, with an
 * IsInitialized flag that Add and Clear change outside that lock. Instances compare by table name
 * ignoring case. ResetAllSequences resets every held sequence through SequencesManager while the
 * lock is held.
 */
namespace SelroLia.DOCs.Database.Sequences
{
    using Caches;
    using Common.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class TableSequences
    {
        public string TableName { get; }

        public bool IsInitialized { get; private set; }

        public int Count
        {
            get
            {
                lock (_syncRoot)
                {
                    return _sequences.Count;
                }
            }
        }

        private readonly object _syncRoot = new object();

        /// <summary>
        /// Add returns false when the set already holds a Sequence that counts as equal.
        /// </summary>
        private readonly HashSet<Sequence> _sequences = new HashSet<Sequence>(2);

        public TableSequences(string tableName)
        {
            TableName = !string.IsNullOrWhiteSpace(tableName)
                ? tableName
                : throw new ArgumentNullException(nameof(tableName));
        }

        public override bool Equals(object obj)
        {
            return obj is TableSequences item && string.Compare(item.TableName, TableName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public void Clear()
        {
            lock (_syncRoot)
            {
                _sequences.Clear();
            }

            SetInitialized(false);
        }

        /// <summary>
        /// IsInitialized is set before the lock is taken, even when the sequence is already present
        /// and Add returns false. Passing false adds an entry while leaving the table marked as not
        /// loaded.
        /// </summary>
        public bool Add(Sequence sequence, bool isInitialized = true)
        {
            if (sequence == null)
            {
                throw new ArgumentNullException(nameof(sequence));
            }

            SetInitialized(isInitialized);

            lock (_syncRoot)
            {
                return _sequences.Add(sequence);
            }
        }

        public bool Remove(string sequenceName)
        {
            if (string.IsNullOrWhiteSpace(sequenceName))
            {
                throw new ArgumentNullException(nameof(sequenceName));
            }
            lock (_syncRoot)
            {
                // Names match by case-sensitive equality, unlike table names, which compare
                // ignoring case. Every match is removed, and the result is true if at least one
                // was.
                return _sequences.RemoveWhere(sequence => sequence.Name == sequenceName) > 0;
            }
        }

        public override int GetHashCode()
        {
            return TableName.GetHashCode();
        }

        public override string ToString()
        {
            return TableName;
        }

        public void SetInitialized(bool isInitialized = true)
        {
            IsInitialized = isInitialized;
        }

        public Sequence[] GetSequencesAsArray()
        {
            lock (_syncRoot)
            {
                // Returns a copy, so callers can iterate it while other threads change the set.
                return _sequences.ToArray();
            }
        }

        public Sequence GetFirstSequenceByCondition(Func<Sequence, bool> predicate)
        {
            lock (_syncRoot)
            {
                // The predicate runs while the lock is held. The result is default when nothing
                // matches.
                return _sequences.FirstOrDefault(predicate);
            }
        }

        public bool ResetAllSequences(DatabaseGateway databaseGateway, bool forceCalculation = false)
        {
            lock (_syncRoot)
            {
                // Each element is cast to SequenceInfo, so any other kind of Sequence throws
                // InvalidCastException. The database work runs under the lock, so it blocks every
                // other locked member of this instance until it finishes.
                return _sequences.TrueForAll(x => SequencesManager.ResetSequence(databaseGateway, (SequenceInfo)x, forceCalculation));
            }
        }
    }
}
