/*
 * Builds the statement that adds a foreign key from a slave table to a master table over an
 * ordered list of field pairs. On SQL Server an update rule becomes an ON UPDATE clause. On
 * PostgreSQL it also becomes ON UPDATE, and the key is added NOT VALID. On Oracle the constraint
 * is created deferred, and an update rule is carried out by a BEFORE UPDATE trigger on the master
 * table. That trigger is built and run as a second statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure.TableModel;

namespace SelroLia.DOCs.Database.Structure
{
    /// <summary>
    /// Этот класс предназначен для создания запросов ALTER TABLE [...] ADD CONSTRAINT [наименование] FOREIGN KEY ([поле ведомого документа]) REFERENCES [ведущий документ]([поле ведущего документа])
    /// </summary>
    public class CreateForeignKeyQueryBuilder: StructureQuery
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса CreateForeignKeyQueryBuilder.
        /// </summary>
        public CreateForeignKeyQueryBuilder(string masterTable, string slaveTable, DatabaseGateway database, bool withNoCheck = false)
            : base(database)
        {
            // This constructor leaves Name unset and the field list empty, so the caller must add
            // field pairs before building text; otherwise both column lists render as "()".
            MasterTable = masterTable;
            SlaveTable = slaveTable;
            DeleteAction = ForeignKeyActionType.NoAction;
            UpdateAction = ForeignKeyActionType.NoAction;
            WithNoCheck = withNoCheck;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса CreateForeignKeyQueryBuilder.
        /// </summary>
        public CreateForeignKeyQueryBuilder(string slaveTable, ForeignKeyInfo key, DatabaseGateway database, bool withNoCheck = false)
            : base(database)
        {
            // Table and field names are resolved through the base helpers, the key name is
            // adjusted for the server version, and field pairs are added in the key's order.
            MasterTable = Table(database.Naming.GetTableNameOnly(key.MasterTable));
            SlaveTable = Table(database.Naming.GetTableNameOnly(slaveTable));
            DeleteAction = key.DeleteAction;
            UpdateAction = key.UpdateAction;
            Name = database.DatabaseServer.PrepareDatabaseEntityNameWithSuffix(database.ServerVersion, key.Name);
            WithNoCheck = withNoCheck;
            foreach (var field in key.Fields)
            {
                AddFields(Field(field.MasterField), Field(field.SlaveField));
            }
        }

        /// <summary>
        /// Имя внешнего ключа
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Имя предыдущего триггера, если нужно его удалить перед созданием новых
        /// </summary>
        public string OldTriggerName { get; set; }

        /// <summary>
        /// Ведущая таблица
        /// </summary>
        public string MasterTable { get; set; }

        /// <summary>
        /// Ведомая таблица
        /// </summary>
        public string SlaveTable { get; set; }

        /// <summary>
        /// Действие, которое нужно выполнить в ведомом документе при удалении записи из ведущего.
        /// </summary>
        public ForeignKeyActionType DeleteAction { get; set; }
        
        /// <summary>
        /// Действие, которое нужно выполнить в ведомом документе при обновлении записи ведущего документа. 
        /// </summary>
        public ForeignKeyActionType UpdateAction { get; set; }
        
        /// <summary>
        /// Указывает, проверяет ли ограничение добавляемые или изменяемые данные
        /// </summary>
        public bool WithNoCheck { get; set; }

        /// <summary>
        /// Pairs are kept in insertion order, and that order decides the position of each column in
        /// both the slave list and the referenced master list, which must correspond one to one.
        /// </summary>
        private readonly List<FieldPair> _fields = new List<FieldPair>();
        
        private class FieldPair
        {
            public string Master;
            public string Slave;
        }
        
        /// <summary>
        /// Добавляет соответствие поля ведущей таблицы соответствующему полю ведомой таблицы
        /// </summary>
        public void AddFields(string masterTableField, string slaveTableField)
        {
            // No check is made for duplicate or empty names; each call appends another pair.
            _fields.Add(new FieldPair { Master = masterTableField, Slave = slaveTableField });
        }

        /// <summary>
        /// Добавляет соответствие поля ведущей таблицы соответствующему полю ведомой таблицы
        /// </summary>
        public void AddFields<TEnum1, TEnum2>(TEnum1 masterTableField, TEnum2 slaveTableField) where TEnum1: Enum where TEnum2 : Enum
        {
            AddFields(Field(masterTableField), Field(slaveTableField));
        }

        /// <inheritdoc />
        public override void GetSqlText(StringBuilder builder)
        {
            BuildCreateForeignKeyQuery(builder);
            // On SQL Server the ON UPDATE clause is appended after any ON DELETE clause written by
            // the shared builder.
            if(UpdateAction != ForeignKeyActionType.NoAction)
            {
                builder.AppendLine();
                builder.Append("ON UPDATE " + GetRuleText(DatabaseServerType.SqlServer, UpdateAction));
            }
        }

        /// <inheritdoc />
        public override object ExecuteOracle(ExecuteType type)
        {
            // http://www.techonthenet.com/oracle/foreign_keys/foreign_update.php

            // Заметка: В Oracle нет SET DEFAULT, но есть SET NULL
            // NO ACTION эквивалентен RESTRICT

            var builder = new StringBuilder();

            // The constraint is executed first; the update trigger, if needed, runs afterwards as
            // a separate statement, and only the constraint's result is returned.
            BuildCreateForeignKeyQuery(builder);
            builder.AppendLine(" INITIALLY DEFERRED DEFERRABLE");
            var result = Database.Execute(type, builder.ToString());

            if(UpdateAction != ForeignKeyActionType.NoAction)
            {
                builder.Clear();
                BuildOracleUpdateTrigger(builder);
                Database.ExecuteNonQuery(builder.ToString());
            }

            return result;
        }

        /// <summary>
        /// Построение запроса по созданию триггера обновления внешнего ключа
        /// </summary>
        /// <param name="builder">Строка запроса</param>
        /// <param name="existingTriggerName">Имя существующего с таким же функционалом триггера в данный момент. 
        /// В этом случае триггер будет удален до создания нового</param>
        public void BuildOracleUpdateTrigger(StringBuilder builder, string existingTriggerName = "")
        {
            // Existing triggers are dropped immediately, even when this method is called only to
            // build text, and each drop happens only if user_triggers lists that name.
            if (!string.IsNullOrEmpty(OldTriggerName))
            {
                DropTrigger(OldTriggerName);
            }

            if (!string.IsNullOrEmpty(existingTriggerName))
            {
                DropTrigger(existingTriggerName);
            }

            // Name must be set here, because its surrounding double quotes are trimmed before the
            // trigger name is generated from it.
            var triggerName = Database.Schema.GenerateBuTriggerName(DatabaseServerType.Oracle, Database.ServerVersion, Name.Trim('"'));

            builder.AppendFormat("CREATE OR REPLACE TRIGGER {0}.{1}", Database.UserName, triggerName);
            builder.AppendFormat(" BEFORE UPDATE ON {0}", MasterTable);
            builder.Append(" FOR EACH ROW BEGIN IF ");
            // Example: pair (ID, DOC_ID) gives "IF :old.ID <> :new.ID THEN UPDATE S SET DOC_ID =
            // :new.ID WHERE DOC_ID = :old.ID; END IF; END;", and several pairs join with OR,
            // commas and AND.
            builder.Append(string.Join(" OR ", _fields.Select(f => string.Format(":old.{0} <> :new.{0}", f.Master))));
            builder.Append(" THEN");
            builder.AppendFormat("  UPDATE {0} SET ", SlaveTable);
            // Only Cascade is emulated; any other update rule throws NotSupportedException after
            // part of the trigger text has already been appended.
            if (UpdateAction == ForeignKeyActionType.Cascade)
            {
                builder.Append(string.Join(", ", _fields.Select(f => string.Format("{0} = :new.{1}", f.Slave, f.Master))));
            }
            else throw new NotSupportedException();
            builder.Append(" WHERE ");
            builder.Append(string.Join(" AND ", _fields.Select(f => string.Format("{0} = :old.{1}", f.Slave, f.Master))));
            builder.Append("; END IF; END;");
        }

        /// <inheritdoc />
        public override void GetOracleText(StringBuilder builder)
        {
            // When an update rule is set, the trigger text follows the constraint in the same
            // output, separated by a semicolon line.
            BuildCreateForeignKeyQuery(builder);
            builder.AppendLine(" INITIALLY DEFERRED");
            if(UpdateAction != ForeignKeyActionType.NoAction)
            {
                builder.AppendLine(";");
                BuildOracleUpdateTrigger(builder);
            }
        }

        /// <summary>
        /// The name is matched exactly as given against user_triggers and then dropped as a quoted
        /// identifier.
        /// </summary>
        private void DropTrigger(string triggerName)
        {
            var triggerQuery = new RawQuery(Database, rawSql: "SELECT 1 FROM user_triggers WHERE trigger_name = '" + triggerName.Replace("'", "''") + @"'");

            if (triggerQuery.ExecuteInt() == 1)
            {
                Database.ExecuteNonQuery("DROP TRIGGER \"" + triggerName + "\"");
            }
        }

        /// <inheritdoc />
        public override void GetPostgreSqlText(StringBuilder builder)
        {
            // NOT VALID adds the constraint without checking rows that already exist; the
            // constraint name is lower-cased for this server by the shared builder.
            BuildCreateForeignKeyQuery(builder);

            if (UpdateAction != ForeignKeyActionType.NoAction)
            {
                builder.AppendLine();
                builder.Append("ON UPDATE " + GetRuleText(DatabaseServerType.PostgreSql, UpdateAction));
            }

            builder.Append(" NOT VALID ");

            builder.Append(" ; ");
        }

        /// <summary>
        /// PostgreSQL never receives WITH NOCHECK; on other servers it is emitted only when
        /// WithNoCheck is true.
        /// </summary>
        private string GetWithNoCheck()
        {
            if (!WithNoCheck || DatabaseServer == DatabaseServerType.PostgreSql)
                return string.Empty;
            return "WITH NOCHECK";
        }

        private void BuildCreateForeignKeyQuery(StringBuilder builder)
        {
            // When no NOCHECK text applies, the empty string leaves a double space, which the
            // server ignores.
            builder.AppendFormat("ALTER TABLE {0} {1} ADD ", SlaveTable, GetWithNoCheck());

            if (!string.IsNullOrEmpty(Name))
            {
                string name = Database.DatabaseServer != DatabaseServerType.PostgreSql ?
                                            Name : Name.ToLowerInvariant();

                builder.AppendFormat("CONSTRAINT {0} ", name);
            }

            builder.AppendLine("FOREIGN KEY");
            // (Field1, Field2) REFERENCES MasterTable(Field1, Field2)
            builder.AppendFormat("({0})", string.Join(", ", _fields.Select(f => f.Slave)));
            builder.AppendLine();
            builder.AppendLine("REFERENCES " + MasterTable);
            builder.AppendFormat("({0})", string.Join(", ", _fields.Select(f => f.Master)));
            // ON DELETE is written only for actions other than NoAction, because GetRuleText
            // throws for NoAction.
            if (DeleteAction != ForeignKeyActionType.NoAction)
            {
                builder.AppendLine();
                builder.Append("ON DELETE " + GetRuleText(Database.DatabaseServer, DeleteAction));
            }
        }
        
        /// <summary>
        /// NoAction and any unlisted value reach the default branch and throw
        /// ArgumentOutOfRangeException, so every caller filters out NoAction first.
        /// </summary>
        private static string GetRuleText(DatabaseServerType platform, ForeignKeyActionType rule)
        {
            switch (rule)
            {
                case ForeignKeyActionType.Cascade:
                    return "CASCADE";
                case ForeignKeyActionType.SetNull:
                    return "SET NULL";
                // SetDefault is written as CASCADE on Oracle and as SET DEFAULT elsewhere.
                case ForeignKeyActionType.SetDefault:
                    // У Oracle нет SET DEFAULT
                    return platform == DatabaseServerType.Oracle ? "CASCADE" : "SET DEFAULT";
                default:
                    throw new ArgumentOutOfRangeException("rule", rule.EnumToString(), "Bad rule type");
            }
        }
    }
}
