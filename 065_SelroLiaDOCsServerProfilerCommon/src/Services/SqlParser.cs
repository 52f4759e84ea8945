/*
 * Parses the SQL text recorded in profiler traces into per-query descriptions, and formats SQL for
 * display. The two request entry points read each request's Queries list by reflection and hand it
 * to ProcessQueries, which sets the shared request name while GetQueryDescription tokenizes every
 * query. Comment tokens go to ParseComment: a banner comment appends a new QueryExtraDescription,
 * and a reader-closed comment fills in timings on that description's last reader result. Table
 * names after FROM or JOIN become reader results on the newest description. All of this state is
 * static and accumulates across calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.Common.Knowledgebase;

namespace SelroLia.DOCs.ServerProfiler.Common.Services
{
    /// <summary>
    /// Класс для парсинга текста SQL запросов
    /// </summary>
    public static partial class SqlParser
    {
        #region Приватные константы

        /// <summary>
        /// Идентификатор начала SQL-запроса DOCs
        /// </summary>
        private const string _queryBanner = "T-FLEX DOCs";
        /// <summary>
        /// Идентификатор тэга завершения чтения
        /// </summary>
        private const string _dataReaderTag = "DocsDbDataReader closed.";

        #endregion

        #region Поля

        /// <summary>
        /// Counts SELECT tokens since the last banner comment, which resets it to 0, so a reader
        /// result carries the 1-based number of the SELECT it follows. Example: banner, "SELECT …
        /// FROM A JOIN B; SELECT … FROM C" gives A and B the number 1 and C the number 2.
        /// </summary>
        private static int _queryCounter = 0;

        /// <summary>
        /// Объект - парсер SQL запросов
        /// </summary>
        private static readonly TSqlParser _parser = new TSql160Parser(false, SqlEngineType.Standalone);
        /// <summary>
        /// Used only by FormatSql, with keywords in upper case and line breaks before WHERE, JOIN,
        /// GROUP BY, HAVING and ORDER BY.
        /// </summary>
        private static readonly SqlScriptGenerator _scriptGen = new Sql160ScriptGenerator(new SqlScriptGeneratorOptions
        {
            SqlVersion = SqlVersion.Sql160,
            KeywordCasing = KeywordCasing.Uppercase,
            NewLineBeforeWhereClause = true,
            AlignClauseBodies = true,
            AlignColumnDefinitionFields = false,
            NewLineBeforeCloseParenthesisInMultilineList = true,
            NewLineBeforeOpenParenthesisInMultilineList = true,
            NewLineBeforeGroupByClause = true,
            NewLineBeforeHavingClause = true,
            MultilineWherePredicatesList = true,
            MultilineSetClauseItems = true,
            NewLineBeforeJoinClause = true,
            NewLineBeforeOrderByClause = true,
            NewLineBeforeWindowClause = true,
            SqlEngineType = SqlEngineType.Standalone
        });
        /// <summary>
        /// Descriptions in the order their banner comments were met. Parsing always appends to, or
        /// edits, the last element, and nothing here removes entries.
        /// </summary>
        private static readonly List<QueryExtraDescription> _queryDescriptions = new List<QueryExtraDescription>();

        /// <summary>
        /// Non-null only while ProcessQueries runs, so only descriptions created during that call
        /// get a request name.
        /// </summary>
        private static string _currentRequestName = null;


        #endregion

        #region Методы

        /// <summary>
        /// Получить описания запросов
        /// </summary>
        /// <returns>Описания запросов</returns>
        public static List<QueryExtraDescription> GetQueryDescriptions()
        {
            // Returns the live list itself, so callers see later additions, and any change they
            // make affects which element parsing treats as the last.
            return _queryDescriptions;
        }


        /// <summary>
        /// Заполнить описания запроса
        /// </summary>
        /// <param name="request">Запрос к серверу</param>
        public static void GetServerRequestDescription(ServerRequestInfo request)
        {
            // The property is looked up on the runtime type. A null request, a missing Queries
            // property, or a value that is not an IList<DatabaseQueryInfo> all end in an early
            // return, as does an empty list.
            var property = request?.GetType().GetProperty("Queries");
            if (!(property?.GetValue(request) is IList<DatabaseQueryInfo> queries) || queries.Count == 0)
                return;

            ProcessQueries(request, queries);
        }

        /// <summary>
        /// Обработать запросы к серверу
        /// </summary>
        /// <param name="requests">Запросы к серверу</param>
        public static void GetServerRequestsDescriptions(IEnumerable<ServerRequestInfo> requests)
        {
            // Null entries are skipped by the same checks, but the sequence itself must not be
            // null.
            foreach (var request in requests)
            {
                var property = request?.GetType().GetProperty("Queries");
                if (!(property?.GetValue(request) is IList<DatabaseQueryInfo> queries) || queries.Count == 0)
                    continue;

                ProcessQueries(request, queries);
            }
        }

        /// <summary>
        /// Форматировать SQL запрос
        /// </summary>
        /// <param name="sql">Строка запроса</param>
        /// <returns>Отформатированный запрос</returns>
        public static string FormatSql(string sql)
        {
            TSqlFragment fragment = null;
            using (var sr = new StringReader(sql))
            {
                // Parse errors are discarded; whatever fragment the parser returns is handed to
                // the generator.
                fragment = _parser.Parse(sr, out var errors);
            }

            _scriptGen.GenerateScript(fragment, out var formattedQuery);

            // If the generator produces only whitespace, the original text is returned unchanged.
            return string.IsNullOrWhiteSpace(formattedQuery) ? sql : formattedQuery;
        }

        /// <summary>
        /// Создать краткое описание запроса
        /// </summary>
        /// <param name="method">Метод</param>
        /// <returns>Краткое описание запроса</returns>
        public static string CreateShortDescription(Method method)
        {
            if (method == null)
                return null;

            return method.Description ?? method.Name;
        }

        /// <summary>
        /// Создать полное описание запроса
        /// </summary>
        /// <param name="method">Метод</param>
        /// <param name="request">Запрос</param>
        /// <param name="profiler">Профайлер</param>
        /// <returns>Полное описание запроса</returns>
        public static string CreateFullDescription(Method method, ServerRequestInfo request, ServerProfilerService profiler)
        {
            // Whenever a description is returned, it is the method's Description, or its Name if
            // that is null.
            if (method == null || request == null)
                return null;

            if (request.UsedTables == null)
                return method.Description ?? method.Name;

            StringBuilder sb = new StringBuilder();
            // Statistics are requested from the profiler once per list of table names, so profiler
            // must be non-null whenever UsedTables is set.
            foreach (var tableNames in request.UsedTables)
            {
                GetTablesStatistics(profiler, tableNames);
            }
           
            sb.Append(method.Description ?? method.Name);

            return sb.ToString();
        }

        #endregion


        #region Вспомогательные методы

        /// <summary>
        /// Обработка запросов
        /// </summary>
        /// <param name="request">Запрос к серверу</param>
        /// <param name="queries">Запросы</param>
        private static void ProcessQueries(ServerRequestInfo request, IList<DatabaseQueryInfo> queries)
        {
            // Set before the loop so that GetQueryDescription can stamp this name on each
            // description a banner comment creates.
            _currentRequestName = request.RequestName;

            foreach (var query in queries)
            {
                GetQueryDescription(query);
            }
             
            _currentRequestName = null;
        }

        /// <summary>
        /// Заполнить описание запроса: the query's comments are read by ParseComment (a DOCs banner
        /// opens a description for the current request, a reader-closed comment fills the last
        /// reader's times), each table read after FROM or JOIN adds a reader result numbered by
        /// the SELECT it belongs to.
        /// </summary>
        /// <param name="query">Запрос</param>
        private static void GetQueryDescription(DatabaseQueryInfo query)
        {
            if (string.IsNullOrEmpty(query?.Text))
                return;

            IList<TSqlParserToken> tokens;
            using (var reader = new StringReader(query.Text))
                tokens = _parser.GetTokenStream(reader, out _);

            // Non-null means a table name is being collected after FROM or JOIN; null means tokens
            // are ignored until the next FROM or JOIN.
            StringBuilder tableName = null;
            foreach (var token in tokens)
            {
                switch (token.TokenType)
                {
                    case TSqlTokenType.SingleLineComment:
                    case TSqlTokenType.MultilineComment:
                        // The count taken before parsing shows whether ParseComment appended a
                        // description. If it did, the new one sits at index count; for example,
                        // with 3 entries the new one is at 3 and gets this request's name and
                        // parameter count.
                        var count = _queryDescriptions.Count;
                        ParseComment(token.Text);
                        if (_queryDescriptions.Count > count)
                        {
                            _queryDescriptions[count].RequestName = _currentRequestName;
                            _queryDescriptions[count].ParamsCount = query.ParametersCount;
                        }
                        continue;
                    case TSqlTokenType.WhiteSpace:
                        // Whitespace before any part of the name is skipped, as in "FROM   dbo.T".
                        // Whitespace after a name part falls through and ends the name.
                        if (tableName == null || tableName.Length == 0)
                            continue;
                        break;
                    case TSqlTokenType.Select:
                        // Also falls through. A SELECT token is not an identifier, so it ends any
                        // name being collected.
                        _queryCounter++;
                        break;
                    case TSqlTokenType.From:
                    case TSqlTokenType.Join:
                        // Each FROM or JOIN starts a fresh builder and drops any partial name.
                        tableName = new StringBuilder();
                        continue;
                }

                if (tableName == null)
                    continue;

                // Parts are joined with the dot, so the tokens dbo, ".", Objects give
                // "dbo.Objects".
                if (token.TokenType == TSqlTokenType.Dot)
                {
                    tableName.Append(token.Text);
                    continue;
                }

                // If GetQuotedIdentifier appended text, collection continues. Any other token ends
                // the name, for example "(" after FROM, which leaves it empty.
                var length = tableName.Length;
                GetQuotedIdentifier(token, tableName);
                if (tableName.Length > length)
                    continue;

                // Only non-empty names are recorded, and only once a banner description exists.
                // The name goes to the last description with the current SELECT number.
                if (tableName.Length > 0 && _queryDescriptions.Count > 0)
                    _queryDescriptions.Last().DbReaderResults.Add(new DbDataReaderResult(tableName.ToString(), _queryCounter));

                tableName = null;
            }
        }

        /// <summary>
        /// Получить статистику по таблицам
        /// </summary>
        /// <param name="profiler">Профайлер</param>
        /// <param name="tableNames">Имена таблиц</param>
        /// <returns>Статистика по таблицам</returns>
        private static ObservableCollection<ToolkitTableInformation> GetTablesStatistics(ServerProfilerService profiler, List<string> tableNames)
        {
            // Without server statistics, an empty collection is returned instead of calling the
            // toolkit.
            var serverStats = profiler.ServerStatistics;
            if (serverStats == null)
                return new ObservableCollection<ToolkitTableInformation>();

            return TableStatisticsToolkit.ExtractTablesStatistics(serverStats, tableNames, false, string.Empty, string.Empty);
        }

        /// <summary>
        /// Парсинг комментариев из запроса
        /// </summary>
        /// <param name="comment">Комментарий</param>
        private static void ParseComment(string comment)
        {
            // A banner comment starts a new description and restarts SELECT numbering from 0.
            if (comment.Contains(_queryBanner))
            {
                _queryCounter = 0;
                QueryExtraDescription description = new QueryExtraDescription();
                // The comment must have at least three lines: the second becomes ClientInfo and
                // the third DatabaseInfo, each with only whitespace trimmed.
                description.ClientInfo = comment.Split('\n')[1].Trim();
                description.DatabaseInfo = comment.Split('\n')[2].Trim();

                _queryDescriptions.Add(description);
                return;
            }

            // Reader comments are ignored until a banner description exists, and they update only
            // its most recent reader result.
            if (comment.Contains(_dataReaderTag) && _queryDescriptions.Count > 0)
            {
                // After the tag and comment markers are removed, the text is split on ";" into at
                // least six key=value parts, read by position: start, end, duration, read time,
                // column count, row count. Each part needs "=", and "msec" is stripped before the
                // duration and read time are parsed.
                var readerLog = comment.Replace(_dataReaderTag, string.Empty)
                    .Replace("/*", string.Empty).Replace("*/", string.Empty).Trim().Split(';');
                var queryDescription = _queryDescriptions.Last();
                var readers = queryDescription.DbReaderResults;
                int readerIndex = readers.Count - 1;
                // With no reader results yet, readerIndex is -1 and the comment changes nothing.
                if (readerIndex >= 0)
                {
                    var reader = readers[readerIndex];
                    reader.StartTime = TimeSpan.Parse(readerLog[0].Trim().Split('=')[1]);
                    reader.EndTime = TimeSpan.Parse(readerLog[1].Trim().Split('=')[1]);
                    reader.Duration = TimeSpan.Parse(readerLog[2].Replace("msec", string.Empty).Trim().Split('=')[1]);
                    reader.ReadTime = TimeSpan.Parse(readerLog[3].Replace("msec", string.Empty).Trim().Split('=')[1]);
                    reader.ColumnCount = int.Parse(readerLog[4].Trim().Split('=')[1]);
                    reader.RowCount = int.Parse(readerLog[5].Trim().Split('=')[1]);
                    readers[readerIndex] = reader;
                }
            }
        }

        /// <summary>
        /// Получить набор лексем для вывода идентификатора
        /// </summary>
        /// <param name="token">Лексема</param>
        /// <param name="sb">StringBuilder для добавления вывода</param>
        private static void GetQuotedIdentifier(TSqlParserToken token, StringBuilder sb)
        {
            // Appends the text of plain, quoted, and ambiguous string-or-quoted identifiers.
            // String literals and every other token append nothing, and the caller reads that as
            // the end of the name.
            switch (token.TokenType)
            {
                case TSqlTokenType.Identifier:
                    sb.Append(token.Text);
                    break;
                case TSqlTokenType.QuotedIdentifier:
                    sb.Append(token.Text);
                    break;
                case TSqlTokenType.AsciiStringOrQuotedIdentifier:
                    sb.Append(token.Text);
                    break;
                case TSqlTokenType.AsciiStringLiteral:
                case TSqlTokenType.UnicodeStringLiteral:
                    break;
            }
        }

        #endregion
    }
}
