/*
 * Wraps one changelist record from the server data layer as a model object identified by its
 * Number. The changelist's objects are fetched from the server on first enumeration or on the
 * first GetChangelistObjectsAsync call. They are cached in one list that both paths share, so
 * whichever runs first fills it. The class also keeps a small cache of Reference instances that
 * its ChangelistObject items use to load the object versions recorded in the changelist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

using DesktopData = SelroLia.DOCs.Data.Changelist;

namespace SelroLia.DOCs.Model.Desktop
{
	public sealed class Changelist : IEnumerable<ChangelistObject>
	{
		private readonly DesktopData _source;

		public Changelist(ServerConnection connection, DesktopData source)
		{
			Connection = connection ?? throw new ArgumentNullException(nameof(connection));
			_source = source;
		}

		public ServerConnection Connection { get; }

		public int Number
		{
			get { return _source.Key.Id; }
		}

		private User _user;

		public User User
		{
			get
			{
				// A cached user is fetched again once it reports IsNotActual. When UserId is zero
				// or negative no lookup happens, and whatever is cached (null at first) is
				// returned.
				if (_user == null || _user.IsNotActual)
				{
					if (_source.UserId > 0)
					{
						_user = (User)Connection.References.Users.Find(_source.UserId);
					}
				}

				return _user;
			}
		}

		public string UserName
		{
			get
			{
				// Falls back to the user name stored in the record when no user is resolved or the
				// user has no full name.
				var fullName = User?.FullName;
				if (fullName == null)
				{
					return _source.UserName;
				}

				return (string)fullName;
			}
		}

		public string HostName
		{
			get { return _source.HostName; }
		}

		public DateTime Date
		{
			get { return _source.Date; }
		}

		public string Comment
		{
			get { return _source.Comment; }
		}

		public string Label
		{
			get { return _source.Label; }
		}

		public ChangelistObject FindObjectInChangelist(ReferenceObject referenceObject)
		{
			// Enumerating may trigger the synchronous server load of the objects. Matching relies
			// on ChangelistObject.Equals accepting a ReferenceObject.
			return this.FirstOrDefault(changelistObject => changelistObject.Equals(referenceObject));
		}

		private List<ChangelistObject> _objects;

		public async ValueTask<IReadOnlyCollection<ChangelistObject>> GetChangelistObjectsAsync(CancellationToken token = default)
		{
			// Only the first call reaches the server; later calls and enumeration reuse the same
			// list.
			if (_objects == null)
			{
				var source = await Connection.Server.GetChangelistObjectsAsync(Number).ConfigureAwait(false);
				_objects = source.Select(data => new ChangelistObject(this, data)).ToList();
			}

			return _objects;
		}

		public override string ToString()
		{
			return Comment;
		}

		/// <summary>
		/// Identity is the changelist number alone, matching Equals, so two wrappers of the same
		/// changelist are equal.
		/// </summary>
		public override int GetHashCode()
		{
			return Number;
		}

		public override bool Equals(object obj)
		{
			return obj is Changelist changelist
				&& Number == changelist.Number;
		}
		/// <summary>
		/// References cached per reference id, prototype mode and version support, so all objects
		/// of this changelist from the same reference with the same flags share one instance.
		/// </summary>
		private List<Reference> _references;

		internal Reference GetReference(ReferenceInfo info, bool prototypeMode, bool forVersions)
		{
			// A missing or inactive reference yields null, and callers then load no object.
			if (info == null || info.ActivityStatus != GroupActivityStatus.Normal)
			{
				return null;
			}

			if (_references == null)
			{
				_references = new List<Reference>();
			}

			var reference = _references.Find(r => r.Id == info.Id && r.PrototypeMode == prototypeMode && r.Cache.SupportVersions == forVersions);
			if (reference == null)
			{
				reference = info.CreateReferenceInternal(prototypeMode, forVersions, false);
				// Set explicitly so the lookup above finds this entry on the next call with the
				// same flags.
				reference.Cache.SupportVersions = forVersions;
				_references.Add(reference);
			}

			return reference;
		}

		internal async ValueTask<Reference> GetReferenceAsync(ReferenceInfo info, bool prototypeMode, bool forVersions, CancellationToken token = default)
		{
			if (info == null || info.ActivityStatus != GroupActivityStatus.Normal)
			{
				return null;
			}

			if (_references == null)
			{
				_references = new List<Reference>();
			}

			var reference = _references.Find(r => r.Id == info.Id && r.PrototypeMode == prototypeMode && r.Cache.SupportVersions == forVersions);
			if (reference == null)
			{
				reference = await info.CreateReferenceInternalAsync(prototypeMode, forVersions, false, token).ConfigureAwait(false);
				reference.Cache.SupportVersions = forVersions;
				_references.Add(reference);
			}

			return reference;
		}

		public IEnumerator<ChangelistObject> GetEnumerator()
		{
			if (_objects == null)
			{
				var source = Connection.Server.GetChangelistObjects(Number);
				_objects = source.Select(data => new ChangelistObject(this, data)).ToList();
			}

			return _objects.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
