/*
 * Base for trigger statements: it holds the trigger name, an optional body query and dependent
 * queries, and when the query moves to another database it moves the body and every dependent
 * query with it, so all of them generate text for the same server.
 */
using JetBrains.Annotations;

namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>Представляет запроса к БД на изменение структуры БД.</summary>
    public abstract class TriggerQueryBuilder : StructureQuery
    {
        #region Construction

        /// <summary>Инициализирует новый экземпляр класса <see cref="TriggerQueryBuilder"/>.</summary>
        protected TriggerQueryBuilder(DatabaseGateway database, string triggerName, [CanBeNull] Query triggerBody,
            params Query[] dependentQueries) : base(database)
        {
            this.TriggerName = triggerName;
            this.TriggerBody = triggerBody;
            this.DependentQueries = dependentQueries;
        }

        #endregion

        #region Public properties

        /// <summary>Имя триггера.</summary>
        [NotNull]
        public virtual string TriggerName { get; set; }

        /// <summary>Тело при НЕ Oracle.</summary>
        [CanBeNull]
        public virtual Query TriggerBody { get; set; }

        /// <summary>
        /// Filled from the params argument, so a call that passes no dependent queries gets an
        /// empty array.
        /// </summary>
        [NotNull]
        public virtual Query[] DependentQueries { get; set; }

        #endregion

        public override void OnDatabaseChanging(DatabaseGateway database, DatabaseGateway prevDatabase)
        {
            // The base handler runs first, then the owned queries follow the new database.
            base.OnDatabaseChanging(database, prevDatabase);

            if (this.TriggerBody != null)
                this.TriggerBody.Database = database;

            // An explicitly assigned null array is skipped.
            if (this.DependentQueries != null)
            {
                foreach (var dependentQuery in this.DependentQueries)
                    dependentQuery.Database = database;
            }
        }
    }
}
