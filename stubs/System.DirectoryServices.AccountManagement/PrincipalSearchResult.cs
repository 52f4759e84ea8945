// Stand-in for the Windows account directory (System.DirectoryServices.AccountManagement): the
// principals a lookup found.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
	public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
	{
		private readonly List<T> _items;

		internal PrincipalSearchResult(IEnumerable<T> items)
		{
			_items = items.ToList();
		}

		public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public void Dispose()
		{
		}
	}
}
