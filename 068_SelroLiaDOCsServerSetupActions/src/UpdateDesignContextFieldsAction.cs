/*
 * Renames two columns in the tables of complex-hierarchy reference groups that support
 * configuration settings. Each matching group is looked up again as a hierarchy group to get its
 * table name, and each pair from _fieldsForRename is applied to that table. RenameFields checks
 * which columns exist first. A table that was already renamed, or one without the old column, is
 * left unchanged, so the action can be run again.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Caches;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.Database.Structure;
    using static SelroLia.DOCs.DatabaseObjects.Fields;
    using SelroLia.DOCs.DatabaseObjects.Gateways;
    using SelroLia.DOCs.ServerSetup.Actions;
    using SelroLia.DOCs.Server.Common.Actions;    
    using ServerResources = ServerResources.Strings.Texts;

    internal class UpdateDesignContextFieldsAction : SetupAction
    {
        private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

        /// <summary>
        /// Keys are old column names; values are the new names they are renamed to.
        /// </summary>
        private static readonly Dictionary<string, string> _fieldsForRename = new Dictionary<string, string>
        {
            {"s_SubstitutedLinkId", "s_OriginalId"},
            {"s_ConflictWithSubstitutedLink", "s_ConflictWithOriginal"},
        };

        public UpdateDesignContextFieldsAction()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(session.Database, DefaultSession);

            foreach (var reference in gateway.GetParameterGroups(ParameterGroupType.Reference)
                                             .Where(x => x.SupportsConfigurationSettings)
                                             .ToList())
            {
                if (reference.HierarchyType == ParameterGroupHierarchyType.Complex)
                {
                    // The hierarchy group is fetched inside the lambda, once per rename pair. A
                    // null result gives a null table name, which RenameFields skips.
                    _fieldsForRename.ForEach(x =>
                                             {
                                                 var hierarchyGroup = gateway.GetHierarchyGroup(reference.Key.Id);
                                                 RenameFields(hierarchyGroup?.TableName,
                                                            x.Key,
                                                            x.Value);
                                             });
                }
            }
        }

        private void RenameFields(string tableName, string oldFieldName, string newFieldName)
        {
            // Skips on any empty name, when the old column is absent, or when the new column
            // already exists. For example, a table that already has s_OriginalId keeps its
            // s_SubstitutedLinkId untouched.
            if (string.IsNullOrEmpty(tableName) ||
                string.IsNullOrEmpty(oldFieldName) ||
                string.IsNullOrEmpty(newFieldName) ||
                !_columnsCache.CheckColumnExists(Database, tableName, oldFieldName) ||
                _columnsCache.CheckColumnExists(Database, tableName, newFieldName))
            {
                return;
            }

            var queryBuilder =
                new RenameFieldQueryBuilder(tableName, oldFieldName, newFieldName, Database)
                {
                    SkipRenameIfNotExists = true
                };

            queryBuilder.ExecuteNonQuery();
        }

        public override bool Visible => false;

        public override string ActionComment => ServerResources.UpdateDesignContextFieldsAction;
    }
}
