/*
 * Keeps an ordered list of CTE query builders tied to one parent query and writes the enabled ones
 * as a single block of query text. Setting ParentQuery copies the parent's context and pushes the
 * new parent down to every CTE already held. Adding or inserting a CTE rejects the same instance
 * or one with an equal Table, then binds it to the current parent. The three dialect overrides
 * share one text routine, in which only the first enabled CTE is flagged to write the prefix.
 * Cloning rebuilds the list through AddCteQuery and carries the FixedForCloning flag into each
 * clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database.Select
{
    public class CteMultiQueriesBuilder : CteBaseQueryBuilder, IQueryItemWithParent, IFixedForClone
    {
        /// <summary>
        /// List order is the order in which CTEs are written out; add and insert keep Table values
        /// unique within it.
        /// </summary>
        public List<CTEQueryBuilder> RecursiveQueries { get; } = new List<CTEQueryBuilder>();

        public CteMultiQueriesBuilder(Query parentQuery)
        {
            // Assigning the property rather than the field runs its setter, so NamingOwner and
            // Context are also set here.
            ParentQuery = parentQuery ?? throw new ArgumentNullException(nameof(parentQuery));
            Context = parentQuery.Context;
        }

        public DatabaseGateway Database => ParentQuery.Database;
        public bool IsEmpty => Count == 0;
        public int Count => RecursiveQueries.Count;

        private Query _parentQuery;
        public Query ParentQuery
        {
            get => _parentQuery;
            set
            {
                // A null parent throws. Otherwise every existing CTE is re-pointed at the new
                // parent, so all of them keep sharing it.
                _parentQuery = value ?? throw new ArgumentNullException(nameof(value));
                NamingOwner = _parentQuery;
                AttachParentContext();
                RecursiveQueries.ForEach(cteSubQuery =>
                {
                    cteSubQuery.ParentQuery = ParentQuery;
                });
            }
        }

        public virtual void AttachParentContext()
        {
            Context = ParentQuery?.Context;
        }

        /// <summary>
        /// Falls back to ParentQuery itself when that parent reports no TopParent of its own.
        /// </summary>
        public Query TopParent => ParentQuery?.TopParent ?? ParentQuery;

        /// <summary>
        /// Returns false when there is no parent.
        /// </summary>
        public bool ContainsParentQuery(Query query)
            => ParentQuery?.ContainsParentQuery(query) ?? false;

        public CTEQueryBuilder CreateCteQuery(string tableName, int position = -1)
        {
            // If the parent is not a QueryBuilder, the cast yields null for the builder argument,
            // while RecursiveUnion still gets the parent.
            var query = new CTEQueryBuilder(tableName, ParentQuery as QueryBuilder)
            {
                RecursiveUnion =
                {
                    ParentQuery = ParentQuery,
                },
            };

            AddCteQuery(query, position);

            return query;
        }

        public CTEQueryBuilder AddCteQueryWithCopy(CTEQueryBuilder cteQuery, string cteCopyName, int position = -1)
        {
            if (cteQuery == null)
            {
                throw new ArgumentNullException(nameof(cteQuery));
            }

            if (string.IsNullOrEmpty(cteCopyName))
            {
                throw new ArgumentException(nameof(cteCopyName));
            }

            // The copy takes only the source's field names, not its field objects, and then
            // receives each query from the source's RecursiveUnion.
            var query = new CTEQueryBuilder(cteCopyName, ParentQuery as QueryBuilder);
            
            query.AddFields(cteQuery.Fields.Select(x => x.Name).ToArray());
            
            foreach (Query recursiveQuery in cteQuery.RecursiveUnion)
            {
                query.RecursiveUnion.AddSelectQuery(recursiveQuery, true);
            }

            AddCteQuery(query, position);
            
            return query;
        }

        public void AddCteQuery(CTEQueryBuilder query, int position = -1)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }
            // Duplicates are matched both by reference and by Table, so a different instance with
            // an existing Table still throws.
            if (RecursiveQueries.Contains(query) || RecursiveQueries.Any(x => x.Table == query.Table))
            {
                throw new InvalidOperationException("Attempt to add duplicate CTE query");
            }

            query.ParentQuery = ParentQuery;
            
            // The default of -1, or any negative value, appends. A non-negative position goes to
            // List.Insert, which throws if it is greater than Count.
            if (position >= 0)
            {
                RecursiveQueries.Insert(position, query);
            }
            else
            {
                RecursiveQueries.Add(query);
            }
        }

        /// <summary>
        /// Runs the same checks as AddCteQuery, but the index is always used, so a negative index
        /// throws instead of appending.
        /// </summary>
        public void InsertCteQuery(int index, CTEQueryBuilder query)
        {
            if (query == null)
            {
                throw new ArgumentNullException(nameof(query));
            }
            if (RecursiveQueries.Contains(query) || RecursiveQueries.Any(x => x.Table == query.Table))
            {
                throw new InvalidOperationException("Attempt to insert duplicate CTE query");
            }

            query.ParentQuery = ParentQuery;
            RecursiveQueries.Insert(index, query);
        }

        private void GetSubQueriesText(System.Text.StringBuilder builder)
        {
            // With no CTEs, or with all of them disabled, nothing is written, not even the marker
            // lines.
            if (IsEmpty)
            {
                return;
            }

            var queries = RecursiveQueries.FindAll(cte => cte.Enabled);

            if (queries.Count == 0)
            {
                return;
            }

            builder.Append("-- [Recursive part]");
            builder.AppendLine();

            for (int i = 0; i < queries.Count; i++)
            {
                var cteQueryItem = queries[i];

                // Disabled CTEs are filtered out before indexing. For example, with a list of
                // [disabled, A, B], only A gets AddWithPreffix set to true.
                cteQueryItem.AddWithPreffix = i == 0;

                // Добавляем текст рекурсивного запроса
                string queryText = cteQueryItem.GetQueryText();
                
                builder.Append(queryText);
                builder.AppendLine();
            }

            builder.Append("-- [/Recursive part]");
            builder.AppendLine();
        }

        public override void GetSqlText(System.Text.StringBuilder builder)
        {
            GetSubQueriesText(builder);
        }

        public override void GetOracleText(System.Text.StringBuilder builder)
        {
            GetSubQueriesText(builder);
        }

        public override void GetPostgreSqlText(System.Text.StringBuilder builder)
        {
            GetSubQueriesText(builder);
        }

        /// <summary>
        /// Delegates to the shared helper, passing the server kind of the parent's database.
        /// </summary>
        public override string GetQueryText() => CommonSqlExtensions.GetQueryText(this, Database.DatabaseServer);

        public override object Clone()
        {
            // The initializer sets the field directly, which skips the setter's walk over child
            // CTEs.
            var result = new CteMultiQueriesBuilder(ParentQuery)
            {
                _isFixed = FixedForCloning,
            };
            result.RecursiveQueries.Clear();
            RecursiveQueries.ForEach(subQuery =>
            {
                // Each clone goes through AddCteQuery, so the duplicate checks and parent binding
                // apply. A clone that is not a CTEQueryBuilder becomes null and throws.
                result.AddCteQuery(CloneHelper.Clone(subQuery, FixedForCloning) as CTEQueryBuilder, -1);
            });
            
            return result;
        }

        Query IQueryItemWithParent.ParentQuery
        {
            get => ParentQuery;
            set => ParentQuery = value;
        }

        private bool _isFixed = false;

        public bool FixedForCloning
        {
            get => _isFixed;
            set
            {
                // When the value is unchanged, it returns early instead of walking the children
                // again.
                if (_isFixed == value)
                {
                    return;
                }

                _isFixed = value;
                RecursiveQueries.ForEach(cteSubQuery =>
                {
                    if (cteSubQuery is IFixedForClone fixedForClone)
                    {
                        fixedForClone.FixedForCloning = value;
                    }
                });
            }
        }
        public override void BuildInitializeText(DatabaseGateway database, QueryContext context)
        {
            // Forwards initialization to every CTE in list order, including disabled ones.
            RecursiveQueries.ForEach(cteSubQuery =>
            {
                cteSubQuery.BuildInitializeText(database, context);
            });
        }
    }
}
