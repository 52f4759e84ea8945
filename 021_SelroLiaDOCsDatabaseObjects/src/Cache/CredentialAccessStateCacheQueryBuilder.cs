/*
 * Builds a two-level SELECT over the active-credentials view. The inner query keeps distinct rows
 * that are in force now and adds a row-number rank. The outer query wraps it, re-selects the same
 * columns and orders them. The build returns null when the credential tables or views are absent,
 * so every caller must check the result before executing it. The outer column order is read by
 * position in CredentialAccessStateCacheReader, so the two must change together.
 */
namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    using Common;
    using Common.Extensions;
    using Data.Search;
    using Database;
    using Database.Select;
    using Gateways;
    using System;

    internal static class CredentialAccessStateCacheQueryBuilder
    {
        /// <summary>
        /// Alias of the row-number column. The inner query defines it, and the outer query refers
        /// to it through rankQuery.Field for its final sort key.
        /// </summary>
        private const string _aliasRank = "rank";

        /// <summary>
        /// Alias under which the inner query is wrapped as a subquery of the outer one.
        /// </summary>
        private const string _aliasAc = "ac";

        /// <summary>
        /// A value of zero for userOrGroupId or credentialId means no filter on that column, so the
        /// defaults load every active credential.
        /// </summary>
        public static SelectQueryBuilder BuildGetActiveCredentials(
            DatabaseGateway database,
            int userOrGroupId = 0,
            int credentialId = 0)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(database);

            // A missing schema gives null rather than an exception. Reload, ReloadUser and
            // ReloadCredential then skip reading entirely.
            if (!CredentialAccessRightsManager.CheckCredentialTablesExists(database) ||
                !CredentialAccessRightsManager.CheckCredentialViewsExists(database))
            {
                return null;
            }

            var naming = database.Naming;
            var server = database.DatabaseServer;
            var systemFunctions = database.SystemFunctions;

            // The rank expression is built from EndDate descending plus the user, command and
            // target type fields. It is added to both the inner and outer select lists.
            var rankOrderBy = systemFunctions.RowNumber(naming.GetFieldName(CredentialAccessRightsViews.ActiveCredentials.EndDate) + " DESC",
                naming.GetFieldName(CredentialAccessRightsViews.ActiveCredentials.UserID),
                naming.GetFieldName(CredentialAccessRightsViews.ActiveCredentials.CommandID),
                naming.GetFieldName(CredentialAccessRightsViews.ActiveCredentials.TargetType));

            string yearFromNow;

            // The "one year from now" expression is written in each server's own SQL dialect. Any
            // server type other than these three throws PlatformNotSupportedException before a
            // query is built.
            switch (server)
            {
                case DatabaseServerType.SqlServer:
                    yearFromNow = "dateadd(year, 1, getdate())";

                    break;
                case DatabaseServerType.PostgreSql:
                    yearFromNow = "current_date + interval '1 year'";

                    break;
                case DatabaseServerType.Oracle:
                    yearFromNow = "sysdate + 365";

                    break;
                default:
                    throw new PlatformNotSupportedException(server.EnumToString());
            }

            var now = systemFunctions.Now();

            // The inner query is marked distinct and no-lock. Its column order must match the
            // outer query's list below.
            var rankQuery = SelectQueryBuilder.
                Create(naming.GetTableName("av_ActiveCredentials"), "ACTIVE_CREDENTIALS", database).
                Distinct().
                WithNoLock().
                AddField(CredentialAccessRightsViews.ActiveCredentials.UserID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.CommandID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.TargetType).
                AddField(CredentialAccessRightsViews.ActiveCredentials.ReferenceID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.ObjectID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.AccessGroupID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf).
                AddField(CredentialAccessRightsViews.ActiveCredentials.CredentialID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.EndDate).
                AddValueField(rankOrderBy, _aliasRank);

            // The command-enabled term is added before the date and id terms, so all of them apply
            // together to the inner query.
            CredentialAccessManagerQueryBuilders.AddCommandEnabledTerm(rankQuery);

            // A row is kept when StartDate is before now and EndDate is after now. A null EndDate
            // is replaced by the one-year-ahead expression, so an open-ended credential always
            // passes. For example, on SQL Server a null EndDate becomes dateadd(year, 1,
            // getdate()), which is greater than now. The two WithTermIf calls add their equality
            // filter only for a non-zero id.
            rankQuery
                .WithTerm(CredentialAccessRightsViews.ActiveCredentials.StartDate, OperationType.LessThan, now)
                .WithTerm(systemFunctions.IsNull(naming.GetFieldName(CredentialAccessRightsViews.ActiveCredentials.EndDate), yearFromNow), OperationType.GreaterThan, now)
                .WithTermIf(userOrGroupId != 0, CredentialAccessRightsViews.ActiveCredentials.UserID, OperationType.Equal, userOrGroupId)
                .WithTermIf(credentialId != 0, CredentialAccessRightsViews.ActiveCredentials.CredentialID, OperationType.Equal, credentialId);

            // Column positions here are 0 UserID, 1 CommandID, 2 TargetType, 3 ReferenceID, 4
            // ObjectID, 5 AccessGroupID, 6 OnBehalfOf, 7 CredentialID and 8 EndDate. These are the
            // indexes the reader uses. Rows are sorted by the key columns and then by rank.
            var credentials = SelectQueryBuilder.
                Create(rankQuery, _aliasAc, database, true).
                AddField(CredentialAccessRightsViews.ActiveCredentials.UserID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.CommandID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.TargetType).
                AddField(CredentialAccessRightsViews.ActiveCredentials.ReferenceID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.ObjectID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.AccessGroupID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf).
                AddField(CredentialAccessRightsViews.ActiveCredentials.CredentialID).
                AddField(CredentialAccessRightsViews.ActiveCredentials.EndDate).
                AddValueField(rankOrderBy, _aliasRank).
                AddOrder(CredentialAccessRightsViews.ActiveCredentials.UserID).
                AddOrder(CredentialAccessRightsViews.ActiveCredentials.CommandID).
                AddOrder(CredentialAccessRightsViews.ActiveCredentials.TargetType).
                AddOrder(CredentialAccessRightsViews.ActiveCredentials.ReferenceID).
                AddOrder(CredentialAccessRightsViews.ActiveCredentials.ObjectID).
                AddOrder(CredentialAccessRightsViews.ActiveCredentials.OnBehalfOf).
                AddOrder(CredentialAccessRightsViews.ActiveCredentials.CredentialID).
                AddOrder(rankQuery.Field(_aliasRank));

            return credentials;
        }
    }
}
