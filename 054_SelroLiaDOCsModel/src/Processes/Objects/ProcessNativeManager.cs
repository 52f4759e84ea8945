/*
 * Gathers static helpers that process code calls against a server connection: finding
 * administrators, checking tasks and attached reference objects, computing working-time deadlines,
 * naming new procedure states and branches, and walking group membership. The two administrator
 * lookups cache their user arrays per connection. A cached array is reused only while every user
 * in it is still current and connected; otherwise it is rebuilt under a lock. Deadline methods
 * resolve a calendar from a link on the data object, then the owning procedure, then the global
 * parameters, and fall back to plain date arithmetic when no non-empty calendar is found.
 * Validation methods return a combined message string, or null when nothing is wrong.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Utils;
using SelroLia.DOCs.References.WorkTime;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Holds only static members, so all cached state is shared by every caller in the process.
	/// </summary>
	public static class ProcessNativeManager
	{
		#region private static readonly Guid _administratorsGroup = new Guid("23652BB9-627C-41DF-A285-876202E69E15");

		/// <summary>
		/// Guid of the administrators group whose members count as administrators in
		/// IsInAdministratorGroup and GetUsersAdministrators.
		/// </summary>
		private static readonly Guid _administratorsGroup = new Guid("23652BB9-627C-41DF-A285-876202E69E15");
		/// <summary>
		/// Guid of the single user returned by GetHeadAdministrator.
		/// </summary>
		private static readonly Guid _adiministratorUserGuid = new Guid("de7e295e-303d-43b2-8486-f39da3d4eee0");

		/// <summary>
		/// Per-connection cache of the administrators group's users, filled by
		/// GetUsersAdministrators.
		/// </summary>
		private static readonly ServerConnectionDictionary<User[]> _administratorsGroupUsers = new ServerConnectionDictionary<User[]>();
		/// <summary>
		/// Per-connection cache of users whose class inherits from the administrator type, filled
		/// by GetUsersSystemsAdministrators.
		/// </summary>
		private static readonly ServerConnectionDictionary<User[]> _systemsAdministratorsUsers = new ServerConnectionDictionary<User[]>();
		/// <summary>
		/// Lock object that serializes rebuilding of the administrators group cache.
		/// </summary>
		private static readonly object _administratorsGroupUsersSync = new object();
		private static readonly object _systemsAdministratorsUsersSync = new object();

		#endregion

		#region IsInAdministratorGroup

		/// <summary>
		/// Class flags are checked before group membership, so a user of an administrator class is
		/// accepted without walking any groups, and a disconnected user is always rejected.
		/// </summary>
		public static bool IsInAdministratorGroup(User user)
		{
			if (user == null)
				throw new ArgumentNullException(nameof(user));

			if (user.Class.IsAdministrator)
				return true;

			if (user.Class.IsDisconnectedUser)
				return false;

			// Walks the user's parent groups recursively, so membership through nested groups also
			// counts.
			return IsObjectInGroup(user, _administratorsGroup);
		}

		/// <summary>
		/// Checks the user the connection's client view is logged in as.
		/// </summary>
		public static bool IsInAdministratorGroup(ServerConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			return IsInAdministratorGroup(connection.ClientView.GetUser());
		}

		public static User[] GetUsersAdministrators(ServerConnection connection)
		{
			#region Проверяем параметры

			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			#endregion

			// ReSharper disable once InconsistentlySynchronizedField
			User[] result = _administratorsGroupUsers.Get(connection);
			// The cache is reused without locking when it holds an array whose users are all
			// current and connected; null or a stale entry falls through to a rebuild.
			if (CheckCorrectUsers(result))
				return result;

			lock (_administratorsGroupUsersSync)
			{
				if (CheckCorrectUsers(result))
					return result;

				// If the group is not found, an empty array is returned and nothing is cached, so
				// the next call searches again.
				UserReferenceObject administratorsGroup = connection.References.Users.Find(_administratorsGroup);
				if (administratorsGroup == null)
					return Array.Empty<User>();

				// Collects users from all nested subgroups and removes duplicates, so a user in
				// two subgroups appears once.
				result = administratorsGroup.GetAllInternalUsers(false).Distinct().ToArray();
				_administratorsGroupUsers.Add(connection, result);

				return result;
			}
		}

		/// <summary>
		/// Unlike GetUsersAdministrators, this selects users by class rather than by group
		/// membership.
		/// </summary>
		public static User[] GetUsersSystemsAdministrators(ServerConnection connection)
		{
			#region Проверяем параметры

			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			#endregion

			// ReSharper disable once InconsistentlySynchronizedField
			User[] result = _systemsAdministratorsUsers.Get(connection);
			if (CheckCorrectUsers(result))
				return result;

			lock (_systemsAdministratorsUsersSync)
			{
				if (CheckCorrectUsers(result))
					return result;

				UserReference users = connection.References.Users;
				// The filter is disposed after the search. It matches users whose Class parameter
				// inherits from the administrator type, so subclasses of that type are included.
				using (Filter filter = new Filter(users.ParameterGroup))
				{
					filter.Terms.AddTerm(users.ParameterGroup[SystemParameterType.Class],
						ComparisonOperator.IsInheritFrom,
						users.Classes.AdministratorType);

					result = users.Find(filter).OfType<User>().Distinct().ToArray();
				}

				_systemsAdministratorsUsers.Add(connection, result);

				return result;
			}
		}

		#endregion

		#region Проверка задачи на существование объектов

		/// <summary>
		/// Only tasks that are New, InProgress or Suspended can be reported as damaged. Tasks in
		/// any other status return false without their data being inspected.
		/// </summary>
		public static bool IsDamagedTask(ProcessMailTask mailTask)
		{
			#region Проверяем параметры

			if (mailTask == null)
				throw new ArgumentNullException(nameof(mailTask));

			#endregion

			switch (mailTask.Status)
			{
				case MailTaskStatus.New:
				case MailTaskStatus.InProgress:
				case MailTaskStatus.Suspended:
					return IsDamagedTaskData(mailTask.Data);
			}

			return false;
		}

		/// <summary>
		/// Same rule as the mail-task overload, applied to an assignment's status and data.
		/// </summary>
		public static bool IsDamagedTask(ProcessAssignmentReferenceObject assignment)
		{
			#region Проверяем параметры

			if (assignment == null)
				throw new ArgumentNullException(nameof(assignment));

			#endregion

			switch (assignment.StatusType)
			{
				case AssignmentStatus.New:
				case AssignmentStatus.InProgress:
				case AssignmentStatus.Suspended:
					return IsDamagedTaskData(assignment.Data);
			}

			return false;
		}

		/// <summary>
		/// Data counts as damaged when any of the process, the active action or the state is
		/// missing.
		/// </summary>
		private static bool IsDamagedTaskData(ProcessMailData data)
		{
			return data.Process == null || data.ActiveAction == null || data.State == null;
		}

		#endregion

		#region Проверка включаемых в процесс объектов ссылочного хранилища

		/// <summary>
		/// A quick yes/no check: the object must exist, be a master object, not be a prototype and
		/// not be in the recycle bin. Unlike ValidateIncludedReferenceObjects, it ignores lock and
		/// save state.
		/// </summary>
		public static bool CanIncludingReferenceObject(ReferenceObject engagedObject)
		{
			return engagedObject != null
				&& engagedObject.IsMaster
				&& !engagedObject.IsPrototype
				&& !engagedObject.IsInRecycleBin;
		}

		/// <summary>
		/// Null is reported as unavailable here, while ValidateIncludedReferenceObject returns
		/// null, meaning no error, for the same input.
		/// </summary>
		public static bool IsAvailableIncludedReferenceObject(ReferenceObject engagedObject)
		{
			if (engagedObject == null)
				return false;

			return ValidateIncludedReferenceObjects(new[] {engagedObject}) == null;
		}

		public static string ValidateIncludedReferenceObject(ReferenceObject engagedObject)
		{
			if (engagedObject == null)
				return null;

			return ValidateIncludedReferenceObjects(new[] {engagedObject});
		}

		/// <summary>
		/// Refreshes the object infos from the server first, so the checks below see current lock
		/// and deletion state. Only engaged entries with a loaded reference object are validated.
		/// </summary>
		public static string ValidateIncludedReferenceObjects(ServerConnection connection, IEnumerable<ObjectInfo> objects)
		{
			#region Проверяем параметры

			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			if (objects == null)
				throw new ArgumentNullException(nameof(objects));

			#endregion

			ObjectInfo.RefreshData(objects, connection, true, null);

			IEnumerable<ReferenceObject> engagedObjects =
				objects.Where(obj => obj.IsEngaged && obj.ReferenceObject != null)
					.Select(obj => obj.ReferenceObject);

			return ValidateIncludedReferenceObjects(engagedObjects);
		}

		/// <summary>
		/// Runs the checks in a fixed order: not a reference object, unsaved, deleted, locked by
		/// another user, not checked in. Each failing object is removed before the next check, so
		/// it is reported under its first problem only. Example: an object that is both unsaved and
		/// locked appears only in the unsaved message.
		/// </summary>
		public static string ValidateIncludedReferenceObjects(IEnumerable<ReferenceObject> engagedObjects)
		{
			#region Проверяем параметры

			if (engagedObjects == null)
				throw new ArgumentNullException(nameof(engagedObjects));

			#endregion

			ReferenceObject[] objs = engagedObjects.ToArray();
			List<string> messages = new List<string>();

			ReferenceObject[] referenceErrorObjects = objs.Where(ro => !ro.IsMaster || ro.IsPrototype).ToArray();
			if (referenceErrorObjects.Length > 0)
			{
				messages.Add(FormerMessage(referenceErrorObjects,
					Messages.NotReferenceObjectException,
					Messages.NotReferenceObjectsException));

				objs = objs.Where(obj => !referenceErrorObjects.Contains(obj)).ToArray();
			}

			ReferenceObject[] addedErrorObjects = objs.Where(ro => ro.IsAdded || ro.LockState == ReferenceObjectLockState.CheckedOutForAdd).ToArray();
			if (addedErrorObjects.Length > 0)
			{
				messages.Add(FormerMessage(addedErrorObjects,
					Messages.ObjectNotSavedFormat,
					Messages.ObjectsNotSavedFormat));

				objs = objs.Where(obj => !addedErrorObjects.Contains(obj)).ToArray();
			}

			ReferenceObject[] deletedErrorObjects = objs.Where(ro => ro.IsDeleted || ro.LockState == ReferenceObjectLockState.CheckedOutForDelete || ro.IsInRecycleBin).ToArray();
			if (deletedErrorObjects.Length > 0)
			{
				messages.Add(FormerMessage(deletedErrorObjects,
					Messages.ObjectDeletedOrInRecycleBinFormat,
					Messages.ObjectsDeletedOrInRecycleBinFormat));

				objs = objs.Where(obj => !deletedErrorObjects.Contains(obj)).ToArray();
			}

			List<ReferenceObject> lockedErrorObjects = objs.Where(ro => ro.LockState == ReferenceObjectLockState.LockedByOtherUser).ToList();
			if (lockedErrorObjects.Count > 0)
			{
				messages.Add(FormerMessage(lockedErrorObjects,
					Messages.ObjectIsLockedFormat,
					Messages.ObjectsIsLockedFormat));

				objs = objs.Where(obj => !lockedErrorObjects.Contains(obj)).ToArray();
			}

			List<ReferenceObject> desktopErrorObjects = objs.Where(ro => ro.Changing || ro.IsCheckedOut).ToList();
			if (desktopErrorObjects.Count > 0)
			{
				messages.Add(FormerMessage(desktopErrorObjects,
					Messages.ObjectNotCheckInFormat,
					Messages.ObjectsNotCheckInFormat));

				objs = objs.Where(obj => !desktopErrorObjects.Contains(obj)).ToArray();
			}

			// Each message gets a trailing period and messages are separated by new lines. Null
			// means every object passed.
			return messages.Count == 0 ? null : string.Join(Environment.NewLine, messages.Select(msg => msg + "."));
		}

		#endregion

		#region Работа с календарем
		/// <summary>
		/// Uses no data object and an empty link guid, so the calendar comes from the procedure
		/// lookup or the global calendar.
		/// </summary>
		public static WorkTimeManager GetWorkTimeManager(ServerConnection connection)
		{
			return GetWorkTimeManager(connection, null, new Guid());
		}

		/// <summary>
		/// The connection is taken from the object's reference, so dataObject must not be null.
		/// </summary>
		public static WorkTimeManager GetWorkTimeManager(ReferenceObject dataObject, Guid calendarLinkGuid = new Guid())
		{
			return GetWorkTimeManager(dataObject.Reference.Connection, dataObject, calendarLinkGuid);
		}

		/// <summary>
		/// An empty calendarLinkGuid skips the linked-calendar lookup entirely. Otherwise a
		/// calendar linked to dataObject by that guid has the highest priority.
		/// </summary>
		private static WorkTimeManager GetWorkTimeManager(ServerConnection connection, ReferenceObject dataObject, Guid calendarLinkGuid)
		{
			#region Сли по линку объекту задана ссылка на календарь
			SelroLia.DOCs.Model.References.Calendar.CalendarReferenceObject calendar = null;
			if(calendarLinkGuid != new Guid()) {
				calendar = dataObject.GetStorageLinkedObject<SelroLia.DOCs.Model.References.Calendar.CalendarReferenceObject>(calendarLinkGuid);
			}
			#endregion

			if (calendar == null)
			{
				// Falls back to the calendar stored on the procedure found for the data object,
				// then to the global calendar. GlobalParameters may be null, in which case no
				// calendar is found.
				ProcedureReferenceObject procedure = SelroLia.DOCs.Model.Processes.Parameters.ParameterManager.FindProcedure(dataObject);
				if (procedure != null) calendar = procedure.StorageCalendar;

				if (calendar == null) calendar = connection.References.GlobalParameters?.GlobalCalendar;
			}

			// A calendar whose work-time manager is empty is treated like no calendar, so callers
			// get null and use plain date arithmetic.
			WorkTimeManager workTimeManager = calendar?.WorkTimeManager;
			if (workTimeManager != null && !workTimeManager.IsEmpty)
				return workTimeManager;

			return null;
		}

		/// <summary>
		/// Measures the duration from the current local time.
		/// </summary>
		public static DateTime GetWorkEndDateTime(ServerConnection connection, DateTimeParameterOffset duration)
		{
			return GetWorkEndDateTime(connection, DateTime.Now, duration);
		}

		public static DateTime GetWorkEndDateTime(ReferenceObject dataObject, DateTimeParameterOffset duration, Guid calendarLinkGuid)
		{
			return GetWorkEndDateTime(dataObject.Reference.Connection, DateTime.Now, duration, dataObject, calendarLinkGuid);
		}

		/// <summary>
		/// Years, months and days are first turned into a whole number of calendar days by applying
		/// them to now. Example: an offset of 1 month taken from the 10th of a 30-day month gives
		/// about 30 days. A negative span becomes 0.
		/// </summary>
		public static DateTime GetWorkEndDateTime(ServerConnection connection, DateTime startTime, DateTimeParameterOffset duration, ReferenceObject dataObject = null, Guid calendarLinkGuid = new Guid())
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			int days;
			if (duration.Days > 0 || duration.Months > 0 || duration.Years > 0)
			{
				TimeSpan timeSpan = new DateTimeParameterOffset(duration.Years, duration.Months, duration.Days, 0, 0, 0).NowWithOffset - DateTime.Now;
				days = timeSpan.Ticks < 0 ? 0 : (int)Math.Round(timeSpan.TotalDays);
			}
			else
				days = 0;

			WorkTimeManager workTimeManager = GetWorkTimeManager(connection, dataObject, calendarLinkGuid);

			// Without a calendar, the days and the hours, minutes and seconds are added as plain
			// elapsed time.
			if (workTimeManager == null)
				return startTime + new TimeSpan(days, duration.Hours, duration.Minutes, duration.Seconds);

			// With a calendar, the day count is applied first as working days, then the time part
			// is added as working time from that point.
			DateTime intermediateTime = workTimeManager.CalcTaskEndTime(startTime, days);

			return workTimeManager.CalcTaskEndTime(intermediateTime, new TimeSpan(duration.Hours, duration.Minutes, duration.Seconds));
		}

		/// <summary>
		/// If endDate falls outside working time, it is moved back to the end of the previous
		/// working interval. Inside working time, or with no calendar, it is returned unchanged.
		/// </summary>
		public static DateTime GetWorkEndDateTime(ServerConnection connection, DateTime endDate)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			WorkTimeManager workTimeManager = GetWorkTimeManager(connection);
			if (workTimeManager != null && !workTimeManager.IsIncludedInWorkingInterval(endDate, false))
				endDate = workTimeManager.GetPreviousWorkTimeEnd(endDate);

			return endDate;
		}

		/// <summary>
		/// Same snapping as the connection overload, but the calendar is resolved through
		/// dataObject and the optional calendar link.
		/// </summary>
		public static DateTime GetWorkEndDateTime(ReferenceObject dataObject, DateTime endDate, Guid calendarLinkGuid)
		{
			if (dataObject == null)
				throw new ArgumentNullException(nameof(dataObject));

			WorkTimeManager workTimeManager = GetWorkTimeManager(dataObject, calendarLinkGuid);
			if (workTimeManager != null && !workTimeManager.IsIncludedInWorkingInterval(endDate, false))
				endDate = workTimeManager.GetPreviousWorkTimeEnd(endDate);

			return endDate;
		}

		/// <summary>
		/// Returns the deadline for the duration parameter, or null when there is no usable value.
		/// A value from the event context wins over the value stored on the object. The stored
		/// value is used only when it is a DateTimeParameterOffset.
		/// </summary>
		public static DateTime? CalculateDuration(EventContext context, ReferenceObject dataObject, Guid durationParameterGuid, Guid calendarLinkGuid = new Guid(), bool fromProcess = false)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			if (dataObject == null)
				throw new ArgumentNullException(nameof(dataObject));

			DateTimeParameterOffset? offset = null;
			DateTime endDate;

			if (context.ExistParameterValue(dataObject, durationParameterGuid))
			{
				object parameterValue = context.GetParameterValue(dataObject, durationParameterGuid);
				// A TimeSpan is split into whole days plus the time of day. Example: 1.5 days
				// becomes 1 day and 12 hours.
				if (parameterValue is DateTimeParameterOffset dateTimeParameterOffset)
					offset = dateTimeParameterOffset;
				else if (parameterValue is TimeSpan timeSpan)
					offset = new DateTimeParameterOffset(0, 0, (int)Math.Floor(timeSpan.TotalDays), timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
				else if (parameterValue is DateTime date)
				{
					// A default DateTime means no date was set, so no deadline is produced.
					if (date == default(DateTime))
						return null;

					// An explicit date is used as the deadline itself, only snapped back into
					// working time, and no duration is added.
					endDate = GetWorkEndDateTime(dataObject, date, calendarLinkGuid);

					return endDate;
				}
			}
			else
			{
				Parameter parameter = dataObject[durationParameterGuid];
				if (!parameter.IsEmpty)
				{
					object parameterValue = parameter.Value;
					if (parameterValue is DateTimeParameterOffset dateTimeParameterOffset)
						offset = dateTimeParameterOffset;
				}
			}

			// Null is returned both when no offset was found and when the offset is empty.
			if (!offset.HasValue || offset.Value.IsEmpty)
				return null;

			// With fromProcess the deadline is counted from the process creation date, otherwise
			// from now.
			DateTime startDate = fromProcess ? context.Data.Process.SystemFields.CreationDate : DateTime.Now;
			endDate = GetWorkEndDateTime(context.Connection, startDate, offset.Value, dataObject, calendarLinkGuid);

			return endDate;
		}
		#endregion

		#region Работа с объектами процесса
		/// <summary>
		/// Finds the procedure for a state type, or the state for a branch type, from the given
		/// item or its owner. If none is found, or the class is neither, the bare class name is
		/// returned without any numbering.
		/// </summary>
		public static string GetNextDefaultName(ReferenceObject procedureItem, ClassObject classObject)
		{
			#region Проверяем параметры

			if (procedureItem == null)
				throw new ArgumentNullException(nameof(procedureItem));

			if (classObject == null)
				throw new ArgumentNullException(nameof(classObject));

			#endregion

			if (classObject is StateType stateType)
			{
				ProcedureReferenceObject procedure = procedureItem as ProcedureReferenceObject;
				if (procedure == null)
				{
					StateObject state = procedureItem as StateObject;
					if (state != null)
						procedure = state.OwnerProcedure;
				}

				if (procedure != null)
					return GetNextDefaultStateName(procedure, stateType);
			}
			else if (classObject is BranchType)
			{
				StateObject state = procedureItem as StateObject;
				if (state == null)
				{
					BranchObject branch = procedureItem as BranchObject;
					if (branch != null)
						state = branch.OwnerState;
				}

				if (state != null)
					return GetNextDefaultBranchName(state);
			}

			return classObject.Name;
		}

		public static string GetNextDefaultStateName(ProcedureReferenceObject procedure, StateType stateType)
		{
			#region Проверяем параметры

			if (procedure == null)
				throw new ArgumentNullException(nameof(procedure));

			if (stateType == null)
				throw new ArgumentNullException(nameof(stateType));

			#endregion

			string defaultName = stateType.Name;

			// Only states of the same class are compared, so states of other types may share the
			// name.
			List<string> existingNames = procedure.ProcedureStates
				.Where(state => state.Class == stateType)
				.Select(state => state.Name.Value)
				.ToList();

			return GetNextName(defaultName, existingNames);
		}

		public static string GetNextDefaultBranchName(StateObject state)
		{
			#region Проверяем параметры

			if (state == null)
				throw new ArgumentNullException(nameof(state));

			#endregion

			// Uses the state class's default transition name when it has one, otherwise the name
			// of the branch class.
			string defaultName = state.Class.ExistDefaultTransitionName
				? state.Class.DefaultTransitionName
				: state.BranchesReference.Classes.Branch.ToString();

			List<string> existingNames = state.StateBranches
				.Select(branch => branch.Name.Value)
				.ToList();

			return GetNextName(defaultName, existingNames);
		}

		/// <summary>
		/// Keeps the default name when it is free. Otherwise numbering starts at 2. Example: with
		/// "Approval" and "Approval 2" taken, the result is "Approval 3".
		/// </summary>
		private static string GetNextName(string defaultName, IEnumerable<string> existingNames)
		{
			if (!existingNames.Contains(defaultName))
				return defaultName;

			int counter = 1;
			string currentName;

			do
			{
				currentName = string.Format("{0} {1}", defaultName, ++counter);
			} while (existingNames.Contains(currentName));

			return currentName;
		}

		/// <summary>
		/// Walks up the master-object chain and returns null if no procedure is found above ro.
		/// </summary>
		public static ProcedureReferenceObject GetProcedure(ReferenceObject ro)
		{
			while (ro != null && !(ro is ProcedureReferenceObject))
				ro = ro.MasterObject;

			return ro as ProcedureReferenceObject;
		}
		#endregion

		#region Работа с «Главным администратором»

		public static User GetHeadAdministrator(ServerConnection connection)
		{
			#region Проверяем параметры

			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			#endregion

			// Returns null if the user is not found or the object found is not a User.
			return connection.References.Users.Find(_adiministratorUserGuid) as User;
		}

		#endregion

		#region Поиск и проверки пользователей и групп пользователей

		/// <summary>
		/// Objects found that are not User, such as groups, are filtered out. The result is lazy.
		/// </summary>
		internal static IEnumerable<User> FindUsers(this ServerConnection connection, ICollection<Guid> userGuids)
		{
			#region Проверяем параметры

			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			if (userGuids == null)
				throw new ArgumentNullException(nameof(userGuids));

			#endregion

			return connection.References.Users.Find(userGuids).OfType<User>();
		}

		internal static IEnumerable<User> FindUsers(this ServerConnection connection, ICollection<int> userIds)
		{
			#region Проверяем параметры

			if (connection == null)
				throw new ArgumentNullException(nameof(connection));

			if (userIds == null)
				throw new ArgumentNullException(nameof(userIds));

			#endregion

			return connection.References.Users.Find(userIds).OfType<User>();
		}

		public static bool IsObjectInGroup(ReferenceObject referenceObject, ReferenceObject groupObject)
		{
			#region Проверяем параметры

			if (groupObject == null)
				throw new ArgumentNullException(nameof(groupObject));

			#endregion

			return IsObjectInGroup(referenceObject, groupObject.Guid);
		}

		/// <summary>
		/// An empty group guid throws. A null object is never in a group, and an object counts as
		/// being in itself.
		/// </summary>
		public static bool IsObjectInGroup(ReferenceObject referenceObject, Guid groupObjectGuid)
		{
			#region Проверяем параметры

			if (groupObjectGuid == Guid.Empty)
				throw new ArgumentNullException(nameof(groupObjectGuid));

			#endregion

			if (referenceObject == null)
				return false;

			if (referenceObject.Guid == groupObjectGuid)
				return true;

			return IsObjectInGroup(new HashSet<Guid>(), referenceObject, groupObjectGuid);
		}

		/// <summary>
		/// Depth-first search through Parents. The shared set of visited guids stops cycles and
		/// repeated work when the same group is reachable by several paths.
		/// </summary>
		private static bool IsObjectInGroup(ISet<Guid> checkedItems, ReferenceObject referenceObject, Guid groupObjectGuid)
		{
			if (referenceObject == null)
				return false;

			Guid guid = referenceObject.Guid;

			if (checkedItems.Contains(guid))
				return false;

			checkedItems.Add(guid);

			if (guid == groupObjectGuid)
				return true;

			ReferenceObjectCollection parents = referenceObject.Parents;
			if (parents == null)
				return false;

			foreach (ReferenceObject parent in parents)
				if (IsObjectInGroup(checkedItems, parent, groupObjectGuid))
					return true;

			return false;
		}

		/// <summary>
		/// A cached array is usable only if it exists and none of its users is not actual or
		/// belongs to a disconnected user class. An empty array passes.
		/// </summary>
		private static bool CheckCorrectUsers(IEnumerable<User> users)
		{
			return users != null && !users.Any(u => u.IsNotActual || u.Class.IsDisconnectedUser);
		}
		#endregion

		/// <summary>
		/// One object fills the singular format with that object. Otherwise the plural format gets
		/// the distinct objects joined by a quote-comma-quote separator. The count is taken before
		/// duplicates are removed.
		/// </summary>
		private static string FormerMessage(IEnumerable<object> objects, string toOneText, string toManyText)
		{
			if (objects.Count() == 1)
				return string.Format(toOneText, objects.First());

			return string.Format(toManyText, string.Join("\", \"", objects.Distinct().ToArray()));
		}
	}
}
