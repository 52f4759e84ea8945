using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using UsersGateway = SelroLia.DOCs.DatabaseObjects.Gateways.UsersGateway;

namespace SelroLia.DOCs.DatabaseObjects
{
    /// <summary>
    /// Класс, хранящий данные о правах и группах пользователя (текущего или переданного)
    /// Может использоваться для кеширования прав пользователя
    /// </summary>
    public class UserAccessInfo
    {
        private bool _isUserClassAdministrator;

        /// <summary>
        /// Значение, указывающее, является ли пользователь администратором.
        /// </summary>
        public bool IsAdministrator
        {
            // A user is an administrator either by class or by membership in the administrators
            // group. The group list is read from the cache on every access, so this value follows
            // changes to group membership without calling Initialize again.
            get => _isUserClassAdministrator || UserGroupIDs.Contains(UsersGateway.AdministratorsGroupId);
            // The setter stores only the class flag. Group membership is always checked again in
            // the getter.
            private set => _isUserClassAdministrator = value;
        }

        /// <summary>
        /// Значение, указывающее, является ли пользователь системой. Не использовать в новом коде, ранее использовался только для проверки обработки транзакций.
        /// </summary>
        public bool IsCurrentUserSystem
        {
            // Set only in Initialize, and only when a database is given. Otherwise it stays false.
            get;
            private set;
        }

        /// <summary>
        /// Id пользователя
        /// </summary>
        public int UserId { get; private set; }

        /// <summary>
        /// Группы, в которые входит пользователь (поде обхватывает также все входящие в них группы).
        /// </summary>
        public IList<int> UserGroupIDs => UserGroupsCacheManager.GetUserGroups(UserId);

        public UserAccessInfo()
        {
        }

        /// <summary>
        /// Fills this instance for the given user. It may be called again to reload the class flag.
        /// The object is usable without it, but then UserId is 0.
        /// </summary>
        public void Initialize(int userId, DatabaseGateway database)
        {
            UserId = userId;
            // A null database is treated as an administrator context. The method returns before
            // any query is made and before IsCurrentUserSystem is set.
            IsAdministrator = database is null;
            if (IsAdministrator)
            {
                return;
            }
            using (var session = new DatabaseSession(database))
            {
                // Throws InvalidOperationException if the Users reference cannot be found in the
                // parameter-group tree.
                var userReference = FindUsersReference(database);
                var query = BuildIsUserAdministratorQuery(UserId, database, userReference);
                // The query returns the class Guid of the user's row. Any class other than the
                // administrator class clears the class flag, but group membership can still make
                // the user an administrator.
                IsAdministrator = SystemObjects.AdiministratorClass == query.ExecuteScalar<Guid>(false);
                // This tests whether the evretro id appears in the user's cached group list.
                IsCurrentUserSystem = UserGroupIDs.Contains(UsersGateway.EvreTroId);
            }
        }

        private static ParameterGroup FindUsersReference(DatabaseGateway database)
        {
            var groupsGateway = new ParameterGroupsGateway(database, null);
            // Only the Users branch is loaded, without child groups. This keeps the lookup to a
            // single level.
            var allGroupsCollection = groupsGateway.GetParameterGroupTree(new GuidKey(0, SystemParameterGroups.Users), LoadChildParameterGroupsMode.None, false, true);
            return CheckUsersReference(allGroupsCollection, allGroupsCollection.Find(SystemParameterGroups.Users));
        }

        private static ParameterGroup CheckUsersReference(ParameterGroupCollection groups, ParameterGroup userReference)
        {
            var realUserReference = groups.FirstOrDefault(g => g.GroupType == ParameterGroupType.Reference);
            
            // Both the named Users group and at least one group of ReferenceInfo type must exist
            // in the loaded tree. Otherwise the access check cannot be built.
            if (userReference is null || realUserReference is null)
                throw new System.InvalidOperationException();
            
            return userReference;
        }

        private static SelectQueryBuilder BuildIsUserAdministratorQuery(int userId, DatabaseGateway database, ParameterGroup userReference)
        {
            var query = SelectQueryBuilder
                .Create(userReference, "u", database)
                .AddField("c", Fields.Classes.Guid)
                .WithTerm("u", SystemFields.Id, "=", userId, LogicalOperatorType.And);
            // The join is left, so the user row is still selected when it has no matching class
            // row.
            query.AddJoin(SystemTables.Classes, "c", JoinType.LeftOuter, false)
                .On.AddTerm("c", Fields.Classes.PK, "=", "u", SystemFields.ClassId);
            return query;
        }
    }
}
