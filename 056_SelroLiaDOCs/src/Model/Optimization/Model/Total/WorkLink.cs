/*
 * Joins a master work to a slave work by a link type, with optional minimum and maximum delays and
 * their calendars. AddToWorks and RemoveFromWorks keep the link in step with the master's Childs
 * list and the slave's Parents list. Equality and the hash use only Guid, and enumerating a link
 * yields the master first, then the slave.
 */
using SelroLia.DOCs.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Common;

namespace SelroLia.DOCs.Model.Optimization.Model.Total
{
	public sealed class WorkLink : IEquatable<WorkLink>, IEnumerable<Work>
	{
		#region Public fields
		public WorkLinkType LinkType;
		public readonly Work MasterWork;
		public readonly Work SlaveWork;
		/// <summary>
		/// A value here makes the link hard for Work's link queries, while null makes it soft.
		/// </summary>
		public TimeSpan? MinDelay;
		public TimeSpan? MaxDelay;
		public readonly Guid Guid;
		public Calendar MinDelayCalendar;
		public Calendar MaxDelayCalendar;
		#endregion

		#region Конструктор класса.

		public WorkLink(WorkLinkType linkType, Work masterWork, Work slaveWork, TimeSpan? minDelay, Guid guid, Calendar minDelayCalendar = null)
		{
			LinkType = linkType;
			MasterWork = masterWork;
			SlaveWork = slaveWork;
			MinDelay = minDelay;
			Guid = guid;
			MinDelayCalendar = minDelayCalendar;
		}

		public WorkLink(WorkLinkType linkType, Work masterWork, Work slaveWork, TimeSpan? minDelay, TimeSpan? maxDelay, Guid guid, Calendar minDelayCalendar, Calendar maxDelayCalendar)
			: this(linkType, masterWork, slaveWork, minDelay, guid, minDelayCalendar)
		{
			MaxDelay = maxDelay;
			MaxDelayCalendar = maxDelayCalendar;
		}

		#endregion

		#region Методы

		public IEnumerator<Work> GetEnumerator()
		{
			yield return MasterWork;
			yield return SlaveWork;
		}

		/// <summary>
		/// Добавляет связи к соответствующим работам.
		/// </summary>
		public void AddToWorks()
		{
			// Removing first means a repeated AddToWorks leaves one entry per list. Because ==
			// compares Guids, any link with the same Guid is removed too.
			RemoveFromWorks();
			MasterWork.Childs.Add(this);
			SlaveWork.Parents.Add(this);
		}

		/// <summary>
		/// Удаляет связи из соответствующих работ.
		/// </summary>
		public void RemoveFromWorks()
		{
			MasterWork.Childs.RemoveAll(x => x == this);
			SlaveWork.Parents.RemoveAll(x => x == this);
		}

		public bool IsAddedToWorks()
		{
			// Either side counts, so a link held in only one of the two lists still reports true.
			return MasterWork.Childs.Any(x => x == this) || SlaveWork.Parents.Any(x => x == this);
		}

		public override string ToString()
		{
			// A null MaxDelay is not equal to TimeSpan.MinValue, so it takes the range format.
			return MaxDelay == TimeSpan.MinValue
				? "{0} --> {1} {2} --> {3}".FormatWith(MasterWork.Name, LinkType, MinDelay, SlaveWork.Name)
				: "{0} --> {1} {2} - {3} --> {4}".FormatWith(MasterWork.Name, LinkType, MinDelay, MaxDelay, SlaveWork.Name);
		}

		public int GetHashCodeByActualLink()
		{
			// Unlike GetHashCode, this mixes link type, both works and MinDelay, so links with
			// different Guids but the same content hash alike.
			return (((int)LinkType * 397 ^ (MasterWork != null ? MasterWork.GetHashCode() : 0)) * 397 ^ (SlaveWork != null ? SlaveWork.GetHashCode() : 0)) * 397 ^ MinDelay.GetHashCode();
		}

		#endregion

		#region IEquatable<WorkLink>

		public bool Equals(WorkLink other)
		{
			if (other is null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			return Guid.Equals(other.Guid);
		}

		#endregion

		#region object overrides

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			if (obj is null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			if (obj.GetType() != GetType())
				return false;

			return Equals((WorkLink)obj);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// Changing LinkType, delays or calendars leaves the hash unchanged.
			return Guid.GetHashCode();
		}

		#endregion

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region operators

		public static bool operator ==(WorkLink left, WorkLink right) => Equals(left, right);
		public static bool operator !=(WorkLink left, WorkLink right) => !Equals(left, right);

		#endregion

		public WorkLink Clone(Dictionary<Guid, Work> workMap)
		{
			// Throws KeyNotFoundException if the map lacks either work's Guid. Keeping Guid makes
			// the clone equal to the original.
			return new WorkLink(LinkType, workMap[MasterWork.Guid], workMap[SlaveWork.Guid], MinDelay, MaxDelay, Guid, MinDelayCalendar, MaxDelayCalendar);
		}
	}
}
