/*
 * Identifies a borrowed link by its Guid together with a swapped flag. Value equality and hashing
 * let instances act as dictionary or set keys.
 */
using System;
using System.Diagnostics;

namespace SelroLia.DOCs.Model.References.Borrowing
{
	[DebuggerDisplay("Guid: {LinkId}, IsSwapped: {IsSwapped}")]
	public class BorrowLinkKey : IEquatable<BorrowLinkKey>
	{
		public BorrowLinkKey(Guid linkId, bool isSwapped)
		{
			LinkId = linkId;
			IsSwapped = isSwapped;
		}

		public Guid LinkId { get; }

		public bool IsSwapped { get; }

		public override bool Equals(object obj)
		{
			if (obj is BorrowLinkKey castedObj)
			{
				return EqualsCore(castedObj);
			}

			return base.Equals(obj);
		}

		public bool Equals(BorrowLinkKey other)
		{
			if (other == null)
			{
				return false;
			}

			return EqualsCore(other);
		}

		/// <summary>
		/// Both fields must match, so the same LinkId with IsSwapped true and with IsSwapped false
		/// gives two distinct keys.
		/// </summary>
		private bool EqualsCore(BorrowLinkKey other)
		{
			return LinkId == other.LinkId
				&& IsSwapped == other.IsSwapped;
		}

		public override int GetHashCode()
		{
			// Every field that equality compares is mixed into the hash, so equal keys always hash
			// alike.
			return GetType().GetHashCode()
				^ LinkId.GetHashCode()
				^ IsSwapped.GetHashCode();
		}

		public static bool operator ==(BorrowLinkKey obj1, BorrowLinkKey obj2)
		{
			return Equals(obj1, obj2);
		}

		public static bool operator !=(BorrowLinkKey obj1, BorrowLinkKey obj2)
		{
			return !(obj1 == obj2);
		}
	}
}
