/*
 * Builds one SQL script for a batch of queries, choosing the dialect from the batch database's
 * server type. Each query in the batch renders its text into one shared StringBuilder. While a
 * query renders, two FixValue scopes are held: one on the batch context's Owner, set from the
 * query's own context owner, and one on the query's Context, set to the batch context. Both scopes
 * are disposed before the next query renders. The batch context's InitializeText is read only
 * after every query has rendered, and it is placed ahead of all query text.
 */
using System;
using System.Text;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database
{
    public static class BatchInitializeTextBuilder
    {
        /// <summary>
        /// Throws ArgumentNullException for a null batch or a batch with no Database, then
        /// dispatches on DatabaseServer.
        /// </summary>
        public static string BuildText(Batch batch)
        {
            if (batch == null)
                throw new ArgumentNullException(nameof(batch));

            var database = batch.Database;
            if (database == null)
                throw new ArgumentNullException(nameof(batch.Database));

            switch (database.DatabaseServer)
            {
                case Common.DatabaseServerType.SqlServer:
                    return BuildSqlText(batch);

                case Common.DatabaseServerType.PostgreSql:
                    return BuildPostgreSqlText(batch);

                // Any server type other than SqlServer or PostgreSql gets an empty string, not an
                // exception.
                default:
                    return string.Empty;
            }
        }

        [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
        private static string BuildSqlText(Batch batch)
        {
            // These checks repeat BuildText's, so calling the builder directly with a batch for
            // another server throws PlatformNotSupportedException.
            if (batch == null)
                throw new ArgumentNullException(nameof(batch));
            if (batch.Database == null)
                throw new ArgumentNullException(nameof(batch.Database));

            if (batch.Database.DatabaseServer != Common.DatabaseServerType.SqlServer)
                throw new PlatformNotSupportedException(batch.Database.DatabaseServer.EnumToString());

            var text = new StringBuilder();

            foreach (var query in batch)
            {
                var context = query.Query.Context;

                // A query with no context gets a null using resource, which C# allows, so only the
                // Context scope below is held for it.
                using (context is null ? null : new Common.FixValue<Query>(batch.Context, nameof(QueryContext.Owner), context.Owner)) // решение множества проблем с отображением конструирования фильтра
                using (new Common.FixValue<QueryContext>(query.Query, nameof(Query.Context), batch.Context))
                {
                    query.Query.GetSqlText(text);
                }

                text.AppendLine();
            }

            // The insert happens after the loop, so InitializeText as it stands after all queries
            // have rendered comes first in the result.
            text.Insert(0, batch.Context.InitializeText.ToString());

            return text.ToString();
        }

        [DatabasePlatform(DatabaseEngine.PostgreSql)]
        private static string BuildPostgreSqlText(Batch batch)
        {
            if (batch == null)
                throw new ArgumentNullException(nameof(batch));
            if (batch.Database == null)
                throw new ArgumentNullException(nameof(batch.Database));

            if (batch.Database.DatabaseServer != Common.DatabaseServerType.PostgreSql)
                throw new PlatformNotSupportedException(batch.Database.DatabaseServer.EnumToString());

            var text = new StringBuilder();

            foreach (var query in batch)
            {
                var context = query.Query.Context;

                using (context is null ? null : new Common.FixValue<Query>(batch.Context, nameof(QueryContext.Owner), context.Owner)) // решение множества проблем с отображением конструирования фильтра
                using (new Common.FixValue<QueryContext>(query.Query, nameof(Query.Context), batch.Context))
                {
                    query.Query.GetPostgreSqlText(text);
                }

                // For queries A and B, the PostgreSQL text is the init text, then A, a line break,
                // ";", a line break, then B in the same shape.
                text.AppendLine().Append(';').AppendLine();
            }

            text.Insert(0, batch.Context.InitializeText.ToString());

            return text.ToString();
        }
    }
}
