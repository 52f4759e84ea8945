/*
 * Provides the users reference: it maps each class of the user class tree to a concrete object
 * type. Its nested factory builds the reference and its class tree from a parameter group and
 * lists the parameters and links to load with each object. It also finds users and groups by class
 * or by full name. Name lookups scan objects already loaded and fall back to a server search built
 * by CreateUserFilter. Hierarchy link checks add rules for Active Directory groups and for the
 * administrators group before deferring to the base checks.
 */
namespace SelroLia.DOCs.Model.References.Users
{
	using Resources = SelroLia.DOCs.Resources;
	using Search = SelroLia.DOCs.Model.Search;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using SelroLia.DOCs.Model.Internal.Classes;
    using SelroLia.DOCs.Model.Structure;

    public class UserReference : SpecialReference<UserReferenceObject>
    {
        /// <summary>
        /// Compared with a parent object's base Guid in both link checks to single out the
        /// administrators group; only administrators may change its members, and it accepts only
        /// user classes.
        /// </summary>
        private static readonly Guid AdiministratorsGroup = new Guid("23652BB9-627C-41DF-A285-876202E69E15");

		/// <summary>
		/// Narrows the base class tree to UserTypes; the as cast yields null if the base tree is of
		/// some other type.
		/// </summary>
		public new UserTypes Classes => base.Classes as UserTypes;

		[Obsolete("Use new UserReference(connection)")]
        public UserReference()
            : base(SpecialReference.Users)
        {
        }
        public UserReference(ServerConnection connection)
            : base(connection, SpecialReference.Users)
        {
        }

        /// <summary>
        /// Used only by Factory.CreateReference to build the reference from an already loaded
        /// parameter group.
        /// </summary>
        private UserReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        [Obsolete("Use ServerConnection.References.Users")]
        public static UserReference Instance => ServerGateway.Connection.References.Users;

        internal class Factory : SpecialReferenceFactory<UserReference, UserTypes>
        {
            public override UserReference CreateReference(ParameterGroup masterGroup)
            {
                return new UserReference(masterGroup);
            }

            public override UserTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new UserTypes(masterGroup);
            }

            public override bool IsStatic => true;

            /// <summary>
            /// Requests the name, login, SID, birthday, mail and production unit fields up front so
            /// they arrive with each loaded object. It then registers the calendar, working time
            /// and caching file server links, each with false as the second argument.
            /// </summary>
            public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                settings.AddParameters(
                    UserReferenceObject.Fields.FullName,
                    User.Fields.FirstName,
                    User.Fields.Patronymic,
                    User.Fields.LastName,
                    User.Fields.ShortName,
                    User.Fields.Login,
                    User.Fields.SID,
                    User.Fields.Birthday,
                    User.Fields.EMail,
                    User.Fields.MailSendType,
                    ProductionUnit.Fields.Code,
                    ProductionUnit.Fields.AreaFixingType,
                    ProductionUnit.Fields.FunctionType,
                    ProductionUnit.Fields.Number,
                    ProductionUnit.Fields.PurposeType,
                    ProductionUnit.Fields.ShortName);

                settings.CheckLink(UserReferenceObject.RelationKeys.UsersToCalendarLink, false);
                settings.CheckLink(UserReferenceObject.RelationKeys.UsersToWorkingTimeLink, false);
                settings.CheckLink(UserReferenceObject.RelationKeys.CachingFileServer, false);
            }
        }

        /// <summary>
        /// Tests class flags in a fixed order: user, production unit, Active Directory group,
        /// group, workflow role. The first true flag wins, so an Active Directory group class that
        /// also reports IsGroup becomes ActiveDirectoryUsersGroup, not UsersGroup. A class that is
        /// not a UserType gets null, and any other user type gets a plain UserReferenceObject.
        /// </summary>
        protected override UserReferenceObject CreateReferenceObjectForClass(Model.Classes.ClassObject classObject)
        {
            if (!(classObject is UserType userClass))
                return null;

            if (userClass.IsUser)
                return new User(this);

            if (userClass.IsProductionUnit)
                return new ProductionUnit(this);

            if (userClass.IsActiveDirectoryGroup)
                return new ActiveDirectoryUsersGroup(this);

            if (userClass.IsGroup)
                return new UsersGroup(this);

            if (userClass.IsWorkflowRole)
                return new WorkflowRole(this);

            return new UserReferenceObject(this);
        }

        /// <summary>
        /// Searches on the class parameter for objects whose class does not inherit from the user
        /// base type, and drops results that are not UserReferenceObject.
        /// </summary>
        public List<UserReferenceObject> GetAllUsersGroup()
        {
            return Find(ParameterGroup[SystemParameterType.Class], Search.ComparisonOperator.IsNotInheritFrom, Classes.UserBaseType)
                .OfType<UserReferenceObject>()
                .ToList();
        }

        /// <summary>
        /// Same search as GetAllUsersGroup, run asynchronously with the token passed to the server
        /// call.
        /// </summary>
        public async Task<List<UserReferenceObject>> GetAllUsersGroupAsync(CancellationToken token = default)
        {
            return (await FindAsync(ParameterGroup[SystemParameterType.Class], Search.ComparisonOperator.IsNotInheritFrom, Classes.UserBaseType, token)
                .ConfigureAwait(false))
                .OfType<UserReferenceObject>()
                .ToList();
        }

        /// <summary>
        /// Complement of GetAllUsersGroup: the search keeps classes that inherit from the user base
        /// type, and OfType drops anything that is not a User.
        /// </summary>
        public List<User> GetAllUsers()
        {
            return Find(ParameterGroup[SystemParameterType.Class], Search.ComparisonOperator.IsInheritFrom, Classes.UserBaseType)
				.OfType<User>()
				.ToList();
        }

        public async Task<List<User>> GetAllUsersAsync(CancellationToken token = default)
        {
            return (await FindAsync(ParameterGroup[SystemParameterType.Class], Search.ComparisonOperator.IsInheritFrom, Classes.UserBaseType, token)
                .ConfigureAwait(false))
                .OfType<User>()
                .ToList();
        }

        /// <summary>
        /// Filters in memory without a server call; each object's class is cast to UserType, so an
        /// object with any other class type makes the cast throw.
        /// </summary>
        public IEnumerable<ReferenceObject> FindUsersAndGroups(IEnumerable<ReferenceObject> objects)
        {
            return objects.Where(o => ((UserType)o.Class).IsUser || ((UserType)o.Class).IsGroup || ((UserType)o.Class).IsProductionUnit);
        }

        /// <summary>
        /// Adds two refusals before the base check. A connected user under an Active Directory
        /// group cannot be removed unless that group's ChangeChildrenAccess is set, which gives
        /// false. A non-administrator cannot remove any child of the administrators group, and that
        /// case throws with a message naming the parent.
        /// </summary>
        public override bool CanDeleteHierarchyLink(ComplexHierarchyLink link)
        {
            if (link == null)
                return false;

            if (link.ParentObject is ActiveDirectoryUsersGroup ad && link.ChildObject is User user && !user.Class.IsDisconnectedUser)
            {
                if (!ad.ChangeChildrenAccess)
                    return false;
            }

            if (link.ParentObject._baseObject.Guid == AdiministratorsGroup && !Connection.IsAdministrator)
                throw new InvalidOperationException(string.Format(Resources.Strings.Messages.RemoveUsersFromGroupDeniedError, link.ParentObject));

            return base.CanDeleteHierarchyLink(link);
        }

        /// <summary>
        /// Возвращает пользователя по его имени и фамилии, введенный в формат:
        /// Фамилия [Имя [Отчество]]
        /// </summary>
        /// <param name="fullName">Строка, описывающая пользователя</param>
        /// <returns>Найденный пользователь или <see langword="null"/></returns>
        public User FindUser(string fullName)
        {
            // Checks objects already held by the reference first, so an exact FullName match
            // avoids a server round trip.
            var user = GetLoadedObjects()
                .OfType<User>()
                .FirstOrDefault(ro => ro.FullName == fullName)
                as User;

            // Falls back to a server search when nothing loaded has that name or the loaded copy
            // is marked not actual; the filter is disposed after the search and only the first
            // result is kept.
            if (user == null || user.IsNotActual)
            {
                using var filter = CreateUserFilter(fullName);
                user = Find(filter).FirstOrDefault() as User;
            }
            return user;
        }

        /// <summary>
        /// Возвращает пользователя по его имени и фамилии, введенный в формат:
        /// Фамилия [Имя [Отчество]]
        /// </summary>
        /// <param name="fullName">Строка, описывающая пользователя</param>
        /// <returns>Найденный пользователь или <see langword="null"/></returns>
        public async ValueTask<User> FindUserAsync(string fullName, CancellationToken token = default)
        {
            // Same loaded-first lookup as FindUser, with the fallback search awaited.
            var user = GetLoadedObjects()
                .OfType<User>()
                .FirstOrDefault(ro => ro.FullName == fullName)
                as User;

            if (user == null || user.IsNotActual)
            {
                using var filter = CreateUserFilter(fullName);
                var objects = await FindAsync(filter, null, token).ConfigureAwait(false);
                user = objects.FirstOrDefault() as User;
            }
            return user;
        }

        /// <summary>
        /// Builds two terms: class inherits from the user base type, and FullName equals the given
        /// string. The caller disposes the filter.
        /// </summary>
        private Model.Search.Filter CreateUserFilter(string fullName)
        {
            var filter = new Search.Filter(ParameterGroup);
            filter.Terms.AddTerm(ParameterGroup.ClassParameterInfo, Search.ComparisonOperator.IsInheritFrom, Classes.UserBaseType);
            filter.Terms.AddTerm(ParameterGroup.Parameters.Find(UserReferenceObject.Fields.FullName), Search.ComparisonOperator.Equal, fullName);

            return filter;
        }

        /// <summary>
        /// For a new child of the administrators group, refuses classes that do not inherit from
        /// the user base type, then refuses callers who are not administrators. throwOnError picks
        /// between returning false and throwing. Other parents go straight to the base check.
        /// </summary>
        protected override bool ValidateNewComplexHierarchyLinkCore(ReferenceObject parentObject, ReferenceObject childObject, Model.Classes.ClassObject childClass, bool throwOnError)
        {
            if (parentObject != null && parentObject._baseObject.Guid == AdiministratorsGroup)
            {
                if (!childClass.IsInherit(Classes.UserBaseType))
                {
                    if (!throwOnError)
                        return false;

                    throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.AdministratorsGroupCanContainOnlyUsers, parentObject));
                }

                if (!Connection.IsAdministrator)
                {
                    if (!throwOnError)
                        return false;

                    throw new InvalidOperationException(string.Format(Resources.Strings.Messages.AddUsersToGroupDeniedError, parentObject));
                }
            }

            return base.ValidateNewComplexHierarchyLinkCore(parentObject, childObject, childClass, throwOnError);
        }

        /// <summary>
        /// Runs the base validation first. If it passes, any class inheriting from the workflow
        /// role system class is refused with an ArgumentException whatever throwOnError says. A
        /// null classObject counts as allowed.
        /// </summary>
        protected override bool ValidateNewReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, Model.Classes.ClassObject classObject, bool throwOnError, bool? parentObjectExists = null)
        {
            var result = base.ValidateNewReferenceObject(prototype, parentObject, classObject, throwOnError, parentObjectExists);
            if (result)
            {
                var resultValue = !(classObject?.IsInherit(SystemClasses.Users.WorkflowRole) ?? false);
                result = resultValue;

                if (!resultValue)
                    throw new ArgumentException(String.Format(Resources.Strings.Messages.CreateObjectsOfTypeDeniedError, classObject.Name), nameof(classObject));
            }

            return result;
        }
    }
}
