/*
 * Models an assignment that a business process issues to one or more executors. Each status change
 * (accept, suspend, resume, cancel, complete, reject) is first checked against the assignment
 * status and the current user's executor link, then applied to that link and, where the rules
 * allow, to the assignment itself. Changes are reported to the process engine through
 * EventsManager. Process-specific state sits in ProcessMailData: it is read lazily from
 * ExtendedData, dropped after reload, save, cancel or delete so it is rebuilt, and written back by
 * ApplyExtendedData. Completion and rejection check the requested solution Guids against those
 * Data offers, then SendExit passes the exit to the active action's state, while a nested change
 * manager limits which links, parameters and status transitions may be edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Files;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes;
using SelroLia.DOCs.Model.Processes.Assignment.Extensions;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Recipients;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using ProcessStrings = SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Assignments
{
	/// <summary>
	/// Представляет "Порученное задание".
	/// </summary>
	public class ProcessAssignmentReferenceObject : AssignmentReferenceObject, ISupportTask
	{
		/// <summary>
		/// Executor statuses that count as "not yet started". When an executor link moves from one
		/// of these to InProgress, the assignment's own executor is chosen again at the next save.
		/// </summary>
		private static readonly AssignmentStatus[] _checkStatuses = new AssignmentStatus[]
		{
			AssignmentStatus.Draft, AssignmentStatus.New,
		};

		/// <summary>
		/// Set by OnExecutorParameterChanged and cleared by OnSaving after SetExecutorForInfo runs,
		/// so the executor is chosen at most once per save.
		/// </summary>
		private bool _needCheckStatus;
		/// <summary>
		/// Cache behind Data. Null means not loaded yet; ReloadData resets it to null.
		/// </summary>
		private ProcessMailData _data;

		internal ProcessAssignmentReferenceObject(AssignmentReference reference) : base(reference)
		{ }

		/// <summary>
		/// Получает признак, определяющий доступна ли возможность администрировать задание.
		/// </summary>
		protected override bool AllowAdministrativeStatusChange => false;

		/// <summary>
		/// Supplies the nested manager, so link and parameter edits go through its CanChangeLink
		/// and CanChangeParameter checks.
		/// </summary>
		protected override IAssignmentChangeManager<AssignmentReferenceObject> GetLinksAndParamsChangeManager(AssignmentReference reference)
		{
			return new ProcessAssignmentLinksAndParamsChangeManager(reference);
		}

		/// <summary>
		/// Получает признак, определяющий доступна ли возможность изменять срок выполнения задания.
		/// </summary>
		protected override bool AllowExecutionPeriod => false;

		protected override bool RecalculateGroupAssignment => false;

		/// <summary>
		/// Признак, определяющий что данное задание является заданием спарвочно, никакие действия с ним не производятся и оно сразу же завершается.
		/// </summary>
		protected virtual bool IsAlwaysCompleteTask => false;

		/// <summary>
		/// Lazy accessor. On first read it parses the XML in ExtendedData. An empty string, or
		/// parsing that yields null, falls back to ProcessMailData.Empty. That fallback is cached
		/// too, so ExtendedData is not parsed again until ReloadData clears the cache.
		/// </summary>
		public ProcessMailData Data
		{
			get
			{
				if (_data == null)
				{
					string xml = ExtendedData;

					if (!String.IsNullOrEmpty(xml))
						Data = XmlSerializerManager.Deserialize<ProcessMailData>(xml, Reference.Connection, true);

					if (_data == null)
						_data = ProcessMailData.Empty;
				}

				return _data;
			}

			// A non-null value is initialized against this assignment. Assigning null clears the
			// cache, so the next read parses ExtendedData again.
			internal set
			{
				_data = value;
				_data?.Initialize(this);
			}
		}

		protected virtual bool UseComplexExit => false;

		protected virtual bool SaveSingleExecutor => true;

		/// <summary>
		/// Перезагружает объект с сервера.
		/// </summary>
		public void ReloadData()
		{
			// While the object is being changed the cache is kept. Edits made to Data that
			// ApplyExtendedData has not yet written back are therefore not lost.
			if (!this.Changing)
				Data = null;
		}

		/// <summary>
		/// Each of these lifecycle hooks runs the base step first and then drops the cached Data,
		/// so the next read rebuilds it from the state the base step left.
		/// </summary>
		protected override void OnReloadObject(bool throwOnError, bool lockObject)
		{
			base.OnReloadObject(throwOnError, lockObject);
			ReloadData();
		}

		protected override void OnReloadParameters()
		{
			base.OnReloadParameters();
			ReloadData();
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			ReloadData();
		}

		protected override void OnCancelChanges(bool isAdded, ReferenceObject prototype)
		{
			base.OnCancelChanges(isAdded, prototype);
			ReloadData();
		}

		protected override void OnDelete()
		{
			base.OnDelete();
			ReloadData();
		}

		/// <summary>
		/// Возвращает признак, определяющий могут ли пользователи без полных прав "Менеджер процессов" создавать данный тип заданий.
		/// </summary>
		/// <returns>
		/// True если пользователи без полных прав "Менеджер процессов" не имеют право создавать данный тип заданий, иначе false.
		/// </returns>
		private bool IsDisabledChanges()
		{
			// Checked in order: a system connection is never restricted, then newly added drafts
			// are always writable, and only then does the helper's DisableUserCreateObject flag
			// decide.
			if (Reference.Connection.IsSystem)
				return false;

			if (IsAdded && IsDraft) // для черновиков доступна любая запись (это объекты нового типа)
				return false;

			return ProcessHelper.DisableUserCreateObject; // нельзя создавать или изменять на сервере
		}

		protected override bool CanChangeClass(ClassObject newClass, bool throwOnError)
		{
			// The class may only change to one derived from ProcessAssignment. Disabled changes
			// refuse it before the base check runs.
			if (IsDisabledChanges() || !newClass.IsInherit(Reference.Classes.ProcessAssignment))
				return false;

			return base.CanChangeClass(newClass, throwOnError);
		}

		/// <summary>
		/// Set from outside the class. CheckCurrentUserIsAssignmentManager tests it for null, but
		/// IsDisabledChanges reads it directly.
		/// </summary>
		internal AssignmentReferenceHelper ProcessHelper 
		{ 
			get; set; 
		}

		// при смене статуса на заданный, нужно установить связи с владельцем в OnSave, т.к. в этот момент статус ещё не изменился
		internal void OnExecutorParameterChanged(AssignmentExecutorReferenceObject owner, Parameter p, object oldValue)
		{
			// Receives parameter changes from executor link objects. Status moves only set a flag
			// here, because the assignment's executor has to be set later in OnSaving.
			Guid key = p.ParameterInfo.Guid;

			if (key == AssignmentExecutorReferenceObject.FieldKeys.Status)
			{
				// Example: a link moving New → InProgress sets the flag. A link moving Suspended →
				// InProgress does not, because Suspended is not in _checkStatuses.
				if (!_needCheckStatus && owner.StatusType == AssignmentStatus.InProgress && _checkStatuses.Contains((AssignmentStatus)oldValue))
					_needCheckStatus = true;
			}
			else if (key == AssignmentExecutorReferenceObject.FieldKeys.PercentComplete)
			{
				// Reports the assignment's own PercentComplete, not the link's, to the mail events
				// for the active action.
				EventsManager.Mail.ChangeAssignmentProgress(Data.ActiveAction, PercentComplete.Value);
			}
		}

		public void ApplyExtendedData()
		{
			// Empty Data is stored as an empty string, so the Data getter later falls back to
			// Empty again instead of parsing XML.
			ExtendedData.Value = Data.IsEmpty ? String.Empty : XmlSerializerManager.Serialize(Data, Reference.Connection, true, true);
		}

		// список необходимых лицензий
		protected override IEnumerable<LicenseFunction> GetLicenses()
		{
			// Base licenses plus RunProcesses. ValidateExecuteAccess requires every license in
			// this sequence.
			foreach (LicenseFunction license in base.GetLicenses())
				yield return license;

			// порученное задание процесса
			yield return LicenseFunction.RunProcesses;
		}

		public bool CanAddAttachments()
		{
			// Edit rights and licenses are checked first; attachments are then allowed only while
			// the assignment is in progress.
			if (!ValidateExecuteAccess(false))
				return false;

			return InProgress;
		}

		/// <summary>
		/// Needs the RunProcesses license. After that, only finished assignments (Completed,
		/// Cancelled, Rejected) can be removed; every other status, including Draft and New,
		/// returns false.
		/// </summary>
		public override bool CanRemove()
		{
			if (!Reference.Connection.HasLicense(LicenseFunction.RunProcesses))
				return false;

			// Учитывая текущий функционал добавили возможность удаления для таких статусов
			// В дальнейшем при необходимости функционал может быть изменён

			switch (StatusType)
			{
				case AssignmentStatus.Completed:
				case AssignmentStatus.Cancelled:
				case AssignmentStatus.Rejected:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Checks edit rights before licenses, so a user without rights gets the rights message
		/// even when licenses are also missing. With throwOnError false it only returns false.
		/// </summary>
		private bool ValidateExecuteAccess(bool throwOnError)
		{
			// системно проверни лицензии и права
			if (!CanEdit)
			{
				if (throwOnError)
					throw new InvalidOperationException(DOCs.Resources.Strings.Messages.NoRightsForOperation);

				return false;
			}

			var connection = Reference.Connection;

			// Fails if the connection lacks any one license from GetLicenses.
			if (GetLicenses().Any(license => !connection.HasLicense(license)))
			{
				if (throwOnError)
					throw new InvalidOperationException(String.Format(DOCs.Resources.Strings.Messages.NoReferenceObjectLicenseError, ToString()));

				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs before the base save, so the executor chosen by SetExecutorForInfo is saved in the
		/// same operation. Resetting the flag keeps later saves from choosing again.
		/// </summary>
		protected override bool OnSaving()
		{
			if (_needCheckStatus)
			{
				SetExecutorForInfo();
				_needCheckStatus = false;
			}

			return base.OnSaving();
		}

		/// <summary>
		/// Scans all executor links and sets StorageExecutor only when exactly one link is
		/// InProgress and every other link is Cancelled or Rejected. Examples: [A InProgress, B
		/// Rejected] sets A. [A InProgress, B New] leaves it unchanged, as does [A InProgress, B
		/// InProgress]. No InProgress link also leaves it unchanged.
		/// </summary>
		private void SetExecutorForInfo()
		{
			User executor = null;

			foreach (AssignmentExecutorReferenceObject reference in Executors)
			{
				switch (reference.StatusType)
				{
					case AssignmentStatus.InProgress: // первый исполнитель (если не задан заранее)
						if (executor != null)
							return;

						executor = reference.StorageExecutor;
						break;

					case AssignmentStatus.Cancelled:
					case AssignmentStatus.Rejected:
						break;

					default:
						return;
				}
			}

			if (executor != null)
				StorageExecutor = executor;
		}

		/// <summary>
		/// Applies the action to the current user's link, or, if there is none, to the first link
		/// whose executor the current user has the same rights as.
		/// </summary>
		private void ChangeExecutor(Action<AssignmentExecutorReferenceObject> action)
		{
			User currentUser = Reference.Connection.ClientView.GetUser();

			ChangeExecutor(x => x == currentUser, x => IsCurrentUserHasSameRightsAs(x.Id), action);
		}

		/// <summary>
		/// The exact match is searched across all links before the fallback is tried. If neither
		/// matches, it throws InvalidOperationException whose message is the parameter name.
		/// </summary>
		private void ChangeExecutor(Func<User, bool> validateExecutor, Func<User, bool> secondaryValidateExecutor, Action<AssignmentExecutorReferenceObject> action)
		{
			(Executors.AsList.FirstOrDefault(e => validateExecutor(e.StorageExecutor))
				?? Executors.AsList.FirstOrDefault(e => secondaryValidateExecutor(e.StorageExecutor))
				?? throw new InvalidOperationException(nameof(validateExecutor)))
				.Modify(action, true, false, false);
		}

		/// <summary>
		/// True when some link belongs to the current user, or to a user whose rights they share,
		/// and that link's status passes the predicate.
		/// </summary>
		private bool IsExecutorCurrentUser(Func<AssignmentStatus, bool> predicate)
		{
			User currentUser = Reference.Connection.ClientView.GetUser();

			return Executors.AsList.Any(e => (e.StorageExecutor == currentUser || IsCurrentUserHasSameRightsAs(e.StorageExecutor.Id)) && predicate(e.StatusType));
		}

		/// <summary>
		/// Cancelled counts as finished here but Rejected does not. OnComplete uses this to decide
		/// whether the whole assignment is done.
		/// </summary>
		private static bool IsCompleted(AssignmentStatus status)
		{
			return status == AssignmentStatus.Completed || status == AssignmentStatus.Cancelled;
		}

		/// <summary>
		/// A current user who is an executor acts as themselves, so the result is false with no
		/// owner. Otherwise the base check runs, then the first executor whose rights the user
		/// inherits by credentials is taken. SendExit uses the owner as the user who exits.
		/// </summary>
		protected override bool IsCurrentUserHasRoleByCredentials(out User credentialOwner)
		{
			credentialOwner = null;
			int currentUserId = Reference.Connection.ClientView.UserId;

			if (Executors.AsList.Any(x => x.StorageExecutor.Id == currentUserId))
				return false;
			
			if (base.IsCurrentUserHasRoleByCredentials(out credentialOwner))
				return true;

			var userIdsByCredentials = Reference.UsersAssistance.UserIdsWhoseRightsInheritedByCredentials;

			credentialOwner = Executors.AsList.FirstOrDefault(x => userIdsByCredentials.Contains(x.StorageExecutor.Id))?.StorageExecutor;

			return credentialOwner is object;
		}

		/// <summary>
		/// Возвращает признак, определяющий имеет и пользователь права администратора на объекте.
		/// </summary>
		/// <returns>
		/// True если пользователь имеет права администратора на объекте, иначе false.
		/// </returns>
		public sealed override bool CheckCurrentUserIsAssignmentManager()
		{
			// Checked in order: helper allows user writes → true; New assignment → true. Otherwise
			// the object must be in a change, its status must be one of the working statuses, and
			// some link must be both available to the current user and in a working status.
			if (ProcessHelper != null && !ProcessHelper.DisableUserCreateObject)
				return true;

			AssignmentStatus statusType = StatusType;

			if (statusType == AssignmentStatus.New)
				return true;

			if (!Changing || !IsAvailable(statusType))
				return false;

			var currentUser = Reference.Connection.ClientView.GetUser();

			return Executors.AsList.Any(e => IsAvailable(e.StorageExecutor, currentUser) && IsAvailable(e.StatusType));
		}

		//Только для задания: Пользователь созд. задание, любой неадмин пользователь у которого ещё есть права на задание (в том числе исполнитель) в статусе некритичном для удаления.
		private bool IsAvailable(User executor, User currentUser)
		{
			// A system user or the executor themself qualifies. Anyone else depends on the active
			// action's cached administrator flag; with no active action the answer is false.
			if (currentUser.IsSystem || executor == currentUser)
				return true;

			return ActiveAction?.GetIsAdministratorCachedValue() ?? false;
		}

		private static bool IsAvailable(AssignmentStatus status)
		{
			// The "working" statuses. New, Completed, Cancelled and Rejected are excluded.
			switch (status)
			{
				case AssignmentStatus.InProgress:
				case AssignmentStatus.Suspended:
				case AssignmentStatus.NeedElaboration:
				case AssignmentStatus.Draft:
					return true;
			}

			return false;
		}

		#region Validate

		protected override bool ValidateAccept(bool throwOnError, bool reload = true)
		{
			// Both the assignment and the current user's link must still be New.
			if (StatusType != AssignmentStatus.New || !IsExecutorCurrentUser(s => s == AssignmentStatus.New))
			{
				if (throwOnError)
					throw new InvalidOperationException(DOCs.Resources.Strings.Messages.AssignmentIsAcceptedOrRejectedError);

				return false;
			}

			return true;
		}
		protected override void OnAccept()
		{
			// The base step runs first. In FirstExecutor mode the accepting user takes the
			// assignment and every other link is cancelled; otherwise only the user's own link is
			// started.
			base.OnAccept();

			User currentUser = Reference.Connection.ClientView.GetUser();
			User executor = currentUser;

			if (AcceptType == AssignmentAcceptType.FirstExecutor)
			{
				// The user's own link is preferred; a link whose executor the user shares rights
				// with is the fallback. ValidateAccept has already required such a link in New
				// status.
				AssignmentExecutorReferenceObject currentLink = Executors.AsList.FirstOrDefault(e => e.StorageExecutor == currentUser) // основной
					?? Executors.AsList.FirstOrDefault(e => IsCurrentUserHasSameRightsAs(e.StorageExecutor.Id)); // резервный

				User storageExecutor = currentLink?.StorageExecutor;

				foreach (AssignmentExecutorReferenceObject e in Executors)
				{
					AssignmentStatus status = AssignmentStatus.Cancelled;

					// Compared by executor, not by link. If the same user appears in several
					// links, all of them go InProgress and executor takes the last one.
					if (e.StorageExecutor == storageExecutor)
					{
						status = AssignmentStatus.InProgress;
						executor = e.StorageExecutor;
					}

					e.Modify(a => a.StatusType = status, true);
				}

				// Registers the accepting user as the predefined next executor of the process. The
				// key is the state's ExecutorProvider when the state supports indirect executors
				// and the provider is not Guid.Empty; otherwise it is StateGuid.
				if (SaveSingleExecutor)
				{
					SelroLia.DOCs.Model.References.Processes.ProcessReferenceObject process = Data.Process;

					if (process != null)
					{
						Guid solution = Guid.Empty;
						Guid executorGuid = executor.Guid;

						if (Data.State is ISupportIndirectExecutor iiExecutor)
							solution = iiExecutor.ExecutorProvider;

						if (solution == Guid.Empty)
							solution = Data.StateGuid;

						EventsManager.PredefinedExecutors.Register(process, new NextUserInfo(solution, executorGuid));
					}
				}
			}
			else
			{
				// In other acceptance modes only the current user's link moves to InProgress;
				// other links keep their status.
				ChangeExecutor(e => e == currentUser, x => IsCurrentUserHasSameRightsAs(x.Id), e =>
				{
					e.StatusType = AssignmentStatus.InProgress;
					executor = e.StorageExecutor;
				});
			}

			// executor starts as the current user and is replaced by the accepted link's executor
			// where one was found. Both branches register it for the process and active action.
			EventsManager.Executors.Register(Data.ProcessGuid, Data.ActiveActionGuid, executor, false, true);
		}

		protected override bool ValidateSuspend(bool throwOnError, bool reload = true)
		{
			// The assignment and the user's link must both be InProgress. The procedure can then
			// still forbid suspension; a process or procedure that is not found does not forbid
			// it.
			bool canSuspend = InProgress && IsExecutorCurrentUser(s => s == AssignmentStatus.InProgress);

			if (canSuspend)
			{
				ProcedureReferenceObject procedure = Data.Process?.StorageProcedure;

				if (procedure != null && !procedure.CanSuspendTasks)
					canSuspend = false;
			}

			if (!canSuspend && throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return canSuspend;
		}

		protected override void OnSuspend()
		{
			// The assignment's status changes only when there is a single executor. With several,
			// only the current user's link is suspended and the assignment stays InProgress, which
			// is why ValidateResume also accepts InProgress.
			if (Executors.AsList.Count == 1)
				StatusType = AssignmentStatus.Suspended;

			CreateCommentToChangeStatus(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.SuspendedTaskStatusText, false);

			ChangeExecutor(e => e.StatusType = AssignmentStatus.Suspended);

			EventsManager.Mail.ChangeAssignmentSuspended(Data.ActiveAction, true);
		}

		protected override bool ValidateResume(bool throwOnError, bool reload = true)
		{
			var status = StatusType;
			// Accepts InProgress because with several executors the assignment is not suspended as
			// a whole; only the user's link has to be Suspended.
			var canResume = (status == AssignmentStatus.InProgress || status == AssignmentStatus.Suspended) 
				&& IsExecutorCurrentUser(s => s == AssignmentStatus.Suspended);

			if (!canResume && throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return canResume;
		}

		protected override void OnResume()
		{
			// The base step runs first, then the user's link returns to InProgress and the mail
			// events are told the suspension ended.
			base.OnResume();

			ChangeExecutor(e => e.StatusType = AssignmentStatus.InProgress);

			EventsManager.Mail.ChangeAssignmentSuspended(Data.ActiveAction, false);
		}

		protected override bool ValidateCancel(bool throwOnError, bool isDependent = false, bool reload = true)
		{
			// Cancelling as a dependent assignment is always refused. A direct cancel needs a
			// system connection and an open status (New, InProgress or Suspended).
			if (isDependent)
				return false;

			var status = StatusType;
			var result = (status == AssignmentStatus.New || status == AssignmentStatus.InProgress || status == AssignmentStatus.Suspended) && Reference.Connection.IsSystem;

			if (!result && throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return result;
		}

		protected override void OnCancel(CancellationActionOnDependentAssignments action = CancellationActionOnDependentAssignments.RemoveLinkDependentAssignments, bool isDependent = false, string comment = null, DescriptionFormatType detailedFormat = DescriptionFormatType.Text, string detailedDescription = null)
		{
			// Open links are cancelled before the base step; links already Completed or Rejected
			// keep their status.
			foreach (var link in Executors)
			{
				link.Modify(e =>
				{
					var status = e.StatusType;

					if (status == AssignmentStatus.New || status == AssignmentStatus.InProgress || status == AssignmentStatus.Suspended)
						e.StatusType = AssignmentStatus.Cancelled;
				});
			}

			base.OnCancel(action, isDependent, comment, detailedFormat, detailedDescription);
		}

		internal static void CancelInternal(ICollection<ProcessAssignmentReferenceObject> assignments, DescriptionFormatType detailedFormat = DescriptionFormatType.Text, string detailedDescription = null)
		{
			// Cancels a batch through the base static Cancel, asking it to remove links from
			// dependent assignments.
			Cancel(assignments.ToArray<AssignmentReferenceObject>(), CancellationActionOnDependentAssignments.RemoveLinkDependentAssignments, false, false, null, detailedFormat, detailedDescription);
		}

		// выполняет часть операции по принудительному завершению, сделано для расширяемости
		protected bool Complete(ActiveActionReferenceObject activeAction, List<BranchObject> solutions, string comment, string description = null)
		{
			// With throwOnError true, a failed check throws rather than returning false. One
			// Modify call records a comment per chosen solution, named for the given active
			// action, before OnComplete runs.
			if (!ValidateComplete(true))
				return false;

			this.Modify(a =>
			{
				if (!solutions.IsNullOrEmpty())
				{
					foreach (BranchObject solution in solutions)
						CreateCommentObject(solution.GetName(activeAction), true, ProcessStrings.Texts.SolutionText, null);
				}

				a.OnComplete(comment, description);
			}, true, false, true);

			return true;
		}

		protected override bool ValidateComplete(bool throwOnError, bool reload = true)
		{
			bool result;

			// New is completable only when acceptance is not FirstExecutor, since that mode needs
			// an explicit accept first. InProgress is completable under any acceptance type; any
			// other status is refused.
			switch (StatusType)
			{
				case AssignmentStatus.New:
					if (AcceptType == AssignmentAcceptType.FirstExecutor)
					{
						if (throwOnError)
							throw new InvalidOperationException(DOCs.Resources.Strings.Messages.AssignmentNotAcceptedError);

						return false;
					}

					result = true;
					break;

				case AssignmentStatus.InProgress: // Неважно AcceptType
					result = true;
					break;

				default:
					result = false;
					break;
			}

			if (result)
			{
				// Then edit rights and licenses are checked, and the user's link must have a
				// status no higher than InProgress in enum order. ValidateExecuteAccess may throw
				// its own message before the generic one below.
				result = ValidateExecuteAccess(throwOnError) && IsExecutorCurrentUser(s => s <= AssignmentStatus.InProgress);
			}

			if (!result && throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return result;
		}

		protected override void OnComplete(string comment = null, string description = null)
		{
			// Marks the current user's link Completed. In AllExecutors mode, or when there is more
			// than one link, the assignment completes only when every link is Completed or
			// Cancelled. Example: links [Completed, Completed, Rejected] leave the assignment
			// open. A single link completes it at once.
			ChangeExecutor(e => e.StatusType = AssignmentStatus.Completed);

			if (AcceptType == AssignmentAcceptType.AllExecutors || Executors.AsList.Count > 1)
			{
				if (Executors.AsList.All(e => IsCompleted(e.StatusType)))
					StatusType = AssignmentStatus.Completed;
			}
			else
			{
				StatusType = AssignmentStatus.Completed;
			}

			CreateCommentToChangeStatus(SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.CompletedTaskStatusText, false, comment, description);
		}

		protected BranchObject[] ValidateComplete(IEnumerable<Guid> solutionGuids)
		{
			// Solutions for completion are limited to those Data offers for the current state.
			return Validate(solutionGuids, () => Data.GetAvailableSolutions());
		}

		private BranchObject[] Validate(IEnumerable<Guid> solutionGuids, Func<BranchObject[]> availableSolutionsFunc)
		{
			// A null list or empty Data throws without a message. Each requested Guid must appear
			// among the available solutions; an empty list passes. The whole available array is
			// returned, not just the chosen items.
			if (solutionGuids == null || Data.IsEmpty)
				throw new InvalidOperationException();

			BranchObject[] availableSolutions = availableSolutionsFunc();

			if (solutionGuids.Any(g => !availableSolutions.Any(s => s.Guid == g)))
				throw new InvalidOperationException(ProcessStrings.Texts.SolutionNotAvailableText);

			return availableSolutions;
		}

		#endregion

		#region Complete

		public virtual bool CompleteTask(string comment)
		{
			// Completes with no solutions and no variable changes.
			return Complete(comment, null, null, null, null);
		}

		public virtual bool Complete(string comment, IEnumerable<Guid> solutionGuids, ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges, string description = null)
		{
			// Guid.Empty entries are dropped, and null becomes an empty array, so the later checks
			// never see null.
			Guid[] solutions = solutionGuids?.Where(g => g != Guid.Empty).ToArray() ?? Array.Empty<Guid>();
			BranchObject[] availableSolutions = ValidateComplete(solutions);

			bool result = true;

			// завершение в текущем состоянии
			if (IsAlwaysCompleteTask || availableSolutions.Where(o => solutions.Contains(o.Guid)).Any(o => (Boolean)o.EndPreviousState))
				result = base.Complete(comment, description); // сначала завершаем по общему условию

			// отправка решения завершения текущего состояния
			if (result)
				result = SendExit(solutions, comment, variableChanges, localVariableChanges);

			return result;
		}

		internal void CompleteOnUnregister()
		{
			// Only an in-progress assignment is touched. Open links are cancelled and the
			// assignment is marked Completed in one Modify call, without a comment or an exit.
			if (!InProgress)
				return;

			this.Modify(a =>
			{
				foreach (var link in Executors)
				{
					link.Modify(e =>
					{
						var status = e.StatusType;

						if (status == AssignmentStatus.New || status == AssignmentStatus.InProgress || status == AssignmentStatus.Suspended)
							e.StatusType = AssignmentStatus.Cancelled;
					});
				}

				StatusType = AssignmentStatus.Completed;

			}, true);
		}

		#endregion Complete

		#region Reject
		protected override bool ValidateReject(bool throwOnError)
		{
			// Like accepting, rejecting needs both the assignment and the current user's link to
			// be New.
			if (StatusType != AssignmentStatus.New || !IsExecutorCurrentUser(s => s == AssignmentStatus.New))
			{
				if (throwOnError)
					throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

				return false;
			}

			return true;
		}
		protected override void OnReject(string comment)
		{
			// The base step runs first, then only the current user's link is marked Rejected.
			base.OnReject(comment);

			ChangeExecutor(e => e.StatusType = AssignmentStatus.Rejected);
		}

		protected BranchObject[] ValidateReject(IEnumerable<Guid> solutionGuids)
		{
			// Rejection may only name the cancel branch that Data provides.
			return Validate(solutionGuids, () => Data.GetCancelBranch().AsArray());
		}

		public virtual bool Reject(string comment, IEnumerable<Guid> solutionGuids, ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges)
		{
			// An unknown solution throws before anything changes. After a successful base Reject
			// the current user is registered for the process and active action, then the exit is
			// sent; a failed Reject returns false without registering.
			Guid[] solutions = solutionGuids?.Where(g => g != Guid.Empty).ToArray() ?? Array.Empty<Guid>();

			ValidateReject(solutions);

			if (Reject(comment))
			{
				User user = Reference.Connection.ClientView.GetUser();

				EventsManager.Executors.Register(Data.ProcessGuid, Data.ActiveActionGuid, user, true, false);

				return SendExit(solutions, comment, variableChanges, localVariableChanges);
			}

			return false;
		}
		#endregion Reject

		#region Close

		protected override bool ValidateClose(bool throwOnError, bool reload = true)
		{
			// Closing is never allowed for this type.
			if (throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return false;
		}

		#endregion Close

		#region ElaborateAgain

		protected override bool ValidateElaborate(bool throwOnError, bool reload = true)
		{
			// Sending back for elaboration is never allowed for this type.
			if (throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return false;
		}

		#endregion ElaborateAgain

		#region CreateLinkedAssignment

		protected override bool ValidateCreateLinkedAssignment(bool throwOnError)
		{
			// Linked assignments need both the assignment and the current user's link InProgress.
			bool available = InProgress && IsExecutorCurrentUser(s => s == AssignmentStatus.InProgress);

			if (!available && throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return available;
		}

		#endregion
		#region Duration

		public bool CanChangeDuration()
		{
			var status = StatusType;

			// Statuses up to InProgress in enum order allow it. Beyond that, only a user whose own
			// link is Suspended may change the duration.
			if (status <= AssignmentStatus.InProgress)
				return true;

			return IsExecutorCurrentUser(s => s == AssignmentStatus.Suspended);
		}

		#endregion

		#region Objects

		public void SetObjectsOnActiveAction(IEnumerable<ObjectInfo> nextObjects)
		{
			// Registers the objects to pass on with the process and active action taken from Data.
			EventsManager.Objects.Register(Data.Process, Data.ActiveAction, nextObjects);
		}

		#endregion

		#region Exits

		protected bool SendExit(IEnumerable<Guid> solutionGuids, string comment, ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges)
		{
			// Without an active action or a resolvable state nothing is sent and the result is
			// false.
			var activeAction = Data.ActiveAction;
			var state = activeAction?.TryGetState();

			if (state == null)
				return false;

			var solutions = solutionGuids.Where(o => o != Guid.Empty).ToArray();
			var nextUsers = Data.IsSetNextUser ? Data.NextUsers : null;
			// The exit is recorded as the credentials owner when the user acts by inherited
			// rights, otherwise as the current user. Next users are passed only when Data marks
			// them as set.
			var currentUser = IsCurrentUserHasRoleByCredentials(out var permissionsOwner) ? permissionsOwner : Reference.Connection.ClientView.GetUser();
			var comments = CommentInfo.Make(currentUser, comment, true);

			// Uses local time from DateTime.Now as the exit time.
			state.Exit(activeAction, DateTime.Now, solutions, Data.NextObjects, nextUsers, currentUser, comments, variableChanges, localVariableChanges);

			return true;
		}

		#endregion

		#region Document

		internal void BuildBodyWithData(BusinessProcessContextData data, string text, ActiveActionData activeActionData = null, bool clearComments = true)
		{
			// A missing activeActionData gives null comments. A missing data argument gives the
			// builder a null procedure.
			var comments = activeActionData?.BuildCommentString(data?.Procedure, clearComments);
			base.BuildBody(text, comments);
		}

		internal string GetHtmlInformation(string sb, bool includeComments = true)
		{
			// Appends the given fragment as is, a rule of 50 underscores, then a small-font block
			// with author, sent date (format "f": long date, short time), the executors joined by
			// "; " when there are any, and the subject. The active action's comments follow when
			// requested and Data is not empty.
			return InsertBodyHtml(builder =>
			{
				builder.Append(sb);
				builder.Append("<br />");

				var spacer = new string('_', 50);
				builder.Append($"{spacer}<br/>");

				builder.Append("<p style='font-size:0.8em;'>");
				builder.AppendFormat("<b>{0}:</b> {1}<br />", ProcessStrings.Texts.From, SystemFields.Author);
				builder.AppendFormat("<b>{0}:</b> {1:f}<br />", ProcessStrings.Texts.Sent, SystemFields.CreationDate);

				var executors = Executors.AsList.Select(e => e.StorageExecutor).ToArray();
				if (executors.Length > 0)
					builder.AppendFormat("<b>{0}:</b> {1}<br />", ProcessStrings.Texts.Executors, string.Join("; ", executors.Select(u => u.ToString())));

				builder.AppendFormat("<b>{0}:</b> {1}<br />", ProcessStrings.Texts.Subject, Name);
				if (includeComments && !Data.IsEmpty)
					ActiveActionManager.BuildHtmlComments(Data.ActiveAction, builder);
				builder.Append("</p>");
			}, false);
		}

		#endregion Document

		protected void OnComplete(ProcessTaskDecisionData solutionData)
		{
			// A null argument throws. Inside one Modify call the next users and attachments are
			// applied to Data first; ApplyExtendedData comes last so it serializes the updated
			// Data into ExtendedData.
			if (solutionData == null)
				throw new ArgumentNullException(nameof(solutionData));

			this.Modify(a =>
			{
				a.Data.SetNextUser(solutionData.NextUsers);
				a.SyncAttachments(solutionData.Objects, false);
				a.ApplyExtendedData();
			});
		}

		#region ISupportTask

		/// <summary>
		/// ISupportTask members: the reference's connection, and the attachments taken from
		/// Data.NextObjects.
		/// </summary>
		ServerConnection ISupportTask.Connection => Reference.Connection;

		IEnumerable<ObjectInfo> ISupportTask.AttachmentObjects => Data.NextObjects;

		#endregion

		#region Links and params

		// исполнители
		public ReferenceObjectCollection<AssignmentExecutorReferenceObject> Executors => Links.ToMany[ProcessAssignmentReferenceObject.RelationKeys.Executors].Objects as ReferenceObjectCollection<AssignmentExecutorReferenceObject>;


		// процесс создавший задание
		public SelroLia.DOCs.Model.References.Processes.ProcessReferenceObject Process
		{
			get { return GetObject(RelationKeys.Process) as SelroLia.DOCs.Model.References.Processes.ProcessReferenceObject; }
			set { SetLinkedObject(RelationKeys.Process, value); }
		}
		public SelroLia.DOCs.Model.References.Processes.ProcessReferenceObject StorageProcess
		{
			get { return this.GetStorageLinkedObject<SelroLia.DOCs.Model.References.Processes.ProcessReferenceObject>(RelationKeys.Process); }
			set { this.SetStorageLinkedObject(RelationKeys.Process, value, true); }
		}
		public ValueTask<SelroLia.DOCs.Model.References.Processes.ProcessReferenceObject> GetStorageProcessAsync(CancellationToken token = default)
		{
			return this.GetStorageLinkedObjectAsync<SelroLia.DOCs.Model.References.Processes.ProcessReferenceObject>(RelationKeys.Process, token);
		}

		// активное действие,  или исполняющее для ошибки обработки
		public SelroLia.DOCs.Model.References.ActiveAction.ActiveActionReferenceObject ActiveAction
		{
			get { return GetObject(RelationKeys.ActiveAction) as SelroLia.DOCs.Model.References.ActiveAction.ActiveActionReferenceObject; }
			set { SetLinkedObject(RelationKeys.ActiveAction, value); }
		}
		public SelroLia.DOCs.Model.References.ActiveAction.ActiveActionReferenceObject StorageActiveAction
		{
			get { return this.GetStorageLinkedObject<SelroLia.DOCs.Model.References.ActiveAction.ActiveActionReferenceObject>(RelationKeys.ActiveAction); }
			set { this.SetStorageLinkedObject(RelationKeys.ActiveAction, value, true); }
		}
		public ValueTask<SelroLia.DOCs.Model.References.ActiveAction.ActiveActionReferenceObject> GetStorageActiveActionAsync(CancellationToken token = default)
		{
			return this.GetStorageLinkedObjectAsync<SelroLia.DOCs.Model.References.ActiveAction.ActiveActionReferenceObject>(RelationKeys.ActiveAction, token);
		}

		public SelroLia.DOCs.Model.References.ProcessActions.ProcessActionReferenceObject ProcessAction
		{
			get { return GetObject(RelationKeys.ProcessAction) as SelroLia.DOCs.Model.References.ProcessActions.ProcessActionReferenceObject; }
			set { SetLinkedObject(RelationKeys.ProcessAction, value); }
		}
		public SelroLia.DOCs.Model.References.ProcessActions.ProcessActionReferenceObject StorageProcessAction
		{
			get { return this.GetStorageLinkedObject<SelroLia.DOCs.Model.References.ProcessActions.ProcessActionReferenceObject>(RelationKeys.ProcessAction); }
			set { this.SetStorageLinkedObject(RelationKeys.ProcessAction, value, true); }
		}
		public ValueTask<SelroLia.DOCs.Model.References.ProcessActions.ProcessActionReferenceObject> GetStorageProcessActionAsync(CancellationToken token = default)
		{
			return this.GetStorageLinkedObjectAsync<SelroLia.DOCs.Model.References.ProcessActions.ProcessActionReferenceObject>(RelationKeys.ProcessAction, token);
		}

		/// <summary>
		/// Link to documents of any reference, under the Documents relation key.
		/// </summary>
		public AnyReferenceLink DocumentsLink => Links.AnyReference[RelationKeys.Documents];

		#endregion
		#region Child create

		public AssignmentExecutorReferenceObject CreateExecutorListObject()
		{
			// Creates a new executor link in the Executors relation. The cast throws if the
			// created object is not an AssignmentExecutorReferenceObject.
			return (AssignmentExecutorReferenceObject)CreateListObject(RelationKeys.Executors, AssignmentExecutorsTypes.Keys.AssignmentExecutor);
		}

		#endregion Child create

		/// <summary>
		/// Adds this type's relation Guids to the inherited ones. Executors and AssignmentExecutors
		/// hold the same Guid, so both names refer to the same relation.
		/// </summary>
		public class RelationKeys : AssignmentReferenceObject.RelationKeys
		{
			public static readonly Guid Executors = new Guid("fe1ee3ab-9881-480c-b781-63db29bba7c9");
			public static readonly Guid Process = new Guid("0c0445d4-202f-478c-b9d1-e6c20a9ae329");
			public static readonly Guid ActiveAction = new Guid("acf5bfee-1910-4ee8-8e21-cae263029620");
			public static readonly Guid ProcessAction = new Guid("da10a67b-72df-4d5c-8777-49f29bdcdc95");
			public static readonly Guid Documents = new Guid("a2995a08-50da-4406-8cb4-becc212c0a73");
			public static readonly Guid AssignmentExecutors = new Guid("fe1ee3ab-9881-480c-b781-63db29bba7c9");
		}

		/// <summary>
		/// Gatekeeper for link and parameter edits. The listed system parameters and links are
		/// locked whenever IsDisabledChanges is true, and status moves must follow CanChangeStatus.
		/// </summary>
		internal class ProcessAssignmentLinksAndParamsChangeManager : AssignmentLinksAndParamsChangeManager<ProcessAssignmentReferenceObject>
		{
			/// <summary>
			/// Parameters locked when the assignment's IsDisabledChanges is true.
			/// </summary>
			private static readonly Guid[] _systemParameters = 
			{
				FieldKeys.Name,
				FieldKeys.Description,
				FieldKeys.DescriptionTextFormat,
				FieldKeys.StartDate,
				FieldKeys.EndDate,
				FieldKeys.CheckDate,
				FieldKeys.Number,
				FieldKeys.ErrorLog, 
			};

			/// <summary>
			/// Links locked when the assignment's IsDisabledChanges is true.
			/// </summary>
			private static readonly Guid[] _systemLinks = 
			{
				RelationKeys.Executor,
				RelationKeys.MailingList,
				RelationKeys.Controller,
				RelationKeys.Document,
				RelationKeys.Task,
				ProcessAssignmentReferenceObject.RelationKeys.Executors,
				ProcessAssignmentReferenceObject.RelationKeys.AssignmentExecutors,
				ProcessAssignmentReferenceObject.RelationKeys.Process,
				ProcessAssignmentReferenceObject.RelationKeys.ActiveAction,
				ProcessAssignmentReferenceObject.RelationKeys.ProcessAction,
				RelationKeys.OnBehalf, 
				ProcessAssignmentReferenceObject.RelationKeys.Documents,
			};

			public ProcessAssignmentLinksAndParamsChangeManager(AssignmentReference reference) : base(reference)
			{ }

			public override bool CanChangeLink(ProcessAssignmentReferenceObject assignment, LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
			{
				// System links are refused outright when changes are disabled; any other link goes
				// to the base check.
				if (assignment.IsDisabledChanges() && _systemLinks.Contains(link.LinkGroup.Guid))
					return false;

				return base.CanChangeLink(assignment, link, addObject, removeObject);
			}

			public override bool CanChangeParameter(ProcessAssignmentReferenceObject assignment, Parameter parameter, object newValue)
			{
				Guid key = parameter.ParameterInfo.Guid;

				// Start and end dates are decided entirely here, without the base check or the
				// system-parameter lock.
				if (key == FieldKeys.StartDate)
				{
					return ValidateChangeStartDate(assignment, false);
				}

				if (key == FieldKeys.EndDate)
				{
					return ValidateChangeEndDate(assignment, false);
				}

				if (key == FieldKeys.Status)
				{
					// parameter.Value still holds the current status, because this runs before the
					// new value is applied.
					AssignmentStatus oldValue = (AssignmentStatus)parameter.Value;
					AssignmentStatus newStatus = (AssignmentStatus)newValue;

					// For non-system connections, leaving Draft is refused and moving into Draft
					// is allowed at once, skipping the transition table and the base check. System
					// connections go through the table.
					if (!assignment.Reference.Connection.IsSystem)
					{
						if (oldValue == AssignmentStatus.Draft)
							return false;

						if (newStatus == AssignmentStatus.Draft)
							return true;
					}

					if (!CanChangeStatus(oldValue, newStatus))
						return false;
				}

				if (assignment.IsDisabledChanges() && _systemParameters.Contains(parameter.ParameterInfo.Guid))
					return false;

				return base.CanChangeParameter(assignment, parameter, newValue);
			}

			private static bool ValidateChangeStartDate(AssignmentReferenceObject assignment, bool throwOnError = true)
			{
				// The start date can be set only on an assignment that has not been saved yet.
				if (assignment.IsAdded)
					return true;

				if (throwOnError)
					throw new InvalidOperationException(DOCs.Resources.Strings.Messages.ChangeSentAssignmentPropertyError);

				return false;
			}
			protected static bool ValidateChangeEndDate(AssignmentReferenceObject assignment, bool throwOnError = true)
			{
				// After the first save only the author can change the end date.
				if (!assignment.IsAdded && assignment.SystemFields.AuthorId != assignment.Reference.Connection.ClientView.UserId)
				{
					if (throwOnError)
						throw new InvalidOperationException(DOCs.Resources.Strings.Messages.ChangeSentAssignmentEndDateError);

					return false;
				}

				return true;
			}
			
			internal static bool CanChangeStatus(AssignmentStatus value, AssignmentStatus newValue)
			{
				// Transition table keyed by the old status, with some targets given as enum
				// ranges. Example: InProgress may go to any status from Completed through
				// NeedElaboration, while Suspended may only return to InProgress or be Cancelled.
				// Completed, Cancelled, Rejected and any unlisted old status allow nothing, and
				// keeping the same status is false unless a range includes it.
				switch (value) // упр из ProcessAssignment
				{
					case AssignmentStatus.Draft:
						if (newValue >= AssignmentStatus.New && newValue <= AssignmentStatus.InProgress)
							return true;
						break;

					case AssignmentStatus.New:
						if (newValue == AssignmentStatus.InProgress || newValue == AssignmentStatus.Completed || newValue == AssignmentStatus.Cancelled || newValue == AssignmentStatus.Rejected)
							return true;
						break;

					case AssignmentStatus.InProgress:
						if (newValue >= AssignmentStatus.Completed && newValue <= AssignmentStatus.NeedElaboration)
							return true;
						break;

					case AssignmentStatus.Suspended:
						if (newValue == AssignmentStatus.InProgress || newValue == AssignmentStatus.Cancelled)
							return true;
						break;

					case AssignmentStatus.NeedElaboration:
						if (newValue >= AssignmentStatus.Completed && newValue <= AssignmentStatus.Cancelled)
							return true;
						break;
				}

				return false;
			}
		}
	}
}
