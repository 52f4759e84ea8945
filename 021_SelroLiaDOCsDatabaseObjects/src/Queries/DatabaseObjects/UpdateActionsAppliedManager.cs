/*
 * Records and looks up which update actions have been applied, in a table of applied actions.
 * Lookups build one six-column select, filter it by action GUID and map the first row to a record,
 * or return null when nothing matches. IsActionApplied first asks a shared table-existence cache,
 * so an update run before the table exists answers false without querying it. Inserts need a
 * parent updates-history key. When the record has none, the largest key in the updates-history
 * table is used. When no positive key results, the row is not written and its details are logged
 * as warnings.
 */
using System;
using System.Data;

using NLog;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.FluentAPI;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects
{
    public sealed class UpdateActionsAppliedManager
    {
        /// <summary>
        /// Псевдоним таблицы содержащий информацию о примененных обновлениях.
        /// </summary>
        private const string tableHistoryAlias = "actionsAlias";

        public UpdateActionsAppliedManager(DatabaseGateway database)
        {
            this.Database = database ?? throw new ArgumentNullException(nameof(database));
        }

        private DatabaseGateway Database { get; }

        public UpdateActionsAppliedRecord GetActionByGuid(Guid actionGuid)
        {
            var selectQueryBuilder = this.BuildSelectAll();
            // Only the first row is read, so if several rows share a GUID, the record returned is
            // whichever row the database yields first.
            selectQueryBuilder.Where.AddTerm(tableHistoryAlias, Fields.UpdateActionsApplied.UpdateActionGuid, "=", selectQueryBuilder.Escape(actionGuid));
            return ReadActionsAppliedRecordFromQuery(selectQueryBuilder);
        }

        public void InsertUpdateAction(UpdateActionsAppliedRecord actionAppliedRecord)
        {
            // An empty GUID is refused before any database access, so neither the key lookup nor
            // the insert runs.
            if (actionAppliedRecord.UpdateActionGuid == Guid.Empty)
            {
                throw new InvalidOperationException("UpdateActionGuid is not initialized");
            }

            // Zero means the caller left the parent key unset. For example, a record with
            // UpdatesHistoryPK 0 gets the current maximum key of the updates-history table, while
            // a record with 7 keeps 7.
            var updatesHistoryPk = actionAppliedRecord.UpdatesHistoryPK != 0 ? actionAppliedRecord.UpdatesHistoryPK : this.GetLastUpdatesHistoryPK();
            // A key of zero or below means there is no updates-history row to attach to, for
            // example an empty history clamped to 0. The insert is then skipped and only warnings
            // are written.
            if (updatesHistoryPk > 0)
            {
                // Each WithSetFieldValue takes the builder returned by the call nested inside it.
                // The fields are therefore set from the innermost call outwards: history key,
                // action GUID, apply date, name, then comment.
                var query = FluentApiInsertQueryBuilder
                    .WithSetFieldValue(
                        FluentApiInsertQueryBuilder
                            .WithSetFieldValue(
                                FluentApiInsertQueryBuilder
                                    .WithSetFieldValue(
                                        FluentApiInsertQueryBuilder
                                            .WithSetFieldValue(
                                                FluentApiInsertQueryBuilder
                                                    .WithSetFieldValue(
                                                        FluentApiOther.SetQueryName(
                                                            InsertQueryBuilder.Create(SystemTables.UpdateActionsApplied, this.Database),
                                                            "52FB5F5C-7CE1-4169-96FA-9389CEE2F28D"),
                                                        Fields.UpdateActionsApplied.UpdatesHistoryPK,
                                                        updatesHistoryPk),
                                                Fields.UpdateActionsApplied.UpdateActionGuid,
                                                actionAppliedRecord.UpdateActionGuid),
                                        Fields.UpdateActionsApplied.ApplyDate,
                                        actionAppliedRecord.ApplyDate),
                                Fields.UpdateActionsApplied.UpdateName,
                                actionAppliedRecord.UpdateName),
                        Fields.UpdateActionsApplied.UpdateComment,
                        actionAppliedRecord.UpdateComment);

                query.ExecuteNonQuery();
            }
            else
            {
                // Nothing is thrown here and the action stays unrecorded, so a later
                // IsActionApplied for the same GUID still returns false.
                NLogHelper.Log.Warn(string.Format(
                    Texts.CantSaveUpdateHistoryApplied,
                    actionAppliedRecord.UpdateActionGuid,
                    nameof(SystemTables.UpdateActionsApplied)));
                NLogHelper.Log.Warn(Texts.Details);
                NLogHelper.Log.Warn("- {ApplyDate}:     \t\t{ApplyDateValue}", nameof(actionAppliedRecord.ApplyDate), actionAppliedRecord.ApplyDate);
                NLogHelper.Log.Warn("- {UpdateName}:    \t\t{UpdateNameValue}", nameof(actionAppliedRecord.UpdateName), actionAppliedRecord.UpdateName);

                // The comment line is logged only when the record has comment text.
                if (!string.IsNullOrEmpty(actionAppliedRecord.UpdateComment))
                {
                    NLogHelper.Log.Warn("- {UpdateComment}: \t\t{UpdateCommentValue}", nameof(actionAppliedRecord.UpdateComment), actionAppliedRecord.UpdateComment);
                }
            }
        }

        public bool IsActionApplied(Guid actionGuid)
        {
            var tablesCache = TableExistCache.Instance;
            // The check comes before any select because querying a table that does not exist yet
            // would fail rather than return no rows.
            if (!tablesCache.CheckTableExists(this.Database, SystemTables.UpdateActionsApplied))
            {
                //Первое выполнение обновления. Таблица с историей еще не создана.
                return false;
            }

            return this.GetActionByGuid(actionGuid) != null;
        }

        /// <summary>
        /// The column indexes follow the AddField order in BuildSelectAll: 0 PK, 1 history key, 2
        /// GUID, 3 apply date, 4 name, 5 comment. Reordering either side breaks the mapping. A NULL
        /// comment becomes an empty string, while the other columns are read without a NULL check.
        /// </summary>
        private static UpdateActionsAppliedRecord ReadActionsAppliedRecordFromQuery(SelectQueryBuilder selectQueryBuilder)
        {
            using (var reader = selectQueryBuilder.ExecuteReader())
            {
                if (reader.Read())
                {
                    return new UpdateActionsAppliedRecord(reader.GetGuid(2), reader.GetString(4))
                    {
                        PK = reader.GetInt32(0),
                        UpdatesHistoryPK = reader.GetInt32(1),
                        ApplyDate = reader.GetDateTimeWithTz(3, selectQueryBuilder.DatabaseServer),
                        UpdateComment = reader.IsDBNull(5) ? string.Empty : reader.GetString(5)
                    };
                }
            }

            // Reached when no row matched. IsActionApplied relies on this null to mean the action
            // has not been applied.
            return null;
        }

        /// <summary>
        /// Returns the unfiltered select over the aliased table; callers add their own Where terms
        /// before executing it.
        /// </summary>
        private SelectQueryBuilder BuildSelectAll() =>
            FluentApiOther.SetQueryName(SelectQueryBuilder.Create(SystemTables.UpdateActionsApplied, tableHistoryAlias, this.Database), "110878A9-8A4C-4CBF-872D-FC39EDABB9B6")
                .AddField(tableHistoryAlias, Fields.UpdateActionsApplied.PK)
                .AddField(tableHistoryAlias, Fields.UpdateActionsApplied.UpdatesHistoryPK)
                .AddField(tableHistoryAlias, Fields.UpdateActionsApplied.UpdateActionGuid)
                .AddField(tableHistoryAlias, Fields.UpdateActionsApplied.ApplyDate)
                .AddField(tableHistoryAlias, Fields.UpdateActionsApplied.UpdateName)
                .AddField(tableHistoryAlias, Fields.UpdateActionsApplied.UpdateComment);

        /// <summary>
        /// Returns the largest PK of the updates-history table through the database's MAX function.
        /// The PK column name is taken from the gateway's naming rules.
        /// </summary>
        private int GetLastUpdatesHistoryPK()
        {
            var pk = this.Database.Naming.GetFieldName("PK");

            var selectQueryBuilder = FluentApiOther.SetQueryName(SelectQueryBuilder.Create(SystemTables.UpdatesHistory, this.Database), "110878A9-8A4C-4CBF-872D-FC39EDABB9B6");
            selectQueryBuilder.AddField(this.Database.SystemFunctions.Max(pk));

            int result = selectQueryBuilder.ExecuteInt();

            // A negative result is turned into 0, which the positive-key check in
            // InsertUpdateAction treats as no history row.
            if (result < 0)
            {
                return 0;
            }

            return result;
        }
    }
}
