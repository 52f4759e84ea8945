/*
 * Produces the SQL that swaps two pages within a dialog group from a per-server script embedded in
 * the assembly. Each of the three text overrides passes its server type to GetQueryForPlatform.
 * That method builds the resource name, reads the whole script and hands it, with the group and
 * page ids, to SqlValidatorsManager for syntax validation. A missing resource raises
 * ArgumentException naming the resource.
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
    public class SwapDialogGroupPagesQuery : Query
    {
        public SwapDialogGroupPagesQuery(DatabaseGateway database) : base(database)
        {
        }

        public int DialogGroupId { get; set; }

        public int FirstPageId { get; set; }

        public int SecondPageId { get; set; }

        public override void GetSqlText(StringBuilder builder) =>
            builder.Append(GetQueryForPlatform(Common.DatabaseServerType.SqlServer));

        public override void GetPostgreSqlText(StringBuilder builder) =>
            builder.Append(GetQueryForPlatform(Common.DatabaseServerType.PostgreSql));

        public override void GetOracleText(StringBuilder builder) =>
            builder.Append(GetQueryForPlatform(Common.DatabaseServerType.Oracle));

        private string GetQueryForPlatform(Common.DatabaseServerType serverType)
        {
            Assembly ass = typeof(SwapDialogGroupsQuery).Assembly;

            // Example resource name: "<assembly name>.Queries.Dialogs.<server type
            // string>.SwapDialogGroupPagesQuery.sql", so each supported server needs its own
            // embedded script under that folder.
            string name = ".Queries.Dialogs." + serverType.EnumToString() + ".SwapDialogGroupPagesQuery.sql";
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

                    // The ids are passed in the order group, first page, second page.
                    // DialogGroupId, FirstPageId and SecondPageId must therefore be set before any
                    // text is requested.
                    return SqlValidatorsManager.Instance.GetValidatedSql(serverType, script, SqlValidatorMode.Syntax, this.DialogGroupId, FirstPageId, SecondPageId);
                }
            }
        }
    }
}
