/*
 * Loads delimited text lines through CsvFileReadWrapper into DynamicDataTable results, either as
 * one table, as a series of fixed-size tables handed to a callback, or as a key/value dictionary.
 * Each table read first builds one CsvReadAction per selected field, stored at the field's
 * position, so the Nth value of a line goes to the Nth slot. It can also add a row-number column
 * and a single-column filter. The row loops then pull lines from the wrapper, skip lines the
 * filter rejects and fill one new row per accepted line. The ReadRowError list handed to the read
 * actions is attached to every result table under the "Errors" tag.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.SqlMapper.Databases;
using ConnectionParameters = SelroLia.DOCs.SqlMapper.Databases.ConnectionParameters;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.CSV
{
    public static class CsvReader
    {
        /// <summary>
        /// Reads every field of the table into one result. The capacity is handed to each read
        /// action and to the row-number action. The work is split into building the actions, then
        /// running the shared private Read.
        /// </summary>
        public static DynamicDataTable Read(ConnectionParameters parameters, TableInfo table, int capacity = 8, int offset = 0, int top = 0, bool includeRowNumber = false,
            string rowNumberFieldAlias = null, bool rowErrorProcessing = false, string conditionColumnName = null, Func<string, bool> condition = null)
        {
            var (columns, readActions, rowNumber, readCondition, errors) = BuildReadActions(table, capacity, includeRowNumber, rowNumberFieldAlias, conditionColumnName, condition);
            return Read(parameters, columns, readActions, rowNumber, readCondition, errors, capacity, offset, top, rowErrorProcessing);
        }

        /// <summary>
        /// Same as the all-fields overload, but only the fields named in columnNames become result
        /// columns, in the order given. Names that the table cannot find are dropped silently.
        /// </summary>
        public static DynamicDataTable Read(ConnectionParameters parameters, TableInfo table, string[] columnNames, int capacity = 8, int offset = 0, int top = 0, bool includeRowNumber = false,
            string rowNumberFieldAlias = null, bool rowErrorProcessing = false, string conditionColumnName = null, Func<string, bool> condition = null)
        {
            var (columns, readActions, rowNumber, readCondition, errors) = BuildReadActions(table, columnNames, capacity, includeRowNumber, rowNumberFieldAlias, conditionColumnName, condition);
            return Read(parameters, columns, readActions, rowNumber, readCondition, errors, capacity, offset, top, rowErrorProcessing);
        }

        /// <summary>
        /// Читает данных таблицы файла и передает в коллбэк-функцию для обработки каждого часта.
        /// </summary>
        /// <param name="parameters">Параметры подключения.</param>
        /// <param name="table">Таблица из которой необходимо загрузить данные.</param>
        /// <param name="onPartLoaded">Коллбэк-функция вызываемая при каждом новой загрузке данных.</param>
        /// <param name="packetSize">Количество загружаемых строк.</param>
        public static void ReadChunk(ConnectionParameters parameters, TableInfo table, Action<DynamicDataTable> onPartLoaded, int packetSize, int offset = 0, int top = 0,
            bool includeRowNumber = false, string rowNumberFieldAlias = null, bool rowErrorProcessing = false, string conditionColumnName = null, Func<string, bool> condition = null)
        {
            // The null check runs before the file is opened, so a missing callback fails without
            // touching the file.
            if (onPartLoaded == null)
            {
                throw new ArgumentNullException(nameof(onPartLoaded));
            }
            // The builder is passed as a lambda rather than called here, so the private ReadChunk
            // can call it again for every chunk and each chunk gets fresh columns, read actions
            // and its own error list. packetSize doubles as the per-column capacity.
            ReadChunk(parameters, offset, top, rowErrorProcessing, onPartLoaded, packetSize,
                () => BuildReadActions(table, packetSize, includeRowNumber, rowNumberFieldAlias, conditionColumnName, condition));
        }

        /// <summary>
        /// Читает данных таблицы файла и передает в коллбэк-функцию для обработки каждого часта.
        /// </summary>
        /// <param name="parameters">Параметры подключения.</param>
        /// <param name="table">Таблица из которой необходимо загрузить данные.</param>
        /// <param name="columnNames">Имена столбцов для чтения.</param>
        /// <param name="onPartLoaded">Коллбэк-функция вызываемая при каждом новой загрузке данных.</param>
        /// <param name="packetSize">Количество загружаемых строк.</param>
        /// <param name="conditionColumnName">Имя столбца по которому определяем входит ли строка в выгрузку.</param>
        /// <param name="condition">Функция для определения входит ли строка в выгрузку.</param>
        public static void ReadChunk(ConnectionParameters parameters, TableInfo table, string[] columnNames, Action<DynamicDataTable> onPartLoaded, int packetSize, int offset = 0, int top = 0,
            bool includeRowNumber = false, string rowNumberFieldAlias = null, bool rowErrorProcessing = false, string conditionColumnName = null, Func<string, bool> condition = null)
        {
            if (onPartLoaded == null)
            {
                throw new ArgumentNullException(nameof(onPartLoaded));
            }
            // Same deferred builder as the all-fields chunk reader, restricted to columnNames.
            ReadChunk(parameters, offset, top, rowErrorProcessing, onPartLoaded, packetSize,
                () => BuildReadActions(table, columnNames, packetSize, includeRowNumber, rowNumberFieldAlias, conditionColumnName, condition));
        }

        /// <summary>
        /// Формирует ассоциативный массив по результату запроса к базе данных.
        /// </summary>
        /// <typeparam name="TKey">Тип ключа.</typeparam>
        /// <typeparam name="TValue">Тип значения.</typeparam>
        /// <param name="parameters">Параметры подключения.</param>
        /// <param name="table">Таблица из которой необходимо загрузить данные.</param>
        /// <param name="keyColumn">Имя колонки, которая будет использоваться в качестве ключа.</param>
        /// <param name="valueColumn">Имя колонки, значения которой будут использоваться как значения в словаре.</param>
        /// <param name="capacity">Начальная емкость словаря.</param>
        /// <param name="getKey">Функция, переопределяющая получение ключа.</param>
        /// <param name="getValue">Функция, переопределяющая получение значения.</param>
        /// <returns>Ассоциативный массив.</returns>
        public static (Dictionary<TKey, TValue> Map, List<ReadRowError> ReadErrors) ReadMap<TKey, TValue>(ConnectionParameters parameters, TableInfo table,
         string keyColumn, string valueColumn, int capacity = 8, Func<TKey, TKey> getKey = null, Func<TValue, TValue> getValue = null)
        {
            // One error list is shared by the key and value read actions and is returned alongside
            // the map.
            var errors = new List<ReadRowError>();

            var keyField = table.FindField(keyColumn);
            var keyReadAction = CsvReadAction.Create(keyField, errors);
            // Without a getKey override, the read action's typed Read is used directly. Otherwise
            // getKey post-processes the value it returns, for example to normalise a key.
            var keyAction = getKey == null
                ? (ReadDelegate<TKey>)keyReadAction.Read<TKey>
                : (r, v) => getKey(keyReadAction.Read<TKey>(r, v));
            var valueField = table.FindField(valueColumn);
            var valueReadAction = CsvReadAction.Create(valueField, errors);
            var valueAction = getValue == null
                ? (ReadDelegate<TValue>)valueReadAction.Read<TValue>
                : (r, v) => getValue(valueReadAction.Read<TValue>(r, v));

            // Keys must be unique across all lines, because Dictionary.Add throws
            // ArgumentException on a repeated key.
            var map = new Dictionary<TKey, TValue>(capacity);

            using (var file = new CsvFileReadWrapper(parameters))
            {
                // When the key is the first value and the value is the second, the fast path reads
                // just the first two values of each line and never walks the rest of the line.
                if (keyField.Index == 0 && valueField.Index == 1)
                {
                    ReadInMapSimple(file, map, keyField.Index, keyAction, valueField.Index, valueAction);
                }
                else
                {
                    ReadInMap(file, map, keyField.Index, keyAction, valueField.Index, valueAction);
                }

                return (map, errors);
            }
        }

        /// <summary>
        /// Assumes the key is the first value on the line and the value is the second. The two
        /// values are taken in that order without checking MoveNext, so every line needs at least
        /// two values.
        /// </summary>
        private static void ReadInMapSimple<TKey, TValue>(CsvFileReadWrapper file, Dictionary<TKey, TValue> map, int keyFieldIndex, ReadDelegate<TKey> keyAction,
            int valueFieldIndex, ReadDelegate<TValue> valueAction)
        {
            int rowNumber;
            SpanSplitter<char> values;
            while (file.TryReadLine(out rowNumber, out values))
            {
                var valuesEnumerator = values.GetEnumerator();
                valuesEnumerator.MoveNext();
                var key = keyAction(rowNumber, valuesEnumerator.Current.AsSpan());
                valuesEnumerator.MoveNext();
                var value = valueAction(rowNumber, valuesEnumerator.Current.AsSpan());
                map.Add(key, value);
            }
        }

        /// <summary>
        /// Walks every value of the line, counting positions from zero, and converts only the
        /// values at the key and value positions. A line too short to reach either position leaves
        /// that side at its type's default before the Add.
        /// </summary>
        private static void ReadInMap<TKey, TValue>(CsvFileReadWrapper file, Dictionary<TKey, TValue> map, int keyFieldIndex, ReadDelegate<TKey> keyAction,
            int valueFieldIndex, ReadDelegate<TValue> valueAction)
        {
            int rowNumber;
            SpanSplitter<char> values;
            while (file.TryReadLine(out rowNumber, out values))
            {
                TKey key = default;
                TValue value = default;

                var valuesEnumerator = values.GetEnumerator();
                var i = -1;
                while (valuesEnumerator.MoveNext())
                {
                    i++;
                    if (i == keyFieldIndex)
                    {
                        key = keyAction(rowNumber, valuesEnumerator.Current.AsSpan());
                    }
                    else if (i == valueFieldIndex)
                    {
                        value = valueAction(rowNumber, valuesEnumerator.Current.AsSpan());
                    }
                }
                // Every line read produces one Add, so a line that is missing its key value still
                // adds default(TKey). A second such line then throws on the duplicate key.
                map.Add(key, value);
            }
        }

        /// <summary>
        /// Builds the read plan for all fields of the table. The columns list holds field columns
        /// in table.Fields order, then the row-number column when requested. readActions is indexed
        /// by field.Index, not by list order.
        /// </summary>
        private static (List<DynamicDataColumn> Columns, CsvReadAction[] ReadActions, CsvReadActionRowNumber RowNumber, CsvReadActionCondition Condition, List<ReadRowError> Errors)
            BuildReadActions(TableInfo table, int capacity, bool includeRowNumber, string rowNumberFieldAlias, string conditionColumnName, Func<string, bool> conditionFunc)
        {
            // Capacity reserves two slots beyond the field count for columns appended after the
            // fields, such as the row-number column.
            var columns = new List<DynamicDataColumn>(table.Fields.Count + 2);
            // Sized to the field count, so every field.Index must lie in 0..Fields.Count-1, or
            // AddReadAction throws IndexOutOfRangeException.
            var readActions = new CsvReadAction[table.Fields.Count];
            var errors = new List<ReadRowError>();
            foreach (var field in table.Fields)
            {
                AddReadAction(field, capacity, columns, readActions, errors);
            }

            // The row-number column is appended after all field columns, so it is always the last
            // column of this result.
            var rowNumber = includeRowNumber ? CreateRowNumberReadAction(rowNumberFieldAlias, capacity, columns) : null;
            // A null condition means no filtering. See CreateCsvReadActionCondition for the cases
            // that produce null.
            var condition = CreateCsvReadActionCondition(table, conditionColumnName, conditionFunc);
            return (columns, readActions, rowNumber, condition, errors);
        }

        /// <summary>
        /// Builds the read plan for a subset of fields. Column order follows columnNames, while
        /// readActions still follows field positions, leaving null slots for unselected fields.
        /// </summary>
        private static (List<DynamicDataColumn> Columns, CsvReadAction[] ReadActions, CsvReadActionRowNumber RowNumber, CsvReadActionCondition Condition, List<ReadRowError> Errors)
            BuildReadActions(TableInfo table, string[] columnNames, int capacity, bool includeRowNumber, string rowNumberFieldAlias, string conditionColumnName, Func<string, bool> conditionFunc)
        {
            var columns = new List<DynamicDataColumn>(columnNames.Length + 2);
            // Full field-count length, so the position-indexed slots line up with line values even
            // when only a few fields are chosen.
            var readActions = new CsvReadAction[table.Fields.Count];
            var errors = new List<ReadRowError>();

            foreach (var columnName in columnNames)
            {
                var field = table.FindField(columnName);
                if (field == null)
                {
                    continue;
                }
                AddReadAction(field, capacity, columns, readActions, errors);
            }

            // Trimming happens only when the last slot is empty. Example: with 6 fields and only
            // positions 1 and 3 selected, the slots at 0, 2, 4 and 5 are null, the array is
            // trimmed to length 4, and TryReadRow stops pulling values after the fourth.
            if (readActions.Length > 0 && readActions[readActions.Length - 1] == null)
            {
                FixReadActionsSize(ref readActions);
            }

            var rowNumber = includeRowNumber ? CreateRowNumberReadAction(rowNumberFieldAlias, capacity, columns) : null;
            var condition = CreateCsvReadActionCondition(table, conditionColumnName, conditionFunc);
            return (columns, readActions, rowNumber, condition, errors);
        }

        /// <summary>
        /// Shrinks the array so it ends at the last non-null slot. It is called only when the last
        /// slot is null, so the scan starts one position earlier. If every slot is null,
        /// lastNotNullIndex ends at -1 and the result is empty.
        /// </summary>
        private static void FixReadActionsSize(ref CsvReadAction[] readActions)
        {
            var lastNotNullIndex = readActions.Length - 2; //Последний столбец всегда CsvReadActionObject, предпоследний может быть CsvReadActionRowNumber. Их не проверяем, так как в них точно будут валидные значения.
            for (; lastNotNullIndex > -1; lastNotNullIndex--)
            {
                if (readActions[lastNotNullIndex] != null)
                {
                    break;
                }
            }

            // Length is lastNotNullIndex + 1. In the 6-field example, the scan starts at 4, finds
            // null, stops at 3, and the copy keeps slots 0 to 3.
            var newReadActions = new CsvReadAction[lastNotNullIndex + 1];
            for (int i = 0; i <= lastNotNullIndex; i++)
            {
                newReadActions[i] = readActions[i];
            }

            readActions = newReadActions;
        }


        /// <summary>
        /// The action is placed at the field's position for value alignment. Its column is appended
        /// in call order, which sets the result column order.
        /// </summary>
        private static void AddReadAction(FieldInfo field, int capacity, List<DynamicDataColumn> columns, CsvReadAction[] readActions, List<ReadRowError> errors)
        {
            var readAction = CsvReadAction.Create(field, errors, capacity);
            readActions[field.Index] = readAction;
            columns.Add(readAction.DataColumn);
        }

        private static CsvReadActionRowNumber CreateRowNumberReadAction(string rowNumberFieldAlias, int capacity, List<DynamicDataColumn> columns)
        {
            var result = new CsvReadActionRowNumber(rowNumberFieldAlias, capacity);
            columns.Add(result.DataColumn);
            return result;
        }

        /// <summary>
        /// Returns null, meaning no filter, when the column name is blank, the predicate is
        /// missing, or the table has no such field. An unknown condition column therefore reads all
        /// lines instead of failing.
        /// </summary>
        private static CsvReadActionCondition CreateCsvReadActionCondition(TableInfo table, string columnName, Func<string, bool> condition)
        {
            if (String.IsNullOrWhiteSpace(columnName) || condition == null)
            {
                return null;
            }

            var field = table.FindField(columnName);
            if (field == null)
            {
                return null;
            }
            // The filter keeps the field position, so it can test the raw value on the split line
            // before any row is created.
            return new CsvReadActionCondition(field.Index, condition);
        }

        /// <summary>
        /// Shared single-table reader. The result table is created first, so an empty file still
        /// returns a table with all columns and no rows.
        /// </summary>
        private static DynamicDataTable Read(ConnectionParameters parameters, List<DynamicDataColumn> columns, CsvReadAction[] readActions, CsvReadActionRowNumber rowNumber,
            CsvReadActionCondition condition, List<ReadRowError> errors, int capacity, int offset, int top, bool rowErrorProcessing)
        {
            var dataTable = new DynamicDataTable("RESULT", columns);
            // The same list the read actions append to is stored in the table, so errors found
            // while reading are visible through Tags after the call.
            dataTable.Tags["Errors"] = errors;
            using (var file = new CsvFileReadWrapper(parameters))
            {
                // Offset is assigned only in this branch. With offset 0 and top 0, the wrapper's
                // own default is left in place. When top is positive, Offset is set even if it is
                // 0.
                if (offset > 0 || top > 0)
                {
                    file.Offset = offset;
                    if (top > 0)
                    {
                        ReadTopRows(top, dataTable, file, readActions, rowNumber, condition);
                    }
                    else
                    {
                        ReadAllRows(dataTable, file, readActions, rowNumber, condition);
                    }
                }
                else
                {
                    ReadAllRows(dataTable, file, readActions, rowNumber, condition);
                }

                // The "s_Error" column is added after all rows are read, so it can draw on the
                // full error list.
                if (rowErrorProcessing)
                {
                    QueryExtensions.AddReadErrorsColumn(dataTable, "s_Error");
                }
                return dataTable;
            }
        }

        /// <summary>
        /// Shared chunk reader. createDataTable wraps the builder so each new chunk table carries
        /// its own error list. When rowErrorProcessing is set, the callback is wrapped so every
        /// chunk gets its "s_Error" column just before it is handed out.
        /// </summary>
        private static void ReadChunk(ConnectionParameters parameters, int offset, int top, bool rowErrorProcessing, Action<DynamicDataTable> onPartLoaded, int packetSize,
            Func<(List<DynamicDataColumn> Columns, CsvReadAction[] ReadActions, CsvReadActionRowNumber RowNumber, CsvReadActionCondition Condition, List<ReadRowError> Errors)> buildReadActions)
        {
            Func<(DynamicDataTable DataTable, CsvReadAction[] ReadActions, CsvReadActionRowNumber RowNumber, CsvReadActionCondition Condition)> createDataTable = () =>
            {
                var (columns, readActions, rowNumber, condition, errors) = buildReadActions();
                var d = new DynamicDataTable("RESULT", columns);
                d.Tags["Errors"] = errors;
                return (d, readActions, rowNumber, condition);
            };

            Action<DynamicDataTable> onLoaded = onPartLoaded;
            if (rowErrorProcessing)
            {
                onLoaded = dataTable =>
                {
                    QueryExtensions.AddReadErrorsColumn(dataTable, "s_Error");
                    onPartLoaded(dataTable);
                };
            }

            // The file stays open across all callbacks and is disposed only after the last chunk
            // is delivered, so the callbacks run while the file is still open.
            using (var file = new CsvFileReadWrapper(parameters))
            {
                if (offset > 0 || top > 0)
                {
                    file.Offset = offset;
                    if (top > 0)
                    {
                        ReadTopRows(top, file, onLoaded, packetSize, createDataTable);
                        return;
                    }
                    ReadAllRows(file, onLoaded, packetSize, createDataTable);
                    return;
                }
                ReadAllRows(file, onLoaded, packetSize, createDataTable);
            }
        }

        /// <summary>
        /// Counts loop passes, not added rows. A line rejected by the condition still uses up one
        /// of the top passes, so the table can end with fewer than top rows even when the file has
        /// more matching lines.
        /// </summary>
        private static void ReadTopRows(int top, DynamicDataTable dataTable, CsvFileReadWrapper file, CsvReadAction[] readActions, CsvReadActionRowNumber rowNumber, CsvReadActionCondition condition)
        {
            for (int i = 0; i < top; i++)
            {
                if (!TryReadRow(dataTable, file, readActions, rowNumber, condition))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Same top limit as the single-table version. Each full chunk is handed out and replaced
        /// by a new table from createDataTable.
        /// </summary>
        private static void ReadTopRows(int top, CsvFileReadWrapper file, Action<DynamicDataTable> onPartLoaded, int packetSize,
            Func<(DynamicDataTable DataTable, CsvReadAction[] ReadActions, CsvReadActionRowNumber RowNumber, CsvReadActionCondition Condition)> createDataTable)
        {
            var (dataTable, readActions, rowNumber, condition) = createDataTable();
            for (int i = 0; i < top; i++)
            {
                if (!TryReadRow(dataTable, file, readActions, rowNumber, condition))
                {
                    break;
                }

                // The size check runs after each pass. A pass that skips a filtered line leaves
                // RowCount unchanged, so a chunk is delivered only right after its packetSize-th
                // row is added. If packetSize is 0 or less, the check never matches and all rows
                // arrive in one final callback.
                if (dataTable.RowCount == packetSize)
                {
                    onPartLoaded(dataTable);
                    (dataTable, readActions, rowNumber, condition) = createDataTable();
                }
            }

            // The last partial chunk is delivered only if it holds rows. An empty or fully
            // filtered file produces no callback at all.
            if (dataTable.RowCount > 0)
            {
                onPartLoaded(dataTable);
            }
        }

        /// <summary>
        /// Keeps calling TryReadRow until the wrapper has no more lines. Filtered lines return
        /// true, so they do not stop the loop.
        /// </summary>
        private static void ReadAllRows(DynamicDataTable dataTable, CsvFileReadWrapper file, CsvReadAction[] readActions, CsvReadActionRowNumber rowNumber, CsvReadActionCondition condition)
        {
            while (TryReadRow(dataTable, file, readActions, rowNumber, condition)) ;
        }

        /// <summary>
        /// Unlimited version of the chunked loop. Example with packetSize 3 and 7 accepted lines:
        /// callbacks receive 3, 3, then 1 row.
        /// </summary>
        private static void ReadAllRows(CsvFileReadWrapper file, Action<DynamicDataTable> onPartLoaded, int packetSize,
            Func<(DynamicDataTable DataTable, CsvReadAction[] ReadActions, CsvReadActionRowNumber RowNumber, CsvReadActionCondition Condition)> createDataTable)
        {
            var (dataTable, readActions, rowNumber, condition) = createDataTable();
            while (true)
            {
                if (!TryReadRow(dataTable, file, readActions, rowNumber, condition))
                {
                    break;
                }

                if (dataTable.RowCount == packetSize)
                {
                    onPartLoaded(dataTable);
                    (dataTable, readActions, rowNumber, condition) = createDataTable();
                }
            }

            if (dataTable.RowCount > 0)
            {
                onPartLoaded(dataTable);
            }
        }

        /// <summary>
        /// Returns true whenever a line was consumed, whether added or filtered out, and false only
        /// at end of input. The callers rely on this to tell "keep going" from "stop".
        /// </summary>
        private static bool TryReadRow(DynamicDataTable dataTable, CsvFileReadWrapper file, CsvReadAction[] readActions, CsvReadActionRowNumber rowNumber, CsvReadActionCondition condition)
        {
            int rowNumberValue;
            SpanSplitter<char> values;
            if (file.TryReadLine(out rowNumberValue, out values))
            {
                // The filter is checked before AddRow, so rejected lines leave no empty row
                // behind.
                if (condition != null && !condition.Match(values))
                {
                    return true;
                }

                var row = dataTable.AddRow();
                // The row number comes from the wrapper for this line, not from the table's row
                // count, so it survives filtering and offsets.
                rowNumber?.SetValue(row, rowNumberValue);

                var valuesEnumerator = values.GetEnumerator();
                // Walks the slots in position order and advances the value enumerator once per
                // slot, including null slots, so each value keeps its field position. Values past
                // the last slot are never read, and slots beyond a short line are left unset.
                foreach (var readAction in readActions)
                {
                    if (valuesEnumerator.MoveNext())
                    {
                        readAction?.SetValue(row, rowNumberValue, valuesEnumerator.Current.AsSpan());
                    }
                }
                return true;
            }
            return false;
        }
    }
}
