/*
 * Assembles an anonymous SQL block from six ordered lists of query fragments and renders it for
 * SQL Server, PostgreSQL or Oracle. The constructor seeds the wrapper fragments (open/close,
 * begin/end) for the current server. DeclareVariable adds the declaration section on demand, and
 * the Add/Insert methods fill the body, giving each fragment this builder's Parameters. Rendering
 * and enumeration walk the lists in a server-dependent order: SQL Server puts BEGIN before the
 * declarations, while PostgreSQL and Oracle put DECLARE before BEGIN. Wrapper and separator
 * fragments come from static per-server caches and are shared across builders.
 */
namespace SelroLia.DOCs.Database.Select
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Database.Interfaces;
    using SelroLia.DOCs.Database.Terms;

    /// <summary>Построитель анонимного блока.</summary>
    /// <example><code><![CDATA[
    /// var anonymousBlock = new AnonymousBlockQueryBuilder(database, true);
    /// foreach (var queryItem in queryItems)
    ///     anonymousBlock.BlockQueries.Add(queryItem);
    /// anonymousBlock.BlockQueries.Add(new RawQuery(database, "COMMIT;"));
    /// string sql = anonymousBlock.GetSqlText();
    /// ]]></code></example>
    /// <remarks>
    /// Информацию об анонимных блоках см. на <see href="http://www.orafaq.com/wiki/Anonymous_block"/>.
    /// </remarks>
    public class AnonymousBlockQueryBuilder : Query, IEnumerable, IEnumerable<IQueryText>, ICloneable, IFixedForClone, IMainQueryHolder, IInitializedQueryItem
    {
        /// <summary>
        /// Separator fragments are cached first by server type and then by separator text, so every
        /// builder with the same server and separator reuses one RawQuery instance.
        /// InsertBlockQueryAfter relies on that instance identity to recognize a separator.
        /// </summary>
        private static readonly ConcurrentDictionary<DatabaseServerType, ConcurrentDictionary<string, RawQuery>> _separatorsQuery = new ConcurrentDictionary<DatabaseServerType, ConcurrentDictionary<string, RawQuery>>();
        /// <summary>
        /// Per-server caches of the fixed wrapper fragments. Each entry is created once, so the
        /// shared RawQuery keeps the ParentQuery and Parameters of the builder that first created
        /// it.
        /// </summary>
        private static readonly ConcurrentDictionary<DatabaseServerType, RawQuery> _openBlockQueriesDictionary = new ConcurrentDictionary<DatabaseServerType, RawQuery>();
        private static readonly ConcurrentDictionary<DatabaseServerType, RawQuery> _declareBlockQueriesDictionary = new ConcurrentDictionary<DatabaseServerType, RawQuery>();
        private static readonly ConcurrentDictionary<DatabaseServerType, RawQuery> _beginBlockQueriesDictionary = new ConcurrentDictionary<DatabaseServerType, RawQuery>();
        private static readonly ConcurrentDictionary<DatabaseServerType, RawQuery> _endBlockQueriesDictionary = new ConcurrentDictionary<DatabaseServerType, RawQuery>();
        private static readonly ConcurrentDictionary<DatabaseServerType, RawQuery> _closeBlockQueriesDictionary = new ConcurrentDictionary<DatabaseServerType, RawQuery>();

        private bool _isFixed;
        /// <summary>
        /// The cached separator for this builder's server and Separator, appended after statements.
        /// The same instance may occur many times across the lists.
        /// </summary>
        private readonly RawQuery _separatorQuery;

        public List<IQueryText> OpenBlockQueries { get; } = new List<IQueryText>(1);
        public string Separator { get; set; }
        public bool HasDeclareQueries => DeclareQueries.Count > 0;
        public List<IQueryText> DeclareQueries { get; } = new List<IQueryText>(1);
        public List<IQueryText> BeginBlockQueries { get; } = new List<IQueryText>(1);
        public List<IQueryText> BlockQueries { get; } = new List<IQueryText>(4);
        public List<IQueryText> EndBlockQueries { get; } = new List<IQueryText>(1);
        public List<IQueryText> CloseBlockQueries { get; } = new List<IQueryText>(1);

        public AnonymousBlockQueryBuilder(DatabaseGateway database, bool addOpenCloseBlockQueries, bool addBeginEndBlockQueries, string separator = null, SelectQueryBuilder mainQuery = null, TermBlock mainQueryTermBlock = null)
            : base(database)
        {
            ContainsOpenBlockQueries = addOpenCloseBlockQueries;
            // A null separator falls back to QueryContext.DefaultSeparator, and it must be
            // resolved before the cache lookup below uses it as a key.
            Separator = separator ?? QueryContext.DefaultSeparator;
            MainQuery = mainQuery;
            MainQueryTermBlock = mainQueryTermBlock;

            var separators = _separatorsQuery.GetOrAdd(database.DatabaseServer, () => new ConcurrentDictionary<string, RawQuery>());
            _separatorQuery = separators.GetOrAdd(Separator, () => new RawQuery(database, Separator));

            // For PostgreSQL this adds DO $$ to OpenBlockQueries, BEGIN to BeginBlockQueries, END
            // plus the separator to EndBlockQueries and $$ plus the separator to
            // CloseBlockQueries. Declarations are not added here; DeclareVariable adds them on
            // first use.
            if (addOpenCloseBlockQueries)
                AddOpenBlockQueries();
            if (addBeginEndBlockQueries)
            {
                AddBeginBlockQueries();
                AddEndBlockQueries();
            }
            if (addOpenCloseBlockQueries)
                AddCloseBlockQueries();
        }

        public AnonymousBlockQueryBuilder(DatabaseGateway database, bool addOpenCloseBlockQueries, string separator = null, SelectQueryBuilder mainQuery = null, TermBlock mainQueryTermBlock = null)
            : this(database, addOpenCloseBlockQueries, true, separator, mainQuery, mainQueryTermBlock)
        {
        }

        /// <summary>
        /// Extension points called around the fragment output by all three Get...Text methods; both
        /// are empty here.
        /// </summary>
        public virtual void BeforeGetText(StringBuilder builder)
        {
        }

        public virtual void AfterGetText(StringBuilder builder)
        {
        }

        public override void GetSqlText(StringBuilder builder)
        {
            BeforeGetText(builder);
            // Enumerates this builder, that is the lists concatenated in the order GetQueries
            // picks for the server, and lets each fragment append its own text.
            this.ForEach(query => query.GetSqlText(builder));
            AfterGetText(builder);
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            BeforeGetText(builder);
            this.ForEach(query => query.GetPostgreSqlText(builder));
            AfterGetText(builder);
        }

        public override void GetOracleText(StringBuilder builder)
        {
            BeforeGetText(builder);
            this.ForEach(query => query.GetOracleText(builder));
            AfterGetText(builder);
        }

        #region Block queries

        /// <summary>
        /// Set from the constructor flag; Clone passes it on so the copy is built the same way.
        /// </summary>
        protected virtual bool ContainsOpenBlockQueries { get; }

        protected virtual void AddOpenBlockQueries()
        {
            // Only PostgreSQL gets an outer wrapper, because the block is emitted as DO $$ ... $$.
            // SQL Server and Oracle leave OpenBlockQueries empty.
            if (Database.DatabaseServer == DatabaseServerType.PostgreSql)
            {
                OpenBlockQueries.Add(_openBlockQueriesDictionary.GetOrAdd(Database.DatabaseServer,
                        () => new RawQuery(Database, Environment.NewLine + "DO" + Environment.NewLine + "$$" + Environment.NewLine) {ParentQuery = this, Parameters = Parameters}));
            }
        }

        protected virtual void AddDeclareBlockQueries()
        {
            // SQL Server gets no DECLARE keyword; its declarations are written as plain
            // statements, which GetQueries places after BEGIN.
            if (Database.DatabaseServer.OneOf(DatabaseServerType.PostgreSql, DatabaseServerType.Oracle))
            {
                DeclareQueries.Add(_declareBlockQueriesDictionary.GetOrAdd(Database.DatabaseServer,
                        () => new RawQuery(Database, Environment.NewLine + "DECLARE" + Environment.NewLine) {ParentQuery = this, Parameters = Parameters}));
            }
        }

        protected virtual void AddBeginBlockQueries()
        {
            BeginBlockQueries.Add(_beginBlockQueriesDictionary.GetOrAdd(Database.DatabaseServer,
                    () => new RawQuery(Database, Environment.NewLine + "BEGIN" + Environment.NewLine) {ParentQuery = this, Parameters = Parameters}));
        }

        protected virtual void AddEndBlockQueries()
        {
            EndBlockQueries.Add(_endBlockQueriesDictionary.GetOrAdd(Database.DatabaseServer, 
                () => new RawQuery(Database, Environment.NewLine + "END" + Environment.NewLine) {ParentQuery = this, Parameters = Parameters}));
            // END is always followed by the separator, so on every server the block statement is
            // terminated.
            EndBlockQueries.Add(_separatorQuery);
        }

        protected virtual void AddCloseBlockQueries()
        {
            // Closes the PostgreSQL DO $$ wrapper and follows it with the separator so the DO
            // statement itself is terminated.
            if (Database.DatabaseServer == DatabaseServerType.PostgreSql)
            {
                CloseBlockQueries.Add(_closeBlockQueriesDictionary.GetOrAdd(Database.DatabaseServer,
                        () => new RawQuery(Database, "$$" + Environment.NewLine) {ParentQuery = this, Parameters = Parameters}));
                CloseBlockQueries.Add(_separatorQuery);
            }
        }

        /// <summary>
        /// Empty text throws ArgumentNullException, just as null does. The DECLARE header is added
        /// only for the first declaration, detected by DeclareQueries being empty. The text is
        /// trimmed and given this builder's Parameters before it is attached as a child query.
        /// </summary>
        public void DeclareVariable(string declaration, bool addSeparator)
        {
            if (string.IsNullOrEmpty(declaration))
                throw new ArgumentNullException(nameof(declaration));

            if (!HasDeclareQueries)
                AddDeclareBlockQueries();

            var query = new RawQuery(Database, declaration.Trim());
            DeclareQueries.Add(query);

            AttachQueryParameters(query);
            AttachChildQuery(query);

            if (addSeparator)
                DeclareQueries.Add(_separatorQuery);
        }

        /// <summary>
        /// The null check runs before anything is added, so a null query leaves BlockQueries
        /// unchanged. Fragments are attached as child queries only if they are also Query, and
        /// given Parameters only if they are ParameterManager.
        /// </summary>
        public void AddBlockQuery(IQueryText query, bool addSeparator = true)
        {
            BlockQueries.Add(query ?? throw new ArgumentNullException(nameof(query)));

            AttachQueryParameters(query);
            if (query is Query queryItem)
                AttachChildQuery(queryItem);

            if (addSeparator)
                BlockQueries.Add(_separatorQuery);
        }

        /// <summary>
        /// The separator is inserted first and the query then at the same index, which pushes the
        /// separator after it. For example, inserting X at 1 into [A, sep] gives [A, X, sep, sep].
        /// index must lie between 0 and BlockQueries.Count, or List.Insert throws.
        /// </summary>
        public void InsertBlockQuery(int index, IQueryText query, bool addSeparator)
        {
            if (addSeparator)
                BlockQueries.Insert(index, _separatorQuery);

            BlockQueries.Insert(index, query ?? throw new ArgumentNullException(nameof(query)));
            AttachQueryParameters(query);
            if (query is Query queryItem)
                AttachChildQuery(queryItem);
        }

        /// <summary>
        /// beforeQuery is found by reference, since == compares interface-typed values by
        /// reference. If it is absent, the new query is appended at the end instead of failing.
        /// </summary>
        public void InsertBlockQueryBefore(IQueryText beforeQuery, IQueryText insertingQuery, bool addSeparator = true)
        {
            var index = BlockQueries.FindIndex(query => query == beforeQuery);
            if (index < 0)
            {
                AddBlockQuery(insertingQuery, addSeparator);
                return;
            }
            InsertBlockQuery(index, insertingQuery, addSeparator);
        }

        public void InsertBlockQueryAfter(IQueryText afterQuery, IQueryText insertingQuery, bool addSeparator)
        {
            var index = BlockQueries.FindIndex(query => query == afterQuery);
            if (index < 0)
            {
                AddBlockQuery(insertingQuery, addSeparator);
                return;
            }
            // Skips the separator that follows afterQuery so the new query lands after it. In [A,
            // sep, B, sep], inserting X after A finds index 0, moves to 1 and inserts at 2, giving
            // [A, sep, X, sep, B, sep]. Only this builder's shared separator instance is
            // recognized.
            if (BlockQueries.Count > index + 1 && _separatorQuery == BlockQueries[index + 1])
                index++;
            InsertBlockQuery(index + 1, insertingQuery, addSeparator);
        }

        /// <summary>
        /// Same null, parameter and child handling as AddBlockQuery, but for fragments rendered
        /// last. On PostgreSQL they follow the $$ closing fragment and its separator.
        /// </summary>
        public void AddCloseBlockQuery(IQueryText query, bool addSeparator = true)
        {
            CloseBlockQueries.Add(query ?? throw new ArgumentNullException(nameof(query)));

            AttachQueryParameters(query);
            if (query is Query queryItem)
                AttachChildQuery(queryItem);

            if (addSeparator)
                CloseBlockQueries.Add(_separatorQuery);
        }

        /// <summary>
        /// Same separator-then-query insertion as InsertBlockQuery, applied to CloseBlockQueries.
        /// </summary>
        public void InsertCloseBlockQuery(int index, IQueryText query, bool addSeparator)
        {
            if (addSeparator)
                CloseBlockQueries.Insert(index, _separatorQuery);
            
            CloseBlockQueries.Insert(index, query ?? throw new ArgumentNullException(nameof(query)));
            AttachQueryParameters(query);
            if (query is Query queryItem)
                AttachChildQuery(queryItem);
        }

        /// <summary>
        /// Fragments that manage parameters are given this builder's Parameters, so the block's
        /// parameters are collected in one place.
        /// </summary>
        protected virtual void AttachQueryParameters(IQueryText query)
        {
            if (query is ParameterManager paramManager)
                paramManager.Parameters = Parameters;
        }

        #endregion

        #region FixedForCloning

        public bool FixedForCloning
        {
            get => _isFixed;

            set
            {
                // Does nothing when the value is unchanged. Otherwise the flag is pushed down to
                // every fragment in all six lists that implements IFixedForClone, cached wrapper
                // fragments included if they implement it.
                if (_isFixed == value)
                    return;
                
                _isFixed = value;
                OpenBlockQueries.ForEach(item => { if (item is IFixedForClone queryItem) queryItem.FixedForCloning = value; });
                DeclareQueries.ForEach(item => { if (item is IFixedForClone queryItem) queryItem.FixedForCloning = value; });
                BeginBlockQueries.ForEach(item => { if (item is IFixedForClone queryItem) queryItem.FixedForCloning = value; });
                BlockQueries.ForEach(item => { if (item is IFixedForClone queryItem) queryItem.FixedForCloning = value; });
                EndBlockQueries.ForEach(item => { if (item is IFixedForClone queryItem) queryItem.FixedForCloning = value; });
                CloseBlockQueries.ForEach(item => { if (item is IFixedForClone queryItem) queryItem.FixedForCloning = value; });
            }
        }

        public object Clone()
        {
            void CloneCollection(List<IQueryText> source, List<IQueryText> dest, bool fixedForCloning)
            {
                // The constructor has already filled the clone's lists with wrapper fragments.
                // Clear drops them so each list becomes exactly a clone of the source list, and an
                // empty source leaves an empty list.
                dest.Clear();
                if (source.Count > 0)
                {
                    // A null result from CloneHelper.Clone is turned into an
                    // InvalidOperationException.
                    var clonedQueries = (List<IQueryText>)CloneHelper.Clone(source, fixedForCloning) ?? throw new InvalidOperationException(nameof(source));
                    dest.AddRange(clonedQueries);
                }
            }

            // Uses the constructor that always adds BEGIN/END, but those entries are replaced
            // below anyway. _isFixed is set directly, bypassing the setter, so the flag is not
            // pushed to the fragments here. MainQuery and MainQueryTermBlock are not set on the
            // clone.
            var clone = new AnonymousBlockQueryBuilder(Database, ContainsOpenBlockQueries, Separator)
            {
                CommandTimeout = CommandTimeout,
                Parameters = CloneHelper.Clone(Parameters, FixedForCloning) as List<DbParameter>,
                _isFixed = FixedForCloning,
            };

            CloneCollection(OpenBlockQueries, clone.OpenBlockQueries, FixedForCloning);
            CloneCollection(DeclareQueries, clone.DeclareQueries, FixedForCloning);
            CloneCollection(BeginBlockQueries, clone.BeginBlockQueries, FixedForCloning);
            CloneCollection(BlockQueries, clone.BlockQueries, FixedForCloning);
            CloneCollection(EndBlockQueries, clone.EndBlockQueries, FixedForCloning);
            CloneCollection(CloseBlockQueries, clone.CloseBlockQueries, FixedForCloning);
            return clone;
        }

        #endregion

        #region IEnumerable members

        /// <summary>
        /// Concatenation is lazy: the lists are read while the enumerator advances, not when it is
        /// created.
        /// </summary>
        public IEnumerator GetEnumerator() =>
            Concat(GetQueries()).GetEnumerator();

        IEnumerator<IQueryText> IEnumerable<IQueryText>.GetEnumerator() =>
            Concat(GetQueries()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() =>
            GetEnumerator();

        private IEnumerable<IQueryText>[] GetQueries()
        {
            // A null Database falls back to SQL Server ordering. Any server type other than the
            // three listed throws PlatformNotSupportedException.
            var dbType = Database?.DatabaseServer ?? DatabaseServerType.SqlServer;
            switch (dbType)
            {
                case DatabaseServerType.SqlServer:
                    // SQL Server order puts BeginBlockQueries before DeclareQueries, so
                    // declaration statements run inside BEGIN ... END.
                    return new[]
                    {
                        OpenBlockQueries,
                        BeginBlockQueries,
                        DeclareQueries,
                        BlockQueries,
                        EndBlockQueries,
                        CloseBlockQueries,
                    };

                case DatabaseServerType.PostgreSql:
                case DatabaseServerType.Oracle:
                    // PostgreSQL and Oracle need the declaration section between the opening and
                    // BEGIN. On PostgreSQL this gives DO $$ DECLARE ... BEGIN ... END sep $$ sep.
                    return new[]
                    {
                        OpenBlockQueries,
                        DeclareQueries,
                        BeginBlockQueries,
                        BlockQueries,
                        EndBlockQueries,
                        CloseBlockQueries,
                    };

                default:
                    throw new PlatformNotSupportedException(dbType.EnumToString());
            }
        }

        private static IEnumerable<T> Concat<T>(params IEnumerable<T>[] collections) =>
            collections.SelectMany(x => x);
        #endregion

        #region IMainQueryHolder, IInitializedQueryItem

        public SelectQueryBuilder MainQuery { get; set; }

        public TermBlock MainQueryTermBlock { get; set; }

        public override void BuildInitializeText(DatabaseGateway database, QueryContext context)
        {
            // The base call runs before the SuppressInitializeTextBuilding check. When
            // initialization is suppressed, the fragments' own initialization is skipped.
            base.BuildInitializeText(database, context);

            if (SuppressInitializeTextBuilding)
                return;

            this.ForEach(select =>
            {
                if (select is Query queryItem)
                    queryItem.BuildInitializeText(database, context);
            });
        }

        public override void OnDatabaseChanging(DatabaseGateway database, DatabaseGateway prevDatabase)
        {
            base.OnDatabaseChanging(database, prevDatabase);

            // Passes the new database on to each fragment in all six lists that is a Query.
            this.ForEach(select =>
            {
                if (select is Query queryItem)
                    queryItem.Database = database;
            });
        }
        #endregion
    }
}
