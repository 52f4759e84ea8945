namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using static SelroLia.DOCs.Data.ExtendedParameters;

    // Класс для построения запросов (наборов запросов, объединенных в пакеты) вставки/изменения/удаления параметров в хранилище
    internal abstract class ExtParamValuesModifyQueriesBuilder<T> : ExtParamValuesBaseQueriesBuilder, IEnumerable<T> where T : ChangingDataQueryBuilder
    {
        // конструктор
        public ExtParamValuesModifyQueriesBuilder(
            DatabaseGateway database,
            Int32 referenceId,
            Int32 valuesStorageId = 0,
            Boolean legacyMode = false)
            : 
            base(database, referenceId, valuesStorageId)
        {
            // Legacy mode is forced for Oracle servers older than 12c R1, whatever the caller
            // passes.
            LegacyMode = legacyMode || Database.DatabaseServer == DatabaseServerType.Oracle && Database.ServerVersion < DatabaseVersions.Oracle.V12CR1;
        }

        // режим совместимости с более старыми версиями СУБД
        public Boolean LegacyMode { get; }

        // для каждой таблицы - шаблон запроса
        // при добавлении или модификации параметров - создается запрос из шаблона (экземпляр класса T без параметров запроса падает в Queries)
        public Dictionary<ValueTables, T> QueryTemplates { get; } = new Dictionary<ValueTables, T>(9);

        // для каждой таблицы - список созданных (параметризованных) запросов
        // запросы будут объединены в пакет (1 таблица - 1 подпакет - 1 коммит);
        public Dictionary<ValueTables, List<T>> Queries { get; private set; }

        // размер шаблона запроса, в виде значений по умолчанию
        public Int32 ValuesCapacity { get; set; } = 4;

        // true если в построителе нет запросов на вставку/обновление/удаление
        public Boolean IsEmpty
        {
            get
            {
                // Templates are created only when a row is added, so no templates and no built
                // queries means there is nothing to write.
                return QueryTemplates.Count == 0 && (Queries == null || Queries.Count == 0);
            }
        }

        // построить запросы из шаблонов
        public override Batch BuildBatch()
        {
            // An empty batch, not null, is returned when there is nothing to do, so callers can
            // always append the result.
            var batch = new Batch(Database);

            // если в builder-e нет запросов
            if (IsEmpty)
            {
                return batch;
            }

            // Templates come first, followed by the separately built queries, table by table in
            // dictionary order.
            QueryTemplates.ForEach(queryTemplate =>
            {
                // создаем запрос из шаблона
                var query = BuildQuery(queryTemplate.Key, queryTemplate.Value);

                // проверяем на null и добавляем в пакет
                if (query != null)
                {
                    batch.AddQuery(query);
                }
            });

            // если построенных запросов нет - выходим
            if (Queries == null || Queries.Count == 0)
            {
                return batch;
            }

            // складываем значения из построенных запросов в пакет
            Queries.ForEach(queries => queries.Value.ForEach(q => batch.AddQuery(q)));

            return batch;
        }

        // получить запрос (как правило должен быть переопределен в наследниках для полиморфизма методов GetOrAddQuery)
        internal protected virtual T BuildQuery(ValueTables table, T query)
        {
            // The base returns the template unchanged; subclasses may return null to leave a table
            // out of the batch.
            return query;
        }

        // создать шаблон запроса
        protected abstract T BuildQueryTemplate(ValueTables table);

        // добавить шаблон запроса
        protected T GetOrAddQueryTemplate(ValueTables table)
        {
            return QueryTemplates.GetOrAdd(table, () => BuildQueryTemplate(table));
        }

        // добавить список запросов
        protected List<T> GetOrAddQueriesList(ValueTables table)
        {
            if (Queries == null)
            {
                // Created lazily, so builders that only use templates never allocate it; IsEmpty
                // and BuildBatch allow for null.
                Queries = new Dictionary<ValueTables, List<T>>(9);
            }

            // Capacity 9 above fits the usual number of value tables; a longer list grows as
            // needed.
            return Queries.GetOrAdd(table, () => new List<T>(4));// новый список на 4 элемента
        }

        // IEnumerable
        public override IEnumerator GetEnumerator()
        {
            // Enumeration yields only templates, not the queries held in Queries.
            return QueryTemplates.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return QueryTemplates.Values.GetEnumerator();
        }
    }
}
