/*
 * Wraps a row as a case-insensitive name-to-value dictionary, built either from an existing
 * dictionary or by copying every column of an IDataRecord. Positional access goes through the
 * dictionary's key order, and the typed getters pass the raw value to ValuesHelper.Convert with a
 * fixed default.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core
{
    /// <summary>
    /// Реализация <see cref="IQueryResultRecord"/> для <see cref="Dictionary{TKey,TValue}"/>.
    /// </summary>
    internal class DictionaryRecord : IQueryResultRecord
    {
        /// <summary>
        /// Создает запись по элементу <see cref="Dictionary{TKey,TValue}"/>.
        /// </summary>
        /// <param name="dictionaryRecord">Элемент <see cref="Dictionary{TKey,TValue}"/>.</param>
        public DictionaryRecord(Dictionary<string, object> dictionaryRecord)
        {
            // A dictionary that already ignores case is kept as the same instance, so the setter
            // writes into the caller's dictionary. Otherwise it is copied, and the copy throws if
            // two keys differ only in case.
            if (dictionaryRecord.Comparer == StringComparer.OrdinalIgnoreCase)
                _dictionaryRecord = dictionaryRecord;
            else
                _dictionaryRecord = new Dictionary<string, object>(dictionaryRecord, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Создает запись по интерфейсу <see cref="IDataRecord"/>.
        /// </summary>
        /// <param name="dataRecord">Интерфейс <see cref="IDataRecord"/>.</param>
        public DictionaryRecord(IDataRecord dataRecord)
        {
            _dictionaryRecord = new (StringComparer.OrdinalIgnoreCase);
            // Assigning through the indexer means a later column whose name matches an earlier
            // one, ignoring case, overwrites it. FieldCount can then be lower than the source's
            // count.
            for (var i = 0; i < dataRecord.FieldCount; i++)
            {
                _dictionaryRecord[dataRecord.GetName(i)] = dataRecord.GetValue(i);
            }
        }

        /// <summary>
        /// Maps the position to a key and then looks the key up, so it follows the dictionary's key
        /// enumeration order.
        /// </summary>
        public object this[int i] => _dictionaryRecord[GetName(i)];

        public object this[string name]
        {
            get => _dictionaryRecord[name];
            set => _dictionaryRecord[name] = value;
        }

        public int FieldCount => _dictionaryRecord.Count;

        /// <summary>
        /// ElementAt walks the keys from the start on every call.
        /// </summary>
        public string GetName(int i) => _dictionaryRecord.Keys.ElementAt(i);

        public object GetValue(int i) => this[i];

        /// <summary>
        /// A name that is not present throws KeyNotFoundException before any conversion happens.
        /// </summary>
        public string GetString(string name) => ValuesHelper.Convert<string>(_dictionaryRecord[name], null);

        public int GetInt32(string name) => ValuesHelper.Convert(_dictionaryRecord[name], 0);

        public long GetInt64(string name) => ValuesHelper.Convert(_dictionaryRecord[name], 0L);

        public bool GetBoolean(string name) => ValuesHelper.Convert(_dictionaryRecord[name], false);

        private readonly Dictionary<string, object> _dictionaryRecord;
    }
}
