/*
 * Collects the ids stored in system parameter columns of an entity set, grouped by the system
 * reference they point into, and loads the matching objects into those references in bulk.
 * Parameters are recognised by non-positive keys whose negation is a SystemParameterType. Client
 * views are loaded first because each view's UserId is added to the user ids, so users must be
 * loaded after them; credentials and master data servers follow. The hierarchy variants read only
 * hierarchy tables and only Author and Editor, and load users alone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Internal
{
    internal static class SystemParametersLoader
    {
        public static void Load(EntitySet entitySet)
        {
            var loadingReferences = FillLoadingReferences(entitySet);
            ServerConnection connection = entitySet.ParameterGroup.Connection;

            // Client views go first. Loading them yields the owning user ids, which are merged
            // into the Users set (created here if no user parameter was present) before users are
            // looked up.
            if (loadingReferences.TryGetValue(SystemReferenceKey.ClientViews, out var ids))
            {
                ServerConnectionData connectionData = connection.Data;

                // LoadClientViews must run before GetClientViews reads the views for the same ids.
                connectionData.LoadClientViews(ids);

                var clientViewList = connectionData.GetClientViews(ids);
                ids = GetOrAddValues(loadingReferences, SystemReferenceKey.Users);

                foreach (var clientView in clientViewList)
                    ids.Add(clientView.UserId);
            }

            // Each reference is searched only when ids for it were collected.
            if (loadingReferences.TryGetValue(SystemReferenceKey.Users, out ids))
                ((Reference)connection.References.Users).Find(ids);

            if (loadingReferences.TryGetValue(SystemReferenceKey.Credentials, out ids))
                ((Reference)connection.References.Credentials).Find(ids);

            if (loadingReferences.TryGetValue(SystemReferenceKey.MasterDataServers, out ids))
                connection.References.MasterDataServers.Find(ids);
        }

        /// <summary>
        /// Follows the same order as Load, with each step awaited and the token passed to the
        /// client-view load and to every find.
        /// </summary>
        public static async ValueTask LoadAsync(EntitySet entitySet, CancellationToken token)
        {
            var loadingReferences = FillLoadingReferences(entitySet);
            ServerConnection connection = entitySet.ParameterGroup.Connection;

            if (loadingReferences.TryGetValue(SystemReferenceKey.ClientViews, out var ids))
            {
                ServerConnectionData connectionData = connection.Data;

                await connectionData.LoadClientViewsAsync(ids, token).ConfigureAwait(false);

                var clientViewList = connectionData.GetClientViews(ids);
                ids = GetOrAddValues(loadingReferences, SystemReferenceKey.Users);

                foreach (var clientView in clientViewList)
                    ids.Add(clientView.UserId);
            }

            if (loadingReferences.TryGetValue(SystemReferenceKey.Users, out ids))
                await ((Reference)await connection.References.GetUsersAsync(token).ConfigureAwait(false)).FindAsync(ids, token: token).ConfigureAwait(false);

            if (loadingReferences.TryGetValue(SystemReferenceKey.Credentials, out ids))
                await ((Reference)await connection.References.GetCredentialsAsync(token).ConfigureAwait(false)).FindAsync(ids, token: token).ConfigureAwait(false);

            if (loadingReferences.TryGetValue(SystemReferenceKey.MasterDataServers, out ids))
                await (await connection.References.GetMasterDataServersAsync(token).ConfigureAwait(false)).FindAsync(ids, token: token).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads only the users referenced by Author or Editor in the hierarchy tables.
        /// </summary>
        public static void LoadHierarchy(EntitySet entitySet)
        {
            var loadingReferences = FillHierarchyLoadingReferences(entitySet);
            ServerConnection connection = entitySet.ParameterGroup.Connection;

            if (loadingReferences.TryGetValue(SystemReferenceKey.Users, out var ids))
                ((Reference)connection.References.Users).Find(ids);
        }

        public static async ValueTask LoadHierarchyAsync(EntitySet entitySet, CancellationToken token)
        {
            var loadingReferences = FillHierarchyLoadingReferences(entitySet);
            ServerConnection connection = entitySet.ParameterGroup.Connection;

            if (loadingReferences.TryGetValue(SystemReferenceKey.Users, out var ids))
                await ((Reference)await connection.References.GetUsersAsync(token).ConfigureAwait(false)).FindAsync(ids, token: token).ConfigureAwait(false);
        }

        /// <summary>
        /// Scans the parameters of every entity table and sorts each system parameter column into
        /// the set for its reference kind; other system parameter types are ignored.
        /// </summary>
        private static Dictionary<SystemReferenceKey, HashSet<int>> FillLoadingReferences(EntitySet entitySet)
        {
            var loadingReferences = new Dictionary<SystemReferenceKey, HashSet<int>>();

            foreach (var entityTable in entitySet.GetEntityTables())
            {
                foreach (var pair in entityTable.GetParameters())
                {
                    // Positive keys are ordinary parameters. System parameters are stored under
                    // negated type values, so key -k maps to SystemParameterType k.
                    if (pair.Key > 0)
                        continue;

                    switch (((SystemParameterType)(-pair.Key)))
                    {
                        case SystemParameterType.ClientView:

                            AppendValues(loadingReferences, SystemReferenceKey.ClientViews, pair.Value, entityTable);
                            break;

                        // Four user-valued parameters share one Users set, so a user who is author
                        // and editor of many rows is requested once.
                        case SystemParameterType.Author:
                        case SystemParameterType.Editor:
                        case SystemParameterType.Owner:
                        case SystemParameterType.OnBehalfOf:
                            AppendValues(loadingReferences, SystemReferenceKey.Users, pair.Value, entityTable);
                            break;

                        case SystemParameterType.CredentialId:

                            AppendValues(loadingReferences, SystemReferenceKey.Credentials, pair.Value, entityTable);
                            break;

                        case SystemParameterType.MasterServer:

                            AppendValues(loadingReferences, SystemReferenceKey.MasterDataServers, pair.Value, entityTable);
                            break;
                    }
                }
            }

            Check(loadingReferences);
            return loadingReferences;
        }

        /// <summary>
        /// Runs the same scan as FillLoadingReferences, but over the hierarchy tables, and gathers
        /// user ids only.
        /// </summary>
        private static Dictionary<SystemReferenceKey, HashSet<int>> FillHierarchyLoadingReferences(EntitySet entitySet)
        {
            var loadingReferences = new Dictionary<SystemReferenceKey, HashSet<int>>();

            foreach (var entityTable in entitySet.GetHierarchyEntityTables())
            {
                foreach (var pair in entityTable.GetParameters())
                {
                    if (pair.Key > 0)
                        continue;

                    switch ((SystemParameterType)(-pair.Key))
                    {
                        case SystemParameterType.Author:
                        case SystemParameterType.Editor:
                            AppendValues(loadingReferences, SystemReferenceKey.Users, pair.Value, entityTable);
                            break;
                    }
                }
            }

            Check(loadingReferences);
            return loadingReferences;
        }

        /// <summary>
        /// Drops id 0 from every set and removes keys left empty, so no reference is searched with
        /// only zero ids. Iterating over a ToArray copy lets entries be removed inside the loop.
        /// </summary>
        private static void Check(Dictionary<SystemReferenceKey, HashSet<int>> loadingReferences)
        {
            foreach (var pair in loadingReferences.ToArray())
            {
                pair.Value.Remove(0);

                if (pair.Value.Count == 0)
                    loadingReferences.Remove(pair.Key);
            }
        }

        /// <summary>
        /// Returns the set for the key, adding an empty one on first use; both AppendValues and the
        /// client-view step rely on it.
        /// </summary>
        private static HashSet<int> GetOrAddValues(Dictionary<SystemReferenceKey, HashSet<int>> loadingReferences,
            SystemReferenceKey key)
        {
            if (!loadingReferences.TryGetValue(key, out var values))
                loadingReferences.Add(key, values = new HashSet<int>());

            return values;
        }

        /// <summary>
        /// Casts the column to its int form and appends the values of entityTable.RowCount rows
        /// into the set; duplicates collapse because the target is a HashSet.
        /// </summary>
        private static void AppendValues(Dictionary<SystemReferenceKey, HashSet<int>> loadingReferences,
            SystemReferenceKey key,
            Data.FrozenDynamicDataColumn column,
            BaseEntityMapping entityTable)
        {
            var values = GetOrAddValues(loadingReferences, key);
            ((Data.FrozenDynamicDataColumn<int>)column).AppendValues(values, entityTable.RowCount);
        }
    }
}
