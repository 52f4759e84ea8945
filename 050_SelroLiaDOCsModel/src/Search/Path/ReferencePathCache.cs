/*
 * Memoizes the parsing of path strings into ReferencePath objects for one server connection.
 * Results are kept in a concurrent dictionary keyed either by the raw string or by the master
 * group id joined to the string with '^'. Each entry records the parsed path, whether the parse
 * succeeded, and whether the path contains obsolete comparison-parameter items. Failed and
 * obsolete results are cached as well. TryParse reports success only for a successful,
 * non-obsolete entry, while TryParseAny ignores the obsolete flag. Both share the same entries,
 * and entries are never removed or replaced.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.StructureTables;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path
{
    /// <summary>
    /// Кэш путей справочников.
    /// </summary>
    public sealed class ReferencePathCache
    {
        #region Private Fields

        /// <summary>
        /// Entries are added through TryAdd only and are never updated, so the first parse stored
        /// for a key is the one kept.
        /// </summary>
        private readonly ConcurrentDictionary<string, Item> _cache = 
            new ConcurrentDictionary<string, Item>();

        #endregion

        #region Constructors

        /// <summary>
        /// Создает и инициализирует объект <see cref="ReferencePathCache"/>.
        /// </summary>
        /// <param name="connection">Соединение с сервером DOCs.</param>
        public ReferencePathCache(ServerConnection connection)
        {
            // The connection is fixed for the cache's lifetime; group-scoped parses are checked
            // against it.
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Получает путь, соответствующий заданной строке пути.
        /// </summary>
        /// <param name="str">Строка пути для разбора.</param>
        /// <param name="path">Возвращаемый путь, соответствующий входной строке пути, или <see langword="null"/>, если не удалось разбить входную строку.</param>
        /// <returns><see langword="true"/>, если строку пути удалось разобрать, иначе, <see langword="false"/>.</returns>
        public bool TryParse(string str, out ReferencePath path)
        {
            // Null or empty strings return false at once and are never stored in the cache.
            if (String.IsNullOrEmpty(str))
            {
                path = null;

                return false;
            }

            // A cached entry returns its path even when it failed or is obsolete, so the out value
            // can be non-null while the method returns false.
            if (_cache.TryGetValue(str, out Item item))
            {
                path = item.Path;
            }
            else
            {
                // Parsing happens on a cache miss. Two threads missing the same key at the same
                // time may both parse it.
                bool parsed = ReferencePath.TryParse(str, Connection, out path);

                // Obsolescence is computed even when parsing failed; CheckObsolete treats a null
                // path as not obsolete.
                bool obsolete = CheckObsolete(path);

                item = new Item(path, obsolete, parsed);

                // If another thread stored this key first, this item is dropped, but this call
                // still answers from its own item.
                _cache.TryAdd(str, item);
            }

            // For example, a path that parses but contains a ComponentComparisonParameter item
            // sets path and still returns false.
            return item.Result && !item.Obsolete;
        }

        /// <summary>
        /// Получает путь, соответствующий заданной строке пути в рамках заданной группы параметров.
        /// </summary>
        /// <param name="str">Строка пути для разбора.</param>
        /// <param name="masterGroup">Группа параметров.</param>
        /// <param name="path">Возвращаемый путь, соответствующий входной строке пути, или <see langword="null"/>, если не удалось разбить входную строку.</param>
        /// <returns><see langword="true"/>, если строку пути удалось разобрать, иначе, <see langword="false"/>.</returns>
        public bool TryParse(string str, ParameterGroup masterGroup, out ReferencePath path)
        {
            if (masterGroup == null)
            {
                throw new ArgumentNullException(nameof(masterGroup));
            }

            // Keys carry only the group id and not the connection, so a group from another
            // connection is rejected with InvalidOperationException.
            if (masterGroup.Connection != Connection)
            {
                throw new InvalidOperationException(nameof(Connection));
            }

            if (String.IsNullOrEmpty(str))
            {
                path = null;

                return false;
            }

            // For example, group id 42 and the string "A" give the key "42^A", which is kept
            // separate from the unscoped entry for "A".
            string key = String.Format("{0}^{1}", masterGroup.Id, str);

            if (_cache.TryGetValue(key, out Item item))
            {
                path = item.Path;
            }
            else
            {
                // Parsing here is resolved relative to the master group instead of the whole
                // connection.
                bool parsed = ReferencePath.TryParse(str, masterGroup, out path);

                bool obsolete = CheckObsolete(path);

                item = new Item(path, obsolete, parsed);

                _cache.TryAdd(key, item);
            }

            return item.Result && !item.Obsolete;
        }

        /// <summary>
        /// Behaves like the unscoped TryParse, but an obsolete path still counts as success. It
        /// reads and writes the same cache entries.
        /// </summary>
        public bool TryParseAny(string str, out ReferencePath path)
        {
            if (String.IsNullOrEmpty(str))
            {
                path = null;

                return false;
            }

            if (_cache.TryGetValue(str, out Item item))
            {
                path = item.Path;
            }
            else
            {
                bool parsed = ReferencePath.TryParse(str, Connection, out path);

                bool obsolete = CheckObsolete(path);

                item = new Item(path, obsolete, parsed);

                _cache.TryAdd(str, item);
            }

            // Only the parse result matters here; the Obsolete flag is ignored.
            return item.Result;
        }

        /// <summary>
        /// The group-scoped counterpart of TryParseAny, with the same connection check and the same
        /// "id^string" key as the scoped TryParse.
        /// </summary>
        public bool TryParseAny(string str, ParameterGroup masterGroup, out ReferencePath path)
        {
            if (masterGroup == null)
            {
                throw new ArgumentNullException(nameof(masterGroup));
            }

            if (masterGroup.Connection != Connection)
            {
                throw new InvalidOperationException(nameof(Connection));
            }

            if (String.IsNullOrEmpty(str))
            {
                path = null;

                return false;
            }

            string key = String.Format("{0}^{1}", masterGroup.Id, str);

            if (_cache.TryGetValue(key, out Item item))
            {
                path = item.Path;
            }
            else
            {
                bool parsed = ReferencePath.TryParse(str, masterGroup, out path);

                bool obsolete = CheckObsolete(path);

                item = new Item(path, obsolete, parsed);

                _cache.TryAdd(key, item);
            }

            return item.Result;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Соединение с сервером, к которому привязан кэш.
        /// </summary>
        public ServerConnection Connection
        {
            get;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Проверяет, устарел ли путь.
        /// </summary>
        /// <param name="path">Проверяемый путь.</param>
        /// <returns><see langword="true"/>, если устарел, иначе, <see langword="false"/>.</returns>
        private static bool CheckObsolete(ReferencePath path)
        {
            // A null path, from a failed parse, is not marked obsolete; its entry fails anyway
            // through Result.
            if (path != null)
            {
                // The path is obsolete if any of its items is a ComponentComparisonParameter or
                // ObjectComponentComparisonParameter.
                return path.Any(pi => pi.Type == PathItemType.ComponentComparisonParameter ||
                                      pi.Type == PathItemType.ObjectComponentComparisonParameter);
            }

            return false;
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Immutable record of a single parse attempt, stored as one cache value.
        /// </summary>
        private sealed class Item
        {
            #region Constructors

            public Item(ReferencePath path, bool obsolete, bool result)
            {
                Path = path;
                Obsolete = obsolete;
                // Result is false whenever the path is null, even if the parser reported success.
                Result = result && path != null;
            }

            #endregion

            #region Public Properties

            public ReferencePath Path
            {
                get;
            }

            public bool Obsolete
            {
                get;
            }

            public bool Result
            {
                get;
            }

            #endregion

            #region Overrided Methods

            public override string ToString()
            {
                // An entry with a null path yields a null string.
                return Path?.ToString();
            }

            #endregion
        }

        #endregion
    }
}
