/*
 * Base behaviour for the actions of a modification notice: each action carries a name, a
 * description, an integer state and a link to the object it changes. Apply runs the subclass's
 * ExecuteAction only in the Applying state and moves the action to Applied when that succeeds.
 * SetApplyingState and SetAppliedState advance ReadyToApply to Applying to Applied one step at a
 * time. While the changing link is edited, OnLinkChanged keeps the removed object so that OnSave
 * can report the add or delete to the owning notice, and both save and cancel clear it.
 */
using System;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public abstract class ActionReferenceObject : SpecialReferenceObject<ActionsReference>
    {
       
        internal ActionReferenceObject( ActionsReference reference ) : base( reference )
        {
        }

        public ActionType Class
        {
            // Null when the class is not an ActionType.
            get { return base.Class as ActionType; }
        }

        public StringParameter Name
        {
            get { return ( StringParameter )ParameterValues[Fields.Name]; }
        }

        public virtual bool IsAutomatic
        {
            get { return false; }
        }

        /// <summary>
        /// Builds a CheckIn desktop operation over the given items; the action's own state plays no
        /// part.
        /// </summary>
        public DesktopOperationInfo GenerateDesktopOperationInfo( System.Collections.Generic.IEnumerable<DesktopObject> items )
        {
            return DesktopOperationInfo.Create( DesktopOperationType.CheckIn, items, 500, null );
        }

        /// <summary>
        /// Returns true when the object may be edited. An unlocked object is checked out here and
        /// needCheckIn is set, so the caller knows it owns the lock. The three listed lock states
        /// return false, and any other state returns true without a checkout.
        /// </summary>
        protected bool TryCheckOut( ReferenceObject @object, out bool needCheckIn )
        {
            needCheckIn = false;

            // An unlocked object that is not available is refused before any checkout is tried.
            if ( @object.LockState == ReferenceObjectLockState.None && !@object.IsAvailable() )
                return false;

            if ( @object.LockState == ReferenceObjectLockState.None )
            {
                Desktop.Desktop.CheckOut( @object, false );
                needCheckIn = true;
                return true;
            }
            else if ( @object.LockState == ReferenceObjectLockState.LockedByCurrentUser ||
                      @object.LockState == ReferenceObjectLockState.LockedByOtherUser ||
                      @object.LockState == ReferenceObjectLockState.CheckedOutForDelete )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Holds the object removed from the tracked link since the last save or cancel;
        /// OnLinkChanged sets it, and OnSave reads and resets it.
        /// </summary>
        private ReferenceObject _oldLinkedObject;

        protected override void OnLinkChanged( Model.References.Links.LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
        {
            // Only the link named by GetChangingNodeGuid is tracked, so assembly actions follow
            // their node link rather than the changing object link.
            if ( link.LinkGroup.Guid == GetChangingNodeGuid() )
                _oldLinkedObject = removedObject;

            base.OnLinkChanged( link, addedObject, removedObject );
        }

        protected override void OnSave( bool isAdded )
        {
            // The base save runs first, and the notice is told afterwards, only when the master
            // object is a notice with actions and the tracked link was added or deleted.
            base.OnSave( isAdded );

            var changingObjGuid = GetChangingNodeGuid();
            if ( MasterObject is ModificationNoticeWithActionsReferenceObject actionsContainer )
                if ( Links.ToOne[changingObjGuid].IsAdded || Links.ToOne[changingObjGuid].IsDeleted )
                    actionsContainer.RaiseActionChangingObjectChange( this, Links.ToOne[changingObjGuid].IsAdded, _oldLinkedObject );
            // Cleared on every save, whether or not an event was raised, so a later save cannot
            // report a stale removed object.
            _oldLinkedObject = null;
        }

        protected override void OnDelete()
        {
            // The notice hears of the deletion before the base delete runs.
            if ( MasterObject is ModificationNoticeWithActionsReferenceObject actionsContainer )
                actionsContainer.RaiseActionDeleted( this );
            
            base.OnDelete();
        }

        protected override void OnCancelChanges( bool isAdded, ReferenceObject prototype )
        {
            base.OnCancelChanges( isAdded, prototype );

            // Discarded edits must not leave a removed object behind for the next save.
            _oldLinkedObject = null;
        }

        /// <summary>
        /// ActionClassGuid holds the same value as ActionsClasses.Action.
        /// </summary>
        public static class Fields
        {
            public static readonly Guid Name = new Guid( "a8845e4b-1f3f-4010-b458-1c021d179c7f" );
            public static readonly Guid ActionDescription = new Guid( "fa8ee369-2df1-4a39-a7bf-819dee3c632c" );
            public static readonly Guid ActionState = new Guid( "ef2391d2-5942-493a-a860-dd1aa33b4190" );
            public static readonly Guid ChangingObject = new Guid( "024b0eee-a812-4abf-a278-3804bb40bd99" );
            public static readonly Guid ActionClassGuid = new Guid( "e7fc0f83-3c9b-4dd4-9cc9-4c2d8df11127" );
        }

        /// <summary>
        /// Null when nothing is linked or the linked object is not a NomenclatureReferenceObject.
        /// </summary>
        public NomenclatureReferenceObject ChangingObj
        {
            get { return this.Links.ToOne[Fields.ChangingObject].LinkedObject as NomenclatureReferenceObject; }
        }

        public StringParameter ActionDescription
        {
            get { return (StringParameter)this.ParameterValues[Fields.ActionDescription]; }
        }

        public Int32Parameter ActionState
        {
            get { return (Int32Parameter)this.ParameterValues[Fields.ActionState]; }
        }

        /// <summary>
        /// True only while the action is in the Applying state.
        /// </summary>
        protected virtual bool CanApply()
        {
            return ActionState.Value == (int)ModificationNoticeState.Applying;
        }
        
        /// <summary>
        /// The default does nothing and reports success, so an action type without an override goes
        /// straight to Applied when Apply runs.
        /// </summary>
        protected virtual bool ExecuteAction( [ System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Style", "IDE0060:Удалите неиспользуемый параметр", Justification = "<Ожидание>" ) ] out bool needCheckInNomenclatureObj )
        {
            needCheckInNomenclatureObj = false;

            return true;
        }

        /// <summary>
        /// Null when there is no changing object or it has no stage.
        /// </summary>
        protected virtual Stages.Stage GetChangingObjectStage()
        {
            return ChangingObj?.SystemFields.Stage?.Stage;
        }

        public virtual NomenclatureObject GetChangingObject()
        {
            return ChangingObj as NomenclatureObject;
        }

        public Guid GetChangingObjectGuid()
        {
            return Fields.ChangingObject;
        }

        /// <summary>
        /// GetChangingObjectGuid always gives the changing object link, while this virtual one is
        /// overridden by assembly actions to return their node link. OnLinkChanged and OnSave key
        /// on this one.
        /// </summary>
        public virtual Guid GetChangingNodeGuid()
        {
            return Fields.ChangingObject;
        }

        /// <summary>
        /// Writes the new state through SetGlobalValue; the guards on state transitions live in the
        /// callers, not here.
        /// </summary>
        internal void ChangeStatus( ModificationNoticeState newStatus )
        {
            SetGlobalValue( ActionState, (int)newStatus );
        }

        /// <summary>
        /// Does nothing unless the action is ReadyToApply, so repeated calls cannot step the state back.
        /// </summary>
        public void SetApplyingState()
        {
            if ( (int)ActionState != (int)ModificationNoticeState.ReadyToApply )
                return;

            ChangeStatus( ModificationNoticeState.Applying );
        }

        /// <summary>
        /// Advances only from Applying, and any other state is left unchanged; virtual so
        /// subclasses can replace the step.
        /// </summary>
        public virtual void SetAppliedState()
        {
            if ( (int)ActionState != (int)ModificationNoticeState.Applying )
                return;

            ChangeStatus( ModificationNoticeState.Applied );
        }

        /// <summary>
        /// In ReadyToApply this returns false and runs nothing. After SetApplyingState, a
        /// successful ExecuteAction leaves the state Applied, while a failed one keeps it Applying
        /// so Apply can be called again.
        /// </summary>
        public bool Apply( out bool needCheckInNomenclatureObject )
        {
            needCheckInNomenclatureObject = false;

            if ( (int)ActionState != (int)ModificationNoticeState.Applying )
                return false;

            // In subclasses that call TryCheckOut, the out flag carries that call's result and
            // tells the caller whether to check the edited object back in.
            var success = ExecuteAction( out needCheckInNomenclatureObject );
            if ( success )
                ChangeStatus( ModificationNoticeState.Applied );
            
            return success;
        }
    }
}
