/*
 * Immutable key pairing a file key with a storage name, used by ChecksumCache for its key-based
 * dictionary.
 */
using System;

namespace SelroLia.DOCs.FileServer.Contract
{
	internal sealed class FileByKeyId : IComparable<FileByKeyId>, IEquatable<FileByKeyId>
	{
		private readonly string _fileKey;
		private readonly string _storage;

		public FileByKeyId(string fileKey, string storage)
		{
			_fileKey = fileKey;
			_storage = storage;
		}

		public override int GetHashCode()
		{
			// XOR of both string hashes, so both parts must be non-null whenever the key is hashed
			// by a dictionary.
			return _fileKey.GetHashCode() ^ _storage.GetHashCode();
		}

		public int CompareTo(FileByKeyId other)
		{
			if (other == null)
				return 1;

			// The key is compared with culture-aware CompareTo and the storage ordinally. For
			// example, ("a","x") sorts before ("a","y") because the keys tie and "x" is ordinally
			// less than "y".
			var result = _fileKey.CompareTo(other._fileKey);

			if (result == 0)
				result = String.Compare(_storage, other._storage, StringComparison.Ordinal);

			return result;
		}

		public override bool Equals(object obj)
		{
			var fileById = obj as FileByKeyId;
			
			return fileById != null && Equals(fileById);
		}

		public bool Equals(FileByKeyId other)
		{
			// Dictionary lookups rely on this ordinal equality and GetHashCode, not on CompareTo.
			return other != null && other._fileKey == _fileKey && other._storage == _storage;
		}
	}
}
