/*
 * Adds a nullable text column for the last revision name to the tables of reference parameter
 * groups that support revisions. The column defaults to the database's NULL literal and gets no
 * index. The queries for every such table are appended to one batch through the parameter groups
 * gateway and executed together. Missing tables are logged and skipped, and the action is hidden.
 */
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import.System.Import;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Actions.Log;
using SelroLia.DOCs.ServerSetup.Actions.Maintenance;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public sealed class CreateLastRevisionNameFieldAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            // The same gateway both lists the groups and appends the column queries to the batch.
            var groupGateway = new ParameterGroupsGateway(this.Database, this.DefaultSession);
            var groups = groupGateway.GetParameterGroups(ParameterGroupType.Reference);

            var batch = new Batch(this.Database);

            // Only reference groups with SupportsRevisions get the column; all others are left
            // untouched.
            var allGroups = from gr in groups
                            where gr.SupportsRevisions
                            select gr;

            foreach (ParameterGroup dg in allGroups)
            {
                if (!TableExistCache.Instance.CheckTableExists(Database, dg.TableName))
                {
                    DatabaseAction.ActionLogger.Warn(LogMessagesBuilder.ParameterGroups.BuildTableNotFoundMessage(dg, nameof(CreateLastRevisionNameFieldAction)));
                    continue;
                }
                // The gateway skips tables that already have the column, so repeated runs add no
                // second column; the NULL default needs a nullable column.
                groupGateway.AppendCreateSystemFieldQueriesToBatch(SystemFields.LastRevisionName, ParameterTypeId.NVarChar, this.Database.ValuesManager.NullValueString,
                    nullable: true, createIndex: false, dg, batch);
            }

            // All appended queries run here in one call, after every table has been checked.
            batch.Execute();
        }

        #region Конфигурация

        /// <summary>Невидимое действие</summary>
        public override bool Visible
        {
            get { return false; }
        }

        /// <summary>Текст операции, для отображения во вложенных действиях</summary>
        public override string ActionComment
        {
            get { return Texts.CreateLastRevisionNameFieldAction; }
        }

        #endregion
    }
}
