/*
 * Widens the three revision name system columns to nullable NVarChar of size 400 in the table of
 * every reference group that supports revisions. Groups whose table does not exist are skipped
 * without a warning. For each table, ThrowIfTableIndexIsInvalid runs first and aborts the whole
 * action if any index uses one of those columns. Otherwise UpdateGroup rebuilds each column: it
 * renames it aside, declares a new column under the original name, copies the values across and
 * drops the old one. Tables processed before a throw keep their changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources.Strings;
using Repository = SelroLia.DOCs.Queries.Repository;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal sealed class AlterRevisionSystemFieldsLengthAction : SetupAction
    {
        public AlterRevisionSystemFieldsLengthAction()
        {
            ActionGuid = new Guid("2801E16E-9379-43E9-9DCE-776E7E2EA8B1");
        }

        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(Database, DefaultSession);
            var allGroups = gateway.GetParameterGroups(ParameterGroupType.Reference);
            foreach (var group in allGroups.Where(x => x.SupportsRevisions))
            {
                if (!TableExistCache.Instance.CheckTableExists(Database, group.TableName))
                {
                    continue;
                }

                // The index check runs before any rename, so a table with an index on a revision
                // name column is not touched at all.
                ThrowIfTableIndexIsInvalid(group);

                UpdateGroup(group);
            }
        }

        private void UpdateGroup(ParameterGroup parameterGroup)
        {
            var isPostgreSql = DatabaseServer == DatabaseServerType.PostgreSql;

            var tableName = parameterGroup.TableName;
            var revisionNameField = Field(SystemFields.RevisionName);
            var revisionNameFieldOldField = Field("s_RevisionNameOld");
            var sourceRevisionNameField = Field(SystemFields.SourceRevisionName);
            var sourceRevisionNameOldField = Field("s_SourceRevisionNameOld");
            var lastRevisionNameField = Field(SystemFields.LastRevisionName);
            var lastRevisionNameOldField = Field("s_LastRevisionNameOld");
            // Renaming first frees the original names while keeping the data in the *Old columns
            // for the copy below.
            new RenameFieldQueryBuilder(tableName, revisionNameField, revisionNameFieldOldField, Database).ExecuteNonQuery();
            new RenameFieldQueryBuilder(tableName, sourceRevisionNameField, sourceRevisionNameOldField, Database).ExecuteNonQuery();
            new RenameFieldQueryBuilder(tableName, lastRevisionNameField, lastRevisionNameOldField, Database).ExecuteNonQuery();
            // Declares each original name anew as nullable NVarChar(400); the values are filled in
            // from the old columns next.
            new AlterFieldQueryBuilder(tableName, revisionNameField, ParameterTypeId.NVarChar, Database) { Size = 400, Nullable = true }.ExecuteNonQuery();
            new AlterFieldQueryBuilder(tableName, sourceRevisionNameField, ParameterTypeId.NVarChar, Database) { Size = 400, Nullable = true }.ExecuteNonQuery();
            new AlterFieldQueryBuilder(tableName, lastRevisionNameField, ParameterTypeId.NVarChar, Database) { Size = 400, Nullable = true }.ExecuteNonQuery();

            // There is no Where clause, so all three values are copied on every row. On PostgreSQL
            // each old column is cast to string first; on other servers it is assigned as is.
            UpdateQueryBuilder.Create(parameterGroup, Database)
                .SetFieldValue(revisionNameField, isPostgreSql ? SysFunc.CastToString(revisionNameFieldOldField) : revisionNameFieldOldField)
                .SetFieldValue(sourceRevisionNameField, isPostgreSql ? SysFunc.CastToString(sourceRevisionNameOldField) : sourceRevisionNameOldField)
                .SetFieldValue(lastRevisionNameField, isPostgreSql ? SysFunc.CastToString(lastRevisionNameOldField) : lastRevisionNameOldField)
                .ExecuteNonQuery();

            // Default constraints on the old columns are removed before the drops below, because
            // SQL Server will not drop a column that is still bound to a default constraint.
            new DropDefaultConstraintQueryBuilder(tableName, revisionNameFieldOldField, Database).TryExecuteNonQuery(false);
            new DropDefaultConstraintQueryBuilder(tableName, lastRevisionNameOldField, Database).TryExecuteNonQuery(false);
            new DropDefaultConstraintQueryBuilder(tableName, sourceRevisionNameOldField, Database).TryExecuteNonQuery(false);
            new DropFieldQueryBuilder(tableName, revisionNameFieldOldField, Database).ExecuteNonQuery();
            new DropFieldQueryBuilder(tableName, sourceRevisionNameOldField, Database).ExecuteNonQuery();
            new DropFieldQueryBuilder(tableName, lastRevisionNameOldField, Database).ExecuteNonQuery();
        }

        private void ThrowIfTableIndexIsInvalid(ParameterGroup group)
        {
            // Loads index information for this table and schema from the stored query
            // Toolkit.Indexes.IndexesInfo, then passes it through the database preprocessor before
            // running it.
            var indexesInfoQuery = Repository.GetQuery(DatabaseServer, "Toolkit.Indexes.IndexesInfo",
                SqlValidatorMode.None, new object[] {group.TableName, Database.Schema});
            indexesInfoQuery = Database.Preprocessor.PreprocessSql(indexesInfoQuery);
            var columnNameIndex = 0;
            var indexColumnIndex = 1;
            // Names of the revision name system fields, compared with each row's index column
            // without regard to case.
            var systemFields = new List<string>(SystemRevisionNameFields.GetFields().Select(f => f.EnumToString()));
            using (var dataTable = Database.ReadDataTable(indexesInfoQuery))
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // The value in column 0 appears in the error message as the second format
                    // argument, beside the group's table name and the offending column.
                    var tableName = row.GetStringValue(columnNameIndex);
                    var indexColumn = row.GetStringValue(indexColumnIndex);
                    //Do not allow any index containing system columns related to revision name
                    if (systemFields.Contains(indexColumn, StringComparer.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException(
                            string.Format(Texts.AlterRevisionSystemFieldsError, group.TableName, tableName, indexColumn));
                    }
                }
            }
        }

        public override string ActionComment => Texts.AlterRevisionFieldsLength;
    }
}
