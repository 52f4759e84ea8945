/*
 * Works out which users execute a process state, which documents travel with it, and how a
 * subprocess is started from a state, on behalf of the process event handlers. Executor lookup
 * first dispatches on the concrete state type. Predefined executors stored on the process can then
 * take precedence over the users linked to the state, which may be expanded through roles.
 * Subprocess launch goes through RunSubprocess, which builds an InitiateWorkflowContext via
 * GenerateSubprocessContext and SetSubprocessVariables and then asks the target business procedure
 * to create the process. Failures are offered to EventsManager.Exceptions first and rethrown only
 * when that handler reports it did not take them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal static class EventHandlerHelper
	{
		#region Methods

		/// <summary>
		/// Dispatches to the overload for the runtime type of the state; any other state type,
		/// including null, reaches the NotSupportedException.
		/// </summary>
		public static List<User> GetExecutors(EventContext context, StateObject state, ProcessReferenceObject process)
		{
			switch (state)
			{
				case WorkObject work:
					return GetExecutors(context, work, process);
				case AgreementObject agreement:
					return GetExecutors(context, agreement, process);
				case ClientSideMacrosObject clientSideMacrosObject:
					return GetExecutors(context, clientSideMacrosObject, process);
				case ProcessInitiationObject runSubprocessState:
					return GetExecutors(context, runSubprocessState, process);
			}
			throw new NotSupportedException();
		}

		public static List<User> GetExecutors(EventContext context, WorkObject work, ProcessReferenceObject process)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (work == null)
				throw new ArgumentNullException(nameof(work));
			if (process == null)
				throw new ArgumentNullException(nameof(process));

			var users = new List<User>();

			// With ReUseExecutor, the executor predefined on the process for this state is tried
			// first.
			if (work.ReUseExecutor)
				GetExecutorsFromProcessData(users, work, process);

			// The state's own executors are consulted only when reuse is off or found nobody. For
			// example, a reusing work whose state has a predefined executor returns just that one
			// user and never reads its linked executors.
			if (!work.ReUseExecutor || users.Count == 0)
			{
				var executorsGuid = WorkObject.Relations.Executors;
				var usingRolesGuid = WorkObject.Fields.UsingRoles;

				// The check modes consult the predefined executor even when ReUseExecutor is
				// false, and fall back to the linked executors only when none was found; an
				// unknown mode throws.
				switch ((CheckExecutorType)(int)work.CheckExecutorType)
				{
					case CheckExecutorType.Simple:
						GetNativeExecutors(context, users, work, process, executorsGuid, usingRolesGuid);
						break;
					case CheckExecutorType.CheckUser:
					case CheckExecutorType.CheckAndDelegateUser:
						GetExecutorsFromProcessData(users, work, process);
						if (users.Count == 0)
							GetNativeExecutors(context, users, work, process, executorsGuid, usingRolesGuid);
						break;
					default:
						throw new NotImplementedException();
				}
			}

			return users;
		}

		public static List<User> GetExecutors(EventContext context, AgreementObject agreement, ProcessReferenceObject process)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (agreement == null)
				throw new ArgumentNullException(nameof(agreement));
			if (process == null)
				throw new ArgumentNullException(nameof(process));

			// Unlike works, agreements ignore predefined executors: the linked users are expanded
			// through roles and duplicates removed with Distinct.
			var users = context.GetToManyValue<UserReferenceObject>(agreement, AgreementObject.Relations.Executors);
			bool usingRoles = agreement.UsingRoles;

			return users
				.SelectMany(u => process.GetUsers(u, usingRoles))
				.Distinct()
				.ToList();
		}

		public static List<User> GetExecutors(EventContext context, ClientSideMacrosObject clientSideMacrosObject, ProcessReferenceObject process)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (clientSideMacrosObject == null)
				throw new ArgumentNullException(nameof(clientSideMacrosObject));
			if (process == null)
				throw new ArgumentNullException(nameof(process));

			var users = new List<User>();

			if (clientSideMacrosObject.ReUseExecutor)
				GetExecutorsFromProcessData(users, clientSideMacrosObject, process);

			if (!clientSideMacrosObject.ReUseExecutor || users.Count == 0)
			{
				var executorsGuid = ClientSideMacrosObject.Relations.Executors;
				var usingRolesGuid = ClientSideMacrosObject.Fields.UseRoles;

				GetNativeExecutors(context, users, clientSideMacrosObject, process, executorsGuid, usingRolesGuid);
			}

			return users;
		}

		public static List<User> GetExecutors(EventContext context, ProcessInitiationObject runSubprocessState, ProcessReferenceObject process)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));
			if (runSubprocessState == null)
				throw new ArgumentNullException(nameof(runSubprocessState));
			if (process == null)
				throw new ArgumentNullException(nameof(process));

			var users = context.GetToManyValue<UserReferenceObject>(runSubprocessState, ProcessInitiationObject.Relations.Executors);
			bool usingRoles = runSubprocessState.UsingRoles;

			return users
				.SelectMany(u => process.GetUsers(u, usingRoles))
				.Distinct()
				.ToList();
		}

		/// <summary>
		/// Returns true when there is at least one executor. Otherwise it raises a
		/// NoExecutorException through the events exception handler and returns false only if that
		/// handler accepted it; otherwise the exception propagates to the caller.
		/// </summary>
		internal static bool CheckExecutors(List<User> executors, StateContextData data, Guid noExecutorExceptionGuid = default)
		{
			if (executors.Count > 0)
				return true;

			var ex = new NoExecutorException(data.Process, data.State);
			if (!EventsManager.Exceptions.Throw(data, ex, false, noExecutorExceptionGuid))
				throw ex;

			return false;
		}

		internal static ObjectInfo[] GetDocuments(EventContext context, StateObject state)
		{
			// The procedure's documents always come first; state documents are appended and
			// duplicates are removed before conversion.
			var documents = state.OwnerProcedure.StorageDocuments.TakeList();

			if (state is ISupportDocuments supportDocuments)
			{
				// A parameter value set for the state replaces the state's stored documents, and
				// it may be either a sequence or a single reference object; a value of any other
				// type adds nothing.
				if (context.ExistParameterValue(state, supportDocuments.DocumentsLinkGuid))
				{
					var value = context.GetParameterValue(state, supportDocuments.DocumentsLinkGuid);

					if (value is IEnumerable documentsReferences)
						documents.AddRange(documentsReferences.OfType<ReferenceObject>());
					else if (value is ReferenceObject documentsReference)
						documents.Add(documentsReference);
				}
				else
				{
					documents.AddRange(supportDocuments.StorageDocuments);
				}
			}

			// Each document becomes an ObjectInfo created with both flags true; an empty list
			// yields the shared empty array.
			return documents.Count == 0
				? Array.Empty<ObjectInfo>()
				: documents
					.Distinct()
					.Select(document => ObjectInfo.Create(document, true, true))
					.ToArray();
		}

		/// <summary>
		/// Adds at most one user: the executor of the first predefined entry whose state guid
		/// equals this state's guid. A user the process cannot resolve, or one already in the list,
		/// is skipped.
		/// </summary>
		internal static void GetExecutorsFromProcessData(List<User> executors, StateObject state, ProcessReferenceObject process)
		{
			var predefinedExecutors = process.PredefinedExecutors;
			if (predefinedExecutors.Length == 0)
				return;

			var stateGuid = state.Guid;
			var predefinedExecutor = predefinedExecutors.FirstOrDefault(pe => (Guid)pe.State == stateGuid);
			if (predefinedExecutor == null)
				return;

			var user = process.GetUser(predefinedExecutor.StorageExecutor);
			if (user != null && !executors.Contains(user))
				executors.Add(user);
		}

		private static void GetNativeExecutors(EventContext context, List<User> executors, StateObject state, ProcessReferenceObject process, Guid executorsGuid, Guid usingRolesGuid)
		{
			// A parameter value overrides the to-many link. If the parameter exists but its value
			// is null, the result is empty and the link is not used as a fallback.
			var users = context.ExistParameterValue(state, executorsGuid)
				? ((IEnumerable)context.GetParameterValue(state, executorsGuid))?.OfType<UserReferenceObject>().ToArray() ?? Array.Empty<UserReferenceObject>()
				: state.Links.ToMany[executorsGuid].Objects.OfType<UserReferenceObject>().ToArray();
			// The roles flag is read from the field named by usingRolesGuid, so each state type
			// supplies its own field guid.
			var usingRoles = state[usingRolesGuid].GetBoolean();

			foreach (var user in users)
			{
				foreach (var u in process.GetUsers(user, usingRoles))
				{
					if (!executors.Contains(u))
						executors.Add(u);
				}
			}
		}

		internal static void SaveData(this ActiveActionData activeActionData, ProcessActionContextData data)
		{
			// The lock object is keyed by process and active action guids, so saves for the same
			// pair are serialized; a failed save throws.
			lock (ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
			{
				if (!ActiveActionManager.TrySaveData(data.ActiveAction, activeActionData))
					throw new InvalidOperationException();
			}
		}
		
		internal static bool RunSubprocess(ProcessMailData data, CreateProcessContext context)
		{
			var process = data.Process;
			var activeAction = data.ActiveAction;
			// The cast throws if the state is not a ProcessInitiationObject, so the null check
			// only covers a missing state.
			var runSubprocessState = (ProcessInitiationObject)data.State;
			if (process == null || activeAction == null || runSubprocessState == null)
				return false;

			if (!(activeAction.GetData() is ActiveActionRunSubprocessData activeActionData))
				return false;

			var transitionState = activeActionData.EntryState;
			var routingTable = context.ObjectsRoutingTable;

			// The entry state must be the value of some transition entry in the routing table;
			// otherwise nothing is started.
			if (transitionState == null || !routingTable.OfType<TransitionRoutingTableObject>().Any(to => to.Value == transitionState))
				return false;

			var currentUser = context.Connection.ClientView.GetUser();
			// The current user is registered as executor of the active action for this state
			// before the subprocess is created.
			EventsManager.Executors.Register(activeAction, currentUser.Guid, data.StateGuid, Guid.Empty);

			var contextVariables = (context as CreateWorkflowContext)?.Variables;
			// Variables coming from the creation context are merged into the collection returned
			// by Clone, and that collection is what the subprocess receives.
			var parentProcessVariables = process.Variables.Clone();
			if (contextVariables != null)
			{
				var destinationProcedure = process.StorageProcedure;
				contextVariables.Context.SetOwnerProcedure(destinationProcedure);

				var destinationCollection = contextVariables.GetRelatedCollection(transitionState.OwnerProcedure);
				var sourceCollection = parentProcessVariables.GetRelatedCollection(transitionState.OwnerProcedure);
				destinationCollection.Context.SetFromSource(sourceCollection.Context);
				var values = destinationCollection.GetChanges(sourceCollection);
				if (values.HaveChanges)
					sourceCollection.Update(values);
			}

			var (ctx, businessProcedure) = GenerateSubprocessContext(runSubprocessState, process, activeAction, activeActionData, routingTable, parentProcessVariables);
			var contexts = (context as CreateWorkflowContext);
			if (contexts != null)
				ctx.CopyDataFrom(contexts);

			// Returning false is reserved for unmet preconditions; a failed creation throws
			// instead.
			if (!businessProcedure.CreateProcess(ctx))
				throw new InvalidOperationException(Resources.Strings.Texts.CreateProcessProcessExceptionText);

			return true;
		}

		internal static (InitiateWorkflowContext context, BusinessProcedureReferenceObject procedure) GenerateSubprocessContext(ProcessInitiationObject runSubprocessState, ProcessReferenceObject process, ActiveActionReferenceObject activeAction, ActiveActionData activeActionData, RoutingTable routingTable, ProcessVariableCollection variables)
		{
			// An independent run never counts as launched. Otherwise the state's IsWait decides.
			// For example, IndependentRun false with IsWait false gives launched false.
			var subprocessIsWait = !runSubprocessState.IndependentRun.GetBoolean();
			var launched = subprocessIsWait ? (bool)runSubprocessState.IsWait : false;

			var fromProcedure = process.StorageProcedure;
			// Only business procedures can be started; any other stored procedure throws with the
			// state's text as the message.
			var procedure = runSubprocessState.StorageProcedure as BusinessProcedureReferenceObject ?? throw new InvalidOperationException(runSubprocessState.ToString());

			ProcedureLoadSettings.Load(procedure);

			// A parent active action and comments are passed on only for a dependent run, which
			// links the subprocess back to the waiting parent.
			var context = new InitiateWorkflowContext(procedure)
			{
				ObjectsRoutingTable = routingTable,
				ParentActiveAction = subprocessIsWait
					? activeAction
					: null,
				ParentProcessActionGuid = activeActionData.ActionGuid,
				LocalVariables = activeActionData.Variables,
				Comments = subprocessIsWait
					? activeActionData.Comments
					: null,
				ContextState = runSubprocessState,
				ContextProcedure = runSubprocessState.OwnerProcedure
			};

			// The launched value is passed as isWait, so the parent link in the variables depends
			// on both IndependentRun and IsWait.
			SetSubprocessVariables(context, variables, process, runSubprocessState, launched);

			context.CopyUsedExecutorsFrom(process as WorkflowReferenceObject);

			// Predefined executors are remapped to the states of the parent procedure that have an
			// active executor, matched by guid; entries with no matching state are dropped.
			var predefinedExecutors = process.PredefinedExecutors;
			if (predefinedExecutors.Length > 0)
			{
				var states = fromProcedure.GetStatesWithActiveExecutor();
				foreach (var predefinedExecutor in predefinedExecutors)
				{
					if (states.TryGetValue((Guid)predefinedExecutor.State, out var state))
						context.PredefinedExecutors[state] = predefinedExecutor.StorageExecutor;
				}
			}

			return (context, procedure);
		}

		internal static void SetSubprocessVariables(CreateWorkflowContext context, ProcessVariableCollection variables, ProcessReferenceObject process, StateObject state, bool isWait = true)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			// InitializeVariables must run before anything below reads context.Variables.
			context.InitializeVariables();

			// With no variables or no related collection for the state, the main collection stays
			// as initialized and only the context settings below are applied.
			var variablesForState = variables?.GetRelatedCollection(state);
			if (variablesForState != null)
			{
				var mainCollection = context.Variables.GetMainRelatedCollection();
				mainCollection.Update(variablesForState);
				mainCollection.Context.SetParentProcessUsing(process.Guid, variablesForState);
			}

			context.Variables.Context.SetContextProcedure(process.StorageProcedure);
			context.Variables.Context.SetContextState(state);
			// For a non-waiting run the parent id is Guid.Empty, and the master process and
			// process-usage records are cleared so the subprocess stays detached.
			context.Variables.Context.ParentProcessID = (isWait ? process.Guid : Guid.Empty);
			if (!isWait)
			{
				context.Variables.MasterProcess = Guid.Empty;
				context.Variables.ClearProcessUsing();
			}
		}

		public static User GetSender(EventContext context, StateContextData data, Guid senderLinkGuid)
		{
			var state = data.State;
			// A sender parameter overrides the to-one link, and an unresolved sender falls back to
			// the process owner.
			var value = context.ExistParameterValue(state, senderLinkGuid)
				? context.GetParameterValue(state, senderLinkGuid) as UserReferenceObject
				: state.Links.ToOne[senderLinkGuid].GetObjectFromReference() as UserReferenceObject;

			return data.Process.GetUser(value) ?? data.Process.GetOwner();
		}

		/// <summary>
		/// Returns true when obj is null, or when it fails the reference check or the class check.
		/// An empty guid disables its own check; for example, both guids empty and a non-null obj
		/// give false.
		/// </summary>
		public static bool IsNotMatchObject(Guid referenceGuid, Guid objectType, ReferenceObject obj)
		{
			return !(CheckObjectByReference(referenceGuid, obj) && CheckObjectByType(objectType, obj));
		}

		private static bool CheckObjectByReference(Guid referenceGuid, ReferenceObject obj)
		{
			if (obj == null)
				return false;

			if (referenceGuid == Guid.Empty)
				return true;

			return obj.Reference.ParameterGroup.Guid == referenceGuid;
		}

		private static bool CheckObjectByType(Guid objectType, ReferenceObject obj)
		{
			var checkState = false;
			if (obj != null)
			{
				checkState = true;
				// IsInherit is used, so a class derived from objectType also matches.
				if (objectType != Guid.Empty && !obj.Class.IsInherit(objectType))
					checkState = false;
			}
			return checkState;
		}

		/// <summary>
		/// Validation stops at the first empty or unknown transition guid. In that case it returns
		/// false after the exception handler accepts the error, and the out set may already hold
		/// earlier transitions. Repeated guids collapse in the HashSet.
		/// </summary>
		public static bool TryGetTransitions(ExitStateContextData data, out HashSet<BranchObject> transitions)
		{
			transitions = new HashSet<BranchObject>();
			if (data.TransitionGuids.Count == 0)
			{
				var ex = new InvalidOperationException("Empty transition");
				if (!EventsManager.Exceptions.Throw(data, ex, false))
					throw ex;
				return false;
			}

			foreach (var transitionGuid in data.TransitionGuids)
			{
				if (transitionGuid == Guid.Empty)
				{
					var ex = new InvalidOperationException("transitionGuid == Guid.Empty");
					if (!EventsManager.Exceptions.Throw(data, ex, false))
						throw ex;
					return false;
				}
				var transition = data.State.BranchesReference.Find(transitionGuid);
				if (transition == null)
				{
					var ex = new InvalidOperationException("transition == null; guid = " + transitionGuid);
					if (!EventsManager.Exceptions.Throw(data, ex, false))
						throw ex;
					return false;
				}
				transitions.Add(transition);
			}
			return true;
		}

		#endregion
	}
}
