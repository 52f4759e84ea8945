/*
 * Tracks the seats of one license per host. Each host holds one seat however many times it locks,
 * and a per-host counter makes Unlock free the seat only on the last release. For LicenseId.Client
 * with a non-zero key id, a named system semaphore also gates seats, so processes on the machine
 * using the same key share one pool. Every access to the host map happens under a lock on _hosts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Server.DatabaseObjects;

namespace SelroLia.DOCs.Server.Connections
{
	#region Class ProductUsage

	internal sealed class ProductUsage : IProductUsage
	{
		#region Fields

		private LicenseId _license;
		private int _maxCount;
		private Dictionary<int, int> _hosts;
		private Semaphore _semaphore;

		#endregion

		#region Construction

		public ProductUsage(LicenseId license, int maxCount, UInt64 haspId)
		{
			_license = license;
			_maxCount = maxCount;
			_hosts = new Dictionary<int, int>(_maxCount);

			// The semaphore name combines the key id and license number. If another process
			// creates the semaphore between the open and the create, createdNew is false and only
			// local counting applies.
			if (license == LicenseId.Client && haspId > 0)
			{
				string name = String.Format(@"DOCs_HASP_{0}_License{1}", haspId, (int)license);

				try
				{
					_semaphore = Semaphore.OpenExisting(name);
				}
				catch (WaitHandleCannotBeOpenedException)
				{
					SemaphoreSecurity security = new SemaphoreSecurity();
					// Grants Everyone Synchronize and Modify, so processes under other accounts
					// can wait on and release the semaphore.
					security.AddAccessRule(new SemaphoreAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), SemaphoreRights.Synchronize | SemaphoreRights.Modify, AccessControlType.Allow));

					bool createdNew;
					_semaphore = new Semaphore(maxCount, maxCount, name, out createdNew, security);
					if (!createdNew)
					{
						_semaphore = null;
					}
				}
			}
		}

		#endregion

		#region Properties

		public LicenseId License
		{
			get
			{
				return _license;
			}
		}

		public int MaxCount
		{
			get
			{
				return _maxCount;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Starts from local free seats and then probes the semaphore. Taking a slot and releasing
		/// it returns the free slots minus one, so adding one restores them. Example: maxCount 5
		/// with 2 hosts gives 3, and 3 free slots give Release 2 + 1 = 3, so the result is 3. If no
		/// slot comes within 100 ms, the result is 0.
		/// </summary>
		public int GetAccessibleCount()
		{
			int count;
			lock (_hosts)
			{
				count = _maxCount - _hosts.Count;
			}

			if (_semaphore != null && count > 0)
			{
				if (_semaphore.WaitOne(100, false))
				{
					// There are some external consumers of this license
					count = Math.Max(count, _semaphore.Release() + 1);
				}
				else
				{
					// There are other consumers of this license
					count = 0;
				}
			}

			return count;
		}

		/// <summary>
		/// A host that already holds a seat always succeeds and only increments its counter. A new
		/// host needs local room and, if a semaphore exists, a slot within 100 ms.
		/// </summary>
		public bool Lock(int hostId)
		{
			lock (_hosts)
			{
				if (_hosts.TryGetValue(hostId, out int count))
				{
					_hosts[hostId] = count + 1;
					return true;
				}
				else if (_hosts.Count < _maxCount)
				{
					if (_semaphore == null || _semaphore.WaitOne(100, false))
					{
						_hosts[hostId] = 1;
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Returns false for a host holding nothing. The semaphore slot is returned only when the
		/// host's counter reaches zero.
		/// </summary>
		public bool Unlock(int hostId)
		{
			lock (_hosts)
			{
				if (_hosts.TryGetValue(hostId, out int count))
				{
					if (count > 1)
					{
						_hosts[hostId] = count - 1;
					}
					else
					{
						_hosts.Remove(hostId);
						if (_semaphore != null)
						{
							_semaphore.Release();
						}
					}

					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// hostId 0 sums every host's counter, which counts locks rather than hosts; any other id
		/// gives that host's counter. With a semaphore, the count is capped at maxCount minus free
		/// slots, so maxCount 5 with 3 free gives 5 − 2 − 1 = 2.
		/// </summary>
		public int GetConnectionCount(int hostId = 0)
		{
			lock (_hosts)
			{
				int count;
				if (hostId == 0)
				{
					count = _hosts.Values.Sum();
				}
				else
				{
					_hosts.TryGetValue(hostId, out count);
				}

				if (_semaphore != null && count > 0)
				{
					if (_semaphore.WaitOne(100, false))
					{
						// There are some external consumers of this license
						count = Math.Min(count, _maxCount - _semaphore.Release() - 1);
					}
					else
					{
						// There are other consumers of this license
						count = 0;
					}
				}

				return count;
			}
		}

		#endregion
	}

	#endregion
}
