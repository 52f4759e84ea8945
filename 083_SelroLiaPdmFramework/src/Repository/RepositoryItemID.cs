/*
 * Generic repository item identifier wrapping a comparable value, with ordering and equality both
 * taken from that value.
 */
using System;

namespace SelroLia.PdmFramework.Repository
{
	public class RepositoryItemID<T> : IRepositoryItemID, IComparable<RepositoryItemID<T>>
	  where T : System.IComparable<T>
	{
		public RepositoryItemID(T id)
		{
			Id = id;
		}

		/// <summary>
		/// other must not be null, and for a reference T neither may Id.
		/// </summary>
		public int CompareTo(RepositoryItemID<T> other)
		{
			return Id.CompareTo(other.Id);
		}

		public T Id
		{
			get;
			private set;
		}

		/// <summary>
		/// False for null and for an id of another T, so RepositoryItemID&lt;int&gt; never equals
		/// RepositoryItemID&lt;long&gt;, even when the values match.
		/// </summary>
		public bool Equals(IRepositoryItemID other)
		{
			var typedOther = other as RepositoryItemID<T>;
			if (typedOther == null)
			{
				return false;
			}
			else
			{
				return CompareTo(typedOther) == 0;
			}
		}
	}
}
