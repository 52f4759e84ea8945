/*
 * Packs batch queries into as few SQL Server round trips as the text-length and parameter limits
 * allow, and runs action queries and bulk-capable inserts on their own between batches. The public
 * ExecuteSql walks the queries in order and passes each batchable one to AppendSqlQuery.
 * AppendSqlQuery adds the query's text, parameters and read action to shared accumulators; when a
 * limit would be crossed, it rolls that query back, sends the pending batch and appends the query
 * again. The private ExecuteSql sends the text, feeds each result set to its read action and, when
 * asked, marks the sent queries executed and empties the accumulators. The text, query,
 * read-action and parameter accumulators must stay in step, because read action n consumes result
 * set n of the batch.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database.Batches
{
    internal static class BatchExecuteMssql
    {
        /// <summary>
        /// Returns the sum of affected-row counts from the sent batches and the separately run
        /// queries. The first query's Database serves every batch.
        /// </summary>
        internal static int ExecuteSql(IReadOnlyCollection<BatchQuery> queries, BatchContext context)
        {
            // An empty collection returns here, before batchQueryArray[0] is read.
            if (queries.Count == 0)
            {
                return 0;
            }

            int result = 0;
            var batchText = new StringBuilder();
            var readActions = new List<ReadAction>();
            var batchQueries = new List<BatchQuery>();
            var parametersOfAllQueries = new List<DbParameter>();

            BatchQuery[] batchQueryArray = queries.TakeArray();
            DatabaseGateway database = batchQueryArray[0].Database;

            if (context.BatchQueryName != null)
            {
                // The name goes into the first batch only, because the first flush clears the
                // text.
                batchText.AppendLine("/*" + context.BatchQueryName + "*/");
            }

            string initializeText = context.InitializeText?.ToString();
            // The loop runs one step past the end, and that extra step has batchQuery null, so it
            // only flushes whatever text is still pending. For 3 queries, i takes 0 to 3, and i =
            // 3 is the final flush.
            for (int i = 0; i <= batchQueryArray.Length; i++)
            {
                BatchQuery batchQuery = null;
                if (i < batchQueryArray.Length)
                {
                    batchQuery = batchQueryArray[i];
                }

                Query query = batchQuery?.Query;
                var actionQuery = query as ActionQuery;
                bool isActionQuery = actionQuery != null;
                var batchInsertQuery = query as InsertQueryBuilder;
                // An insert runs alone only when it has no dependent queries, since dependents
                // need its identity written into the same batch text, and only when it reports
                // that it can bulk-execute.
                bool isBatchInsertQuery = batchInsertQuery != null &&
                                          batchQuery.DependentQueries.IsNullOrEmpty() &&
                                          batchInsertQuery.CanBulkInsertExecute(ExecuteType.NonQuery);

                // Action and bulk-insert queries cannot share the batch text, so the pending batch
                // is sent first to keep the queries in their given order.
                if (batchQuery == null || isActionQuery || isBatchInsertQuery)
                {
                    if (batchText.Length > 0)
                    {
                        if (!string.IsNullOrEmpty(initializeText))
                        {
                            // The initialization text goes in front of every batch, not just the
                            // first, because each flush clears the builder.
                            batchText.Insert(0, initializeText);
                        }

                        // With clear set to true the callee marks the sent queries as executed and
                        // clears the text and the lists.
                        result += ExecuteSql(batchText, batchQueries, readActions, parametersOfAllQueries, true, database);

                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    object actionResult = null;
                    if (isActionQuery)
                    {
                        actionResult = actionQuery.ExecuteSql(ExecuteType.NonQuery, false);
                    }
                    else if (isBatchInsertQuery)
                    {
                        actionResult = batchInsertQuery.ExecuteSql(ExecuteType.NonQuery, false);
                    }

                    // A count of -1 is skipped, so it does not lower the total.
                    if (actionResult is int count)
                    {
                        if (count != -1)
                        {
                            result += count;
                        }
                    }
                }
                else
                {
                    result += AppendSqlQuery(
                        batchText,
                        batchQueries,
                        readActions,
                        parametersOfAllQueries,
                        batchQuery,
                        database,
                        context);
                }
            }

            return result;
        }

        /// <summary>
        /// Appends one query and then, depth-first, its dependent queries to the pending batch. It
        /// returns the rows affected by any batch it had to send along the way, or zero when
        /// nothing was sent. previousLength and the two counts taken here are the restore point
        /// used if this query overflows the limits.
        /// </summary>
        internal static int AppendSqlQuery(
            StringBuilder batchText,
            List<BatchQuery> batchQueries,
            List<ReadAction> readActions,
            List<DbParameter> parametersOfAllQueries,
            BatchQuery batchQuery,
            DatabaseGateway database,
            BatchContext context)
        {
            DatabaseFeatures features = database.Features;
            int result = 0;
            int previousLength = batchText.Length;
            int readActionsCount = readActions.Count;
            int parametersOfAllQueriesCount = parametersOfAllQueries.Count;

            if (batchQuery is IdentityDependentBatchQuery identityDependentQuery)
            {
                // A parent already sent in an earlier batch supplies its key id as a literal. A
                // parent still in this batch supplies the SQL variable its own text declares: for
                // example, parent QueryId 7 gives @queryResult7.
                foreach (KeyValuePair<string, BatchQuery> item in identityDependentQuery.ParentIdentityQueries)
                {
                    if (item.Value.Executed)
                    {
                        identityDependentQuery.SetFieldValue(item.Key, item.Value.Key.Id);
                    }
                    else
                    {
                        identityDependentQuery.SetFieldValue(
                            item.Key,
                            $"@queryResult{item.Value.QueryId}");
                    }
                }
            }

            QueryContext queryModelContext = batchQuery.Query.Context;
            string queryText;
            // When the batch context is not empty, two FixValue objects wrap the text generation
            // and are disposed right after it, before the separator is added.
            using (context.IsEmpty ?
                    null :
                    new FixValue<Query>(context, nameof(QueryContext.Owner), queryModelContext.Owner, true))
            using (context.IsEmpty ?
                    null :
                    new FixValue<QueryContext>(batchQuery.Query, nameof(Query.Context), context, true))
            {
                queryText = batchQuery.Query.GetQueryText();
                batchText.Append(queryText);
            }

            // Each statement ends with ';' so the next query's text starts a new statement.
            if (batchText.Length > 1 && batchText[batchText.Length - 1] != ';')
            {
                batchText.AppendLine(";");
            }

            if (batchQuery.ReturnIdentity)
            {
                batchText.AppendLine();
                readActions.Add(new ReadIdentityAction(batchQuery));
                // The identity is stored in a variable named after this query's QueryId, which its
                // dependents refer to through the branch above. The dependents are appended after
                // this query in the same batch.
                if (batchQuery.ContainsIdentityDependentQueries)
                {
                    string identityVariableName = $"@queryResult{batchQuery.QueryId}";
                    batchText.Append("DECLARE " + identityVariableName + " int; ");
                    var insertQuery = batchQuery.Query as IInsertQuery;
                    insertQuery.IdentityReader.AppendSetSqlVariableText(batchText, identityVariableName, insertQuery.TableName, database);
                    batchText.AppendLine();
                }
            }
            else
            {
                if (batchQuery.ContainsIdentityDependentQueries)
                {
                    // Dependent queries need an identity to refer to, so a query with dependents
                    // that returns no identity is rejected.
                    throw new InvalidOperationException();
                }

                if (batchQuery.AllowReadResultValues)
                {
                    readActions.Add(new ReadResultValuesAction(batchQuery));
                }
            }

            batchText.AppendLine();
            if (batchQuery.Query.HasParameters)
            {
                // Parameters go through AddNonExistingParameters, so the count checked against
                // MaxQueryParameters is that of the merged list.
                parametersOfAllQueries.AddNonExistingParameters(batchQuery.Query.Parameters);
            }

            if (batchText.Length > DatabaseFeatures.MaxBatchQueryTextLength ||
                parametersOfAllQueries.Count > features.MaxQueryParameters)
            {
                // Если длина запроса превышает ограничение,
                // больше смысла в его объединении с предыдущими запросами нет
                if (batchQueries.Count == 0)
                {
                    // Count zero means this query alone overflows an otherwise empty batch, so
                    // splitting cannot help. The throw also keeps the retry below from recursing
                    // without end.
                    throw new InvalidOperationException(
                        ServerResources.Strings.Texts.MaxBatchQueryTextLengthError);
                }

                // Восстановление оригинального состояния
                // батчевого запроса и связанных данных
                batchText.Length = previousLength;
                // Only the entries added by this query are removed, which gives the lists back the
                // lengths recorded on entry.
                if (readActions.Count != readActionsCount)
                {
                    readActions.RemoveRange(
                        readActionsCount,
                        readActions.Count - readActionsCount);
                }

                if (parametersOfAllQueries.Count > parametersOfAllQueriesCount)
                {
                    parametersOfAllQueries.RemoveRange(
                        parametersOfAllQueriesCount,
                        parametersOfAllQueries.Count - parametersOfAllQueriesCount);
                }

                // Отправка и исполнение предыдущей порции запросов
                result = ExecuteSql(
                    batchText,
                    batchQueries,
                    readActions,
                    parametersOfAllQueries,
                    true,
                    database);

                // Сборка, Очистка и Обобождение памяти
                // Это должно снижать мощность памяти
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // After the flush, the sent queries are marked Executed. On this second pass, an
                // identity-dependent query therefore takes its parents' key ids as literals
                // instead of variables declared in the batch just sent.
                result += AppendSqlQuery(
                    batchText,
                    batchQueries,
                    readActions,
                    parametersOfAllQueries,
                    batchQuery,
                    database,
                    context);
            }
            else
            {
                // The query is recorded only once it fits, so batchQueries holds exactly the
                // queries whose text is in batchText.
                batchQueries.Add(batchQuery);
                if (batchQuery.DependentQueries != null)
                {
                    foreach (BatchQuery batchQueryTemp in batchQuery.DependentQueries)
                    {
                        // Each dependent is appended right after its parent, which keeps the
                        // parent's DECLARE ahead of the statements that use its variable. A
                        // dependent may itself trigger a flush.
                        result += AppendSqlQuery(
                            batchText,
                            batchQueries,
                            readActions,
                            parametersOfAllQueries,
                            batchQueryTemp,
                            database,
                            context);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the accumulated batch as one command and returns its affected-row count. The text
        /// must not be empty.
        /// </summary>
        private static int ExecuteSql(
            StringBuilder batchText,
            List<BatchQuery> batchQueries,
            List<ReadAction> readActions,
            List<DbParameter> parameters,
            bool clear,
            DatabaseGateway database)
        {
            if (batchText.Length == 0)
            {
                throw new InvalidOperationException();
            }

            int result;

            // Некоторые таймауты - батчевые
            // Поэтому умножаем таймаут на количество запросов для компенсации
            int commandTimeout = database.CommandTimeout;
            if (commandTimeout > 0)
            {
                // For example, a 30-second timeout with 4 queries gives 120 seconds. A zero or
                // negative timeout is passed on unchanged.
                commandTimeout *= batchQueries.Count;
            }

            if (readActions.Count > 0)
            {
                using var reader = (DbDataReader)database.Execute(
                    ExecuteType.Reader,
                    batchText.ToString(),
                    parameters.ToArray(),
                    System.Data.CommandType.Text,
                    commandTimeout,
                    "",
                    batchQueries.Count);
                result = reader.RecordsAffected;
                int i = 0;
                // Every row of result set i goes to read action i. Once the read actions run out,
                // any remaining result sets are left unread.
                do
                {
                    if (readActions.Count == i)
                    {
                        break;
                    }

                    while (reader.Read())
                    {
                        readActions[i].Read(reader);
                    }

                    i++;
                }
                while (reader.NextResult());
            }
            else
            {
                // Without read actions, the batch runs as a non-query and the returned object is
                // cast to int.
                result = (int)database.Execute(ExecuteType.NonQuery, batchText.ToString(), parameters.ToArray(), System.Data.CommandType.Text, commandTimeout, "", batchQueries.Count);
            }

            if (clear)
            {
                batchText.Clear();
                batchQueries.ForEach(x => x.Executed = true);
                batchQueries.Clear();
                readActions.Clear();
                parameters.Clear();
            }

            return result;
        }
    }
}
