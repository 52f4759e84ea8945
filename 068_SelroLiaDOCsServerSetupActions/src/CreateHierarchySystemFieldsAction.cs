/*
 * Adds four audit columns to every table of hierarchy-type parameter groups. Author and editor ids
 * are integers defaulting to 0; creation and edit dates default to the server's current-time
 * function. Run checks each table and each column first, queues an ALTER only for columns still
 * missing, and runs all queued ALTERs as one batch at the end. Tables that do not exist are logged
 * as warnings and skipped, and repeated runs add nothing new.
 */
using System.ComponentModel;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Log;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateHierarchySystemFieldsAction : SetupAction
    {
        /// <summary>
        /// Кэш проверки существания полей.
        /// </summary>
        private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

        protected override void Run(DatabaseSession session)
        {
            var groupGateway = new ParameterGroupsGateway(Database, DefaultSession);
            var groups = groupGateway.GetParameterGroups(ParameterGroupType.HierarchyTable);

            // The current-time expression becomes the default of both date columns; on Oracle it
            // is wrapped in parentheses, elsewhere it is used as is.
            var nowFunctionName = Database.DatabaseServer == DatabaseServerType.Oracle ? "(" + SysFunc.Now() + ")" : SysFunc.Now();


            // One batch gathers the ALTERs for all tables, so nothing is changed until the loop
            // has finished.
            var batch = new Batch(Database);
            foreach (ParameterGroup group in groups)
            {
                if (!TableExistCache.Instance.CheckTableExists(Database, group.TableName))
                {
                    DatabaseAction.ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(group, nameof(CreateHierarchySystemFieldsAction)));
                    continue;
                }
                // Each of the four steps decides on its own column, so a table missing only some
                // columns gets only those.
                CreateFieldAuthorId(batch, group);
                CreateFieldCreationDate(batch, group, nowFunctionName);
                CreateFieldEditorId(batch, group);
                CreateFieldEditDate(batch, group, nowFunctionName);
            }

            // The column checks all ran before any ALTER executed, so they describe the tables as
            // they were during the loop.
            batch.Execute();
        }

        private void CreateFieldAuthorId(Batch batch, ParameterGroup group)
        {
            // An existing column is left as it is, whatever its type or default.
            var isExistsColumn = _columnsCache.CheckColumnExists<SystemFields>(Database, group.TableName, SystemFields.AuthorId, true);
            if (isExistsColumn)
            {
                return;
            }

            //Создаём поле AuthorId у всех таблиц с иерархией.
            var queryFieldAuthorId = new AlterFieldQueryBuilder(group.TableName, SystemFields.AuthorId, ParameterTypeId.Int, Database)
            {
                Size = -1,
                Nullable = false,
                DefaultValue = "0"
            };

            // The default is what lets a NOT NULL column be added to a table that already has
            // rows; those rows get 0.
            batch.AddQuery(queryFieldAuthorId);
        }

        private void CreateFieldCreationDate(Batch batch, ParameterGroup group, string nowFunctionName)
        {
            var isExistsColumn = _columnsCache.CheckColumnExists<SystemFields>(Database, group.TableName, SystemFields.CreationDate, true);
            if (isExistsColumn)
            {
                return;
            }

            //Создаём поле CreationDate у всех таблиц с иерархией.
            var queryFieldCreationDate = new AlterFieldQueryBuilder(group.TableName, SystemFields.CreationDate, ParameterTypeId.Date, Database)
            {
                Size = -1,
                Nullable = false,
                DefaultValue = nowFunctionName
            };

            // Existing rows get the current time of the ALTER as their creation date.
            batch.AddQuery(queryFieldCreationDate);
        }

        private void CreateFieldEditorId(Batch batch, ParameterGroup group)
        {
            var isExistsColumn = _columnsCache.CheckColumnExists<SystemFields>(Database, group.TableName, SystemFields.EditorId, true);
            if (isExistsColumn)
            {
                return;
            }

            // Создаём поле EditorId у всех таблиц с иерархией.
            var queryEditorId = new AlterFieldQueryBuilder(group.TableName, SystemFields.EditorId, ParameterTypeId.Int, Database)
            {
                Size = -1,
                Nullable = false,
                DefaultValue = "0"
            };

            // Same pattern as AuthorId: existing rows get editor id 0.
            batch.AddQuery(queryEditorId);
        }

        private void CreateFieldEditDate(Batch batch, ParameterGroup group, string nowFunctionName)
        {
            var isExistsColumn = _columnsCache.CheckColumnExists<SystemFields>(Database, group.TableName, SystemFields.EditDate, true);
            if (isExistsColumn)
            {
                return;
            }

            // Создаём поле EditDate у всех таблиц с иерархией.
            var queryEditDate = new AlterFieldQueryBuilder(group.TableName, SystemFields.EditDate, ParameterTypeId.Date, Database)
            {
                Size = -1,
                Nullable = false,
                DefaultValue = nowFunctionName
            };

            // Existing rows get the time of the ALTER as their edit date.
            batch.AddQuery(queryEditDate);
        }

        #region Конфигурация

        /// <summary>Возможность увидеть это действие пользователем</summary>
        public override bool Visible
        {
            get { return true; }
        }

        /// <summary>Текст операции, для отображения во вложенных действиях</summary>
        public override string ActionComment
        {
            // Returns Name, whose initial value is the localized title and which can be
            // reassigned.
            get { return Name; }
        }

        public override string Name { get; set; } = Texts.CreateHierarchySystemFieldsAction;

        #endregion
    }

}
