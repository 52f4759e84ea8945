/*
 * Holds the inputs for creating an extended-parameter auto view and packs them into a positional
 * object array through CreateQueryParameters. The caller sets the properties first. The method
 * reads them together with the gateway's schema helper and server type. Only the order of the
 * array's elements identifies each value. ColumnTypedNames and SelectColumnNames default to empty
 * strings, while the other string and list properties start as null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Параметры для создания триггеров/процедуры/представления
    /// </summary>
    internal class AutoViewCreateParameters
    {
        /// <summary>
        /// Получить параметры
        /// </summary>
        public object[] CreateQueryParameters(DatabaseGateway database)
        {
            // Element order is: schema, view name, reference id as text, comma-joined parameter
            // ids, values table name, ColumnNames, ColumnTypedNames, SelectColumnNames. For
            // example, ParameterIds [3, 7] gives "3,7", an empty list gives "", and a null list
            // makes string.Join throw. Name trimming uses the Platform property. The table-name
            // branch uses database.DatabaseServer instead, and for Oracle it upper-cases the enum
            // text before the set number is applied.
            return new object[]
            {
                database.Schema.GetTableNameOnly(this.Platform, this.Schema),
                database.Schema.GetTableNameOnly(this.Platform, this.ViewName),
                $"{this.ReferenceId}",
                string.Join(",", this.ParameterIds),
                (database.DatabaseServer == DatabaseServerType.Oracle
                ? Table.EnumToString().ToUpper(CultureInfo.InvariantCulture)
                : Table.EnumToString()).GetExtendedParameterValuesTableName(ExtendedParameteresValuesSetNumber),
                ColumnNames,
                ColumnTypedNames,
                SelectColumnNames,
            };
        }

        /// <summary>
        /// Имена пользовательских полей
        /// </summary>
        [DatabasePlatform(DatabaseEngine.Oracle | DatabaseEngine.MSSQL | DatabaseEngine.PostgreSql)]
        public string ColumnTypedNames { get; set; } = string.Empty;


        /// <summary>
        /// Имена колонок
        /// </summary>
        [DatabasePlatform(DatabaseEngine.Oracle | DatabaseEngine.MSSQL | DatabaseEngine.PostgreSql)]
        public string SelectColumnNames { get; set; } = string.Empty;


        /// <summary>
        /// Тип БД сервера
        /// </summary>
        public DatabaseServerType Platform { get; set; }

        /// <summary>
        /// Схема
        /// </summary>
        public string Schema { get; set; }

        /// <summary>
        /// Имя представления
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        /// Физический объект
        /// </summary>
        public int ReferenceId { get; set; }

        /// <summary>
        /// Идентификаторы параметров
        /// </summary>
        public List<int> ParameterIds { get; set; }

        /// <summary>
        /// Таблица расширенных значений
        /// </summary>
        public ValueTables Table { get; set; }

        /// <summary>
        /// Номер комплекта
        /// </summary>
        public int ExtendedParameteresValuesSetNumber { get; set; }
        
        /// <summary>
        /// Исключаемые поля
        /// </summary>
        public string ColumnNames { get; set; }
    }
}
