using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database.Caches
{
    /// <summary>
    /// Представляет класс используемый для кэширования информации о первичных ключах таблиц.
    /// </summary>
    public class TablePrimaryKeysCache : BaseTableItemsExistsCache<string, TablePrimaryKeys>
    {
        /// <summary>
        /// Used by GetTablePrimaryKeys when the cached entry for a table has not been initialized
        /// yet.
        /// </summary>
        public PrimaryKeysInfoReader PrimaryKeysInfoReader { get; set; } = new PrimaryKeysInfoReader();

        /// <summary>
        /// Возвращает глобальный общий кэш.
        /// </summary>
        /// <remarks>
        /// Указанный кэш может использоваться для всех баз данных.
        /// На каждую базу данных используется свой словарь элементов.
        /// </remarks>
        public static TablePrimaryKeysCache Instance { get; set; } = new TablePrimaryKeysCache();

        /// <summary>
        /// The constructor is private, so instances come only through Instance. The setter of
        /// Instance is public, so the shared cache can still be replaced as a whole.
        /// </summary>
        private TablePrimaryKeysCache()
        {
        }

        /// <summary>
        /// Проверяет является ли указанный столбец первичным ключом в указанной таблице.
        /// </summary>
        /// <param name="database">База данных, в которой нужно проверять является ли указанный столбец первичным ключом в указанной таблице.</param>
        /// <param name="tableName">Имя таблицы для проверки.</param>
        /// <param name="column">Имя проверяемого столбца.</param>
        /// <returns>True - если указанный столбец является первичным ключом в указанной таблице; иначе - False.</returns>
        public bool IsPrimaryKeyColumn(DatabaseGateway database, string tableName, string column)
        {
            // Never reads the database. A table that is not loaded yet is checked against an empty
            // entry, and this call adds that entry to the cache.
            return TryGetTablePrimaryKeys(database, tableName).IsPrimaryKey(column);
        }

        /// <summary>
        /// Проверяет является ли указанный столбец ключом автоинкремента в указанной таблице.
        /// </summary>
        /// <param name="database">База данных, в которой нужно проверять является ли указанный столбец ключом автоинкремента в указанной таблице.</param>
        /// <param name="tableName">Имя таблицы для проверки.</param>
        /// <param name="column">Имя проверяемого столбца.</param>
        /// <returns>True - если указанный столбец является ключом автоинкремента в указанной таблице; иначе - False.</returns>
        public bool IsIdentityKeyColumn(DatabaseGateway database, string tableName, string column)
        {
            // Same rule as IsPrimaryKeyColumn: only cached data is used, and a missing table gets
            // an empty entry.
            return TryGetTablePrimaryKeys(database, tableName).IsIdentity(column);
        }

        /// <summary>
        /// Возвращает объект <see cref="TablePrimaryKeys" /> для указанной таблицы, если он есть в кэше.
        /// </summary>
        /// <param name="database">База данных таблицы.</param>
        /// <param name="tableName">Имя таблицы.</param>
        /// <returns>Объект <see cref="TablePrimaryKeys" />или пустой объект, если информация по указанной таблице не была прочитана.</returns>
        public TablePrimaryKeys TryGetTablePrimaryKeys(DatabaseGateway database, string tableName)
        {
            ArgumentsValidator.CheckArguments(database, tableName);

            var fieldsDictionary = GetOrAddItemsExistsDictionary(database);
            var tableNameKey = GetTableKey(database.Naming.GetTableNameOnly(tableName));
            // Despite its name, this method inserts an empty TablePrimaryKeys when none exists.
            // Callers then change that same cached object through Add and Clear, so every user of
            // the cache sees the change.
            return fieldsDictionary.GetOrAdd(tableNameKey, tableNameKey1 => new TablePrimaryKeys());
        }

        /// <summary>
        /// Возвращает объект <see cref="TablePrimaryKeys" /> для указанной таблицы; при необходимости - читает и добавляет в кэш.
        /// </summary>
        /// <param name="database">База данных таблицы.</param>
        /// <param name="tableName">Имя таблицы.</param>
        /// <returns>Объект <see cref="TablePrimaryKeys" />.</returns>
        public TablePrimaryKeys GetTablePrimaryKeys(DatabaseGateway database, string tableName)
        {
            ArgumentsValidator.CheckArguments(database, tableName);

            TablePrimaryKeys tablePrimaryKeys = TryGetTablePrimaryKeys(database, tableName);
            // IsInitialized separates loaded data from the empty placeholder that
            // TryGetTablePrimaryKeys may have added.
            if (tablePrimaryKeys.IsInitialized)
            {
                return tablePrimaryKeys;
            }

            // The reader gets this cache, and its result is returned as is.
            return PrimaryKeysInfoReader.LoadTablePrimaryKeys(database, this, tableName);
        }

        /// <summary>
        /// Удаляет сведения о первичных ключах указанной таблицы указанной базы данных из кэша.
        /// </summary>
        /// <param name="database">База данных таблицы.</param>
        /// <param name="tableName">Имя таблицы.</param>
        public void RemoveTable(DatabaseGateway database, string tableName)
        {
            ArgumentsValidator.CheckArguments(database, tableName);

            // A database that has no dictionary yet means there is nothing to remove, and none is
            // created.
            if (!ItemsExistsDictionaries.TryGetValue(GetDatabaseKey(database), out ConcurrentDictionary<string, TablePrimaryKeys> fieldsDictionary))
                return;

            var tableNameKey = GetTableKey(database.Naming.GetTableNameOnly(tableName));
            // Only the exact table key is removed, and only for this database. This differs from
            // the prefix match across all databases in TableIndexExistsCache.RemoveTable.
            fieldsDictionary.Keys.Where(key => key == tableNameKey).ToList().ForEach(key => fieldsDictionary.TryRemove(key, out TablePrimaryKeys exists));
        }

        /// <summary>
        /// Adds one column to the cached entry, creating an empty entry first if the table has
        /// none.
        /// </summary>
        public void AddTablePrimaryKeyColumn(DatabaseGateway database, string tableName, string primaryKeyColumn, int isIdentity)
        {
            ArgumentsValidator.CheckArguments(database, tableName, primaryKeyColumn);

            TablePrimaryKeys tablePrimaryKeys = TryGetTablePrimaryKeys(database, tableName);
            tablePrimaryKeys.Add(primaryKeyColumn, isIdentity);
        }

        /// <summary>
        /// Replaces the cached column list with the given columns. A null list leaves the entry
        /// empty. The same isIdentity value is applied to every column.
        /// </summary>
        public void SetTablePrimaryKeys(DatabaseGateway database, string tableName, IEnumerable<string> primaryKeyColumns, int isIdentity)
        {
            ArgumentsValidator.CheckArguments(database, tableName);

            TablePrimaryKeys tablePrimaryKeys = TryGetTablePrimaryKeys(database, tableName);
            tablePrimaryKeys.Clear();

            if (primaryKeyColumns != null)
            {
                foreach (var primaryKeyColumn in primaryKeyColumns)
                    tablePrimaryKeys.Add(primaryKeyColumn, isIdentity);
            }
        }
    }
}
