/*
 * Produces the SQL that swaps two dialog groups from a per-server script embedded in the assembly.
 * Each text override passes its server type to GetQueryForPlatform. That method builds the
 * resource name, reads the script and passes it with both group ids to SqlValidatorsManager for
 * syntax validation. A missing resource raises ArgumentException.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.DatabaseObjects.Queries.Dialogs
{
    public class SwapDialogGroupsQuery : Query
    {
        public SwapDialogGroupsQuery(DatabaseGateway database) : base(database)
        {
        }

        public int FirstGroupId { get; set; }

        public int SecondGroupId { get; set; }

        public override void GetSqlText(StringBuilder builder) =>
            builder.Append(GetQueryForPlatform(Common.DatabaseServerType.SqlServer));

        public override void GetPostgreSqlText(StringBuilder builder) =>
            builder.Append(GetQueryForPlatform(Common.DatabaseServerType.PostgreSql));

        public override void GetOracleText(StringBuilder builder) =>
            builder.Append(GetQueryForPlatform(Common.DatabaseServerType.Oracle));

        private string GetQueryForPlatform(Common.DatabaseServerType serverType)
        {
            Assembly ass = typeof(SwapDialogGroupsQuery).Assembly;

            // The resource name combines the assembly name, the Queries.Dialogs folder, the string
            // form of the server type and the script file name, so each server has its own script.
            string name = ".Queries.Dialogs." + serverType.EnumToString() + ".SwapDialogGroupsQuery.sql";
            string resName = ass.GetName().Name + name;
            using (var stream = ass.GetManifestResourceStream(resName))
            {
                if (stream == null)
                {
                    throw new ArgumentException($"Resource  '{resName}' not found");
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    var script = reader.ReadToEnd();

                    // The group ids are passed in the order first, second; both properties must be
                    // set before the text is built.
                    return SqlValidatorsManager.Instance.GetValidatedSql(serverType, script, SqlValidatorMode.Syntax, FirstGroupId, SecondGroupId);
                }
            }
        }
    }
}
