/*
 * Routes change notifications for parameter-group objects to handlers that refresh the credential
 * access cache. The first notification that has a database resolves the group Guids to database
 * ids. It then fills two id-keyed handler maps, one for create and update and one for delete, and
 * that state persists for the process. Each public entry point initialises lazily, looks up a
 * handler by reference id and runs it once per object. Exceptions are logged rather than rethrown.
 * Handlers reload the cached user or credential where relevant and then ask the rights manager to
 * recheck active credentials.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.NLog.Extensions;

using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class CredentialAccessStatesCacheManager
	{
        /// <summary>
        /// Handler signature shared by all per-group processing methods; the reference id is the
        /// group's database id, not its Guid.
        /// </summary>
        private delegate void ReferenceObjectAction(DatabaseGateway database, Int32 referenceId, Int32 objectId);

        /// <summary>
        /// Groups whose database ids are looked up at initialisation. Only five of these seven get
        /// handlers below, so changes to CredentialTargets or CredentialBusinessProcess objects are
        /// ignored.
        /// </summary>
        private static readonly HashSet<Guid> CredentialReferences = new HashSet<Guid>()
        {
            SystemParameterGroups.Credentials,
            SystemParameterGroups.CredentialTargets,
            SystemParameterGroups.CredentialTenants,
            SystemParameterGroups.CredentialOwnerUsers,
            SystemParameterGroups.CredentialBusinessProcess,
            SystemParameterGroups.TenantUsers,
            SystemParameterGroups.Users
        };
        /// <summary>
        /// Keyed by the parameter group's database id, not its Guid. Each mapped group gets the
        /// same handler here and in the delete map.
        /// </summary>
        private static readonly Dictionary<Int32, ReferenceObjectAction> ReferenceObjectCreateActions = new Dictionary<Int32, ReferenceObjectAction>();
        private static readonly Dictionary<Int32, ReferenceObjectAction> ReferenceObjectDeleteActions = new Dictionary<Int32, ReferenceObjectAction>();

        /// <summary>
        /// Guid-to-id map from the database. A non-null value marks initialisation as done, so it
        /// runs once per process.
        /// </summary>
        private static Dictionary<Guid, Int32> GroupIds { get; set; }

        /// <summary>
        /// With a null database nothing is initialised, so both maps stay empty and the
        /// notification is dropped. A later call that has a database performs the setup.
        /// </summary>
        private static void InitializeActions(DatabaseGateway database)
        {
            if (GroupIds != null)
            {
                return;
            }

            if (database == null)
            {
                return;
            }

            var gateway = new ParameterGroupsGateway(database, null);
            // A group absent from the returned map simply gets no handler in the checks below.
            GroupIds = gateway.GetParameterGroupsIds(CredentialReferences);

            if (GroupIds.TryGetValue(SystemParameterGroups.Credentials, out var id))
            {
                ReferenceObjectCreateActions[id] = InternalProcessCredential;
                ReferenceObjectDeleteActions[id] = InternalProcessCredential;
            }

            if (GroupIds.TryGetValue(SystemParameterGroups.Users, out id))
            {
                ReferenceObjectCreateActions[id] = InternalProcessUser;
                ReferenceObjectDeleteActions[id] = InternalProcessUser;
            }

            if (GroupIds.TryGetValue(SystemParameterGroups.TenantUsers, out id))
            {
                ReferenceObjectCreateActions[id] = InternalProcessTenantUser;
                ReferenceObjectDeleteActions[id] = InternalProcessTenantUser;
            }

            if (GroupIds.TryGetValue(SystemParameterGroups.CredentialTenants, out id))
            {
                ReferenceObjectCreateActions[id] = InternalProcessTenant;
                ReferenceObjectDeleteActions[id] = InternalProcessTenant;
            }

            if (GroupIds.TryGetValue(SystemParameterGroups.CredentialOwnerUsers, out id))
            {
                ReferenceObjectCreateActions[id] = InternalProcessOwnerUsers;
                ReferenceObjectDeleteActions[id] = InternalProcessOwnerUsers;
            }

            // Runs one recheck right after setup, independent of any object change.
            CredentialAccessRightsManager.CheckIsActiveCredentialsExists(database);
        }

        /// <summary>
        /// Logging and swallowing the exception means one failing object does not abort the
        /// remaining objects in a batch loop.
        /// </summary>
        private static void CallReferenceObjectAction(ReferenceObjectAction action, DatabaseGateway database, Int32 referenceId, Int32 objectId)
        {
            try
            {
                action.Invoke(database, referenceId, objectId);
            }
            catch (Exception exception)
            {
                NLogHelper.Log.Error(exception);
            }
        }

        public static void ReferenceObjectAddedOrUpdated(DatabaseGateway database, Int32 referenceId, Int32 objectId)
        {
            InitializeActions(database);
            if (ReferenceObjectCreateActions.TryGetValue(referenceId, out var action))
            {
                CallReferenceObjectAction(action, database, referenceId, objectId);
            }
        }

        /// <summary>
        /// A null list returns before initialisation, so it does not trigger the database lookup.
        /// </summary>
        public static void ReferenceObjectsAddedOrUpdated(DatabaseGateway database, Int32 referenceId, IEnumerable<Int32> objectIds)
        {
            if (objectIds == null)
            {
                return;
            }

            InitializeActions(database);
            if (ReferenceObjectCreateActions.TryGetValue(referenceId, out var action))
            {
                foreach (var objectId in objectIds)
                {
                    CallReferenceObjectAction(action, database, referenceId, objectId);
                }
            }
        }

        public static void ReferenceObjectDeleted(DatabaseGateway database, Int32 referenceId, Int32 objectId)
        {
            InitializeActions(database);
            if (ReferenceObjectDeleteActions.TryGetValue(referenceId, out var action))
            {
                CallReferenceObjectAction(action, database, referenceId, objectId);
            }
        }

        public static void ReferenceObjectsDeleted(DatabaseGateway database, Int32 referenceId, IEnumerable<Int32> objectIds)
        {
            if (objectIds == null)
            {
                return;
            }
            
            InitializeActions(database);
            if (ReferenceObjectDeleteActions.TryGetValue(referenceId, out var action))
            {
                foreach (var objectId in objectIds)
                {
                    CallReferenceObjectAction(action, database, referenceId, objectId);
                }
            }
        }

        /// <summary>
        /// Users and credentials refresh their own cache entry by object id before the global
        /// recheck. The tenant and owner handlers below only recheck.
        /// </summary>
        private static void InternalProcessUser(DatabaseGateway database, Int32 referenceId, Int32 objectId)
        {
            CredentialAccessStatesCache.ReloadUser(objectId);
            CredentialAccessRightsManager.CheckIsActiveCredentialsExists(database);
        }

        private static void InternalProcessCredential(DatabaseGateway database, Int32 referenceId, Int32 objectId)
        {
            CredentialAccessStatesCache.ReloadCredential(objectId);
            CredentialAccessRightsManager.CheckIsActiveCredentialsExists(database);
        }

        private static void InternalProcessTenantUser(DatabaseGateway database, Int32 referenceId, Int32 objectId)
        {
            CredentialAccessRightsManager.CheckIsActiveCredentialsExists(database);
        }

        private static void InternalProcessTenant(DatabaseGateway database, Int32 referenceId, Int32 objectId)
        {
            CredentialAccessRightsManager.CheckIsActiveCredentialsExists(database);
        }

        private static void InternalProcessOwnerUsers(DatabaseGateway database, Int32 referenceId, Int32 objectId)
        {
            CredentialAccessRightsManager.CheckIsActiveCredentialsExists(database);
        }
    }
}
