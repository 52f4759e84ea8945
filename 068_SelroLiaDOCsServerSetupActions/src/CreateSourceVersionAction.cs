/*
 * Adds a VersionData Int column with an index to every Reference-type parameter group table that
 * lacks it. Group ids are read into a list first, and the reader is closed before any group is
 * loaded or altered. Each id is then loaded through the gateway, and ids that return no group are
 * skipped. Tables that already have the column are left untouched, so a repeated run changes
 * nothing.
 */
using System;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class CreateSourceVersionAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);

            var parameterGroupIds = new System.Collections.Generic.List<int>();
            using (DbDataReader reader = SelectQueryBuilder.Create(SystemTables.ParameterGroups, session.Database)
                .AddField(Fields.ParameterGroups.PK).WithTerm(Fields.ParameterGroups.Type, "=", (int)ParameterGroupType.Reference).ExecuteReader())
            {
                while (reader.Read())
                    parameterGroupIds.Add(reader.GetInt32(0));
            }

            foreach (int parameterGroupId in parameterGroupIds)
            {
                ParameterGroup parameterGroup = gateway.GetParameterGroup(parameterGroupId, true);
                if (parameterGroup == null)
                    continue;

                // A new batch per group keeps each table's column and index queries together and
                // separate from every other table.
                var batch = new Batch(Database);

                if (!TableColumnsExistCache.Instance.CheckColumnExists(Database, parameterGroup.TableName, SystemFields.VersionData))
                {
                    // The column is not nullable, so the "0" default supplies a value for rows
                    // that already exist in the table.
                    var alterQuery = new AlterFieldQueryBuilder(parameterGroup.TableName, SystemFields.VersionData, ParameterTypeId.Int, session.Database)
                    {
                        Add = true,
                        Size = -1,
                        Nullable = false,
                        DefaultValue = "0"
                    };
                    batch.AddQuery(alterQuery);
                    // The index is queued after the column so it is created once the column exists
                    // when the batch runs.
                    batch.AddQuery(CreateIndexQueryBuilder.Create(parameterGroup, SystemFields.VersionData, Database));
                    batch.Execute();
                }
            }
        }
        public override string ActionComment => Texts.CreatingVersionField;
    }
}
