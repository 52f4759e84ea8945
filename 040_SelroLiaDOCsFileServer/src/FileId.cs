/*
 * Composite key of file id, version and storage name, giving the equality, hash and ordering that
 * the checksum cache's sorted dictionary relies on.
 */
using System;

namespace SelroLia.DOCs.FileServer
{
	class FileId : IComparable<FileId>, IEquatable<FileId>
	{
		private int _id;
		private int _version;
		private string _storage;

		public FileId(int id, int version, string storage)
		{
			this._id = id;
			this._version = version;
			this._storage = storage;
		}

		public override bool Equals(object obj)
		{
			if (obj is FileId)
			{
				return this.Equals((FileId)obj);
			}

			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Storage is left out of the hash, so ids that differ only in storage collide but stay
			// distinct through Equals.
			return _id ^ _version;
		}

		public int CompareTo(FileId other)
		{
			// A null FileId sorts before every instance.
			if (other == null)
			{
				return 1;
			}

			int result = _id.CompareTo(other._id);
			if (result == 0)
			{
				result = _version.CompareTo(other._version);
				if (result == 0)
				{
					result = String.Compare(this._storage, other._storage);
				}
			}

			return result;
		}

		public bool Equals(FileId other)
		{
			return other != null && other._id == _id && other._version == _version && other._storage == _storage;
		}
	}
}
