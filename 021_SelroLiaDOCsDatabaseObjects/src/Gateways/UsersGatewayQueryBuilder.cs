using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Запросы к справочнику пользователей, не требующие экземпляра <see cref="UsersGateway"/>.
    /// </summary>
    internal static class UsersGatewayQueryBuilder
    {
        /// <summary>
        /// Запрос id пользователей и групп, зависящих от <paramref name="userIds"/>: всех не удалённых
        /// вложенных в них (на любом уровне иерархии пользователей). Сами <paramref name="userIds"/> в
        /// результат не входят, если не вложены в другие из них.
        /// </summary>
        public static SelectQueryBuilder BuildGetDependedUserCroups(DatabaseGateway database, IEnumerable<int> userIds)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database));
            if (userIds == null)
                throw new ArgumentNullException(nameof(userIds));

            var (masterGroup, hierarchyGroup) = GetUsersGroups(database);
            const string cteFieldId = ComplexHierarchyReferenceGateway.CteFieldID;

            var query = SelectQueryBuilder.Create(database);
            var cteTableName = query.Table("DependedUserGroups");
            query.TableName = query.Table(cteTableName);
            query.AddField(cteFieldId);
            query.Distinct = true;

            query.RecursiveQuery = new CTEQueryBuilder(cteTableName, query);
            query.RecursiveQuery.AddField(cteFieldId);

            // Direct children of the given users and groups.
            var firstSelect = query.RecursiveQuery.RecursiveUnion.AddSelect(hierarchyGroup, "h");
            firstSelect.AddJoin(masterGroup, "u").On.AddTerm("u", SystemFields.Id, OperationType.Equal, "h", SystemFields.ObjectId)
                                                 .Parent.AddTerm("u", SystemFields.IsDeleted, OperationType.Equal, 0);
            firstSelect.Where.AddOneOfTerm("h", SystemFields.ParentId, userIds.ToList());
            firstSelect.AddField("h", SystemFields.ObjectId);

            // Children of the rows already found.
            var secondSelect = query.RecursiveQuery.RecursiveUnion.AddSelect(hierarchyGroup, "h");
            secondSelect.AddTemporaryTableJoin(cteTableName, "parent").On.AddTerm("h", SystemFields.ParentId, OperationType.Equal, "parent", cteFieldId);
            secondSelect.AddJoin(masterGroup, "u").On.AddTerm("u", SystemFields.Id, OperationType.Equal, "h", SystemFields.ObjectId)
                                                  .Parent.AddTerm("u", SystemFields.IsDeleted, OperationType.Equal, 0);
            secondSelect.AddField("h", SystemFields.ObjectId);

            return query;
        }

        /// <summary>
        /// Группа пользователей и её группа иерархии, как их находит конструктор <see cref="UsersGateway"/>.
        /// </summary>
        private static (ParameterGroup Master, ParameterGroup Hierarchy) GetUsersGroups(DatabaseGateway database)
        {
            var parameterGroupsGateway = new ParameterGroupsGateway(database, null);
            var masterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, true);
            var hierarchyGroup = parameterGroupsGateway
                .GetParameterGroupTree(new GuidKey(0, SystemParameterGroups.Users), LoadChildParameterGroupsMode.None, false, true)
                .FirstOrDefault(g => g.GroupType == ParameterGroupType.HierarchyTable);
            hierarchyGroup = hierarchyGroup != null
                ? parameterGroupsGateway.GetParameterGroup(hierarchyGroup.Key.Guid, true, true, true, true)
                : null;

            if (masterGroup == null || hierarchyGroup == null)
                throw new InvalidOperationException();

            return (masterGroup, hierarchyGroup);
        }
    }
}
