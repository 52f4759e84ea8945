/*
 * Keeps checksums in memory under two independent kinds of key: a numeric file id with version and
 * storage, or a string key with storage. One ReaderWriterLockSlim guards both dictionaries, so
 * lookups can run at the same time while adds are exclusive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.FileServer.Contract
{
	public sealed class ChecksumCache : IDisposable
	{
		private readonly Dictionary<FileId, uint> _checksums = new Dictionary<FileId, uint>();
		private readonly Dictionary<FileByKeyId, uint> _checksumsByKey = new Dictionary<FileByKeyId, uint>();
		private readonly ReaderWriterLockSlim _sync = new ReaderWriterLockSlim();

		public void AddChecksum(int fileID, int version, string storage, uint checksum)
		{
			// Indexer assignment overwrites an earlier checksum for the same key instead of
			// throwing on a duplicate.
			using (new WriteLockSlimHelper(_sync))
				_checksums[new FileId(fileID, version, storage)] = checksum;
		}

		public void AddChecksum(string fileKey, string storage, uint checksum)
		{
			using (new WriteLockSlimHelper(_sync))
				_checksumsByKey[new FileByKeyId(fileKey, storage)] = checksum;
		}

		public bool TryGetChecksum(int fileID, int version, string storage, out uint checksum)
		{
			using (new ReadLockSlimHelper(_sync))
				return _checksums.TryGetValue(new FileId(fileID, version, storage), out checksum);
		}

		public bool TryGetChecksum(string fileKey, string storage, out uint checksum)
		{
			using (new ReadLockSlimHelper(_sync))
				return _checksumsByKey.TryGetValue(new FileByKeyId(fileKey, storage), out checksum);
		}

		public void Dispose()
		{
			// Only the lock needs releasing; the dictionaries hold no unmanaged resources.
			_sync?.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
