/*
 * Decides, for each update version, whether a versioned update should run by looking up a
 * predicate that takes the session. Versions with no entry always run.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Класс принимающий решение о выполнении патча <see cref="UpdateDatabaseObjectAction{TObjectEnum}"/>
    /// по состоянию базы данных
    /// </summary>
    internal static class UpdateDatabaseObjectActionAvailabilityAnalyzer
    {
        /// <summary>
        /// Maps an update version to the check that must pass; only 15057 has one.
        /// </summary>
        private static readonly Dictionary<int, System.Func<DatabaseSession, bool>> _analyzers =
            new Dictionary<int, System.Func<DatabaseSession, bool>>
            {
                { 15057, Analyzer15057 }
            };

        public static bool UpdateAvailable(DatabaseSession session, int version)
        {
            if (!_analyzers.TryGetValue(version, out var analyzer))
            {
                // анилизатор не описан, потому выполняем патч
                return true;
            }
            return analyzer.Invoke(session);
        }

        private static bool Analyzer15057(DatabaseSession session)
        {
            // Version 15057 runs only when the Notifications table exists in the session's
            // database.
            return TableExistCache.Instance.CheckTableExists(session.Database, "Notifications");
        }
    }
}
