/*
 * Describes one borrowed link as a key, built from the link id and a swapped flag, plus the action
 * to take on the linked object. Identity comes from the key alone.
 */
namespace SelroLia.DOCs.Model.References.Borrowing
{
	using System;
	using System.Diagnostics;

	[DebuggerDisplay("{Key}, Действие: {Action}")]
	public class BorrowLinkInfo : IEquatable<BorrowLinkInfo>
	{
		public BorrowLinkInfo(Guid linkId, BorrowLinkedObjectAction action, bool isSwapped = false)
		{
			Key = new BorrowLinkKey(linkId, isSwapped);
			Action = action;
		}

		public BorrowLinkKey Key { get; }

		public BorrowLinkedObjectAction Action { get; }

		public override bool Equals(object obj)
		{
			if (obj is BorrowLinkInfo castedObj)
			{
				return EqualsCore(castedObj);
			}

			// An object of any other type is never the same reference as this instance, so the
			// base fallback returns false.
			return base.Equals(obj);
		}

		public bool Equals(BorrowLinkInfo other)
		{
			if (other == null)
			{
				return false;
			}

			return EqualsCore(other);
		}

		/// <summary>
		/// Action is ignored here: two infos with the same link id and swap flag but different
		/// actions are equal.
		/// </summary>
		private bool EqualsCore(BorrowLinkInfo other)
		{
			return Key.Equals(other.Key);
		}

		public override int GetHashCode()
		{
			return GetType().GetHashCode() ^ Key.GetHashCode();
		}

		/// <summary>
		/// The static object.Equals checks for null first, so two nulls are equal and a null never
		/// equals an instance.
		/// </summary>
		public static bool operator ==(BorrowLinkInfo obj1, BorrowLinkInfo obj2)
		{
			return Equals(obj1, obj2);
		}

		public static bool operator !=(BorrowLinkInfo obj1, BorrowLinkInfo obj2)
		{
			return !(obj1 == obj2);
		}
	}
}
