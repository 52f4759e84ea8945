/*
 * Collects SQL statements to run before and after a reader's main query, and runs each list in
 * order. Each entry is a QueryBuildingInfo that becomes a Query only when it is executed. A Query
 * entry is used as it is. A resource entry loads a named repository query, fills in its script
 * parameters, runs the SQL preprocessor and wraps the result in a RawQuery. Pre-queries run
 * through ExecuteNonQuery; post-queries can go through TryExecuteNonQuery instead. Running the
 * post-queries also clears the pre-query list.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    internal sealed class PrePostReaderQueriesEngine : BasePrePostQueriesEngine
    {
        private enum QueryBuildingInfoType
        {
            Resource,
            Script,
            Query
        }

        /// <summary>
        /// A script parameter that lets the caller choose how a nested query is turned into text
        /// and which of its parameters are carried over. When QueryTextGetter is null, the query's
        /// own text is used.
        /// </summary>
        private class QueryInfoGetter
        {
            public Query Query { get; set; }
            public Func<Query, string> QueryTextGetter { get; set; }
            public Func<Query, List<DbParameter>> QueryParametersGetter { get; set; }
        }

        private class QueryBuildingInfo
        {
            #region Поля

            private readonly QueryBuildingInfoType _queryBuildingInfoType;

            private readonly DatabaseGateway _database;
            #endregion

            public QueryBuildingInfo(QueryBuildingInfoType queryBuildingInfoType, DatabaseGateway database)
            {
                _database = database;
                _queryBuildingInfoType = queryBuildingInfoType;

            }

            public string ResourceName { get; set; }

            public string Script { get; set; }

            public Query Query { get; set; }

            public List<object> ScriptParameters { get; set; }
            
            public Dictionary<string, object> PreprocessorVariables { get; set; }

            public Query BuildQuery()
            {
                Query query = null;
                // Only the Resource and Query kinds produce a query. Any other kind gives null,
                // which ExecutePreQueries skips through its null-conditional call.
                switch (_queryBuildingInfoType)
                {
                    case QueryBuildingInfoType.Resource:
                        query = BuiltResourceQuery;
                        break;
                    case QueryBuildingInfoType.Query:
                        query = Query;
                        break;
                }

                return query;
            }

            /// <summary>
            /// Builds a new query on every read, so the resource is loaded and preprocessed again
            /// each time the entry is executed.
            /// </summary>
            private Query BuiltResourceQuery
            {
                get
                {
                    List<DbParameter> queryParameters = new List<DbParameter>();

                    object[] parameters;
                    if (ScriptParameters?.Count > 0)
                    {
                        // ToArray works on a copy, so replacing nested queries with their text
                        // leaves ScriptParameters unchanged.
                        parameters = ScriptParameters.ToArray();

                        for (int i = 0; i < parameters.Length; i++)
                        {
                            object parameter = parameters[i];

                            // A nested Query is inlined as text, and its DbParameters are
                            // collected so the outer RawQuery still carries them. Values of any
                            // other type go to GetQuery unchanged.
                            if (parameter is Query parameterQuery)
                            {
                                parameters[i] = parameterQuery.GetQueryText();
                                queryParameters.AddRange(parameterQuery.Parameters);
                            }
                            else if (parameter is QueryInfoGetter parameterInfoQueryGetter)
                            {
                                parameterQuery = parameterInfoQueryGetter.Query;
                                var queryTextGetter = parameterInfoQueryGetter.QueryTextGetter;
                                if (queryTextGetter == null)
                                    parameters[i] = parameterQuery.GetQueryText();
                                else
                                    parameters[i] = queryTextGetter(parameterQuery);

                                queryParameters.AddRange(parameterInfoQueryGetter.QueryParametersGetter(parameterQuery));
                            }
                        }
                    }
                    else
                        parameters = Array.Empty<object>();

                    var query = RepositoryQueries.GetQuery(_database, ResourceName, SqlValidatorMode.None, false, parameters.ToArray());
                    // Preprocessor variables are applied after the parameters have been
                    // substituted, so any inlined subquery text passes through the preprocessor
                    // too.
                    query = _database.Preprocessor.PreprocessSql(query, PreprocessorVariables);
                    // The parameters collected from every nested query become the parameters of
                    // the returned RawQuery.
                    return new RawQuery(_database, query, true) {Parameters = queryParameters};
                }
            }

            /// <summary>
            /// Returns the text that identifies the entry: the query's ToString for Query, the
            /// script for Script, or the resource name for Resource. A Query entry with no query
            /// gives null.
            /// </summary>
            public override string ToString()
            {
                string result;

                switch (_queryBuildingInfoType)
                {
                    case QueryBuildingInfoType.Query:
                        result = Query?.ToString();
                        break;
                    case QueryBuildingInfoType.Script:
                        result = Script;
                        break;
                    case QueryBuildingInfoType.Resource:
                        result = ResourceName;
                        break;
                    default:
                        result = base.ToString();
                        break;
                }

                return result;
            }
        }

        #region Поля

        /// <summary>
        /// Entries are kept in execution order and are turned into queries only when their list is
        /// executed.
        /// </summary>
        private readonly List<QueryBuildingInfo> _preQueries = new List<QueryBuildingInfo>();
        private readonly List<QueryBuildingInfo> _postQueries = new List<QueryBuildingInfo>();

        #endregion

        public PrePostReaderQueriesEngine(DatabaseGateway database) : base(database)
        {

        }

        /// <summary>
        /// Resource queries are always appended, at the end of the pre-query or post-query list.
        /// </summary>
        public void AddResourceQuery(string resourceName, List<object> scriptParameters = null, Dictionary<string, object> preprocessorVariables = null, 
            bool isPreQuery = true)
        {
            var queryBuildingInfo = new QueryBuildingInfo(QueryBuildingInfoType.Resource, Database)
            {
                ResourceName = resourceName, ScriptParameters = scriptParameters, PreprocessorVariables = preprocessorVariables
            };
            AddQueryBuildingInfo(queryBuildingInfo, isPreQuery);
        }

        public void AddQuery(Query query, bool isPreQuery = true, bool append = true)
        {
            var queryBuildingInfo = new QueryBuildingInfo(QueryBuildingInfoType.Query, Database)
            {
                Query = query
            };
            AddQueryBuildingInfo(queryBuildingInfo, isPreQuery, append);
        }

        /// <summary>
        /// With append set to false, the entry goes to the front, so it runs before everything
        /// already queued. For example, adding A and B normally and then C with append false runs
        /// C, A, B.
        /// </summary>
        private void AddQueryBuildingInfo(QueryBuildingInfo queryBuildingInfo, bool isPreQuery = true, bool append = true)
        {
            if (isPreQuery)
                if (append)
                    _preQueries.Add(queryBuildingInfo);
                else
                    _preQueries.Insert(0, queryBuildingInfo);
            else
                if (append)
                    _postQueries.Add(queryBuildingInfo);
                else
                    _postQueries.Insert(0, queryBuildingInfo);
        }
        
        public void ExecutePreQueries()
        {
            if (_preQueries.IsNullOrEmpty())
                return;

            // If one ExecuteNonQuery throws, the remaining pre-queries do not run and Clear is not
            // reached, so the list keeps all its entries.
            _preQueries.ForEach(x => x.BuildQuery()?.ExecuteNonQuery());
            _preQueries.Clear();
        }

        public void ExecutePostQueries(bool safeExecute = true)
        {
            // Returning early here also leaves any queued pre-queries in place.
            if (_postQueries.IsNullOrEmpty())
                return;

            Action<Query> executeMethod;
            // With safeExecute, which is the default, each post-query goes through
            // TryExecuteNonQuery rather than ExecuteNonQuery.
            if (safeExecute)
                executeMethod = x => x.TryExecuteNonQuery();
            else
                executeMethod = x => x.ExecuteNonQuery();

            _postQueries.ForEach(x => executeMethod(x.BuildQuery()));

            // Pre-queries still queued at this point are dropped without being run.
            _preQueries.Clear();
            _postQueries.Clear();
        }

        /// <summary>
        /// Base-engine hook: the query is appended to the end of the pre-query list.
        /// </summary>
        public override void AddPreQuery(Query query)
        {
            AddQuery(query);
        }

        /// <summary>
        /// Base-engine hook: the query is appended to the end of the post-query list.
        /// </summary>
        public override void AddPostQuery(Query query)
        {
            AddQuery(query, false);
        }
    }
}
