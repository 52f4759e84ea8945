/*
 * Collects extended parameter value modification queries into one batch per value table, creating
 * each table's batch the first time that table is used, and then hands those per-table batches to
 * a target batch. Queries arrive singly, as whole batches, or from a queries builder whose
 * templates are first turned into queries. Every addition must belong to the same database gateway
 * as this builder. Build and AppendTo pass the builder itself, as the sequence of its table
 * batches, to Batch.AddBatches.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using static SelroLia.DOCs.Data.ExtendedParameters;

    internal sealed class ExtParamValuesModifyBatchesBuilder : IEnumerable<Batch>
    {
        // конструктор
        public ExtParamValuesModifyBatchesBuilder(DatabaseGateway database) : this(database, 0)
        {
        }

        // конструктор
        public ExtParamValuesModifyBatchesBuilder(DatabaseGateway database, Int32 valuesStorageId)
        {
            Database = database ?? throw new ArgumentNullException(nameof(database));

            // Zero is allowed; only negative storage ids are rejected.
            if (valuesStorageId < 0)
            {
                throw new ArgumentOutOfRangeException($"storageId ({valuesStorageId}) < {0}");
            }

            ValuesStorageId = valuesStorageId;
        }

        /// <summary>
        /// Holds one batch per value table; a table key appears only after something has been added
        /// for it, so an empty builder enumerates nothing.
        /// </summary>
        public Dictionary<ValueTables, Batch> Items { get; } = new Dictionary<ValueTables, Batch>();

        #region Добавление запросов
        public DatabaseGateway Database { get; }
        public Int32 ValuesStorageId { get; }

        // добавить запрос
        public void AddQuery(ValueTables table, Query query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }

            // Compares against the query's own gateway, so a query built for another database
            // throws instead of landing in this builder's batches.
            if (Database != query.Database)
            {
                throw new InvalidOperationException(nameof(Database));
            }

            // GetOrAdd creates the table's batch, bound to this builder's gateway, the first time
            // the table is seen; the query is then appended to it.
            Items.GetOrAdd(table, () => new Batch(Database)).AddQuery(query);
        }

        // добавить пакет запросов (1)
        public void AddBatchBuilder<T>(ExtParamValuesModifyQueriesBuilder<T> batchBuilder) where T : ChangingDataQueryBuilder
        {
            if (batchBuilder == null)
            {
                throw new ArgumentNullException(nameof(batchBuilder));
            }

            // если в пакете нет запросов
            if (batchBuilder.IsEmpty)
            {
                return;
            }

            // Each template is keyed by its value table; BuildQuery may return null for a
            // template, and such templates add nothing.
            batchBuilder.QueryTemplates
                        .Select(item => new { item.Key, item.Value })
                        .ForEach(queryTemplate =>
            {
                // создаем запрос из шаблона
                var query = batchBuilder.BuildQuery(queryTemplate.Key, queryTemplate.Value);
                // проверяем на null и добавляем в пакет
                if (query != null)
                {
                    AddQuery(queryTemplate.Key, query);
                }
            });

            // The separately built queries follow, table by table, as BuildBatch adds them.
            batchBuilder.Queries?.ForEach(queries => queries.Value.ForEach(q => AddQuery(queries.Key, q)));
        }
        #endregion

        #region Построение
        // построить запрос
        public Batch Build()
        {
            // Starts from an empty batch on the same gateway, so the result holds only this
            // builder's table batches.
            var batch = new Batch(Database);
            return AppendTo(batch);
        }

        // добавить запросы (contents) в batch
        public Batch AppendTo(Batch batch)
        {
            if (batch == null)
            {
                throw new ArgumentNullException(nameof(batch));
            }

            // The builder passes itself, so AddBatches receives the per-table batches as
            // Items.Values enumerates them.
            batch.AddBatches(this);
            return batch;
        }
        #endregion

        #region Добавление пакетов запросов
        // добавить пакет запросов
        public void AddBatch(ValueTables table, Batch batch)
        {
            if (batch == null)
            {
                throw new ArgumentNullException(nameof(batch));
            }

            // As in AddQuery, a batch for another gateway is refused; otherwise it is nested into
            // the table's batch, which is created if needed.
            if (Database != batch.Database)
            {
                throw new InvalidOperationException(nameof(Database));
            }

            Items.GetOrAdd(table, () => new Batch(Database)).AddBatch(batch);
        }
        #endregion

        #region IEnumerable<Batch>
        // получить enumerator
        public IEnumerator<Batch> GetEnumerator()
        {
            // Yields the table batches only, not their table keys.
            return Items.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.Values.GetEnumerator();
        }
        #endregion
    }
}
