/*
 * Gives users who have a login but no mandatory access level a level-0 row in
 * MandatoryAccessUserLevels. Run first confirms that the Users and MandatoryAccessUserLevels
 * tables exist and stops quietly if either is missing; otherwise it builds a single INSERT ...
 * SELECT and executes it. The select reads Users as usr, left-joins UserParameters as usp to test
 * Login, and left-joins MandatoryAccessUserLevels as mul to skip users that already have a row.
 * Running the action again therefore adds nothing for those users.
 */
using System;
using System.IO;
using System.Data;


using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class RefreshUsersAccessLevelsAction : SetupAction
    {
        /// <summary>
        /// The table check has to come first, because the built query names both tables and would
        /// fail against a database that lacks either of them.
        /// </summary>
        protected override void Run(DatabaseSession session)
        {
            // 0. Проверка таблиц
            if (!CheckRequiredTableExists(session.Database))
                return;

            // 1. Генерация и выполнение запроса
            var mainQuery = BuildRefreshUsersLevelQuery(session.Database);
            mainQuery.ExecuteNonQuery();
        }

        private static bool CheckRequiredTableExists(DatabaseGateway database)
        {
            if (!TableExistCache.Instance.CheckTableExists(database, "Users"))
                return false;

            if (!TableExistCache.Instance.CheckTableExists(database, SystemTables.MandatoryAccessUserLevels))
                return false;

            return true;
        }

        private static InsertSelectQueryBuilder BuildRefreshUsersLevelQuery(DatabaseGateway database)
        {
            var naming = database.Naming;
            var mulTable = naming.GetTableName("Users", "usr");
            var insert = InsertSelectQueryBuilder
                .Create(SystemTables.MandatoryAccessUserLevels, mulTable, database)
                .AddInsertField(naming.GetFieldName(Fields.MandatoryAccessUserLevels.UserID))
                .AddInsertField(naming.GetFieldName(Fields.MandatoryAccessUserLevels.Level));
            // Selects usr.Id with the constant 0 as Level; Distinct keeps one row per user even
            // when several UserParameters rows with a Login point at the same user.
            insert
                .Select
                .Distinct(true)
                .AddField(naming.GetFieldName("usr", SystemFields.Id.EnumToString()))
                .AddValueField(0, Fields.MandatoryAccessUserLevels.Level.EnumToString(), true)
                .WhenIsNotNull("usp", "Login")
                .WhenIsNull(insert.Field<Fields.MandatoryAccessUserLevels>("mul", Fields.MandatoryAccessUserLevels.UserID));
            // The parameters row names its user in LinkedInstanceId; only users whose Login is not null
            // get a level.
            insert.Select.AddJoin(
                    naming.GetTableName("UserParameters"),
                    "usp",
                    JoinType.LeftOuter,
                    false)
                .On
                .AddTerm(insert.Field<SystemFields>("usp", SystemFields.LinkedInstanceId), OperationTypeExtensions.GetOperation(OperationType.Equal), insert.Field<SystemFields>("usr", SystemFields.Id));

            // Together with WhenIsNull on mul.UserID this join works as an anti-join: a user who
            // already has a level row gets a non-null mul.UserID and is filtered out, so a user
            // already at level 2 keeps that level.
            insert.Select.AddJoin(
                    naming.GetTableName(SystemTables.MandatoryAccessUserLevels),
                    "mul",
                    JoinType.LeftOuter,
                    false)
                .On
                .AddTerm(insert.Field<Fields.MandatoryAccessUserLevels>("mul", Fields.MandatoryAccessUserLevels.UserID), OperationTypeExtensions.GetOperation(OperationType.Equal), insert.Field<SystemFields>("usr", SystemFields.Id));

            return insert;
        }

        public override bool Visible => false;

        public override string ActionComment => Name;
        public override string Name { get; set; } = global::SelroLia.DOCs.ServerResources.Strings.Texts.RefreshUsersAccessLevelsActionName;
    }
}
