/*
 * Lets macros set, remove and inspect per-user access rights on the single object held by an
 * ObjectAccessor, and supplies the access-direction values those calls take. English and Russian
 * public members all pass into private Core methods. These methods resolve the user from a
 * selected user object or by an exact full-name search, and resolve the access group by name among
 * object-type groups. They then load the object's AccessManager, change it and Save it. Setting
 * turns inheritance off first, while deleting refuses to run while rights are inherited. Each call
 * loads its own AccessManager, so no rights state is kept between calls.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using Strings = SelroLia.DOCs.Resources.Strings;
using static SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions.AccessManagerExtensions;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Bound to one ObjectAccessor for its lifetime; every operation acts on _objectAccessor.Object
	/// and uses the connection of its Context.
	/// </summary>
	public class AccessAccessor : MarshalByRefObject
	{
		private readonly ObjectAccessor _objectAccessor;

		internal AccessAccessor(ObjectAccessor objectAccessor)
		{
			_objectAccessor = objectAccessor;
			_objectAccessor.Context.Register(this);
		}

		private void SetAccessCore(ObjectAccessor user, string accessName, AccessDirectionAccessor accessDirection)
		{
			// A null accessor and an accessor whose Object is not a UserReferenceObject end in the
			// same ArgumentException.
			var userReferenceObject = (user?.Object as UserReferenceObject) ?? throw new ArgumentException(Strings.Messages.UserNotSelected, nameof(user));

			SetAccessCore(userReferenceObject, accessName, accessDirection);
		}

		private void SetAccessCore(string userFullName, string accessName, AccessDirectionAccessor accessDirection)
		{
			// FindUser throws unless exactly one user has this full name, so on this path the core
			// overload always receives a non-null user.
			var userReferenceObject = FindUser(userFullName);

			SetAccessCore(userReferenceObject, accessName, accessDirection);
		}

		private void SetAccessCore(UserReferenceObject userReferenceObject, string accessName, AccessDirectionAccessor accessDirection)
		{
			// Only object-type groups match, by exact ordinal name comparison; if several share
			// the name, the first one returned is used.
			var accessGroup = AccessGroup.GetGroups(_objectAccessor.Context.Connection).FirstOrDefault(ag => ag.Type.IsObject && ag.Name == accessName);
			if (accessGroup == null)
			{
				throw new InvalidOperationException(string.Format(Strings.Messages.AccessGroupNotFound, accessName));
			}

			// Rights are loaded with no options here, unlike DeleteAccessesCore, which loads with
			// EditorMode.
			var accessManager = AccessManager.GetReferenceObjectAccess(_objectAccessor.Object, AccessRightsLoadOptions.None);
			// Inheritance is turned off on every Set, before the explicit entry is added, and none
			// of these changes is stored until Save.
			accessManager.SetInherit(false, false);
			// userReferenceObject is null when called from SetForAllUsers; accessDirection is
			// dereferenced here, so a null direction fails only after the group lookup has
			// succeeded.
			accessManager.Set(userReferenceObject, accessGroup, accessDirection.AccessDirection);
			accessManager.Save();
		}

		private void DeleteAccessCore(ObjectAccessor user, string accessName)
		{
			var userReferenceObject = (user?.Object as UserReferenceObject) ?? throw new ArgumentException(Strings.Messages.UserNotSelected, nameof(user));

			DeleteAccessesCore(userReferenceObject, accessName);
		}

		private void DeleteAccessCore(string userFullName, string accessName)
		{
			// The name-based delete rejects null or empty names before searching, and throws
			// ArgumentNullException in both cases.
			if (string.IsNullOrEmpty(userFullName))
			{
				throw new ArgumentNullException(nameof(userFullName));
			}

			var userReferenceObject = FindUser(userFullName);

			DeleteAccessesCore(userReferenceObject, accessName);
		}

		/// <summary>
		/// Null arguments widen the match: a null user matches every owner and a null accessName
		/// matches every access group, so DeleteAll, passing both as null, removes every explicit
		/// entry.
		/// </summary>
		private void DeleteAccessesCore(UserReferenceObject userReferenceObject = null, string accessName = null)
		{
			var accessManager = AccessManager.GetReferenceObjectAccess(_objectAccessor.Object, AccessRightsLoadOptions.EditorMode);
            // Explicit entries are removed only when rights are not inherited; otherwise this
            // throws before anything is changed.
            if (accessManager.IsInherit)
                throw new InvalidOperationException(Strings.Messages.CanNotDeleteInheritAccessError);

			var accessToDelete = AccessGroup.GetGroups(_objectAccessor.Context.Connection).FirstOrDefault(ag => ag.Type.IsObject && ag.Name == accessName);

			// ToArray collects all matches first, so RemoveAccess does not change the sequence
			// being enumerated.
			foreach (var objAccess in accessManager.Where(a => (userReferenceObject == null || a.Owner == userReferenceObject) && 
			                                                                         (accessName == null || a.Access == accessToDelete)).ToArray())
			{
				// Each entry is removed by passing back all of its own identifying values
				// unchanged.
				accessManager.RemoveAccess(objAccess.PrimaryKey, objAccess.Owner, objAccess.Access, objAccess.Access.Type, objAccess.Link, objAccess.AccessDirection);
			}

			// Save runs even when no entry matched.
			accessManager.Save();
		}

		private UserReferenceObject FindUser(string userFullName)
		{
			var usersReference = _objectAccessor.Context.Connection.References.Users;
			// Without a FullName parameter in the users reference the search cannot be built, and
			// the exception names both the field and the reference.
			ParameterInfo fullNameParameter = usersReference.ParameterGroup.Parameters.Find(UserReferenceObject.Fields.FullName) ??
			                                  throw new InvalidOperationException(string.Format(Strings.Messages.ParameterNotFoundInReference,
				                                  UserReferenceObject.Fields.FullName,
				                                  usersReference.Name));
			// Exact-equality search: two users with the same full name give Count 2 and the second
			// check throws, and no match throws ReferenceObjectNotFound.
			var findedUsers = usersReference.Find(fullNameParameter, ComparisonOperator.Equal, userFullName);
			if (findedUsers.Count == 0)
			{
				throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceObjectNotFound, userFullName));
			}

			if (findedUsers.Count > 1)
			{
				throw new InvalidOperationException(string.Format(Strings.Messages.MoreThanOneObjectWithNameFoundInReference, usersReference.Name, userFullName));
			}

			return (UserReferenceObject)findedUsers[0];
		}

        [Info(Language.EN, "Set access for all users")]
        public void SetForAllUsers(string accessName, AccessDirectionObj accessDirection)
        {
            // The cast tells the compiler which overload the null literal is for, and that null
            // user is passed to accessManager.Set as it is.
            SetAccessCore((UserReferenceObject)null, accessName, accessDirection);
        }

        [Info(Language.EN, "Set access")]
        public void Set(RefObj user, string accessName, AccessDirectionObj accessDirection)
		{
			SetAccessCore(user, accessName, accessDirection);
		}

		[Info(Language.EN, "Set access")]
		public void Set(string userFullName, string accessName, AccessDirectionObj accessDirection)
		{
			SetAccessCore(userFullName, accessName, accessDirection);
		}

		[Info(Language.EN, "Delete access")]
		public void Delete(RefObj user, string accessName)
		{
			DeleteAccessCore(user, accessName);
		}

		[Info(Language.EN, "Delete access")]
		public void Delete(string userFullName, string accessName)
		{
			DeleteAccessCore(userFullName, accessName);
		}

		[Info(Language.EN, "Delete all accesses")]
		public void DeleteAll()
		{
			DeleteAccessesCore();
		}

		[Info(Language.EN, "Access is inherit")]
		public bool IsInherit
		{
			get
			{
				// Loads a fresh AccessManager on every read, so nothing is cached between reads.
				return AccessManager.GetReferenceObjectAccess(_objectAccessor.Object, AccessRightsLoadOptions.None).IsInherit;
			}
		}

		#region Russian Method Declaration
		/// <summary>
		/// Each Russian member is linked through Info.Key to the English member it mirrors, and
		/// calls the same core method or property.
		/// </summary>
		[Info(Language.RU, "Назначить доступ всем пользователям", Key = "SetForAllUsers")]
        public void НазначитьВсемПользователям(string доступ, НаправлениеДоступа направлениеДоступа)
        {
            SetAccessCore((UserReferenceObject)null, доступ, направлениеДоступа);
        }

        [Info(Language.RU, "Назначить доступ", Key = "Set")]
		public void Назначить(Объект пользователь, string доступ, НаправлениеДоступа направлениеДоступа)
		{
			SetAccessCore(пользователь, доступ, направлениеДоступа);
		}

		[Info(Language.RU, "Назначить доступ", Key = "Set")]
		public void Назначить(string пользователь, string доступ, НаправлениеДоступа направлениеДоступа)
		{
			SetAccessCore(пользователь, доступ, направлениеДоступа);
		}

		[Info(Language.RU, "Удалить доступ", Key = "Delete")]
		public void Удалить(Объект пользователь, string доступ)
		{
			DeleteAccessCore(пользователь, доступ);
		}

		[Info(Language.RU, "Удалить доступ", Key = "Delete")]
		public void Удалить(string пользователь, string доступ)
		{
			DeleteAccessCore(пользователь, доступ);
		}

		[Info(Language.RU, "Удалить все доступы", Key = "DeleteAll")]
		public void УдалитьВсе()
		{
			DeleteAccessesCore();
		}

		[Info(Language.RU, "Доступ унаследован", Key = "IsInherit")]
		public bool Унаследован
		{
			get
			{
				return IsInherit;
			}
		}
		#endregion
	}

    /// <summary>
    /// Wraps one AccessDirection so macros can pass a direction as an object; the wrapped value
    /// cannot change after construction.
    /// </summary>
    public class AccessDirectionAccessor : MarshalByRefObject, IProxyValue
    {
        protected AccessDirectionAccessor(AccessDirection accessDirection)
        {
            AccessDirection = accessDirection;
        }

        internal AccessDirection AccessDirection { get; }
        
        /// <summary>
        /// The static instances are created once, when the type is initialised, and shared by every
        /// caller; each of the three directions has an English and a Russian instance.
        /// </summary>
        [Info(Language.EN)]
        public static AccessDirectionObj Default { get; } = AccessDirectionObj.CreateInstance(AccessDirection.Default);

        [Info(Language.EN)]
        public static AccessDirectionObj Children { get; } = AccessDirectionObj.CreateInstance(AccessDirection.Children);

        [Info(Language.EN)]
        public static AccessDirectionObj Entity { get; } = AccessDirectionObj.CreateInstance(AccessDirection.Entity);

        [Info(Language.RU, Key = "Default")]
        public static НаправлениеДоступа ПоУмолчанию { get; } = НаправлениеДоступа.CreateInstance(AccessDirection.Default);

        [Info(Language.RU, Key = "Children")]
        public static НаправлениеДоступа ДочерниеОбъекты { get; } = НаправлениеДоступа.CreateInstance(AccessDirection.Children);

        [Info(Language.RU, Key = "Entity")]
        public static НаправлениеДоступа Объект { get; } = НаправлениеДоступа.CreateInstance(AccessDirection.Entity);

        /// <summary>
        /// Hands out the wrapped AccessDirection, boxed, as the IProxyValue real value.
        /// </summary>
        public object GetRealValue()
        {
            return AccessDirection;
        }
    }

    [TypeInfo(Language.EN, "Access Direction")]
    public class AccessDirectionObj : AccessDirectionAccessor
    {
        private AccessDirectionObj(AccessDirection accessDirection) : base(accessDirection)
        {
        }

        /// <summary>
        /// Because the constructor is private, CreateInstance is the only way to build one; called
        /// with no argument it wraps AccessDirection.Default.
        /// </summary>
        internal static AccessDirectionObj CreateInstance(AccessDirection accessDirection = AccessDirection.Default)
        {
            return new AccessDirectionObj(accessDirection);
        }
    }

    [TypeInfo(Language.RU, "Направление доступа", Key = "AccessDirectionObj")]
    public class НаправлениеДоступа : AccessDirectionAccessor
    {
        private НаправлениеДоступа(AccessDirection accessDirection) : base(accessDirection)
        {
        }

        /// <summary>
        /// Same factory pattern as AccessDirectionObj, so the static Russian instances wrap the
        /// same three enum values.
        /// </summary>
        internal static НаправлениеДоступа CreateInstance(AccessDirection accessDirection = AccessDirection.Default)
        {
            return new НаправлениеДоступа(accessDirection);
        }
    }

}
