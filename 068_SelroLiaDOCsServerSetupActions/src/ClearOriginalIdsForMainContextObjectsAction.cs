/*
 * Resets the original link id to 0 on main context records of every reference that supports design
 * contexts. Main context records are the rows whose design context id is 0. For complex
 * hierarchies the update goes to the hierarchy group's table, and any group whose table does not
 * exist is skipped without logging.
 */
using System.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Queries;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Отчищает оригинальные идентификаторы объектов основного контекста
    /// </summary>
    internal sealed class ClearOriginalIdsForMainContextObjectsAction : SetupAction
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ClearOriginalIdsForMainContextObjectsAction()
        {
            // Sets the fixed identity and the comment of the action.
            ActionGuid = new System.Guid("97A929E4-630D-4AED-90E0-9206FCE72680");
            ActionComment = Texts.ClearOriginalIdsActionComment;
        }

        /// <summary>
        /// Запуск выполнения <see cref="SetupAction" />.
        /// </summary>
        /// <param name="session">Сеанс работы с базой данных</param>
        protected override void Run(DatabaseSession session)
        {
            var gateway = new ParameterGroupsGateway(Database, DefaultSession);

            var groups = gateway.GetParameterGroups(ParameterGroupType.Reference, 0, false, true);
            // Only references that support design contexts are updated.
            foreach (var group in groups.FindAll(g => g.SupportsDesignContexts))
            {
                // Complex references keep their rows in a separate hierarchy group, so that
                // group's table is updated; other groups use their own table.
                var hierarchyGroup = group.HierarchyType != ParameterGroupHierarchyType.Complex ? group : gateway.GetHierarchyGroup(group.Key.Id);

                if (TableExistCache.Instance.CheckTableExists(Database, hierarchyGroup.TableName))
                {
                    // Updates only rows with design context id 0, leaving rows of other design
                    // contexts as they are.
                    UpdateQueryBuilder
                        .Create(hierarchyGroup, Database)
                        .SetFieldValue(SystemFields.OriginalLinkId, 0)
                        .WithTerm(SystemFields.DesignContextId, "=", 0)
                        .ExecuteNonQuery(false, IsolationLevel.Unspecified);
                }
            }
        }
    }
}
