/*
 * Wraps a SQL string given by the caller and appends it unchanged for every dialect.
 * ReturnRecordset is fixed at construction. All three Execute overrides go to one helper that
 * chooses the base executor from DatabaseServer and can return 0 instead of rethrowing when
 * IgnoreExceptions is set.
 */
using System;
using System.Text;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.Select
{
    public sealed class RawQuery : Query
    {
        #region ctor

        public RawQuery(DatabaseGateway database, string rawSql, bool returnRecordset = true) : base(database)
        {
            // Only null is rejected; an empty string is accepted and appended as is.
            if (rawSql == null) throw new ArgumentNullException("rawSql");

            RawSql = rawSql;

            // Get-only auto property, so it can be assigned only here.
            ReturnRecordset = returnRecordset;
        }

        #endregion ctor

        #region Properties

        /// <summary>
        /// Получает или устанавливает признак, выполнять или нет запрос, игнорируя ошибки выполнения
        /// </summary>
        public bool IgnoreExceptions { get; set; }

        /// <summary>
        /// Получает или устанавливает SQL запрос
        /// </summary>
        public string RawSql { get; set; }

        /// <summary>
        /// Указывает, вернет ли SQL запрос данные
        /// </summary>
        public override bool ReturnRecordset { get; }


        /// <summary>
        /// В конструкторе установить в true, если данный запрос производит какие-либо сперциальные настройки перед запросом
        /// и следует кастомизировать конструкцию: ";ВЫЗОВ ЗАПИСАННОЙ В БД ПРОЦЕДУРЫ PrepareDataObjectsCommand *"С КЛИЕНТА"
        /// </summary>
        public override bool CustomAppendQueryName => true;

        #endregion Properties

        #region Implementation

        public override void GetSqlText(StringBuilder builder)
        {
            BuildQueryText(builder);
        }

        public override void GetOracleText(StringBuilder builder)
        {
            BuildQueryText(builder);
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            BuildQueryText(builder);
        }

        /// <summary>
        /// Whichever override is called, the executor is chosen by DatabaseServer. For example,
        /// ExecuteOracle on a SQL Server database runs base.ExecuteSql; inSeparateSession is used
        /// only on SQL Server.
        /// </summary>
        public override object ExecuteSql(ExecuteType type, bool inSeparateSession = false)
        {
            return ExecuteQuery(type, inSeparateSession);
        }

        public override object ExecuteOracle(ExecuteType type)
        {
            return ExecuteQuery(type);
        }

        public override object ExecutePostgreSql(ExecuteType type)
        {
            return ExecuteQuery(type);
        }

        #endregion Implementation

        #region Helper Methods

        private void BuildQueryText(StringBuilder queryTextBuilder)
        {
            queryTextBuilder.Append(RawSql);
        }

        private object ExecuteQuery(ExecuteType type, bool inSeparateSession = false)
        {
            try
            {
                switch (DatabaseServer)
                {
                    case Common.DatabaseServerType.SqlServer: return base.ExecuteSql(type, inSeparateSession);
                    case Common.DatabaseServerType.Oracle: return base.ExecuteOracle(type);
                    case Common.DatabaseServerType.PostgreSql: return base.ExecutePostgreSql(type);
                    default:
                        // Thrown inside the try, so IgnoreExceptions also turns an unsupported
                        // server into a 0 result.
                        throw new PlatformNotSupportedException(DatabaseServer.EnumToString());
                }
            }
            catch
            {
                if (IgnoreExceptions)
                {
                    // A boxed int 0 is returned for any failure, which callers cannot tell apart
                    // from a real 0 result.
                    return 0;
                }
                throw;
            }
        }

        #endregion Helper Methods
    }
}
