/*
 * Immutable key of file id, version and storage, used by ChecksumCache for its numeric dictionary.
 */
using System;

namespace SelroLia.DOCs.FileServer
{
	internal sealed class FileId : IComparable<FileId>, IEquatable<FileId>
	{
		private readonly int _id;
		private readonly int _version;
		private readonly string _storage;

		public FileId(int id, int version, string storage)
		{
			_id = id;
			_version = version;
			_storage = storage;
		}

		public override bool Equals(object obj)
		{
			var fileId = obj as FileId;

			// A non-FileId argument falls back to reference equality and so never matches.
			if (fileId == null)
				return base.Equals(obj);

			return Equals(fileId);
		}

		public override int GetHashCode()
		{
			// Storage is left out of the hash, so ids that differ only by storage share a hash and
			// are told apart by Equals.
			return _id ^ _version;
		}

		public int CompareTo(FileId other)
		{
			if (other == null)
				return 1;

			var result = _id.CompareTo(other._id);

			if (result == 0)
			{
				result = _version.CompareTo(other._version);

				if (result == 0)
					result = String.Compare(_storage, other._storage);
			}

			return result;
		}

		public bool Equals(FileId other)
		{
			return other != null && other._id == _id
				&& other._version == _version && other._storage == _storage;
		}
	}
}
