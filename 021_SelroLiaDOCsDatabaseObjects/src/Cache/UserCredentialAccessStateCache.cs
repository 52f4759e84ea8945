/*
 * Keeps one user's credential grants in memory, grouped by command and target type, and reports
 * each as active, expired or absent. Lookups try for a read lock on the shared Sync lock from
 * BaseCache, and writers take its write lock. The state-returning methods call the value-returning
 * ones and then compare the grant's EndDate with the current local time. A missing command or
 * target type falls back to the "first" lookups, and an objectId of zero widens the search to any
 * object under the reference. Grants are added, or whole keys removed, through
 * SetCredentialAccessStateValue, while RemoveCredential and RemoveNotActual prune single grants
 * and then emptied sets.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects.Gateways;

using System;
using System.Linq;
using System.Collections.Generic;

using static SelroLia.DOCs.DatabaseObjects.Cache.CredentialAccessStatesCache;
using static SelroLia.DOCs.DatabaseObjects.Gateways.AccessRightsManager;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    [Serializable]
    public class UserCredentialAccessStateCache : BaseCache
    {
        internal const Int32 MinEstimatedCapacity = 8;

        public Int32 UserId { get; }
        /// <summary>
        /// One key per command and target type pair; its set can hold several grants that differ by
        /// reference, object, end date or credential id.
        /// </summary>
        public virtual Dictionary<CredentialAccessStateKey, HashSet<CredentialAccessStateValue>> ActiveCredentials { get; } = new Dictionary<CredentialAccessStateKey, HashSet<CredentialAccessStateValue>>(16);

        /// <summary>
        /// For example, user 42 gives the name "42.cache".
        /// </summary>
        public override String Name => $"{UserId}.cache";
        /// <summary>
        /// A key whose set has been emptied still makes the cache count as non-empty until
        /// RemoveNotActual drops that key; the null check covers an override of the virtual
        /// property.
        /// </summary>
        public override Boolean IsEmpty => ActiveCredentials == null || ActiveCredentials.Count == 0;

        public UserCredentialAccessStateCache(Int32 maxLifeTimeSeconds, Int32 userId)
        {
            MaxLifeTimeSeconds = maxLifeTimeSeconds;
            UserId = userId;
            SetActual();
        }

        public CredentialAccessState GetCredentialAccessState(AccessCommandId? commandId, CredentialTargetTypes? targetType)
        {
            // If either argument is missing, the other is ignored and the answer comes from
            // whichever key the dictionary enumerates first.
            if (commandId == null || targetType == null)
            {
                return GetFirstCredentialAccessState();
            }

            var value = GetCredentialAccessStateValue(commandId.Value, targetType.Value);
            // The lookup already returns null on an empty cache, so the IsEmpty test here changes
            // nothing once value is non-null.
            if (value == null || IsEmpty)
            {
                return CredentialAccessState.NotActive;
            }

            // The boundary counts as active: a grant ending at 10:00 read at exactly 10:00 is
            // Active, and one tick later it is Expired.
            return value.EndDate >= DateTime.Now ? CredentialAccessState.Active : CredentialAccessState.Expired;
        }

        public CredentialAccessState GetCredentialAccessState(AccessCommandId? commandId, CredentialTargetTypes? targetType, Int32 referenceId, Int32 objectId)
        {
            // Checked first so an empty cache answers NotActive without any lookup or locking.
            if (IsEmpty)
            {
                return CredentialAccessState.NotActive;
            }

            if (commandId == null || targetType == null)
            {
                return GetFirstCredentialAccessState(referenceId, objectId);
            }

            var value = GetCredentialAccessStateValue(commandId.Value, targetType.Value, referenceId, objectId);
            // An objectId of zero widens the search: with only a grant for reference 5 and object
            // 7, a query for reference 5 and object 0 fails the exact match and then finds that
            // grant here.
            if (value == null && objectId == 0)
            {
                value = GetAnyCredentialAccessStateValue(commandId.Value, targetType.Value, referenceId);
            }

            if (value == null)
            {
                return CredentialAccessState.NotActive;
            }

            return value.EndDate >= DateTime.Now ? CredentialAccessState.Active : CredentialAccessState.Expired;
        }

        public CredentialAccessStateValue GetCredentialAccessStateValue(AccessCommandId commandId, CredentialTargetTypes targetType)
        {
            if (IsEmpty)
            {
                return null;
            }

            try
            {
                // The finally block exits only when IsReadLockHeld, so it works whether or not the
                // timed attempt took the lock.
                Sync.TryEnterReadLock(DefaultWaitReadTimeout);
                var key = new CredentialAccessStateKey(commandId, targetType);
                // Within a key the set has no defined order; an unexpired grant is preferred and an
                // expired one is returned only when no unexpired one exists.
                return ActiveCredentials.TryGetValue(key, out var data) ? data.FirstOrDefault(value => value.EndDate >= DateTime.Now) ?? data.FirstOrDefault() : null;
            }
            finally
            {
                if (Sync.IsReadLockHeld)
                {
                    Sync.ExitReadLock();
                }
            }
        }

        public CredentialAccessStateValue GetAnyCredentialAccessStateValue(AccessCommandId commandId, CredentialTargetTypes targetType, Int32 referenceId)
        {
            if (IsEmpty)
            {
                return null;
            }

            try
            {
                Sync.TryEnterReadLock(DefaultWaitReadTimeout);
                var key = new CredentialAccessStateKey(commandId, targetType);
                // Two passes over the key's set: first an unexpired grant for the reference, then
                // any grant for it, which can only be an expired one because the first pass found
                // nothing unexpired.
                return ActiveCredentials.TryGetValue(key, out var data)
                    ? data.FirstOrDefault(value => value.ReferenceId == referenceId && value.EndDate >= DateTime.Now)
                      ?? data.FirstOrDefault(value => value.ReferenceId == referenceId)
                    : null;
            }
            finally
            {
                if (Sync.IsReadLockHeld)
                {
                    Sync.ExitReadLock();
                }
            }
        }

        public CredentialAccessStateValue GetCredentialAccessStateValue(AccessCommandId commandId, CredentialTargetTypes targetType, Int32 referenceId, Int32 objectId)
        {
            if (IsEmpty)
            {
                return null;
            }

            try
            {
                Sync.TryEnterReadLock(DefaultWaitReadTimeout);
                var key = new CredentialAccessStateKey(commandId, targetType);
                // Same two-pass order as the reference-only lookup, but the grant must also match
                // the object id exactly.
                return ActiveCredentials.TryGetValue(key, out var data)
                    ? data.FirstOrDefault(value => value.ReferenceId == referenceId && value.ObjectId == objectId && value.EndDate >= DateTime.Now)
                      ?? data.FirstOrDefault(value => value.ReferenceId == referenceId && value.ObjectId == objectId)
                    : null;
            }
            finally
            {
                if (Sync.IsReadLockHeld)
                {
                    Sync.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Reports on the grant picked from the first enumerated key only, with no command or
        /// target type to narrow it.
        /// </summary>
        public CredentialAccessState GetFirstCredentialAccessState()
        {
            var value = GetFirstCredentialAccessStateValue();
            if (value == null || IsEmpty)
            {
                return CredentialAccessState.NotActive;
            }

            return value.EndDate >= DateTime.Now ? CredentialAccessState.Active : CredentialAccessState.Expired;
        }

        public CredentialAccessState GetFirstCredentialAccessState(Int32 referenceId, Int32 objectId)
        {
            var value = GetFirstCredentialAccessStateValue(referenceId, objectId);
            if (value == null || IsEmpty)
            {
                return CredentialAccessState.NotActive;
            }

            return value.EndDate >= DateTime.Now ? CredentialAccessState.Active : CredentialAccessState.Expired;
        }

        public CredentialAccessStateValue GetFirstCredentialAccessStateValue()
        {
            if (IsEmpty)
            {
                return null;
            }

            try
            {
                Sync.TryEnterReadLock(DefaultWaitReadTimeout);

                if (ActiveCredentials.Count > 0)
                {
                    // Only the first key in enumeration order is examined, so an unexpired grant
                    // under another key is not seen; a null set yields null.
                    var credentialAccessStateValue = ActiveCredentials.FirstOrDefault().Value?.FirstOrDefault(item => item.EndDate >= DateTime.Now);
                    // The second pass takes an expired grant from the same set when it holds no
                    // unexpired one.
                    credentialAccessStateValue ??= ActiveCredentials.FirstOrDefault().Value?.FirstOrDefault(item => item.EndDate < DateTime.Now);
                    return credentialAccessStateValue;
                }
            }
            finally
            {
                if (Sync.IsReadLockHeld)
                {
                    Sync.ExitReadLock();
                }
            }

            return null;
        }

        public CredentialAccessStateValue GetFirstCredentialAccessStateValue(Int32 referenceId, Int32 objectId)
        {
            if (IsEmpty)
            {
                return null;
            }

            try
            {
                Sync.TryEnterReadLock(DefaultWaitReadTimeout);

                if (ActiveCredentials.Count > 0)
                {
                    // Unlike the parameterless version, this searches the sets of all keys, with a
                    // null set treated as empty so SelectMany does not fail.
                    var credentialAccessStateValue = ActiveCredentials.Values.SelectMany(set => set ?? Enumerable.Empty<CredentialAccessStateValue>()).FirstOrDefault(item => item.EndDate >= DateTime.Now && item.ReferenceId == referenceId && item.ObjectId == objectId);
                    credentialAccessStateValue ??= ActiveCredentials.Values.SelectMany(set => set ?? Enumerable.Empty<CredentialAccessStateValue>()).FirstOrDefault(item => item.EndDate < DateTime.Now && item.ReferenceId == referenceId && item.ObjectId == objectId);
                    return credentialAccessStateValue;
                }
            }
            finally
            {
                if (Sync.IsReadLockHeld)
                {
                    Sync.ExitReadLock();
                }
            }

            return null;
        }

        /// <summary>
        /// Answers true only for an unexpired grant for the reference under any command or target
        /// type; object ids are ignored.
        /// </summary>
        public Boolean HasCredentials(Int32 referenceId)
        {
            if (IsEmpty)
            {
                return false;
            }

            try
            {
                Sync.TryEnterReadLock(DefaultWaitReadTimeout);

                if (ActiveCredentials.Count > 0)
                {
                    // Every key's set is searched, and expired grants do not count.
                    var credentialAccessState = ActiveCredentials.Values.SelectMany(set => set ?? Enumerable.Empty<CredentialAccessStateValue>()).Any(item =>
                        item.EndDate >= DateTime.Now && item.ReferenceId == referenceId);
                    return credentialAccessState == true;
                }
            }
            finally
            {
                if (Sync.IsReadLockHeld)
                {
                    Sync.ExitReadLock();
                }
            }

            return false;
        }

		public void SetCredentialAccessStateValue(AccessCommandId commandId,
		    CredentialTargetTypes targetType,
		    CredentialAccessStateValue credentialAccessStateValue)
		{
            // Builds the dictionary key from the pair, so both overloads share the same locking
            // and add-or-remove logic.
            SetCredentialAccessStateValue(new CredentialAccessStateKey(commandId, targetType), credentialAccessStateValue);
		}

        public void SetCredentialAccessStateValue(CredentialAccessStateKey key, CredentialAccessStateValue credentialAccessStateValue)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            
            try
            {
                // Writers wait for the write lock without a timeout, unlike readers, which give up
                // after DefaultWaitReadTimeout.
                Sync.EnterWriteLock();

                if (credentialAccessStateValue != null)
                {
                    // The first grant for a key creates its set; a repeat grant collapses into an
                    // existing one only as far as the value type's equality says they match.
                    ActiveCredentials.GetOrAdd(key, () => new HashSet<CredentialAccessStateValue>(16)).Add(credentialAccessStateValue);
                }
                else
                {
                    // Passing null removes the key with all its grants, not a single grant.
                    ActiveCredentials.Remove(key);
                }
            }
            finally
            {
                if (Sync.IsWriteLockHeld)
                {
                    Sync.ExitWriteLock();
                }
            }
        }

        public override void Clear()
        {
            try
            {
                Sync.EnterWriteLock();
                // Runs under the write lock so no lookup sees a half-cleared dictionary.
                ActiveCredentials.Clear();
            }
            finally
            {
                if (Sync.IsWriteLockHeld)
                {
                    Sync.ExitWriteLock();
                }
            }
        }

        internal void RemoveNotActual()
        {
            try
            {            
                Sync.EnterWriteLock();
                // Drops keys whose sets are empty, such as those left by RemoveCredential, so
                // IsEmpty can become true again.
                ActiveCredentials.RemoveAll(item => item.Count == 0);
            }
            finally
            {
                if (Sync.IsWriteLockHeld)
                {
                    Sync.ExitWriteLock();
                }
            }
        }

        internal void RemoveCredential(Int32 credentialId)
        {
            // Zero is taken as no credential, and the method returns before taking any lock.
            if (credentialId == 0)
            {
                return;
            }
            
            try
            {
                Sync.EnterWriteLock();
                // Removes the credential's grants from every key's set but keeps the emptied sets,
                // which RemoveNotActual then discards.
                ActiveCredentials.ForEach(item => item.Value.RemoveWhere(value => value.CredentialId == credentialId));
            }
            finally
            {
                if (Sync.IsWriteLockHeld)
                {
                    Sync.ExitWriteLock();
                }
            }
        }
    }
}
