/*
 * Sets a nested child's status from its nearest BorrowLinkedObject ancestor. It falls back to the
 * base rule when there is no such ancestor or that ancestor is New.
 */
namespace SelroLia.DOCs.Model.References.Borrowing
{
	public sealed class BorrowLinkedObjectChild : BorrowObject
	{
		internal BorrowLinkedObjectChild(ReferenceObject referenceObject, ComplexHierarchyLink link, BorrowObject parent) :
				base(referenceObject, link, parent)
		{
		}

		internal BorrowLinkedObjectChild(ComplexHierarchyLink link, BorrowObject parent) :
				base(link, parent)
		{
		}

		protected internal override void CalculateStatus(bool init = false)
		{
			var parent = FindParent();
			var statusParent = parent?.GetObjectStatus(false);

			if (parent == null || statusParent == BorrowObjectStatus.New)
			{
				base.CalculateStatus(init);
				return;
			}

			// An Exist ancestor makes the child Exist, and any other non-New ancestor status locks
			// it. StatusChanged fires only when the value actually changes.
			var oldStatus = _status;

			if (statusParent == BorrowObjectStatus.Exist)
			{
				_status = BorrowObjectStatus.Exist;
			}
			else
			{
				_status = BorrowObjectStatus.Locked;
			}

			if (oldStatus != _status)
			{
				RaiseStatusChanged(oldStatus, _status);
			}
		}

		private BorrowLinkedObject FindParent()
		{
			// Climbs through consecutive child levels and stops at the first parent that is not a
			// child. If no BorrowLinkedObject was met by then, it returns null.
			for (var item = this; item != null; item = item.Parent as BorrowLinkedObjectChild)
			{
				if (item.Parent is BorrowLinkedObject obj)
				{
					return obj;
				}
			}

			return null;
		}
	}
}
