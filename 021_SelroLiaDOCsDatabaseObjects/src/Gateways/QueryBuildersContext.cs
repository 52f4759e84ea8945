/*
 * Extends BuildersContext with a required Query, which is set at construction and carried over by
 * cloning and Assign. The constructors forward the database, cache and optional gateways, groups
 * and contexts to the base class and reject a null query.
 */
using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    class QueryBuildersContext : BuildersContext
    {
        /// <summary>
        /// Clone reaches this constructor by passing the instance to Activator.CreateInstance. A
        /// subclass therefore needs a public constructor that accepts the instance, or Clone will
        /// fail.
        /// </summary>
        public QueryBuildersContext(QueryBuildersContext source)
            : base(source)
        {
            
        }
        public QueryBuildersContext(
            DatabaseGateway database,
            ReferenceDataCache dataCache,
            Query query,
            ImportContext importContext = null,
            QueryContext queryContext = null)
            : base(database, dataCache, importContext, queryContext)
        {
            Query = query ?? throw new ArgumentNullException(nameof(query));
        }
        public QueryBuildersContext(
            DatabaseGateway database,
            ReferenceDataCache dataCache,
            Query query,
            ReferenceGateway referenceGateway = null,
            ParameterGroupsGateway parameterGroupsGateway = null,
            ParameterGroupCollection parameterGroups = null,
            ParameterGroup parameterGroup = null,
            ImportContext importContext = null,
            QueryContext queryContext = null)
            : base(
                  database, 
                  dataCache, 
                  referenceGateway,
                  parameterGroupsGateway, 
                  parameterGroups, 
                  parameterGroup,
                  importContext, 
                  queryContext)
        {
            Query = query ?? throw new ArgumentNullException(nameof(query));
        }

        /// <summary>
        /// Only the constructors and Assign set this property.
        /// </summary>
        public Query Query { get; private set; }

        #region [ ICloneable ]

        /// <summary>
        /// Creates a copy of this context through the (source) copy constructor.
        /// </summary>
        public override object Clone() => Activator.CreateInstance(GetType(), this);
 
        /// <summary>
        /// Returns early on self-assignment, then lets the base copy its own state. Query is copied
        /// only when the source is a QueryBuildersContext; from any other source it keeps its
        /// current value. The final check throws if Query ends up null.
        /// </summary>
        public override void Assign(object source)
        {
            if (this == source)
                return;

            base.Assign(source);

            if (source is QueryBuildersContext context)
            {
                Query = context.Query;
            }

            if (Query == null)
                throw new InvalidOperationException("Query is null");
        }

        #endregion
    }
}
