/*
 * Broadcasts reference-object change notifications (added or updated, deleted, single or batch) to
 * every registered ICachedObjectsActions handler through one process-wide instance. The
 * constructor seeds the handler list with two static cache-manager types wrapped in
 * StaticCachedObjectsActions, and Register can add more. Each broadcast holds a lock on the
 * handler list for the whole loop, so registrations and notifications never interleave. A handler
 * that throws is logged and does not stop the handlers after it.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    public class CachedObjectActionsManager : CachedObjectsActions
    {
        /// <summary>
        /// Built eagerly when the type is first used. The private constructor leaves this as the
        /// only instance.
        /// </summary>
        public static CachedObjectActionsManager Instance { get; } = new CachedObjectActionsManager();

        /// <summary>
        /// Handlers in registration order. The list is also the lock object for the broadcasts and
        /// for Register.
        /// </summary>
        private readonly List<ICachedObjectsActions> _cachedObjectsActions = new List<ICachedObjectsActions>();

        private CachedObjectActionsManager()
            => RegisterKnownCaches();

        public override void ReferenceObjectAddedOrUpdated( DatabaseGateway database, int referenceId, int objectId )
        {
            lock (_cachedObjectsActions)
            foreach (var cachedObject in _cachedObjectsActions)
                try
                {
                    cachedObject.ReferenceObjectAddedOrUpdated(database, referenceId, objectId);
                }
                catch (System.Exception ex)
                {
                    NLogHelper.Log.Error(ex);
                }
        }

        /// <summary>
        /// The same objectIds instance is handed to each handler in turn, without copying.
        /// </summary>
        public override void ReferenceObjectsAddedOrUpdated( DatabaseGateway database, int referenceId, IEnumerable<int> objectIds )
        {
            lock (_cachedObjectsActions)
            foreach (var cachedObject in _cachedObjectsActions)
                try
                {
                    cachedObject.ReferenceObjectsAddedOrUpdated(database, referenceId, objectIds);
                }
                catch (System.Exception ex)
                {
                    NLogHelper.Log.Error(ex);
                }
        }

        public override void ReferenceObjectDeleted( DatabaseGateway database, int referenceId, int objectId )
        {
            lock (_cachedObjectsActions)
            foreach (var cachedObject in _cachedObjectsActions)
                try
                {
                    cachedObject.ReferenceObjectDeleted(database, referenceId, objectId);
                }
                catch (System.Exception ex)
                {
                    NLogHelper.Log.Error(ex);
                }
        }

        public override void ReferenceObjectsDeleted( DatabaseGateway database, int referenceId, IEnumerable<int> objectIds )
        {
            lock (_cachedObjectsActions)
            foreach (var cachedObject in _cachedObjectsActions)
                try
                {
                    cachedObject.ReferenceObjectsDeleted(database, referenceId, objectIds);
                }
                catch (System.Exception ex)
                {
                    NLogHelper.Log.Error(ex);
                }
        }

        /// <summary>
        /// Регистрация дополнительного объекта, реализующего набор действий над закэшированными объектами
        /// </summary>
        /// <param name="cachedObjectsActions"> Переданный объект не должен реализовывать действия на основе состояния объекта, так как у разных подключений состояние может быть разным (не статическим) </param>
        public void Register( ICachedObjectsActions cachedObjectsActions )
        {
            // Contains relies on the handler's Equals, so passing the same instance twice adds it
            // once. Neither class shown here overrides Equals, so two separate
            // StaticCachedObjectsActions for the same type would both be added.
            lock (_cachedObjectsActions)
            {
                if (!_cachedObjectsActions.Contains(cachedObjectsActions))
                    _cachedObjectsActions.Add(cachedObjectsActions);
            }
        }

        /// <summary>
        /// Public and callable again, but it only seeds an empty list.
        /// </summary>
        public void RegisterKnownCaches()
        {
            // Once any handler is present, including one added through Register, the call does
            // nothing. This keeps the two known caches from being registered twice.
            if (_cachedObjectsActions.Count > 0)
                return;

            Register(new StaticCachedObjectsActions(typeof(UserGroupsCacheManager)));
            Register(new StaticCachedObjectsActions(typeof(CredentialAccessStatesCacheManager)));
        }
    }

    /// <summary>
    /// Fixes the four notification signatures. The manager and StaticCachedObjectsActions both
    /// derive from it, so the manager can itself be treated as one handler.
    /// </summary>
    public abstract class CachedObjectsActions : ICachedObjectsActions
    {
        public abstract void ReferenceObjectAddedOrUpdated( DatabaseGateway database, int referenceId, int objectId );

        public abstract void ReferenceObjectsAddedOrUpdated( DatabaseGateway database, int referenceId, IEnumerable<int> objectIds );

        public abstract void ReferenceObjectDeleted( DatabaseGateway database, int referenceId, int objectId );

        public abstract void ReferenceObjectsDeleted( DatabaseGateway database, int referenceId, IEnumerable<int> objectIds );
    }
}
