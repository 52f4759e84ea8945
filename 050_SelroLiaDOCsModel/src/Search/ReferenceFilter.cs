/*
 * Wraps one saved search filter of a reference. A new instance gets a fresh Guid and id 0, while
 * GetFilters loads the server's filters for a reference, sorted by name. Name, IsPrivate and
 * SetFilter set IsModified only on a real change. Save sends a record only for new or modified
 * filters, and Delete removes a saved filter and resets its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Internal.Search;
using SelroLia.DOCs.RPC;

namespace SelroLia.DOCs.Model.Search
{
	public class ReferenceFilter : GuidDomainObject, IComparable<ReferenceFilter>
	{
		public ReferenceFilter(ReferenceInfo reference)
		{
			if (ReferenceEquals(reference, null))
			{
				throw new ArgumentNullException("reference");
			}

			Reference = reference;

			_guid = Guid.NewGuid();
			_filter = new FilterField(reference.Connection, null);
		}

		private ReferenceFilter(ReferenceInfo reference, SelroLia.DOCs.Data.Search.Filter filter)
		{
			Reference = reference;

			_id = filter.Key.Id;
			_guid = filter.Key.Guid;
			_name = filter.Name;
			// A positive owner user id on the server record marks the filter as private.
			_isPrivate = filter.UserId > 0;
			_filter = new FilterField(reference.Connection, filter.FilterData);
		}

		public List<ReferenceFilter> GetFilters(ReferenceInfo reference)
		{
			if (ReferenceEquals(reference, null))
			{
				throw new ArgumentNullException("reference");
			}

			return reference.Connection.Server.GetReferenceFilters(reference.Id, null)
				.OrderBy(f => f.Name)
				.Select(f => new ReferenceFilter(reference, f))
				.ToList();
		}

		private int _id;
		public override int Id
		{
			get { return _id; }
		}

		private Guid _guid;
		public override Guid Guid
		{
			get { return _guid; }
		}

		public ReferenceInfo Reference { get; private set; }

		private string _name;
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (_name == value)
					return;

				_name = value;
				IsModified = true;
			}
		}

		private bool _isPrivate;
		public bool IsPrivate
		{
			get
			{
				return _isPrivate;
			}
			set
			{
				if (_isPrivate == value)
					return;

				_isPrivate = value;
				IsModified = true;
			}
		}

		private FilterField _filter;

		public Filter GetFilter()
		{
			return _filter.GetFilterCopy();
		}

		public void SetFilter(Filter filter)
		{
			// A null filter is accepted, but a filter whose main reference differs is rejected.
			if (filter != null && filter.MainReference != Reference)
			{
				throw new ArgumentException("filter");
			}

			if (_filter.SetFilter(filter, ObjectSerializationMode.Id))
			{
				IsModified = true;
			}
		}

		public bool IsAdded
		{
			get
			{
				return _id == 0;
			}
		}

		public bool IsModified { get; private set; }

		public override string ToString()
		{
			return _name;
		}

		public bool Save()
		{
			// Returns false without a server call when the filter is saved and unchanged.
			if (!IsAdded && !IsModified)
			{
				return false;
			}

			var refFilter = new SelroLia.DOCs.Data.Search.Filter
			{
				Key = new GuidKey
				{
					Id = _id,
					Guid = _guid,
				},
				GroupId = Reference.Id,
				Name = _name ?? String.Empty,
				FilterData = _filter.FilterXml,
			};
			// The current user is set as owner only for private filters.
			if (_isPrivate)
			{
				refFilter.UserId = Reference.Connection.ClientView.UserId;
			}

			var key = Reference.Connection.Server.SaveFilter(refFilter, null);
			// A missing key or a non-positive id counts as a failed save.
			if (key == null || key.Id <= 0)
			{
				throw new InvalidOperationException();
			}

			// Only a new filter takes the server's id; an existing one keeps its own id.
			if (IsAdded)
			{
				_id = key.Id;
			}
			IsModified = false;
			return true;
		}

		public bool Delete()
		{
			if (IsAdded)
			{
				return false;
			}

			if (Reference.Connection.Server.DeleteFilter(_id, null))
			{
				// With id 0, IsAdded is true again, so a later Save stores the filter as new under
				// the same Guid.
				_id = 0;
				return true;
			}
			return false;
		}

		public int CompareTo(ReferenceFilter other)
		{
			// A null name, or a null other, sorts before any non-null name.
			return String.Compare(_name, other?._name);
		}
	}
}
