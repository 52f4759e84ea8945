/*
 * Models the executor entries of an assignment, each belonging to an assignment as its master
 * object. CanChangeParameter and CanChangeLink grant wider rights on a system connection
 * (isEvreTro), otherwise mostly to the assignment's author while it is a draft. After a status
 * change, OnParameterChanged stamps dates under a short-lived permission and forwards every change
 * to the assignment. The reference, factory and class types load the fields and relation and
 * restrict creation.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using Str = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Assignments
{
	public class AssignmentExecutorReferenceObject : SpecialReferenceObject<AssignmentExecutorsReference>
	{
		/// <summary>
		/// Fixed at construction from the connection's IsSystem flag. It lifts the author-and-draft
		/// checks on name, executor link and dates, as well as the Draft limits on status.
		/// </summary>
		private readonly bool isEvreTro;
		/// <summary>
		/// Set only inside OnParameterChanged for a status change. While set, AcceptDate and
		/// CompleteDate may change, but only to exactly this value.
		/// </summary>
		private DateTime? changeDateAccess;

		public AssignmentStatus StatusType { get { return (AssignmentStatus)Status.Value; } set { Status.Value = (int)value; } }
		public AssignmentReferenceObject Assignment { get { return (AssignmentReferenceObject)MasterObject; } }

		#region Edit events

		protected override bool OnBeginingChanges()
		{
			// Executor edits need the owning assignment to be in edit mode first; with no master
			// object the check is skipped.
			if (MasterObject != null && !MasterObject.Changing)
				throw new InvalidOperationException(string.Format(Str::Messages.AssignmentNotInEditModeError, MasterObject));

			return base.OnBeginingChanges();
		}

		protected override bool OnDeleting()
		{
			// Deletion is allowed only for the author of a draft assignment; otherwise it throws
			// rather than returning false.
			if (IsAutorEditingDraft())
				return true;

			throw new InvalidOperationException(string.Format(Str::Messages.CannotDeleteExecutorError));
		}

		#endregion

		public override bool CanChangeParameter(Parameter p, object newValue)
		{
			Guid guid = p.ParameterInfo.Guid;
			if (guid == AssignmentExecutorReferenceObject.FieldKeys.Name)
				return isEvreTro || IsAutorEditingDraft();

			if (guid == AssignmentExecutorReferenceObject.FieldKeys.Status)
			{
				AssignmentStatus oldStatus = (AssignmentStatus)p.Value;
				AssignmentStatus newStatus = (AssignmentStatus)newValue;

				// A non-evretro can never move an executor out of Draft, but can always move
				// it back to Draft; other transitions follow the assignment's status rules.
				if (!isEvreTro)
				{
					if (oldStatus == AssignmentStatus.Draft)
						return false;

					if (newStatus == AssignmentStatus.Draft)
						return true;
				}

				// Example: a non-system change from InProgress to Completed reaches this line,
				// while Draft to InProgress was refused above and InProgress to Draft was allowed
				// above.
				return AssignmentReferenceObject.CanChangeStatus(oldStatus, newStatus);
			}

			if (guid == AssignmentExecutorReferenceObject.FieldKeys.PercentComplete)
				return AssignmentReferenceObject.CanChangePercentComplete(StatusType, (double)newValue);

			// Example: OnParameterChanged sets changeDateAccess to today and then writes
			// AcceptDate = today. The values match, so a non-system user passes; any other date,
			// or a write outside that window, is refused.
			if (guid == AssignmentExecutorReferenceObject.FieldKeys.AcceptDate || guid == AssignmentExecutorReferenceObject.FieldKeys.CompleteDate)
				return isEvreTro || (changeDateAccess.HasValue && changeDateAccess.Value == (DateTime)newValue);

			return base.CanChangeParameter(p, newValue);
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			if (p.ParameterInfo.Guid == AssignmentExecutorReferenceObject.FieldKeys.Status)
			{
				try
				{
					// StatusType here is the value just set. Writing the dates below calls
					// CanChangeParameter again, which is why changeDateAccess is set first and
					// cleared in finally.
					DateTime today = DateTime.Now;
					changeDateAccess = today;

					switch (StatusType)
					{
						case AssignmentStatus.InProgress:
							AcceptDate.Value = today;
							break;

						case AssignmentStatus.Completed:
							// Completing forces PercentComplete to 1, that is 100 percent, before
							// stamping CompleteDate.
							PercentComplete.Value = 1d;
							CompleteDate.Value = today;
							break;
					}
				}
				finally
				{
					changeDateAccess = null;
				}
			}

			((AssignmentReferenceObject)MasterObject).OnExecutorParameterChanged(this, p, oldValue);
		}

		public override bool CanChangeLink(LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
		{
			// Changing the linked user follows the same rule as changing Name.
			if (link.LinkGroup.Guid == AssignmentExecutorReferenceObject.RelationKeys.Executor)
				return isEvreTro || IsAutorEditingDraft();

			return base.CanChangeLink(link, addObject, removeObject);
		}

		protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
		{
			base.OnLinkChanged(link, addedObject, removedObject);

			// Keeps Name in step with the linked executor: its text form, or an empty string when
			// no object was added.
			if (link.LinkGroup.Guid == AssignmentExecutorReferenceObject.RelationKeys.Executor)
				Name.Value = addedObject?.ToString() ?? string.Empty;
		}

		private bool IsAutorEditingDraft()
		{
			// True only when the current client user authored this executor and the owning
			// assignment is still a draft.
			return SystemFields.AuthorId == Reference.Connection.ClientView.UserId && Assignment.IsDraft;
		}

		internal AssignmentExecutorReferenceObject(AssignmentExecutorsReference reference)
			: base(reference)
		{
			isEvreTro = reference.Connection.IsSystem;
		}

		public AssignmentExecutorsType Class { get { return (AssignmentExecutorsType)base.Class; } }

		public StringParameter Name { get { return (StringParameter)this[FieldKeys.Name]; } }
		public Int32Parameter Status { get { return (Int32Parameter)this[FieldKeys.Status]; } }
		public DateTimeParameter AcceptDate { get { return (DateTimeParameter)this[FieldKeys.AcceptDate]; } }
		public DateTimeParameter CompleteDate { get { return (DateTimeParameter)this[FieldKeys.CompleteDate]; } }
		public PercentParameter PercentComplete { get { return (PercentParameter)this[FieldKeys.PercentComplete]; } }
		/// <summary>
		/// Reads the Executor relation as a User, giving null when the linked object is not a User.
		/// </summary>
		public User Executor
		{
			get
			{
				return GetObject(RelationKeys.Executor) as User;
			}
			set
			{
				SetLinkedObject(RelationKeys.Executor, value);
			}
		}

		/// <summary>
		/// Guids that identify the executor's parameters; LoadRequiredParameters requests the same
		/// five.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("3162049c-8927-4a5d-b938-6d70724fbf66");
			public static readonly Guid Status = new Guid("9995e51d-bc01-42a7-b7ee-669a27d1c512");
			public static readonly Guid AcceptDate = new Guid("4eaa8f23-a714-4fd6-94f4-5d960d3914c7");
			public static readonly Guid CompleteDate = new Guid("1d638830-34bf-422e-a73b-91050b9eecc2");
			public static readonly Guid PercentComplete = new Guid("8b0ad9e7-d469-4c97-9a59-3e27150cac74");
		}

		public class RelationKeys
		{
			public static readonly Guid Executor = new Guid("6f7bbfae-461d-4df2-abfb-86ff70c3312b");
		}
	}

	public class AssignmentExecutorsReference : SpecialReference<AssignmentExecutorReferenceObject>
	{
		public class Factory : SpecialReferenceFactory<AssignmentExecutorsReference, AssignmentExecutorsTypes>
		{
            /// <summary>
            /// Requests all five executor fields and the Executor relation in the load settings.
            /// </summary>
            override public void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
            {
                settings.AddParameters(new Guid[] {
					AssignmentExecutorReferenceObject.FieldKeys.Name,
					AssignmentExecutorReferenceObject.FieldKeys.Status,
					AssignmentExecutorReferenceObject.FieldKeys.PercentComplete,
					AssignmentExecutorReferenceObject.FieldKeys.AcceptDate,
					AssignmentExecutorReferenceObject.FieldKeys.CompleteDate
				});

                settings.AddRelation(AssignmentExecutorReferenceObject.RelationKeys.Executor);
            }

			internal Factory()
			{
			}

			public override AssignmentExecutorsReference CreateReference(ParameterGroup masterGroup)
			{
				return new AssignmentExecutorsReference(masterGroup);
			}

			public override AssignmentExecutorsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new AssignmentExecutorsTypes(masterGroup);
			}
		}

		protected override bool ValidateNewReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, Model.Classes.ClassObject classObject, bool throwOnError, bool? parentObjectExists = null)
		{
			// After base validation succeeds, a non-system connection may add executors only while
			// the master object is itself newly added. Otherwise this throws, even when
			// throwOnError is false.
			bool r = base.ValidateNewReferenceObject(prototype, parentObject, classObject, throwOnError, parentObjectExists);
			if (r && !Connection.IsSystem && !LinkInfo.MasterObject.IsAdded)
				throw new ArgumentException(string.Format(Str::Messages.CreateObjectsOfTypeDeniedError, classObject.Name), "classObject");
			return r;
		}

		private AssignmentExecutorsReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		public AssignmentExecutorsTypes Classes { get { return (AssignmentExecutorsTypes)base.Classes; } }

		protected override AssignmentExecutorReferenceObject CreateReferenceObjectForClass(Model.Classes.ClassObject classObject)
		{
			AssignmentExecutorsType type = classObject as AssignmentExecutorsType;
			if (type == null)
				return null;

			return new AssignmentExecutorReferenceObject(this);
		}
	}

	public class AssignmentExecutorsType : SelroLia.DOCs.Model.Classes.ClassObject
	{
		internal AssignmentExecutorsType(AssignmentExecutorsTypes owner)
			: base(owner)
		{
		}

		public AssignmentExecutorsTypes Classes { get { return (AssignmentExecutorsTypes)base.Classes; } }
		public bool IsAssignmentExecutor { get { return IsInherit(AssignmentExecutorsTypes.Keys.AssignmentExecutor); } }
	}

	public class AssignmentExecutorsTypes : SelroLia.DOCs.Model.Classes.SpecialClassTree<AssignmentExecutorsType>
	{
		internal AssignmentExecutorsTypes(ParameterGroup group)
			: base(group)
		{
		}

		public AssignmentExecutorsType AssignmentExecutor { get { return Find(Keys.AssignmentExecutor); } }

		protected override AssignmentExecutorsType CreateClassObject(Guid classGuid)
		{
			// Every class guid maps to the same type; the guid is not used here.
			return new AssignmentExecutorsType(this);
		}

		public class Keys
		{
			public static readonly Guid AssignmentExecutor = new Guid("d08681b4-ac58-457b-9332-b78f2c7ada8f");
		}
	}
}
