/*
 * Caches one checksum per file id, version and storage name in a dictionary sorted by
 * FileId.CompareTo; every read and write goes through the single _lock, so concurrent requests can
 * share one instance.
 */
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileServer
{
	class ChecksumCache
	{
		private SortedDictionary<FileId, uint> _checksums = new SortedDictionary<FileId, uint>();
		private ReaderWriterLock _lock = new ReaderWriterLock();

		public ChecksumCache()
		{
		}

		public void AddChecksum(int fileID, int version, string storage, uint checksum)
		{
			using (WriterLock.Lock(_lock))
			{
				_checksums[new FileId(fileID, version, storage)] = checksum;
			}
		}

		public bool TryGetChecksum(int fileID, int version, string storage, out uint checksum)
		{
			using (ReaderLock.Lock(_lock))
			{
				return _checksums.TryGetValue(new FileId(fileID, version, storage), out checksum);
			}
		}
	}
}
