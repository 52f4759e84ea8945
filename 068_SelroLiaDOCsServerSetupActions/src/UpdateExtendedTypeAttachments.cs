using System.Collections.Generic;
using System.Data;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using ServerResources = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Задача удаления полей таблиц Mail_AttachedFiles и Mail_AttachedObjects
    /// в этих полях хранились в строковом вииде типы в ссылке на вложенный объект а также информация о версии
    /// Необходимо добавить поля в БД,
    /// чтобы было возможно поместить информацию о типе в текущий идентификатор.
    /// Для этого в таблице вложений добавляются поля
    /// А также так как при добавлении файлов версий в таблице
    ///  <see cref="SystemTables.VersionFiles"/> поля версии также отсутствуют необходимо добавить два наборасвязей
    ///  в таблицах вложений.
    /// Данный патч путем преобразования агрегации типов из связей выставляет связи  
    /// и удаляет не нужные поля
    /// </summary>
    public class UpdateExtendedTypeAttachments : SetupAction
    {
        public UpdateExtendedTypeAttachments()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            // The entity type codes 0 for files and 1 for objects must match AttachmentType in
            // MailAttachments, or the data is written to the wrong attachment rows.
            Update(SystemTables.MailAttachedFiles, MailAttachedFiles.PK, 0);
            Update(SystemTables.MailAttachedObjects, MailAttachedObjects.PK, 1);
        }

        /// <summary>
        /// Moves ExtendedType and ExtendedData into the MailAttachments row for each attachment and
        /// then drops both columns. When ExtendedType is missing, the table is taken as already
        /// migrated.
        /// </summary>
        private void Update<TEnum>(SystemTables table, TEnum idField, int type)
            where TEnum : System.Enum
        {
            if (!TableColumnsExistCache.Instance.CheckColumnExists(Database, table, "ExtendedType"))
            {
                return;
            }

            // Rows with an empty ExtendedType are not copied, but their columns are still dropped
            // below.
            var query = SelectQueryBuilder.Create(table, Database)
                                          .AddField(idField)
                                          .AddField(Field("ExtendedType"))
                                          .AddField(Field("ExtendedData"))
                                          .WithTerm(Field("ExtendedType"),
                                                    "<>",
                                                    Database
                                                        .Escape(string.Empty));

            // All rows are read and the reader is closed before any update runs, so no update is
            // issued while the reader is still open.
            var ids = new List<Item>();

            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    // GetString throws on a NULL ExtendedType or ExtendedData, so those columns
                    // must hold non-null values on every selected row.
                    ids.Add(new Item
                            {
                                Id = reader.GetInt32(0),
                                Type = reader.GetString(1),
                                Data = reader.GetString(2)
                            });
                }
            }

            foreach (var item in ids)
            {
                // Each row lock covers a single row for the duration of one attachment's update.
                var updateLink = UpdateQueryBuilder.Create(SystemTables.MailAttachments, Database)
                                                   .UpdateWithRowLock()
                                                   .SetFieldValue(MailAttachments.ExtendedType, Database.Escape(item.Type))
                                                   .SetFieldValue(MailAttachments.ExtendedData, Database.Escape(item.Data))
                                                   .WithTerm(MailAttachments.AttachmentType, "=", type)
                                                   .WithTerm(MailAttachments.AttachmentID, "=", item.Id);
                updateLink.ExecuteNonQuery();
            }

            // Both columns are dropped only after every copy has finished; dropping them earlier
            // would lose the data before it is moved.
            DeleteField(table, "ExtendedType");
            DeleteField(table, "ExtendedData");
        }

        private void DeleteField(SystemTables table, string fieldName)
        {
            // Objects bound to the column, such as default constraints, are removed first, because
            // the column cannot be dropped while they remain.
            var defaultConstraintRemover = new StoredProcedureBuilder(DatabaseObjects.StoredProcedures.DropColumnObjects, Database);
            defaultConstraintRemover.SetParameters(defaultConstraintRemover.Escape(table.ToString()),
                                                   defaultConstraintRemover.Escape(fieldName));

            // SQLite is skipped, so only the plain drop runs there.
            if (Database.DatabaseServer != Common.DatabaseServerType.Sqlite)
            {
                defaultConstraintRemover.ExecuteNonQuery();
            }

            var queryBuilder = new DropFieldQueryBuilder(Table(table), Field(fieldName), Database);
            queryBuilder.ExecuteNonQuery();
        }

        public override bool Visible => false;

        public override string ActionComment => ServerResources.Strings.Texts.UpdateExtendedTypeAttachments;

        private class Item
        {
            public int Id;
            public string Type;
            public string Data;
        }
    }
}
