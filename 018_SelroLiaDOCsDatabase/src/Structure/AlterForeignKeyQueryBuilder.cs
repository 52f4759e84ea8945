/*
 * Produces SQL Server text that turns off checking of one named foreign key on a table, and only
 * when that constraint exists. The Oracle and PostgreSQL members throw NotSupportedException.
 */
using System;
using System.Text;

namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>
    /// Создаение или изменение внешних ключей
    /// </summary>
    [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
    public class AlterForeignKeyQueryBuilder : StructureQuery
    {
        /// <summary>
        /// Master-таблица
        /// </summary>
        public virtual string TableName { get; set; }

        /// <summary>
        /// Имя внешнего ключа
        /// </summary>
        public virtual string KeyName { get; set; }

        /// <inheritdoc />
        public AlterForeignKeyQueryBuilder(DatabaseGateway database, string tableName, string keyName) : base(database)
        {
            // Both values can be replaced after construction through the virtual properties and
            // are validated only when the text is built.
            TableName = tableName;
            KeyName = keyName;
        }

        /// <inheritdoc />
        public override void GetSqlText(StringBuilder builder)
        {
            BuildAlterQuery(builder);
        }

        /// <inheritdoc />
        public override object ExecuteOracle(ExecuteType type)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override void GetOracleText(StringBuilder builder)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override void GetPostgreSqlText(StringBuilder builder)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Создание запроса
        /// </summary>
        protected internal virtual void BuildAlterQuery(StringBuilder builder)
        {
            // Both names are required, and a blank name throws NotSupportedException. Example:
            // table T and key FK_A give "IF (OBJECT_ID('[FK_A]', 'F') IS NOT NULL) ALTER TABLE
            // [dbo].[T] NOCHECK CONSTRAINT [FK_A]", with the schema fixed to dbo and the table
            // reduced to its bare name.
            if (string.IsNullOrWhiteSpace(TableName))
            {
                throw new NotSupportedException();
            }

            if (string.IsNullOrWhiteSpace(KeyName))
            {
                throw new NotSupportedException();
            }

            // ReSharper disable once StringLiteralTypo
            builder.AppendFormat("IF (OBJECT_ID('[{1}]', 'F') IS NOT NULL) ALTER TABLE [dbo].[{0}] NOCHECK CONSTRAINT [{1}]", Database.Naming.GetTableNameOnly(TableName), KeyName);
        }
    }
}
