/*
 * Builds a statement that resets a database sequence's restart value, increment and cache size. It
 * emits one ALTER SEQUENCE text for SQL Server and another for PostgreSQL, while Oracle goes
 * through ExecuteOracle. The constructor rejects a gateway whose features lack sequences or
 * sequence reset, and it replaces zero arguments with 1. On Oracle the sequence is read from a
 * cache or the database. It is created if absent, left alone if it already matches, and otherwise
 * dropped and recreated inside one session.
 */
using System;
using System.Data;
using System.Text;

using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Database.ChangingData
{
    [DatabasePlatform(DatabaseEngine.MSSQL2012 | DatabaseEngine.Oracle12c | DatabaseEngine.PostgreSql9_5)]
    public class ResetSequenceQueryBuilder : QueryBuilder
    {
        private long startValue = 1;
        private long increment = 1;
        private int cacheSize = 1;
        private bool checkExistence = true;

        public long StartValue
        {
            get { return startValue; }
            set { startValue = value; }
        }

        public long Increment
        {
            get { return increment; }
            set { increment = value; }
        }

        public int CacheSize
        {
            get { return cacheSize; }
            set { cacheSize = value; }
        }

        /// <summary>
        /// Проверить факт существования в базе с указанным именем.
        /// </summary>
        public bool CheckExistence
        {
            get { return checkExistence; }
            set { checkExistence = value; }
        }

        /// <summary>
        /// Protected, so instances come from Create. Both feature checks run before any argument is
        /// stored, so an unsupported gateway throws InvalidOperationException and no builder is
        /// made.
        /// </summary>
        protected ResetSequenceQueryBuilder(DatabaseGateway database, string name, long startValue, long increment, int cacheSize, bool checkExistence)
            : base(database)
        {
            if (!database.Features.IsSupported_Sequences)
            {
                throw new InvalidOperationException("Sequences not supported");
            }

            if (!database.Features.IsSupported_SequencesReset)
            {
                throw new InvalidOperationException("Sequences reset not supported");
            }

            // Zero is treated as "not given". For example, Create(db, "S", 0, 0, 0, true) yields
            // start 1, increment 1 and cache 1. Negative values pass through unchanged.
            if (startValue == default(long))
            {
                startValue = 1;
            }

            if (increment == default(long))
            {
                increment = 1;
            }

            if (cacheSize == default(int))
            {
                cacheSize = 1;
            }

            Name = name;
            StartValue = startValue;
            Increment = increment;
            CacheSize = cacheSize;
            CheckExistence = checkExistence;
        }

        public static ResetSequenceQueryBuilder Create(DatabaseGateway database, string name, long startValue, long increment, int cacheSize, bool checkExistence)
        {
            return new ResetSequenceQueryBuilder(database, name, startValue, increment, cacheSize, checkExistence);
        }

        public string Name { get; set; }

        public override string ShortDescription
        {
            get { return "ALTER SEQUENCE " + Name; }
        }

        protected override bool SupportsWhereBlock
        {
            get { return false; }
        }

        public override void GetSqlText(StringBuilder builder)
        {
            // The guard queries SQL Server's sys.sequences catalog with the name stripped of its
            // qualifier. Single quotes are doubled, so a name O'K becomes O''K inside the N'...'
            // literal.
            if (CheckExistence)
            {
                var nameOnly = Database.Schema.GetTableNameOnly(Name);
                var escapedName = nameOnly == null ? null : nameOnly.Replace("'", "''");

                builder.Append("IF EXISTS (SELECT * FROM sys.sequences WHERE NAME = N'" + escapedName + "' AND TYPE='SO') ");
            }

            // Unlike the existence check, the altered name goes through Table, so it keeps its
            // full form.
            builder.Append("ALTER SEQUENCE " + Table(Name));
            builder.Append(string.Format(" RESTART WITH {0}", StartValue));
            builder.Append(string.Format(" INCREMENT BY {0}", Increment));
            // A cache size of 1 or less gives " NO CACHE", and 20 gives " CACHE 20".
            builder.Append((CacheSize > 1) ? string.Format(" CACHE {0}", CacheSize) : " NO CACHE");
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.Append("ALTER SEQUENCE ");

            // PostgreSQL places IF EXISTS inside the ALTER statement itself instead of wrapping it
            // in a guard.
            if (CheckExistence)
            {
                builder.Append("IF EXISTS ");
            }

            var tableName = Database.Naming.GetTableName(Name);

            builder.Append(tableName);
            builder.Append(string.Format(" RESTART WITH {0}", StartValue));
            builder.Append(string.Format(" INCREMENT BY {0}", Increment));
            // With a cache size of 1 or less, no cache clause is written, so the sequence keeps
            // its current cache setting.
            builder.Append((CacheSize > 1) ? string.Format(" CACHE {0}", CacheSize) : "");
            builder.Append(" ; "); //есть косяк при отсутствии ";" в конце запроса
        }

        public override void GetOracleText(StringBuilder builder)
        {
        }

        public override object ExecuteOracle(ExecuteType type)
        {
            using (var session = Database.CreateSession(null, true, IsolationLevel.Unspecified))
            {
                // The sequence cache is tried first, and the database is read only when the cache
                // has no entry.
                var sequence = SequencesCache.TryGetSequence(Name) ?? SequencesInfoReader.ReadSequenceInfo(Database, Name);

                if (sequence == null)
                {
                    NLogHelper.Log.Trace(string.Format(Strings.Texts.CreatingSequence, Name));

                    TryCreateOracleSequence();

                    session.Commit();
                    // A newly created sequence returns 0, the same as one that already matches.
                    // Only a recreation returns 1.
                    return 0;
                }

                // All three must hold to skip recreation. The increment must match, the minimum
                // must be 1, and the last value must equal StartValue. For example, a sequence
                // with last value 5 and StartValue 1 is dropped and recreated.
                if (sequence.Increment == Increment && sequence.MinValue == 1 /*ограничение Oracle*/ && sequence.LastValue == StartValue)
                {
                    NLogHelper.Log.Trace(string.Format(Strings.Texts.SequenceOk, Name));

                    return 0;
                }

                NLogHelper.Log.Trace(string.Format(Strings.Texts.RecreatingSequence, Name));

                TryDropOracleSequence();

                // The drop is committed before the create runs, and the session is kept open for
                // the create's commit.
                session.CommitAndOpen();

                TryCreateOracleSequence();

                session.Commit();

                return 1;
            }
        }

        private void TryDropOracleSequence()
        {
            var query = new DropSequenceQueryBuilder(Name, Database);

            query.TryExecuteNonQuery(isolationLevel: IsolationLevel.Unspecified);
        }

        private void TryCreateOracleSequence()
        {
            // The sequence is created with minimum 1, maximum long.MaxValue, StartValue as its
            // start, and the builder's increment and cache size.
            var query = CreateSequenceQueryBuilder.Create(Database, Name, 1 /*ограничение Oracle*/, long.MaxValue, StartValue, Increment, CacheSize, false, false, false);
            
            query.TryExecuteNonQuery(isolationLevel: IsolationLevel.Unspecified);
        }
    }
}
