using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.RolesMaps.RuntimeRolesMaps;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Processes
{
	/// <summary>
	/// Объект справочника "Бизнес-процессы".
	/// Прототип процесса
	/// </summary>
	public class WorkflowReferenceObject : ProcessReferenceObject
	{
		#region Классы

		/// <summary>
		/// Ключи параметров связей объекта специального справочника "Бизнес-процессы"
		/// </summary>
		public static class RelationKeys
		{
			#region Поля

			/// <summary>
			/// Уникальный идентификатор параметра связи объекта справочника "Бизнес-процессы".
			/// </summary>
			public static readonly Guid RoleExecutors = new Guid("95d12390-6248-4e86-abe6-0a86650e9d5a");

			/// <summary>
			/// Ключ связи %"Карта ролей" на вкладке %"Действия"
			/// </summary>
			public static readonly Guid Set = BaseRuntimeRolesMapsReferenceObject.RelationKeys.Process;

			#endregion // Поля
		}

		#endregion // Классы

		#region Вспомогательные классы

		/// <summary>
		/// Роль исполнителя
		/// </summary>
		internal sealed class RoleExecutor
		{
			#region Поля

			/// <summary>
			/// Роль исполнителя
			/// </summary>
			public readonly UserReferenceObject Role;

			/// <summary>
			/// Сотрудник, который фактически выполняет роль
			/// </summary>
			public readonly User User;

			#endregion // Поля

			#region Конструкторы

			/// <summary>
			/// Copies the stored role and user once, so later changes to the executor object are
			/// not reflected in this snapshot.
			/// </summary>
			internal RoleExecutor(ExecutorReferenceObject executor)
			{
				Role = executor.StorageRole;
				User = executor.StorageUser;
			}

			#endregion // Конструкторы
		}

		#endregion // Вспомогательные классы

		#region Методы

		/// <summary>
		/// Возвращает значение параметра "Автор" процесса
		/// </summary>
		/// <returns></returns>
		public User GetAuthor()
		{
			// Takes the first executor whose role is the workflow "Author" role; if several match,
			// the earlier entry in the executor list wins.
			RoleExecutor re = GetRoleExecutorsData().FirstOrDefault(e => e.Role.Guid == WorkflowRole.Author);

			// Null when no executor holds the author role.
			return re?.User;
		}

		/// <summary>
		/// Получить пользователей по роли
		/// </summary>
		/// <param name="role">Роль</param>
		/// <param name="context">Параметр для рекурсивного получения пользователей
		/// false - пользователи, указанные непосредственно в виде пользователей. Значение - только по роли
		/// true - все пользователи, входящие в состав групп.
		/// </param>
		/// <returns>Список пользователей</returns>
		public override List<User> GetUsers(UserReferenceObject role, object context)
		{
			// Совместимость
			var users = base.GetUsers(role, context);

			// A bool or BooleanParameter context chooses the mode; any other context, including
			// null, counts as true and resolves all users.
			bool getAllUsers = context is bool b ? b : context is Parameters.BooleanParameter parameter ? (bool)parameter : true;
			// Resolves locally only when the base lookup found nobody and a role is given.
			if (users.Count == 0 && role != null)
			{
				// Workflow roles, and every role in "all users" mode, are resolved first through
				// this process's explicit executor list.
				if (role is WorkflowRole || getAllUsers)
				{
					RoleExecutor re = GetRoleExecutorsData().FirstOrDefault(e => e.Role == role);

					if (re != null)
					{
						// An explicit executor assignment takes priority over role membership and
						// always yields a single user.
						users = new List<User>(1) { re.User };
					}
					else if (!(role is WorkflowRole))
					{
						// A non-workflow role with no executor falls back to role membership,
						// excluding disconnected users and duplicates.
						users = role.GetAllInternalUsers(false).Where(u => !u.Class.IsDisconnectedUser).Distinct().ToList();

						// Мы попытались взять единственного пользователя из роли?
						if (users.Count != 1)
						{
							// The fallback is accepted only when it gives exactly one user; with 0
							// or 2 or more members the result is empty, so it never picks among
							// several people.
							users = new List<User>();
						}
					}
				}
				else
				{
					// In "direct users only" mode an ordinary role returns all of its current
					// members without the single-user restriction.
					users = role.GetAllInternalUsers(false).Where(u => !u.Class.IsDisconnectedUser).Distinct().ToList();
				}
			}

			// The final filter also removes disconnected users from the base result and from an
			// explicitly assigned executor.
			return users.Where(u => !u.Class.IsDisconnectedUser).ToList();
		}

		/// <summary>
		/// Получить владельца
		/// </summary>
		/// <returns></returns>
		protected override User GetOwnerImplementation()
		{
			// The process owner is the author executor, so it is null when no author role is
			// assigned.
			return GetAuthor();
		}

		/// <summary>
		/// Возвращает исполнителей ролей, у которых указана роль
		/// </summary>
		internal IEnumerable<RoleExecutor> GetRoleExecutorsData()
		{
			// Executors with no stored role are skipped, so role comparisons in callers never see
			// a null Role. The query is lazy and rereads the list on every enumeration.
			return RoleExecutors.AsList.Select(e => new RoleExecutor(e)).Where(e => e.Role != null);
		}

		#endregion // Методы

		#region Инфраструктура

		internal WorkflowReferenceObject(ProcessesReference reference) : base(reference) { }

		#endregion // Инфраструктура

		#region Свойства

		/// <summary>
		/// Содержит в себе информацию о связи ProcessExecutors справочника "Бизнес-процессы", указывающего на справочник "Исполнители бизнес-процессов"
		/// </summary>
		public OneToManyRelation RoleExecutorsLink => ((OneToManyRelation)Links.ToMany[RelationKeys.RoleExecutors]);

		/// <summary>
		/// Карта, указанная на вкладке Действия
		/// </summary>
		public BaseRuntimeRolesMapsReferenceObject Set => Links.ToOne[RelationKeys.Set].LinkedObject as BaseRuntimeRolesMapsReferenceObject;

		/// <summary>
		/// Список объектов связи ProcessExecutors справочника "Бизнес-процессы", указывающего на справочник "Исполнители бизнес-процессов"
		/// </summary>
		public ReferenceObjectCollection<ExecutorReferenceObject> RoleExecutors => ((ExecutorsReference)RoleExecutorsLink.LinkReference).Objects;

		/// <summary>
		/// Карта ролей, указанная на вкладке Действия
		/// </summary>
		public BaseRuntimeRolesMapsReferenceObject RolesMap
		{
			// A direct cast, unlike Set, so a linked object of another type throws here instead of
			// returning null.
			get => (BaseRuntimeRolesMapsReferenceObject)Links.ToOne[RelationKeys.Set].LinkedObject;
			set => Links.ToOne[RelationKeys.Set].SetLinkedObject((ReferenceObject)value);
		}

		#endregion // Свойства

		#region Методы

		public ExecutorReferenceObject CreateRoleExecutors(Guid listObjectClass)
		{
			// The created executor is linked to this process through the RoleExecutors relation.
			return (ExecutorReferenceObject)CreateListObject(RelationKeys.RoleExecutors, listObjectClass);
		}

		public ExecutorReferenceObject CreateRoleExecutors(ClassObject listObjectClass)
		{
			// Creates the object in the linked executors reference by class; no link to this
			// process is added by this call.
			return (ExecutorReferenceObject)((LinkInfo)Links.ToMany[RelationKeys.RoleExecutors]).LinkReference.CreateReferenceObject(listObjectClass);
		}

		#endregion // Методы
	}
}
