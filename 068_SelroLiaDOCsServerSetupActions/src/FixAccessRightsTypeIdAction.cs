/*
 * A hidden setup action that changes xAccessRights rows from AccessType 1 to AccessType 2. It does
 * this only where the row's access group has Type 2 and ParameterGroupID, ObjectID and
 * ParameterGroupType are all 0. It leaves out any row for which a matching AccessType 2 row
 * already exists, so the conversion adds no duplicates. It does nothing if either table is
 * missing. After the single update, it refreshes the access-rights cache and calls CommitAndOpen.
 */
#nullable disable

using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class FixAccessRightsTypeIdAction : SetupAction
    {
        /// <summary>
        /// The outer and inner queries read the same two tables under different aliases. The inner
        /// subquery refers to the outer alias xar, so these names must stay distinct for the
        /// correlation to work.
        /// </summary>
        private const string _aliasxAccessRights = "xar";
        private const string _aliasxAccessRightsInner = "xar2";
        private const string _aliasAccessGroups = "ag";
        private const string _aliasAccessGroupsInner = "ag2";
        private const string _aliasExistsField = "exists";

        public override bool Visible => false;

        public override string ActionComment => Texts.FixAccessRightsTypeIdAction;

        protected override void Run(DatabaseSession session)
        {
            if (!TableExistCache.Instance.CheckTableExists(Database, "xAccessGroups") ||
                !TableExistCache.Instance.CheckTableExists(Database, SystemTables.xAccessRights))
            {
                return;
            }

            ConvertReferenceToObjectAccessRights(Database);

            // The cache is refreshed after the update so that cached rights reflect the new
            // AccessType values, and only then is the session committed.
            AccessRightsCacheGateway.RefreshCache(Database, false, true);
            session.CommitAndOpen();
        }

        private static void ConvertReferenceToObjectAccessRights(DatabaseGateway database)
        {
            // The duplicate query is attached to the outer query as a negated exists-style term.
            // For example, an outer row with STRID 12, Equal_ACR_ID 30 and AccessType 1 is
            // converted unless an inner row has STRID 12, Equal_ACR_ID 30, AccessType 2, all three
            // narrowing fields at 0, and a group of Type 2.
            var selectDuplicateReferenceAcr = BuildSelectDuplicateAcrQuery(database);
            var selectInvalidReferenceAcr = BuildSelectInvalidAcrQuery(database);
            selectInvalidReferenceAcr.Where.Add(new OneOfTerm(selectDuplicateReferenceAcr) { ExistsInSelect = true, Not = true });

            var convertAcrQuery = BuildConvertAcrQuery(selectInvalidReferenceAcr);
            convertAcrQuery.ExecuteNonQuery(false);
        }

        /// <summary>
        /// Формируется подзапрос для поиска дубликатов: записей xAccessRights с правами объекта (AccessType = 2),
        /// которые совпадают с проверяемой записью по STRID и Equal_ACR_ID.
        /// Ищем внутри xAccessRights:
        ///  - AccessType = 2 и отличается от AccessType проверяемой записи
        ///  - STRID и Equal_ACR_ID равны значениям проверяемой записи
        ///  - запись относится к группе доступа из AccessGroups с Type = 2
        ///  - ParameterGroupID = 0
        ///  - ObjectID = 0
        ///  - ParameterGroupType = 0
        /// </summary>
        private static SelectQueryBuilder BuildSelectDuplicateAcrQuery(DatabaseGateway database)
        {
            // Selects a constant 1 named exists, because only whether a row is present matters.
            // The NotEqual term on AccessType is met by any inner row, since the inner row must be
            // 2 and the outer row is 1.
            var selectDuplicateReferenceAcr = SelectQueryBuilder.Create(SystemTables.xAccessRights, _aliasxAccessRightsInner, database)
                .AddValueField(1, _aliasExistsField)
                .WithTerm(_aliasxAccessRightsInner, "AccessType", OperationType.NotEqual, _aliasxAccessRights, "AccessType")
                .WithTerm(_aliasxAccessRightsInner, "STRID", OperationType.Equal, _aliasxAccessRights, "STRID")
                .WithTerm(_aliasAccessGroupsInner, "Type", OperationType.Equal, 2)
                .WithTerm(_aliasxAccessRightsInner, "AccessType", OperationType.Equal, 2)
                .WithTerm(_aliasxAccessRightsInner, "Equal_ACR_ID", OperationType.Equal, _aliasxAccessRights, "Equal_ACR_ID")
                .WithTerm(_aliasxAccessRightsInner, "ParameterGroupID", OperationType.Equal, 0)
                .WithTerm(_aliasxAccessRightsInner, xAccessRights.ObjectID, OperationType.Equal, 0)
                .WithTerm(_aliasxAccessRightsInner, "ParameterGroupType", OperationType.Equal, 0);

            // The inner join gives the ag2.Type term a table to filter. Each access-rights row is
            // tied to its group through TableId equal to STRID.
            selectDuplicateReferenceAcr.AddJoin(SystemTables.AccessGroups, _aliasAccessGroupsInner, JoinType.Inner, false).On
                .AddTerm(_aliasAccessGroupsInner, "TableId", OperationType.Equal, _aliasxAccessRightsInner, "STRID");
            return selectDuplicateReferenceAcr;
        }

        /// <summary>
        /// Формируется запрос для получения записей xAccessRights со ссылочными правами (AccessType = 1),
        /// которые относятся к группе доступа из AccessGroups с Type = 2.
        /// Ищем внутри xAccessRights:
        ///  - AccessType = 1
        ///  - ParameterGroupID = 0
        ///  - ObjectID = 0
        ///  - ParameterGroupType = 0
        /// </summary>
        private static SelectQueryBuilder BuildSelectInvalidAcrQuery(DatabaseGateway database)
        {
            // Selects only ID, because the update matches its rows against this list of IDs.
            var selectInvalidReferenceAcr = SelectQueryBuilder.Create(SystemTables.xAccessRights, _aliasxAccessRights, database)
                .AddField(_aliasxAccessRights, "ID")
                .WithTerm(_aliasAccessGroups, "Type", OperationType.Equal, 2)
                .WithTerm(_aliasxAccessRights, "AccessType", OperationType.Equal, 1)
                .WithTerm(_aliasxAccessRights, "ParameterGroupID", OperationType.Equal, 0)
                .WithTerm(_aliasxAccessRights, xAccessRights.ObjectID, OperationType.Equal, 0)
                .WithTerm(_aliasxAccessRights, "ParameterGroupType", OperationType.Equal, 0);

            // Joining AccessGroups on TableId equal to STRID limits the candidates to rows whose
            // group has Type 2.
            selectInvalidReferenceAcr.AddJoin(SystemTables.AccessGroups, _aliasAccessGroups, JoinType.Inner, false).On
                .AddTerm(_aliasAccessGroups, "TableId", OperationType.Equal, _aliasxAccessRights, "STRID");
            return selectInvalidReferenceAcr;
        }

        private static UpdateQueryBuilder BuildConvertAcrQuery(SelectQueryBuilder selectInvalidReferenceAcr)
        {
            // Writes AccessType 2 to each row whose ID appears in the filtered select. The end of
            // the chain is cast back to UpdateQueryBuilder to match the return type.
            return (UpdateQueryBuilder)UpdateQueryBuilder.Create(SystemTables.xAccessRights, selectInvalidReferenceAcr.Database)
                .SetFieldValue("AccessType", 2)
                .WithOneOfTerm("ID", selectInvalidReferenceAcr);
        }
    }
}
