/*
 * Hidden setup step that cleans the ExtendedParameterRefLinks table. Run first deletes the links
 * picked by a subquery that joins them to ParameterGroups on GroupGuid. It then deletes the links
 * in which any of three GUID columns holds Guid.Empty. Each step checks on its own that the links
 * table exists and returns quietly if it does not, so the action does nothing on databases without
 * that table. The two deletes are separate statements executed in that order, and they share only
 * the database gateway.
 */
using System.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.ServerResources.Strings;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;
using ExtParTables = SelroLia.DOCs.Data.ExtendedParameters.Tables;
using ExtParFields = SelroLia.DOCs.Data.ExtendedParameters.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class FixExtendedParametersRefsAction : SetupAction
    {
        /// <summary>
        /// The aliases let the subquery's join term tell the links table apart from the
        /// ParameterGroups table.
        /// </summary>
        private const string _aliasExtParRefLinks = "extParRefLinks";
        private const string _aliasParGroups = "parGroups";
        /// <summary>
        /// These raw column names go through database.Naming.GetFieldName to get the name the
        /// database uses, while GroupGuid is used through its field constant.
        /// </summary>
        private const string _fieldValueRefTableId = "ValueRefTableId";
        private const string _fieldParentRefTableId = "ParentRefTableId";

        public FixExtendedParametersRefsAction()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            RemoveExtendedParameterRefLinksWithoutGroups(session.Database);
            RemoveExtendedParameterRefLinksWithEmptyGuids(session.Database);
        }

        private static void RemoveExtendedParameterRefLinksWithoutGroups(DatabaseGateway database)
        {
            // Returns early when the links table is absent, so the builders never reference a
            // missing table.
            if (!TableExistCache.Instance.CheckTableExists(database, ExtParTables.ExtendedParameterRefLinks))
                return;

            // Selects link ids whose parameter-group row has a null id, meaning the link's
            // GroupGuid matched no group.
            var parGroupsSubQuery = SelectQueryBuilder.Create(ExtParTables.ExtendedParameterRefLinks, _aliasExtParRefLinks, database)
                .AddField(_aliasExtParRefLinks, ExtParFields.ExtendedParameterRefLinks.PK)
                .WhenIsNull(_aliasParGroups, Fields.ParameterGroups.PK);
            // The match is on the group's Guid column, not its numeric id, because links store the
            // group GUID in GroupGuid.
            parGroupsSubQuery.AddJoin(DatabaseObjects.SystemTables.ParameterGroups, _aliasParGroups, JoinType.Inner).On
                .AddTerm(parGroupsSubQuery.Field(_aliasParGroups, Fields.ParameterGroups.Guid), "=",
                        parGroupsSubQuery.Field(_aliasExtParRefLinks, ExtParFields.ExtendedParameterRefLinks.GroupGuid));
            // Deletes every link whose primary key appears in the subquery's result; if the
            // subquery returns no ids, no row is removed.
            var deleteQueryExtParRefLinks = DeleteQueryBuilder.Create(ExtParTables.ExtendedParameterRefLinks, database);
            deleteQueryExtParRefLinks.Where.AddOneOfTerm(ExtParFields.ExtendedParameterRefLinks.PK, parGroupsSubQuery);
            deleteQueryExtParRefLinks.ExecuteNonQuery();
        }

        private static void RemoveExtendedParameterRefLinksWithEmptyGuids(DatabaseGateway database)
        {
            if (!TableExistCache.Instance.CheckTableExists(database, ExtParTables.ExtendedParameterRefLinks))
                return;

            var deleteQueryExtParRefLinks = DeleteQueryBuilder.Create(ExtParTables.ExtendedParameterRefLinks, database);
            // An OR block, so a row is deleted when any one of the three GUID columns equals
            // Guid.Empty; for example, a link with a valid GroupGuid but an empty ValueRefTableId
            // is still removed.
            var termBlock = deleteQueryExtParRefLinks.Where.AddBlock(LogicalOperatorType.Or, "", "");
            termBlock.AddTerm(database.Naming.GetFieldName(_fieldValueRefTableId), "=", ValuesToEscapedConverter.EscapeGuid(deleteQueryExtParRefLinks, System.Guid.Empty));
            termBlock.AddTerm(database.Naming.GetFieldName(_fieldParentRefTableId), "=", ValuesToEscapedConverter.EscapeGuid(deleteQueryExtParRefLinks, System.Guid.Empty));
            termBlock.AddTerm(ExtParFields.ExtendedParameterRefLinks.GroupGuid, "=", ValuesToEscapedConverter.EscapeGuid(deleteQueryExtParRefLinks, System.Guid.Empty));
            deleteQueryExtParRefLinks.ExecuteNonQuery();
        }

        public override bool Visible => false;

        public override string ActionComment => Texts.FixExtendedParametersRefsAction;
    }
}
