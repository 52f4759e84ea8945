/*
 * Rebuilds the xAccessRights table from the AccessRights table and from parameter groups, as a
 * setup action that runs against the session database. Run first checks that both rights tables
 * exist. It then deletes the converted rows, inserts one row per AccessRights row with its flags
 * computed by a SQL CASE, and adds one flag-7 row per linked parameter group. Each step is a
 * separate non-query statement built by query builders, in that order.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries;
using System.Data.Common;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;


namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public class ConvertOldACLToxAccessRightsAction : SetupAction
    {
        public ConvertOldACLToxAccessRightsAction() 
        { }

        /// <summary>
        /// Being visible makes the converter's running handler log this action at Info level, and
        /// makes its failed handler log errors.
        /// </summary>
        public override bool Visible
        {
            get { return true; }
        }

        public override string ToString()
        {
            return DatabaseToolkit.Properties.Resources.ConvertOldACLToxAccessRightsAction;
        }

        protected override void Run(DatabaseSession session)
        {
            // If either table is missing the action silently does nothing, so databases without
            // the old table are skipped.
            if (!TableExistsQuery.TableExists(SystemTables.AccessRights.EnumToString(), session.Database))
                return;

            if (!TableExistsQuery.TableExists(SystemTables.xAccessRights.EnumToString(), session.Database))
                return;

            DatabaseGateway database = session.Database;

            DeleteQueryBuilder delQBuiler = DeleteQueryBuilder.Create(SystemTables.xAccessRights, database);
            // Rows flagged 5 are kept. Every value this action inserts (0 to 4 and 7) differs from
            // 5, so a repeat run first removes its own earlier output instead of duplicating it.
            delQBuiler.Where.AddTerm(Fields.xAccessRights.AccessRightsBitFlags, "<>", 5);
            delQBuiler.ExecuteNonQuery(false);

            InsertSelectQueryBuilder iSelectQBuiler = InsertSelectQueryBuilder.Create(
                                                        database.GetTableName(SystemTables.xAccessRights),
                                                        database.GetTableName(SystemTables.AccessRights),
                                                        database);

            // Insert columns pair with the select columns below by position: GroupId takes Gr,
            // TargetUnit takes SystemDeny, AccessCause takes Allow, RolesGroup takes Deny and
            // StageId takes SystemAllow.
            iSelectQBuiler.AddInsertField(database.GetFieldName(Fields.xAccessRights.AccessRightsBitFlags));
            iSelectQBuiler.AddInsertField(database.GetFieldName(Fields.xAccessRights.GroupId));
            iSelectQBuiler.AddInsertField(database.GetFieldName(Fields.xAccessRights.Target));
            iSelectQBuiler.AddInsertField(database.GetFieldName(Fields.xAccessRights.TargetUnit));
            iSelectQBuiler.AddInsertField(database.GetFieldName(Fields.xAccessRights.AccessCause));
            iSelectQBuiler.AddInsertField(database.GetFieldName(Fields.xAccessRights.RolesGroup));
            iSelectQBuiler.AddInsertField(database.GetFieldName(Fields.xAccessRights.StageId));

            // The first matching branch wins. A nonzero LinkID gives 4. Otherwise, with
            // SystemAllow = 0, the first nonzero of Allow, SystemDeny or Deny gives 1, 2 or 3, and
            // all zero gives 0. A nonzero SystemAllow falls to ELSE, giving 2. Example: LinkID 0,
            // SystemAllow 0, Allow 0, SystemDeny 5 gives 2.
            string caseExtNewAccessExpr = string.Format
                ("CASE WHEN [LinkID] <> {9} THEN {8} " +
                "WHEN {0} = {9} AND {1} <> {9} THEN {5} " +
                "WHEN {0} = {9} AND {1} = {9} AND {2} <> {9} THEN {6} " +
                "WHEN {0} = {9} AND {1} = {9} AND {2} = {9} AND {3} <> {9} THEN {7} " +
                "WHEN {0} = {9} AND {1} = {9} AND {2} = {9} AND {3} = {9} THEN {4} ELSE {6} END",
                    database.GetFieldName(Fields.AccessRights.SystemAllow),
                    database.GetFieldName(Fields.AccessRights.Allow),
                    database.GetFieldName(Fields.AccessRights.SystemDeny),
                    database.GetFieldName(Fields.AccessRights.Deny),
                    0,
                    1,
                    2,
                    3,
                    4,
                    0,
                    2);
            iSelectQBuiler.Select.AddField(caseExtNewAccessExpr + " AS " + database.GetFieldName(Fields.xAccessRights.AccessRightsBitFlags));

            iSelectQBuiler.Select.AddField(database.GetFieldName(Fields.AccessRights.Gr));
            iSelectQBuiler.Select.AddField(database.GetFieldName(Fields.AccessRights.Target));
            iSelectQBuiler.Select.AddField(database.GetFieldName(Fields.AccessRights.SystemDeny));
            iSelectQBuiler.Select.AddField(database.GetFieldName(Fields.AccessRights.Allow));
            iSelectQBuiler.Select.AddField(database.GetFieldName(Fields.AccessRights.Deny));
            iSelectQBuiler.Select.AddField(database.GetFieldName(Fields.AccessRights.SystemAllow));

            iSelectQBuiler.ExecuteNonQuery(false);

            // The second pass reuses the variable for a new builder that reads ParameterGroups.
            iSelectQBuiler = InsertSelectQueryBuilder.Create(
                                    database.GetTableName(SystemTables.xAccessRights),
                                    database.GetTableName(SystemTables.ParameterGroups),
                                    database);

            iSelectQBuiler.AddInsertField(database.GetFieldName(Fields.xAccessRights.AccessRightsBitFlags));
            iSelectQBuiler.AddInsertField(database.GetFieldName(Fields.xAccessRights.GroupId));
            iSelectQBuiler.AddInsertField(database.GetFieldName(Fields.xAccessRights.TargetUnit));

            // For each parameter group with a nonzero LinkId, this inserts a row with flags 7,
            // GroupId set to LinkId and TargetUnit set to the group's PK.
            iSelectQBuiler.Select.AddField("7");
            iSelectQBuiler.Select.AddField(database.GetFieldName(Fields.ParameterGroups.LinkId));
            iSelectQBuiler.Select.AddField(database.GetFieldName(Fields.ParameterGroups.PK));
            iSelectQBuiler.Select.Where.AddTerm(Fields.ParameterGroups.LinkId, "<>", 0);

            iSelectQBuiler.ExecuteNonQuery(false);
        }
    }
}
