using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// A single query queued in a Batch. It can hold dependent queries that share its database, and
    /// it can hold the rows read back for it.
    /// </summary>
    public class BatchQuery
    {
        private readonly List<BatchQuery> _dependentQueries = new List<BatchQuery>();

        /// <summary>
        /// The id comes from the owning batch at construction, so every BatchQuery, including
        /// dependent ones, takes the next number from the same batch.
        /// </summary>
        internal BatchQuery(Batch owner, Query query)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));
            if (query == null) throw new ArgumentNullException(nameof(query));

            Batch = owner;
            Query = query;
            QueryId = owner.GetNextQueryId();
        }

        /// <summary>
        /// Разрешить получать значения для этого запроса, если запрос возвращает какой-то набор данных (AA-39214, AA-39294)
        /// </summary>
        public bool AllowResultValues { get; set; } = false;

        public Batch Batch { get; }

        public bool ContainsIdentityDependentQueries { get; private set; }

        public DatabaseGateway Database
        {
            get => Query?.Database;
            // Setting the database also sets it on every dependent query, recursively through
            // their own setters. When Query is null, only the dependents are updated.
            set
            {
                if (Query != null) Query.Database = value;

                _dependentQueries.ForEach(query => query.Database = value);
            }
        }

        public PrimaryKey Key { get; set; }
        public Query Query { get; }
        public int QueryId { get; }
        public List<object[]> ResultValues { get; private set; }

        /// <summary>
        /// True only for insert queries that have an identity reader.
        /// </summary>
        public bool ReturnIdentity => Query is IInsertQuery insertQuery && insertQuery.IdentityReader != null;

        /// <summary>
        /// Rows are read only when the caller has allowed it and the query actually returns a
        /// recordset.
        /// </summary>
        internal bool AllowReadResultValues => AllowResultValues && Query.ReturnRecordset;

        internal IReadOnlyCollection<BatchQuery> DependentQueries => _dependentQueries;

        internal bool Executed { get; set; }

        /// <summary>
        /// Использовать нулевое количество задействованных строк при выполнении запроса к БД
        /// </summary>
        public bool SetZeroAffectedRows { get; set; }

        /// <summary>
        /// Добавить в Batch зависимый запрос к БД
        /// </summary>
        /// <param name="query">Query, для добавляемого запроса</param>
        public BatchQuery AddDependentQuery(Query query)
        {
            // Dependent queries are registered with the same batch, so they consume ids from it.
            // They are held in this query's list, not passed to any batch method shown here.
            var dependentQuery = new BatchQuery(Batch, query);

            _dependentQueries.Add(dependentQuery);

            return dependentQuery;
        }

        /// <summary>
        /// Добавить в Batch зависимый от идентификатора запрос к БД
        /// </summary>
        /// <param name="query">Query, для добавляемого запроса</param>
        /// <param name="dependentField">Имя поля, в которое будет введено значение идентификатора из зависимого запроса</param>
        public IdentityDependentBatchQuery AddIdentityDependentQuery(Query query, string dependentField)
        {
            // The parent link is set before the query is added, and the flag is raised so callers
            // can tell that identity values must flow to dependents.
            var dependentQuery = new IdentityDependentBatchQuery(Batch, query);
            dependentQuery.AddParentIdentityQuery(dependentField, this);

            _dependentQueries.Add(dependentQuery);

            ContainsIdentityDependentQueries = true;

            return dependentQuery;
        }

        /// <summary>
        /// Добавить в Batch зависимый от идентификатора запрос к БД
        /// </summary>
        /// <typeparam name="TEnum">Enum для определения имени поля по его отображаемому имени</typeparam>
        /// <param name="query">Query, для добавляемого запроса</param>
        /// <param name="dependentField">Отображаемое имя поля, в которое будет введено значение идентификатора из зависимого запроса</param>
        public IdentityDependentBatchQuery AddIdentityDependentQuery<TEnum>(Query query, TEnum dependentField) where TEnum : Enum
        {
            // The enum field name is resolved through the dependent query's own naming, so that
            // query must already have a database, or Field throws.
            return AddIdentityDependentQuery(query, query.Field(dependentField));
        }

        public bool Remove()
        {
            return Batch.Remove(this);
        }

        public override string ToString()
        {
            var queryDescription = Query.ShortDescription;
            if (!string.IsNullOrWhiteSpace(queryDescription))
                return $"{nameof(BatchQuery)}: {nameof(Query)}={queryDescription}";

            return $"{nameof(BatchQuery)}: {nameof(Query)}={Query}";
        }

        /// <summary>
        /// Replaces any earlier list, so rows from a previous read are dropped.
        /// </summary>
        internal void CreateResultValues()
        {
            ResultValues = new List<object[]>();
        }

        /// <summary>
        /// Recreates the list, then appends one object array per row until the reader is exhausted.
        /// An empty result leaves an empty list, not null.
        /// </summary>
        internal void FillResultValues(DbDataReader reader)
        {
            CreateResultValues();

            while (reader.Read())
            {
                ReadResultValues(reader);
            }
        }

        internal void ReadResultValues(DbDataReader reader)
        {
            // The array is sized by the reader's current FieldCount, so rows from different result
            // shapes can have different lengths.
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            ResultValues.Add(values);
        }
    }
}
