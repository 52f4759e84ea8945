using System;
using System.Text;
using JetBrains.Annotations;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>
    /// Builds a DROP SEQUENCE statement for Oracle only; the SQL Server and PostgreSQL text methods
    /// throw NotSupportedException.
    /// </summary>
    public class DropSequenceQueryBuilder : StructureQuery
    {
        #region Construction
        
        /// <summary>Инициализирует новый экземпляр класса <see cref="DropSequenceQueryBuilder"/>.</summary>
        /// <param name="sequenceName">Имя последовательности.</param>
        /// <param name="database">База данных.</param>
        public DropSequenceQueryBuilder([NotNull] string sequenceName, DatabaseGateway database) : base(database)
        {
            // Only the bare name is kept; the schema is added back when the Oracle text is
            // generated.
            this.SequenceName = this.Database.Naming.GetTableNameOnly(sequenceName);
        }

        #endregion
        
        #region Properties
        
        /// <summary>Возвращает имя последовательности.</summary>
        [NotNull]
        public string SequenceName { get; }
        
        #endregion
        
        #region Helper methods
        
        /// <summary>Возвращает текст запроса на MSSQL.</summary>
        /// <param name="builder">Объект, с помощью которого будет сгенерирован запрос.</param>
        public override void GetSqlText(StringBuilder builder) => throw new NotSupportedException();

        /// <summary>Возвращает текст запроса на PostgreSQL.</summary>
        /// <param name="builder">Объект, с помощью которого будет сгенерирован запрос.</param>
        public override void GetPostgreSqlText(StringBuilder builder) => throw new NotSupportedException();

        /// <summary>Возвращает текст запроса на Oracle.</summary>
        /// <param name="builder">Объект, с помощью которого будет сгенерирован запрос.</param>
        public override void GetOracleText(StringBuilder builder)
        {
            string tableNameOnly = OracleExtensions.GetTableNameOnly(this.Database.Schema, this.SequenceName);
            // The name is bracketed according to the schema and server version before the owner
            // prefix is added.
            tableNameOnly = OracleExtensions.AddBrackets(this.Database.Schema, tableNameOnly, this.Database.ServerVersion);

            var fullSequenceName = OracleExtensions.AddSchema(this.Database.UserName ?? this.Database.DatabaseName, tableNameOnly);
            builder.AppendFormat("DROP SEQUENCE {0}", fullSequenceName);
        }

        /// <summary>Выполняет запрос на удаление последовательности на Oracle.</summary>
        /// <param name="type">Тип выполняемого запроса.</param>
        /// <returns>Количество обновленных записей: 1 - если обновление успешно, 0 - если
        /// ничего не обновлено.</returns>
        public override object ExecuteOracle(ExecuteType type)
        {
            // A missing sequence is logged as a warning and reported as 0 affected rows instead of
            // letting the DROP fail.
            if (!DatabaseObjectExistQueries.CheckSequenceExists(this.Database, this.SequenceName))
            {
                NLogHelper.Log.Warn(string.Format(Texts.SequenceNotExists, SequenceName));
                return 0;
            }
            
            var sb = new StringBuilder(128);
            this.GetOracleText(sb);
            return this.Database.ExecuteNonQuery(sb.ToString());
        }
        
        #endregion
    }
}
