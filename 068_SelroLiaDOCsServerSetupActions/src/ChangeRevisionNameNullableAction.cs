/*
 * Converts the revision-name column of reference parameter group tables from nullable to
 * non-nullable. Run picks the reference groups that support revisions and keeps those whose table
 * exists and still has that column marked nullable. For each kept group UpdateGroup queues two
 * queries: an update that replaces null revision names with an empty string, and a column
 * alteration that makes the column a non-null NVarChar of size 400 with an empty-string default.
 * All updates go into one batch and all alterations into another, and the update batch runs first.
 */
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Expressions;
using SelroLia.DOCs.Database.Queries;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Делает поле "Наименование версии" не nullable, заменяя null пустой строкой
    /// </summary>
    internal sealed class ChangeRevisionNameNullableAction : SetupAction
    {

        /// <summary>
        /// Выполняет операцию
        /// </summary>
        /// <param name="session">Сессия с БД</param>
        protected override void Run(SelroLia.DOCs.Database.DatabaseSession session)
        {
            // Only reference groups that support revisions are candidates; Where is lazy, so the
            // filter runs while the loop below enumerates the groups.
            var parameterGroupGateway = new ParameterGroupsGateway(Database, DefaultSession);
            var allGroups = parameterGroupGateway.GetParameterGroups(ParameterGroupType.Reference)
                .Where(d => d.SupportsRevisions);
            // Both batches collect queries for every group and run only once, after the loop.
            var alterFieldsBatch = new Batch(Database);
            var updateValuesBatch = new Batch(Database);

            foreach (ParameterGroup group in allGroups)
            {
                // A group is skipped when its table is missing or its column is already
                // non-nullable, so a table that was already converted gets no queries.
                if (NeedProcessParameterGroup(group))
                {
                    UpdateGroup(group, alterFieldsBatch, updateValuesBatch);
                }
            }

            // Нужно строго порядке выполнять батчи,
            // стоит обратить внимание на калькулируемые поля,
            // которые зависят от параметра "Наименование версии"
            updateValuesBatch.Execute();
            alterFieldsBatch.Execute();
        }

        /// <summary>
        /// Returns true only when the table info can be read and holds a revision-name column,
        /// matched ignoring case, that is nullable; a missing column gives null through ?. and the
        /// comparison with true yields false.
        /// </summary>
        private bool NeedProcessParameterGroup(ParameterGroup parameterGroup)
        {
            const bool useFieldAliases = true;
            TableInfo info;

            info = DatabaseTablesToolkit.ReadTableInfo(Database, parameterGroup.TableName);

            if (info == null)
            {
                return false;
            }

            string fieldName = SystemFieldNames.GetName(SystemFields.RevisionName);
            return info.Fields.Find(f => string.Equals(f.Name, fieldName, System.StringComparison.OrdinalIgnoreCase))?.Nullable == true;
        }

        private void UpdateGroup(ParameterGroup group, Batch alterFieldsBatch, Batch updateValuesBatch)
        {
            DatabaseValuesManager valuesManager = Database.ValuesManager;

            UpdateQueryBuilder query = UpdateQueryBuilder.Create(group, Database);

            // Rows whose revision name equals the null value get the escaped empty-string value,
            // so no nulls remain when the alteration later applies Nullable = false.
            query
                .SetFieldValue(SystemFields.RevisionName, query.Escape(valuesManager.BasicEmptyStringValue))
                .WithTerm(SystemFields.RevisionName, OperationType.Equal, valuesManager.NullValueString);

            updateValuesBatch.AddQuery(query);

            // The alteration fixes the column as NVarChar of size 400, not nullable, with the
            // empty-string value as its default.
            var alterFieldQuery = new AlterFieldQueryBuilder(group.TableName, SystemFields.RevisionName, ParameterTypeId.NVarChar, Database)
            {
                Add = false,
                Size = 400,
                Nullable = false,
                Type = ParameterTypeId.NVarChar,
                DefaultValue = Database.ValuesManager.EmptyStringValue
            };

            alterFieldsBatch.AddQuery(alterFieldQuery);
        }

        /// <summary>
        /// Комментарий к действию
        /// </summary>
        public override string ActionComment
        {
            get
            {
                return Strings.Texts.ChangeRevisionNameNullableAction;
            }
        }

        /// <summary>
        /// Используется ли действие при установке компонента
        /// </summary>
        public override bool Visible
        {
            get
            {
                // Always false, whatever the database state.
                return false;
            }
        }
    }
}
