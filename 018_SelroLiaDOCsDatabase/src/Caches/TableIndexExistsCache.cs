using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database.Caches
{
    /// <summary>
    /// Представляет класс используемый для кэширования информации о Индексах таблиц.
    /// См. также <seealso cref="BaseTableItemsExistsCache{TKey,TValue}" />.
    /// </summary>
    /// <remarks>
    /// Для всего сервера SelroLia DOCs (т.е. для всех подключений и пользователей) существует только один экземпляр данного класса.
    /// Получить его можно используя свойство <see cref="Instance" />.
    /// </remarks>
    public class TableIndexExistsCache : BaseTableItemsExistsCache<string, bool>
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TableIndexExistsCache" />.
        /// </summary>
        /// <remarks>
        /// Экземпляр данного класса, создаваемый при создании данного класса,
        /// доступен используя статичесское свойство <see cref="Instance" />..
        /// </remarks>
        public TableIndexExistsCache()
        {
        }

        /// <summary>
        /// Возвращает или устанавливает кэш таблиц.
        /// </summary>
        public TableIndexExistsReader TableIndexExistsReader { get; set; } = new TableIndexExistsReader();

        /// <summary>
        /// Возвращает глобальный общий кэш.
        /// </summary>
        /// <remarks>
        /// Указанный кэш может использоваться для всех баз данных.
        /// На каждую базу данных используется свой словарь элементов.
        /// </remarks>
        public static TableIndexExistsCache Instance { get; } = new TableIndexExistsCache();

        /// <summary>
        /// Выполняет перезагрузку кэша.
        /// </summary>
        /// <param name="database">База данных.</param>
        public void Reload(DatabaseGateway database)
        {
            // A null database is rejected before anything is read into the cache.
            ArgumentsValidator.CheckArguments(database);

            TableIndexExistsReader.LoadAllTablesIndexes(database, this);
        }

        /// <summary>
        /// Проверяет существуют ли указанный Индекс в указанной таблице.
        /// </summary>
        /// <param name="database">База данных, в которой нужно проверить существует ли указанный индекс в указанной таблице.</param>
        /// <param name="tableName">Имя таблицы для проверки.</param>
        /// <param name="indexName">Имя индекса для проверки.</param>
        /// <param name="cacheOnly">Проверять только по кэшу, если значение True (используется значение по умолчанию); иначе - будет произведена проверка в базе данных.</param>
        /// <returns>True - если указанный индекс существует в указанной таблице; иначе - False.</returns>
        public bool CheckIndexExists(DatabaseGateway database, string tableName, string indexName, bool cacheOnly = true)
        {
            ArgumentsValidator.CheckArguments(database, tableName, indexName);

            // The index name goes through the same normalisation as the table name, so the keys
            // built here, in RemoveIndex and in SetIndexExists match however the caller qualified
            // the names.
            tableName = database.Naming.GetTableNameOnly(tableName);
            indexName = database.Naming.GetTableNameOnly(indexName); //См. TableExistCache::Exists.

            ConcurrentDictionary<string, bool> indexesExistsDictionary = GetOrAddItemsExistsDictionary(database);
            string baseKey = GetTableItemKey(tableName, indexName);

            bool exists;
            // A miss with cacheOnly set is reported as false and is not stored, so a later call
            // with cacheOnly false still reads the database.
            if (!indexesExistsDictionary.TryGetValue(baseKey, out exists))
            {
                if (cacheOnly)
                {
                    exists = false;
                }
                else
                {
                    // TryAdd keeps a value that another thread stored in the meantime, for example
                    // through SetIndexExists. This call still returns its own read result.
                    exists = TableIndexExistsReader.ReadTableIndexExistsInfo(database, tableName, indexName);
                    indexesExistsDictionary.TryAdd(baseKey, exists);
                }
            }

            return exists;
        }

        /// <summary>
        /// Удаляет сведения о Индексах указанной таблицы указанной базы данных из кэша.
        /// </summary>
        /// <param name="database">База данных таблицы.</param>
        /// <param name="tableName">Имя таблицы.</param>
        public void RemoveTable(DatabaseGateway database, string tableName)
        {
            ArgumentsValidator.CheckArguments(database, tableName);

            tableName = database.Naming.GetTableNameOnly(tableName);

            // Entries for the table are cleared in the dictionary of every cached database. The
            // database argument is only used for name normalisation.
            foreach (ConcurrentDictionary<string, bool> indexesDictionary in ItemsExistsDictionaries.Values)
            {
                var tableKey = GetTableKey(tableName);
                // Every key that starts with the table key is removed. The keys are copied with
                // ToList before removal, so the dictionary is not changed while it is being
                // enumerated.
                indexesDictionary.Keys.Where(key => key.StartsWith(tableKey)).ToList().ForEach(key => indexesDictionary.TryRemove(key, out bool exists));
            }
        }

        /// <summary>
        /// Удаляет сведения об указанном индексе таблицы указанной базы данных из кэша.
        /// </summary>
        /// <param name="database">База данных таблицы.</param>
        /// <param name="tableName">Имя таблицы.</param>
        /// <param name="indexName">Имя индекса.</param>
        public void RemoveIndex(DatabaseGateway database, string tableName, string indexName)
        {
            ArgumentsValidator.CheckArguments(database, tableName, indexName);

            tableName = database.Naming.GetTableNameOnly(tableName);
            indexName = database.Naming.GetTableNameOnly(indexName);

            // TryGet is used instead of GetOrAdd, so a database that was never cached gets no
            // empty dictionary. Null means there is nothing to remove.
            ConcurrentDictionary<string, bool> indexesExistsDictionary = TryGetItemsExistsDictionary(database);
            if (indexesExistsDictionary != null)
            {
                string baseKey = GetTableItemKey(tableName, indexName);
                indexesExistsDictionary.TryRemove(baseKey, out bool exists);
            }
        }

        /// <summary>
        /// Обновляет сведения об указанном индексе таблицы указанной базы данных в кэше.
        /// </summary>
        /// <param name="database">База данных таблицы.</param>
        /// <param name="tableName">Имя таблицы.</param>
        /// <param name="indexName">Имя индекса.</param>
        /// <param name="exists">Значение True - если индекс существует в базе данных; иначе - False.</param>
        public void SetIndexExists(DatabaseGateway database, string tableName, string indexName, bool exists)
        {
            ArgumentsValidator.CheckArguments(database, tableName, indexName);

            tableName = database.Naming.GetTableNameOnly(tableName);
            indexName = database.Naming.GetTableNameOnly(indexName);

            ConcurrentDictionary<string, bool> indexesExistsDictionary = GetOrAddItemsExistsDictionary(database);
            string baseKey = GetTableItemKey(tableName, indexName);
            // The indexer overwrites any value already cached, unlike the TryAdd in
            // CheckIndexExists.
            indexesExistsDictionary[baseKey] = exists;
        }
    }
}
