/*
 * Gathers extended parameter values into multi-row INSERT templates, one per value table. The
 * template is created on the first value for its table and gets one row per later non-null value.
 * The inherited BuildBatch turns the templates into queries. Each row holds the reference id,
 * object id, object version, client view id, parameter id and escaped value, in the column order
 * set by BuildQueryTemplate.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.DatabaseObjects.Cache;
    using SelroLia.DOCs.Data;
    using static SelroLia.DOCs.Data.ExtendedParameters;
    using static SelroLia.DOCs.Data.ExtendedParameters.Fields;

    // insert extended parameter query builder
    internal sealed class ExtParamValuesInsertQueriesBuilder : ExtParamValuesModifyQueriesBuilder<InsertMultipleRowsQueryBuilder>
    {
        /// <summary>
        /// Column count passed to the insert builder; it matches the six AddField calls in
        /// BuildQueryTemplate and the six values given to each AddRow.
        /// </summary>
        private const Int32 _fieldsCount = 6;

        public ExtParamValuesInsertQueriesBuilder(
            DatabaseGateway database,
            Int32 referenceId,
            Int32 valuesStorageId = 0) :
            base(database, referenceId, valuesStorageId)
        {
        }

        #region Добавление (insert)
        // добавить (вставить) значение параметра (обычный, связь с объектом)
        public void AddParameterValue(Int32 objectId, Int32 objectVersion, Int32 clientViewId, Int32 parameterId, Object value)
        {
            var parameterInfo = ParameterInfoCache.Find(parameterId);
            // The cached info is cast with "as", so an entry of another type becomes null; the
            // overload below then throws on validation unless the value itself is null.
            AddParameterValue(objectId, objectVersion, clientViewId, parameterInfo as ExtendedParameterInfo, value);
        }

        // добавить (вставить) значение параметра (обычный, связь с объектом)
        private void AddParameterValue(Int32 objectId, Int32 objectVersion, Int32 clientViewId, ExtendedParameterInfo parameterInfo, Object value)
        {
            // для значения ПУСТО - вообще не добавляем параетр
            if (value == null)
            {
                // Runs before the parameter check, so a null value is skipped even when the
                // parameter info is null.
                return;
            }

            ArgumentsValidator.ThrowIfParameterIsNull(parameterInfo);

            // The first value for a table builds its template; later values for that table add
            // rows to the same template.
            var queryTemplate = GetOrAddQueryTemplate(parameterInfo.Table);

            // экранируем значения
            var escapedValue = queryTemplate.Escape(value, parameterInfo.ParameterType);

            // создаем запрос
            queryTemplate.AddRow(
                ReferenceId,
                objectId,
                objectVersion,
                clientViewId,
                ((PrimaryKey)parameterInfo.Key).Id,
                escapedValue);
        }
        #endregion

        #region Реализация абстрактных функций
        // создать шаблон запроса
        protected override InsertMultipleRowsQueryBuilder BuildQueryTemplate(ValueTables table)
        {
            // The physical table name comes from the value-table enum name and the storage id, so
            // each storage gets its own set of value tables.
            var tableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(AdvancedEnumsExtensions.EnumToString(table), ValuesStorageId);
            // ValuesCapacity, 4 by default, is passed as the builder's initial row capacity.
            var queryTemplate = new InsertMultipleRowsQueryBuilder(Database.Naming.GetTableName(tableName), Database, _fieldsCount, ValuesCapacity)
                                .SetQueryName(nameof(ExtParamValuesInsertQueriesBuilder));
            queryTemplate.AddField(Values.GroupID);
            queryTemplate.AddField(Values.ObjectID);
            queryTemplate.AddField(Values.ObjectVersion);
            queryTemplate.AddField(Values.ClientViewID);
            queryTemplate.AddField(Values.ParameterID);
            queryTemplate.AddField(Values.Value);

            return queryTemplate;
        }
        #endregion
    }
}
