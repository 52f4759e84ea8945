/*
 * Keeps a notice's set of linked objects in step with the objects its actions change, and moves
 * the notice through the ReadyToApply, Applying and Applied states. Saving rebuilds the whole
 * linked set when the action list has changed, while the two Raise methods adjust it one object at
 * a time and fire OnActionChangingObjectChanged. Status changes are stored on the notice and, when
 * allowed, passed on to each action.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
	public class ModificationNoticeWithActionsReferenceObject : ModificationNoticeBaseReferenceObject
	{
		public event Action<ModificationNoticeWithActionsReferenceObject> OnActionChangingObjectChanged;

		internal ModificationNoticeWithActionsReferenceObject(ModificationNoticesReference reference) : base(reference)
		{
		}

		OneToManyLink LinkedObjectsLink => (OneToManyLink)Links.ToMany[Fields.LinkedObjects];

		OneToManyTable ActionObjectsLink => (OneToManyTable)Links.ToMany[ModificationNoticesReference.ActionsGroupGuid];

		/// <summary>
		/// Subclasses can return false to leave the statuses of actions untouched during every
		/// status change.
		/// </summary>
		protected virtual bool CanExecuteActions { get { return true; } }


		public ActionReferenceObject[] ActionObjects => ActionObjectsLink.Objects.OfType<ActionReferenceObject>().ToArray();

		protected override bool OnSaving()
		{
			if (!base.OnSaving())
				return false;

			// The linked set is rebuilt only when the action list changed: it is cleared, then
			// each action's non-null changing object is added once, so two actions on the same
			// object give one link.
			if (ActionObjectsLink.IsModified)
			{
				// Обновляем состав изменяемых объектов
				ClearLinks(Fields.LinkedObjects);
				foreach (ReferenceObject linkedObject in ActionObjectsLink.Objects)				
					if (linkedObject is ActionReferenceObject action)
					{
						NomenclatureObject changingObject = action.GetChangingObject();
						if (changingObject != null && !LinkedObjectsLink.Objects.Contains(changingObject))
							LinkedObjectsLink.AddLinkedObject(changingObject);
					}				
			}

			return true;
		}	

		public void RaiseActionChangingObjectChange(ActionReferenceObject action, bool isAdded, ReferenceObject oldLinkedObject)
		{			
			// If the new changing object is already linked, the method returns here, before the
			// removal branch runs.
			if (LinkedObjects.Contains(action.GetChangingObject()))
				return;

			if (isAdded)				
			{
				LinkedObjectsLink.AddLinkedObject(action.GetChangingObject());
				OnActionChangingObjectChanged?.Invoke(this);
				return;
			}			

			if (oldLinkedObject != null)
			{
				// The old object stays linked while any other action still changes it; with two
				// actions on object A, moving one away keeps A.
				bool canRemove = true;
				foreach (ActionReferenceObject checkingAction in ActionObjects)
					if (checkingAction != action && checkingAction.GetChangingObject() == oldLinkedObject)
					{
						canRemove = false;
						break;
					}

				if (canRemove)
				{
					LinkedObjectsLink.RemoveLinkedObject(oldLinkedObject);
					OnActionChangingObjectChanged?.Invoke(this);
				}
			}
		}

		public void RaiseActionDeleted(ActionReferenceObject action)
		{
			if (action == null)
				return;

			// Same rule as above: the deleted action's object is unlinked only if no other action
			// still targets it.
			bool canRemove = true;
			NomenclatureObject changingObject = action.GetChangingObject();
			foreach (ActionReferenceObject checkingAction in ActionObjects)
				if (checkingAction != action && checkingAction.GetChangingObject() == changingObject)
				{
					canRemove = false;
					break;
				}

			if (canRemove)
			{
				LinkedObjectsLink.RemoveLinkedObject(changingObject);
				OnActionChangingObjectChanged?.Invoke(this);
			}
		}

		protected void ChangeStatus(ModificationNoticeState newStatus, bool useStatusForActions)
		{
			// The state is stored as an int global value and read back the same way by the checks
			// below.
			SetGlobalValue(ChangingState, (int)newStatus);			

			if (useStatusForActions)
			{
				if (CanExecuteActions)
				{
                    foreach (ActionReferenceObject action in ActionObjects)
                    {
                        action.ChangeStatus(newStatus);
                    }
                }
			}
		}

		public override void SetReadyToApplyState()
		{
			ChangeStatus(ModificationNoticeState.ReadyToApply, true);			
		}

		public void SetApplyingState()
		{
			// Only a ReadyToApply notice can start applying; otherwise nothing happens. Actions
			// are then moved by their own SetApplyingState rather than by ChangeStatus.
			if ((int)(Parameter<int>)ChangingState != (int)ModificationNoticeState.ReadyToApply)
				return;

			ChangeStatus(ModificationNoticeState.Applying, false);

			if (CanExecuteActions)
			{
                foreach (ActionReferenceObject action in ActionObjects)
                {
                    action.SetApplyingState();
                }
            }
		} 
		
		public bool SetAppliedState(bool useStatusForActions)
		{			
			// Returns false without changes unless the notice is currently Applying.
			if ((int)(Parameter<int>)ChangingState != (int)ModificationNoticeState.Applying)
				return false;
			
			ChangeStatus(ModificationNoticeState.Applied, useStatusForActions);
			return true;
		}

		public bool SetAppliedState()
		{
			if ((int)(Parameter<int>)ChangingState != (int)ModificationNoticeState.Applying)
				return false;

			// Unlike the overload above, this one always passes the status on to the actions,
			// subject to CanExecuteActions.
			ChangeStatus(ModificationNoticeState.Applied, true);
			return true;
		}
	}
}

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
	/// <summary>
	/// Adds no members of its own; the constructor only hands the reference to the base.
	/// </summary>
	public class ModificationNoticAbstractReferenceObject : SpecialReferenceObject<ModificationNoticesReference>
	{
		public ModificationNoticAbstractReferenceObject(ModificationNoticesReference reference)
			: base(reference)
		{ }
	}
}
