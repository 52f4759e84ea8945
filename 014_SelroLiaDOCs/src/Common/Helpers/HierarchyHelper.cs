using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Roots and leaves of hierarchies given by a children getter, items told apart by a key.
	/// </summary>
	public static class HierarchyHelper
	{
		/// <summary>
		/// The items that are no child of another of the items (children outside the items are
		/// not looked at), in the items' order.
		/// </summary>
		public static List<T> GetRoots<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keyGetter, Func<T, IEnumerable<T>> childrenGetter)
		{
			var list = items.ToList();
			var keys = new HashSet<TKey>(list.Select(keyGetter));
			var children = new HashSet<TKey>();
			foreach (var item in list)
			{
				foreach (var child in childrenGetter(item) ?? Enumerable.Empty<T>())
				{
					var childKey = keyGetter(child);
					if (keys.Contains(childKey) && !EqualityComparer<TKey>.Default.Equals(childKey, keyGetter(item)))
						children.Add(childKey);
				}
			}

			return SelroLia.DOCs.Common.Extensions.EnumerableExtensions.Distinct(list.Where(x => !children.Contains(keyGetter(x))), keyGetter).ToList();
		}

		/// <summary>
		/// The items and their descendants that have no children, each once.
		/// </summary>
		public static List<T> GetLeaves<T, TKey>(this IEnumerable<T> items, Func<T, TKey> keyGetter, Func<T, IEnumerable<T>> childrenGetter)
		{
			var result = new List<T>();
			var visited = new HashSet<TKey>();
			var stack = new Stack<T>(items.Reverse());
			while (stack.Count > 0)
			{
				var item = stack.Pop();
				if (!visited.Add(keyGetter(item)))
					continue;

				var children = (childrenGetter(item) ?? Enumerable.Empty<T>()).ToList();
				if (children.Count == 0)
					result.Add(item);

				for (var i = children.Count - 1; i >= 0; i--)
					stack.Push(children[i]);
			}

			return result;
		}
	}
}
