/*
 * Holds a group of Work items kept sorted by Guid and gives it value semantics, so two groups
 * built from the same works in any order are equal and hash alike. Enumeration yields the works in
 * that sorted order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.GroupMaking
{
	internal class WorkGroup : IEnumerable<Work>, IEquatable<WorkGroup>
	{
		private readonly List<Work> _allWorks;

		public WorkGroup(Work work) :
			this(work.AsEnumerable())
		{
		}

		public WorkGroup(IEnumerable<Work> allWorks)
		{
			// Sorting by Guid makes the stored order independent of input order, which the
			// order-sensitive hash and equality rely on; duplicate works are kept.
			_allWorks = allWorks.OrderBy(x => x.Guid).ToList();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<Work> GetEnumerator()
		{
			return _allWorks.GetEnumerator();
		}

		#region CompareMethods

		public bool Equals(WorkGroup other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Equality is decided by comparing the sorted work Guids in order.
			return _allWorks.Select(x => x.Guid).SequenceEqual(other._allWorks.Select(x => x.Guid));
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(obj, null))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// An exact runtime type match is required, so an instance of a derived type never
			// equals a plain WorkGroup.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((WorkGroup)obj);
		}

		public override int GetHashCode()
		{
			var hashCode = 0;
			foreach (var work in _allWorks)
			{
				// Multiplication binds tighter than XOR: with hashes 5 then 7 the result is 5,
				// then 5*397^7 = 1990. An empty group hashes to 0.
				hashCode = hashCode * 397 ^ work.Guid.GetHashCode();
			}

			return hashCode;
		}

		public static bool operator ==(WorkGroup left, WorkGroup right)
		{
			// The static object.Equals returns true when both sides are null and false when only
			// one is, before calling the instance Equals.
			return Equals(left, right);
		}

		public static bool operator !=(WorkGroup left, WorkGroup right)
		{
			return !Equals(left, right);
		}
		#endregion
	}
}
