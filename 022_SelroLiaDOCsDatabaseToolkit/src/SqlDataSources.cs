/*
 * Caches the SQL Server instances visible on the network. The list comes from one enumeration, run
 * either on a thread-pool thread queued by Initialize or on the first read of Sources. Every path
 * takes the same lock, so a reader that arrives during the background run waits for it, and the
 * list is built at most once.
 */
using System;
using System.Collections.Generic;
using System.Data.Sql;
using System.Threading;

namespace SelroLia.DOCs.DatabaseToolkit
{
    /// <summary>
    /// Методы для работы с серверами/экземплярами баз данных.
    /// </summary>
    public static class SqlDataSources
    {
        // Фоновая инифиализация перечня микрософт баз данных.
        private static object _syncObject = new object();
        private static bool _initialized = false;

        private static string[] _sources;

        /// <summary>
        /// Перечень всех источников данных.
        /// </summary>
        public static string[] Sources
        {
            get
            {
                InternalInitialize(null);
                lock (_syncObject)
                {
                    return _sources;
                }
            }
        }

        // Инициализация.
        public static void Initialize()
        {
            lock (_syncObject)
            {
                if (!_initialized)
                {
                    // Calls made before the queued work finishes may queue more work items, but
                    // each later one returns at once because the flag is set.
                    ThreadPool.QueueUserWorkItem(InternalInitialize);
                }
            }
        }

        private static void InternalInitialize(object target)
        {
            lock (_syncObject)
            {
                if (_initialized)
                {
                    return;
                }

                try
                {
                    var enumRows = SqlDataSourceEnumerator.Instance.GetDataSources().Rows;

                    var enumString = new List<string>(enumRows.Count);
                    _sources = new string[enumRows.Count];

                    for (int i = 0; i < enumRows.Count; i++)
                    {
                        var row = enumRows[i];
                        // Column 0 holds the server name and column 1 the instance name. HOST and
                        // SQLEXPRESS give HOST\SQLEXPRESS, while an empty instance gives just
                        // HOST.
                        string serverName = row[1].ToString();

                        if (serverName.Length != 0)
                        {
                            serverName = string.Format("{0}\\{1}", row[0], serverName);
                        }
                        else
                        {
                            serverName = row[0].ToString();
                        }

                        enumString.Add(serverName);
                    }

                    // Entries are sorted with the default string comparison before they are
                    // stored.
                    enumString.Sort();
                    _sources = enumString.ToArray();
                }
                catch
                {
                    // Any enumeration failure leaves Sources null. The flag is still set in
                    // finally, so the enumeration is not retried.
                    _sources = null;
                }
                finally
                {
                    _initialized = true;
                }
            }
        }
    }
}
