/*
 * Represents a procedure step that waits for a user's decision. Its stored settings are the menu
 * caption, the deny mode, the command placement, the duration, the duration exception and the
 * merge flag. Its links are the users with access and a calendar. All of these are read through
 * typed accessors keyed by the GUIDs in the nested Fields and Relations classes. At run time,
 * CheckIsDeny resolves the effective user set through an event context built for an active action.
 * Exit clears the cached active actions, packs the chosen objects, transitions and comment into an
 * ExitWaitActionContextData and fires the exit event. ResetEntries and ChangeEntry keep the
 * duration-exception GUID consistent with the procedure's entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Calendar;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Processes.Dialogs;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Variables;
 
namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Reports itself as a step where a user decides and which supports solutions. It satisfies
	/// ISupportDialogs by forwarding to its owner procedure and its own dialog collection.
	/// </summary>
	public class WaitActionObject : 
		StateObject,
		ISupportDialogs
	{
		#region Constructors

		internal WaitActionObject(StateReference reference)
			: base(reference)
		{
		}

		#endregion
		#region Properties

		public override bool IsUserDecides => true;
		public override bool SupportSolutions => true;
 
		#endregion
		
		#region Fields
 
		/// <summary>
		/// Each parameter accessor indexes ParameterValues by its field GUID and hard-casts the
		/// result, so a parameter of another type throws InvalidCastException.
		/// </summary>
		public SelroLia.DOCs.Model.Parameters.StringParameter MenuName
		{
			get { return (SelroLia.DOCs.Model.Parameters.StringParameter)(ParameterValues[WaitActionObject.Fields.MenuName]); }
		}
 
		public SelroLia.DOCs.Model.Parameters.Int32Parameter MenuDeny
		{
			get { return (SelroLia.DOCs.Model.Parameters.Int32Parameter)(ParameterValues[WaitActionObject.Fields.MenuDeny]); }
		}
 
        #endregion

        #region Relations

 
		/// <summary>
		/// Casts the to-many link manager to its OneToManyRelation form and indexes it by the
		/// relation GUID.
		/// </summary>
		public SelroLia.DOCs.Model.References.Links.OneToManyRelation UsersAccessLink
		{
			get { return ((SelroLia.DOCs.Model.References.Links.RelationManager<SelroLia.DOCs.Model.References.Links.OneToManyRelation>)Links.ToMany)[WaitActionObject.Relations.UsersAccess]; }
		}

		public SelroLia.DOCs.Model.Parameters.BooleanParameter MergeWhenAddObjects
		{
			get { return (SelroLia.DOCs.Model.Parameters.BooleanParameter)(ParameterValues[WaitActionObject.Fields.MergeWhenAddObjects]); }
		}

		/// <summary>
		/// Filters the current link contents down to user reference objects and builds a new array
		/// on every call; StorageUsersAccess reads the stored links instead.
		/// </summary>
		public SelroLia.DOCs.Model.References.Users.UserReferenceObject[] UsersAccess
 => UsersAccessLink.OfType<SelroLia.DOCs.Model.References.Users.UserReferenceObject>().ToArray();

		public System.Collections.Generic.IEnumerable<SelroLia.DOCs.Model.References.Users.UserReferenceObject> StorageUsersAccess
 => this.GetStorageLinkedObjects<SelroLia.DOCs.Model.References.Users.UserReferenceObject>(WaitActionObject.Relations.UsersAccess);

		public SelroLia.DOCs.Model.Parameters.Int32Parameter CommandLocation
		{
			get { return (SelroLia.DOCs.Model.Parameters.Int32Parameter)(ParameterValues[WaitActionObject.Fields.CommandLocation]); }
		}

		/// <summary>
		/// Enum view over the integer parameter. Nothing checks the range, so an undefined stored
		/// integer comes back as an unnamed enum value.
		/// </summary>
		public CommandLocations CommandLocationType
		{
			get { return (CommandLocations)(CommandLocation.Value);}
			set { CommandLocation.Value = (int)value; }
		}

		public SelroLia.DOCs.Model.Parameters.DurationParameter Duration
		{
			get { return (SelroLia.DOCs.Model.Parameters.DurationParameter)(ParameterValues[WaitActionObject.Fields.Duration]); }
		}

		public SelroLia.DOCs.Model.Parameters.GuidParameter DurationException
		{
			get { return (SelroLia.DOCs.Model.Parameters.GuidParameter)(ParameterValues[WaitActionObject.Fields.DurationException]); }
		}

		/// <summary>
		/// Yields null when the linked object is missing or is not a calendar, because of the as
		/// cast.
		/// </summary>
		public SelroLia.DOCs.Model.References.Calendar.CalendarReferenceObject Calendar
		{
			get { return GetObject(WaitActionObject.Relations.Calendar) as SelroLia.DOCs.Model.References.Calendar.CalendarReferenceObject; }
			set { SetLinkedObject(WaitActionObject.Relations.Calendar, value); }
		}

		public SelroLia.DOCs.Model.References.Calendar.CalendarReferenceObject StorageCalendar
 => this.GetStorageLinkedObject<SelroLia.DOCs.Model.References.Calendar.CalendarReferenceObject>(WaitActionObject.Relations.Calendar);
 
		#endregion
	    	#region Validation

		/// <summary>
		/// Adding the step's GUID to checkedItems stops repeated visits. When Add returns false,
		/// the step was already checked and Success is returned with no details.
		/// </summary>
		internal override SelroLia.DOCs.Model.Processes.Objects.Rules.CheckRuleResult IsMainParametersSet(HashSet<Guid> checkedItems, Dictionary<Guid, Boolean> checkedData)
		{
			if (!checkedItems.Add(Guid))
				return SelroLia.DOCs.Model.Processes.Objects.Rules.CheckRuleResult.Success;

			var details = new List<SelroLia.DOCs.Model.Processes.Objects.Rules.FailureRuleResultDetail>();
			// Reports an empty user list only when deny mode is on, no users are stored, and
			// neither the relation nor MenuDeny has a value from GetParameterValue. For example,
			// MenuDeny 1 with no stored or bound users yields one EmptyToManyRelationResultDetail.
			if (MenuDeny.Value != 0 && !StorageUsersAccess.Any() 
			                        && GetParameterValue(this, WaitActionObject.Relations.UsersAccess) == null && GetParameterValue(this, WaitActionObject.Fields.MenuDeny) == null)
			{
				details.Add(new EmptyToManyRelationResultDetail(this, UsersAccessLink.LinkGroup));
			}

			return SelroLia.DOCs.Model.Processes.Objects.Rules.CheckRuleResult.Get(details);
		}

		#endregion

		#region Methods

		/// <summary>
		/// A value bound in the event context for MenuName takes precedence over the stored
		/// MenuName parameter. Null, empty or whitespace-only results come back as String.Empty.
		/// </summary>
		public string GetVariableCaption(SelroLia.DOCs.Model.References.ActiveAction.ActiveActionReferenceObject activeActionReferenceObject)
		{
			var data = new SelroLia.DOCs.Model.Processes.Events.Contexts.Data.StateContextData(this, activeActionReferenceObject);
			var context = new SelroLia.DOCs.Model.Processes.Events.Contexts.EventContext(this, data);
			var menuName = Fields.MenuName;
			var value = context.ExistParameterValue(this, menuName) ? (string)context.GetParameterValue(this, menuName) : MenuName;
			if (!String.IsNullOrWhiteSpace(value))
				return value;
			return String.Empty;
		}
 
        /// <summary>
        /// True means the user may not run the action. Null arguments throw. An active action with
        /// no stored process denies everyone. In debug mode, only the process owner is allowed.
        /// </summary>
        public bool CheckIsDeny(ActiveActionReferenceObject activeAction, User user)
        {
            if (activeAction == null)
                throw new ArgumentNullException(nameof(activeAction));
            if (user == null)
                throw new ArgumentNullException(nameof(user));

            var process = activeAction.StorageProcess;
            if (process == null)
                return true;

			if (OwnerProcedure.IsDebugMode)
				return user != process.GetOwner();

            (process.ExtendedDataAdapter as ProcessExtendedDataAdapter)?.UnregisterExtendedDataManager();
            var data = new StateContextData(this, activeAction);
            var context = new EventContext(this, data);
            // The access list is read through the event context, so a value bound at run time can
            // replace the stored links.
            var userAccesses = context.GetToManyValue<UserReferenceObject>(this, Relations.UsersAccess);
            var author = userAccesses.FirstOrDefault(u => u.Guid == WorkflowRole.Author);
            // Direct users are taken as they are. Non-user entries are expanded to their internal
            // users, leaving out disconnected users.
            var collection = userAccesses.OfType<User>()
				.Union(userAccesses.Where(o => o.IsUser == false).SelectMany(o => o.GetAllInternalUsers(false)
                        .Where(u => u.Class.IsDisconnectedUser == false)));
			// If the Author role is listed and the process is a workflow, the users assigned to
			// that role in the workflow are added too.
			if (author != null && process is WorkflowReferenceObject workflow)
                collection = collection.Union(workflow.GetRoleExecutorsData()
                    .Where(e => e.Role.Guid == author.Guid)
                    .Select(e => e.User));

            collection = collection.Distinct();
            // MenuDeny 0 makes the list a deny list: a listed user gets true. Any other value
            // makes it an allow list: with MenuDeny 1, a user outside the collection gets true.
            if (MenuDeny.Value == 0)
            {
                if (collection.Contains(user))
                    return true;
            }
            else
            {
                if (!collection.Contains(user))
                    return true;
            }
            return false;
        }		
 
		/// <summary>
		/// Clears DurationException to Guid.Empty when its value is not among the given entries.
		/// isNewChange records whether this call opened the change session. Only in that case does
		/// the call end the session, or cancel it on failure, leaving an outer session to its
		/// caller.
		/// </summary>
		public override void ResetEntries(IEnumerable<Guid> set)
		{
			var isNewChange = !Changing;
			try
			{
       			if (!set.Contains(DurationException.Value))
				{
					if (!Changing)
						BeginChanges(false);
					DurationException.Value = Guid.Empty;
				}
				if (isNewChange && Changing)
					EndChanges();
			}
		   	catch
			{
				if (isNewChange && Changing)
					CancelChanges();
				throw;
			}
		}

		/// <summary>
		/// After the base remap, moves DurationException from oldGuid to newGuid when it points at
		/// oldGuid. The change session is handled the same way as in ResetEntries.
		/// </summary>
		public override void ChangeEntry(Guid oldGuid , Guid newGuid)
		{
			base.ChangeEntry(oldGuid , newGuid);

			var isNewChange = !Changing;
			try
			{
       			if (DurationException.Value == oldGuid)
				{
					if (!Changing)
						BeginChanges(false);
					DurationException.Value = newGuid;
				}
				if (isNewChange && Changing)
					EndChanges();
			}
			catch
			{
				if (isNewChange && Changing)
					CancelChanges();
				throw;
			}
		}

		/// <summary>
		/// Convenience overload that passes no next-user choices.
		/// </summary>
		public bool Exit(ActiveActionReferenceObject activeAction, IReadOnlyCollection<ReferenceObject> objects, IReadOnlyCollection<Guid> transitions, User user, String comment, ProcessVariableCollection variablesChanges)
			=> Exit(activeAction, objects, transitions, null, user, comment, variablesChanges);

		/// <summary>
		/// Returns false with no side effects when the active action is missing, belongs to a
		/// different step, or no objects are given. The active-action cache is cleared before the
		/// exit event runs.
		/// </summary>
		public bool Exit(ActiveActionReferenceObject activeAction, IReadOnlyCollection<ReferenceObject> objects, IReadOnlyCollection<Guid> transitions, IReadOnlyCollection<NextUserInfo> nextUsers, User user, String comment, ProcessVariableCollection variablesChanges)
		{
			// Невозможно подтвердение действия
			if (activeAction == null || activeAction.StepGuid != Guid || objects.IsNullOrEmpty())
				return false;

			ActiveActionsReference.ClearCachedActiveActionsForObjects(Reference.Connection);
			var data = CreateExitStateContextData(this, activeAction, objects, transitions, nextUsers, user, comment, variablesChanges);
			return DoEventAction(data, ExitEventName);
		}
        
        /// <summary>
        /// Applies the same guards to context data the caller has already built, then fires the
        /// same exit event.
        /// </summary>
        public bool Exit(ExitWaitActionContextData data)
        {
			if (data is null  || data.ActiveAction is null || data.ActiveAction.StepGuid != Guid || data.Objects.IsNullOrEmpty())
				return false;

			ActiveActionsReference.ClearCachedActiveActionsForObjects(Reference.Connection);
			return DoEventAction(data, ExitEventName);
        }

		/// <summary>
		/// Builds the base exit data with no next objects, local changes or comment infos. It then
		/// adds each object as ObjectInfo with both flags set, and assigns the comment only when it
		/// is non-empty.
		/// </summary>
		protected virtual SelroLia.DOCs.Model.Processes.Events.Contexts.Data.StateContextData CreateExitStateContextData(StateObject state, SelroLia.DOCs.Model.References.ActiveAction.ActiveActionReferenceObject activeAction, IReadOnlyCollection<ReferenceObject> objects, IReadOnlyCollection<Guid> transitions, IReadOnlyCollection<NextUserInfo> nextUsers, User executor, String comment, ProcessVariableCollection variablesChanges)
		{
			var data = CreateExitStateContextData(this, activeAction, transitions, null, nextUsers, variablesChanges, null, executor, null) as ExitWaitActionContextData;
			foreach (var reference in objects)
			{
				data.Objects.Add(ObjectInfo.Create(reference, true, true));
			}
			if (!String.IsNullOrEmpty(comment))
			{
				data.Comment = comment;
			}

			return data;
		}

		/// <summary>
		/// Starts with an empty object array that the caller fills. Transition and next-user
		/// collections are copied through TakeList only when they are non-null. MakeDecisionTime is
		/// local time.
		/// </summary>
		protected override SelroLia.DOCs.Model.Processes.Events.Contexts.Data.StateContextData CreateExitStateContextData(StateObject state, SelroLia.DOCs.Model.References.ActiveAction.ActiveActionReferenceObject activeAction, IReadOnlyCollection<Guid> transitions, IReadOnlyCollection<ObjectInfo> nextObjects, IReadOnlyCollection<NextUserInfo> nextUsers, ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges, User executor, IReadOnlyCollection<CommentInfo> comments)
			=> new ExitWaitActionContextData(state as WaitActionObject, activeAction, executor, Array.Empty<ReferenceObject>())
			{
				TransitionGuids = transitions?.TakeList(),
				NextUsers = nextUsers?.TakeList(),
				VariableChanges = variableChanges,
				LocalVariableChanges = localVariableChanges,
				Executor = executor,
				Comments = CommentInfo.Check(comments),
				MakeDecisionTime = DateTime.Now
			};

		#endregion

		#region ISupportDialogs

		/// <summary>
		/// Explicit interface members, visible only through an ISupportDialogs reference.
		/// </summary>
		ProcedureReferenceObject ISupportDialogs.Procedure => this.OwnerProcedure;
		DialogUsingCollection ISupportDialogs.Dialogs => this.Dialogs;

		#endregion
 
		/// <summary>
		/// GUID keys into ParameterValues. Each one must match the stored parameter definition, or
		/// the accessors fail to find values.
		/// </summary>
		public class Fields
		{
 			/// Текст имени пункта меню, отображаемого
 			/// пользователю при выполнении действия.
			public static readonly Guid MenuName = new Guid ("12a0ebae-ea05-434e-9d16-b2edf5f2c81a");
			/// <summary>
			/// Zero versus nonzero decides deny-list or allow-list behaviour in CheckIsDeny, and
			/// whether validation requires users.
			/// </summary>
			public static readonly Guid MenuDeny = new Guid ("20748cab-5efc-4bce-be95-2a72b8fbbd64");
 			/// Задает поведение действия в окнах программы.
			public static readonly Guid CommandLocation = new Guid ("42c3c605-2e26-43b0-a528-8314ec070255");
 			/// Определяет возможность автовключения измененных или вновь добавленных объектов
			public static readonly Guid MergeWhenAddObjects = new Guid ("9d92e3b1-20e9-403a-bf2a-0dcf8c6802c3");
 			/// Задает длительность действия.
			public static readonly Guid Duration = new Guid ("2e136196-cd26-4186-a98a-69a54ff4bb88");
			/// <summary>
			/// Holds an entry GUID that ResetEntries and ChangeEntry keep in step with the
			/// procedure's entries.
			/// </summary>
			public static readonly Guid DurationException = new Guid ("6cfe6b4c-57cb-4b72-a24a-5160b245aa46");
		}

		public class Relations
		{
			/// <summary>
			/// Links to users or to entries that CheckIsDeny expands into users, including the
			/// workflow Author role.
			/// </summary>
			public static readonly Guid UsersAccess = new Guid ("125d505c-1f9e-405f-bfef-1dfd7d1888e9");
 			/// Выполнение действия засчитывается согласно календарю.
			public static readonly Guid Calendar = new Guid ("187ce987-4fe0-4f12-96da-3f4ad765c2aa");
		}
	}
}
