/*
 * Represents an object reached through a link while borrowing. Its status depends on the chosen
 * link action and on its parent's status. Setting a new action stores it and then calls
 * CalculateStatusRecursive starting from this object. CalculateStatus then picks the status and
 * reacts only when it changes.
 */
namespace SelroLia.DOCs.Model.References.Borrowing
{
    using SelroLia.DOCs.Model.References.Files;

    [System.Diagnostics.DebuggerDisplay("{ReferenceObject}, Действие: {Action}, HasChildren: {HasChildren}, Статус: {_status}")]
    public sealed class BorrowLinkedObject : BorrowObject
    {
        internal BorrowLinkedObject(ReferenceObject linkedObject, BorrowObject parent) : base(linkedObject, null, parent) { }

        internal BorrowLinkedObject(ComplexHierarchyLink link, BorrowObject parent)
            : base(link.ChildObject, link, parent)
        {
        }

        /// <summary>
        /// Устанавливает признак необходимости связи с объектом.
        /// </summary>
        public BorrowLinkedObjectAction Action { get; internal set; }

        /// <summary>
        /// Устанавливает признак необходимости связи с объектом.
        /// </summary>
        public bool SetAction(BorrowLinkedObjectAction action)
        {
            return this.SetAction(action, false);
        }

        internal bool SetAction(BorrowLinkedObjectAction action, bool forceCalcStatus)
        {
            // Objects built from a ComplexHierarchyLink accept only the Link action; any other
            // action is refused and false is returned.
            if (this.ComplexLink != null && action != BorrowLinkedObjectAction.Link)
                return false;

            // Repeating the current action does nothing unless forceCalcStatus is set, which lets
            // a caller rerun the status calculation without changing the action.
            if (Action == action && !forceCalcStatus)
                return false;

            this.Action = action;

            CalculateStatusRecursive(this, true);

            return true;
        }

        /// <summary>
        /// Rules are checked in order: the Link action gives Exist; a parent whose status is not
        /// Exist gives Locked; a file gives New; otherwise the base result is used, with Exist
        /// turned into Locked. For example, with no Link action, an Exist parent, a non-file object
        /// and a base result of Exist, the status becomes Locked.
        /// </summary>
        protected internal override void CalculateStatus(bool init = false)
        {
            BorrowObjectStatus oldStatus = _status;

            if (this.Action == BorrowLinkedObjectAction.Link)
            {
                _status = BorrowObjectStatus.Exist;
            }
            else if (this.Parent.GetObjectStatus(false) != BorrowObjectStatus.Exist)
            {
                _status = BorrowObjectStatus.Locked;
            }
            else if (this.ReferenceObject is FileObject)
            {
                _status = BorrowObjectStatus.New;
            }
            else
            {
                base.CalculateStatus(true);

                if (this._status == BorrowObjectStatus.Exist)
                    this._status = BorrowObjectStatus.Locked;
            }

            // Children and listeners are updated only on a real change, so repeated recalculations
            // stay silent.
            if (oldStatus != _status)
            {
                this.UpdateHasChildren();
                this.RaiseStatusChanged(oldStatus, _status);
            }
        }

        internal ReferenceObject GetOriginalObject()
        {
            // Fetches the object again by Guid from a newly created reference of the same
            // reference info, instead of returning the instance held here.
            return this.ReferenceObject.MainGroup.ReferenceInfo.CreateReference().Find(this.ReferenceObject.Guid);
        }

        /// <summary>
        /// For linked objects the parent check always reports false.
        /// </summary>
        private protected override bool CheckParentStatus()
        {
            return false;
        }
    }
}
