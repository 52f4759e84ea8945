/*
 * Caches which windows, references and working pages the server marks for compatibility mode, so
 * lookups are answered from in-memory sets. The Get and GetAsync factories load the sets before
 * returning the instance. Reload replaces all three sets from one server list. Save sends a new
 * window set only when it differs and then reloads, while Clear empties both server and cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Configuration.Compatibility
{
	public class WindowsInCompatibilityMode
	{
		private HashSet<Guid> _windows;
		private HashSet<Int32> _references;
		private HashSet<Int32> _workingPages;

		public ServerConnection Connection { get; }

		private WindowsInCompatibilityMode(ServerConnection connection)
		{
			Connection = connection;
		}

		public static WindowsInCompatibilityMode Get(ServerConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			var res = new WindowsInCompatibilityMode(connection);
			res.Reload();
			return res;
		}

		public static async Task<WindowsInCompatibilityMode> GetAsync(ServerConnection connection, CancellationToken token = default)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			var res = new WindowsInCompatibilityMode(connection);
			await res.ReloadAsync(token).ConfigureAwait(false);
			return res;
		}

		public bool OpenInCompatibilityMode(Guid windowId) =>
			_windows.Contains(windowId);

		public bool OpenReferenceInCompatibilityMode(Int32 referenceId) =>
			_references.Contains(referenceId);

		public bool OpenWorkingPageInCompatibilityMode(Int32 workingPageId) =>
			_workingPages.Contains(workingPageId);

		public List<Guid> GetWindows() => _windows.ToList();

		public void Reload()
		{
			var data = Connection.Server.GetWindowsInCompatibilityMode();
			ProcessLoadedData(data);
		}

		public async Task ReloadAsync(CancellationToken token = default)
		{
			var data = await Connection.Server.GetWindowsInCompatibilityModeAsync(token).ConfigureAwait(false);
			ProcessLoadedData(data);
		}

		private void ProcessLoadedData(IReadOnlyList<CompatibilityWindow> data)
		{
			_windows = new HashSet<Guid>(data.Select(w => w.Guid));
			// Entries with type 1 fill references and those with type 2 fill working pages; an Id
			// of zero is dropped, so lookups for 0 return false.
			_references = new HashSet<Int32>(data.Where(w => w.TypeId == 1).Select(w => w.Id).Where(id => id != 0));
			_workingPages = new HashSet<Int32>(data.Where(w => w.TypeId == 2).Select(w => w.Id).Where(id => id != 0));
		}

		public void Save(ICollection<Guid> windowsInCompatibilityMode)
		{
			// A null or empty collection clears the server list instead of sending it.
			if (windowsInCompatibilityMode == null || windowsInCompatibilityMode.Count == 0)
			{
				Clear();
				return;
			}
			var windows = new HashSet<Guid>(windowsInCompatibilityMode);
			// Equal counts plus every new guid being cached means equal sets, so {A,B} against
			// cached {B,A} makes no server call.
			bool equal = _windows.Count == windows.Count;
			if (equal)
			{
				foreach (Guid guid in windows)
				{
					if (!_windows.Contains(guid))
					{
						equal = false;
						break;
					}
				}
			}
			if (!equal)
			{
				Connection.Server.SetWindowsInCompatibilityMode(windows.ToList());
				// Reloading rebuilds references and working pages, which come only from the server
				// list.
				Reload();
			}
		}

		public void Clear()
		{
			Connection.Server.SetWindowsInCompatibilityMode(null);
			// The local sets are emptied in place instead of being reloaded from the server.
			_windows.Clear();
			_references.Clear();
			_workingPages.Clear();
		}
	}
}
