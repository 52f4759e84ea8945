/*
 * Changes the Context column of link tables from a string to a nullable BLOB. The tables come from
 * parameter groups of type 5, excluding the group whose key is 5, and only those that exist as dbo
 * tables. A table with any non-empty context renames the old column, adds the new one, copies each
 * value as encoded bytes and then drops the old column. A table with only empty contexts simply
 * has the column dropped and re-added. The OBJECT_ID check and the sp_rename call are SQL Server
 * T-SQL.
 */
using System.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    /// <summary>
    /// Конвертация поля «Контекст» в пользовательских объектах для серверов БД «Сервер БД Microsoft SQL Server», «Сервер БД PostgreSQL»
    /// </summary>
    public class ConvertContextFieldAction : SetupAction
    {
        public ConvertContextFieldAction()
            : base()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            // Получение списка имен таблиц с типом "5"
            var selectParamQuery = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database)
                                        .AddField(ParameterGroups.TableName)
                                        .WithTerm(ParameterGroups.ParameterGroupsParameterGroupTypeID, "=", 5)
                                        .WithTerm(ParameterGroups.PK, "<>", 5);
            // OBJECT_ID with type N'U' returns NULL when no user table of that name exists in dbo,
            // so group rows without a physical table are skipped.
            selectParamQuery.Where.Add(new Term(string.Format("OBJECT_ID(N'[dbo].' + [{0}], N'U')", ParameterGroups.TableName), "IS NOT", "NULL"));

            var tableNames = new System.Collections.Generic.List<string>();

            using (var dr = selectParamQuery.ExecuteReader())
            {
                while (dr.Read())
                {
                    tableNames.Add(dr.GetString(0));
                }
            }

            foreach (var table in tableNames)
            {
                var checkQuery = SelectQueryBuilder.Create(table, Database);
                checkQuery.Top = 1;
                checkQuery.AddField("1");
                checkQuery.Where.AddTerm(LinkSystemFields.Context, "<>", "N''");
                // TOP 1 with the constant 1 gives 1 as soon as one row has a non-empty context, so
                // the copy path runs only when there is data to keep.
                if (checkQuery.ExecuteInt() == 1)
                {
                    Database.ExecuteNonQuery(
                        string.Format("EXEC {0} '[dbo].[{1}].[{2}]','{3}','COLUMN'", "sp_rename",
                            table.Replace("]", "]]").Replace("'", "''"), LinkSystemFields.Context, "OldContext"));
                    // The new column is added before the copy, since the updates below write into
                    // it.
                    CreateContextField(table);
                    #region Перенос данных

                    var selectQuery = SelectQueryBuilder.Create(table, Database)
                                                        .AddField(LinkSystemFields.SourceObject)
                                                        .AddField(LinkSystemFields.TargetObject)
                                                        .AddField(LinkSystemFields.MasterParameter)
                                                        .AddField(LinkSystemFields.Order)
                                                        .AddField(LinkSystemFields.ObjectType)
                                                        .AddField(LinkSystemFields.SubType)
                                                        .AddField("OldContext");
                    selectQuery.Where.AddTerm("OldContext", "<>", "N''");
                    
                    // Updates are collected and run only after the reader is disposed, so no write
                    // is made while the reader is still open on the same table.
                    var l = new System.Collections.Generic.List<UpdateQueryBuilder>();
                    using (var dr = selectQuery.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // A row is identified by all six link fields together, since the table
                            // has no single key column in use here.
                            var query = UpdateQueryBuilder.Create(table, Database)
                                .WithTerm(LinkSystemFields.SourceObject, "=", dr.GetInt32(0))
                                .WithTerm(LinkSystemFields.TargetObject, "=", dr.GetInt32(1))
                                .WithTerm(LinkSystemFields.MasterParameter, "=", dr.GetInt32(2))
                                .WithTerm(LinkSystemFields.Order, "=", dr.GetInt32(3))
                                .WithTerm(LinkSystemFields.ObjectType, "=", dr.GetInt32(4))
                                .WithTerm(LinkSystemFields.SubType, "=", dr.GetInt32(5));
                            var cont = dr.GetString(6);
                            byte[] contBytes;
                            // The initial capacity is the character count, and the stream grows if
                            // the encoded text needs more bytes.
                            using (var ms = new System.IO.MemoryStream(cont.Length))
                            {
                                using (var writer = new System.IO.StreamWriter(ms))
                                {
                                    // StreamWriter created without an encoding writes UTF-8
                                    // without a byte order mark. Disposing the writer flushes it
                                    // before ToArray, which still works on a closed MemoryStream.
                                    writer.Write(cont);
                                }
                                contBytes = ms.ToArray();
                            }
                            query.SetFieldValue(LinkSystemFields.Context, query.Escape(contBytes));
                            l.Add(query);
                        }
                    }

                    foreach (var query in l)
                    {
                        query.ExecuteNonQuery();
                    }
                    // The old column is dropped only after every row has been copied.
                    DropField(table, "OldContext");

                    #endregion
                }
                else
                {
                    // Nothing needs to be kept here, so the string column is replaced directly.
                    DropField(table, LinkSystemFields.Context.ToString());
                    CreateContextField(table);
                }
            }
        }

        /// <summary>
        /// Создание поля "Контекст"
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        private void CreateContextField(string tableName)
        {
            // The column is added as nullable so existing rows can take it without a value.
            ModifyFieldQueryBuilder modifyField = new ModifyFieldQueryBuilder(tableName, LinkSystemFields.Context.EnumToString(), ParameterTypeId.BlobItem, Database)
            {
                Add = true,
                Nullable = true
            };
            modifyField.ExecuteNonQuery();
        }

        /// <summary>
        /// Удаление поля
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="fieldName">Имя поля</param>
        private void DropField(string tableName, string fieldName)
        {
            // The DropColumnObjects stored procedure runs first with the escaped table and column
            // names. It is skipped on PostgreSQL, and the column itself is then deleted on every
            // server.
            var storedProcedure = new StoredProcedureBuilder(StoredProcedures.DropColumnObjects, Database);
            storedProcedure.SetParameters(storedProcedure.Escape(tableName), storedProcedure.Escape(fieldName));

            if (Database.DatabaseServer != DatabaseServerType.PostgreSql)
                storedProcedure.ExecuteNonQuery();

            DeleteFieldQueryBuilder deleteField = new DeleteFieldQueryBuilder(tableName, fieldName, Database);
            deleteField.ExecuteNonQuery();
        }

        public override bool Visible => false;
    }
}
