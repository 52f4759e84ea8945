/*
 * Builds a graph of desktop objects for an operation. Each node wraps one object, keeps its
 * dependent nodes keyed by Guid and records the nodes that point at it. OnAdd and OnRemove
 * maintain that parent list and report how many parents remain, while the merge methods walk
 * dependents depth-first into a shared set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Desktop
{
	public class DesktopOperationItem
	{
		/// <summary>
		/// Created lazily through Items, so leaf nodes allocate no dictionary. The walk methods
		/// read the field directly so they never create one.
		/// </summary>
		private Dictionary<Guid, DesktopOperationItem> _items;
		private List<DesktopOperationItem> _parents;

		internal Dictionary<Guid, DesktopOperationItem> Items => _items ?? (_items = new Dictionary<Guid, DesktopOperationItem>());

		internal DesktopOperationItem(DesktopObject item)
		{
			Item = item;
		}

		/// <summary>
		/// Returns the parent count after adding, for example 1 for the first parent. Adding the
		/// same parent twice throws.
		/// </summary>
		internal int OnAdd(DesktopOperationItem parent)
		{
			if (_parents == null)
			{
				_parents = new List<DesktopOperationItem>();
			}
			else if (_parents.Contains(parent))
			{
				throw new InvalidOperationException();
			}
			_parents.Add(parent);
			return _parents.Count;
		}

		/// <summary>
		/// Returns -1 when the parent was not registered, otherwise the number left, so 0 means no
		/// parents remain.
		/// </summary>
		internal int OnRemove(DesktopOperationItem parent)
		{
			if (!_parents.Remove(parent))
			{
				return -1;
			}
			return _parents.Count;
		}

		public DesktopObject Item { get; internal set; }
		public int ReferenceId => Item.Reference.Id;
		/// <summary>
		/// Objects that are not reference objects report 0.
		/// </summary>
		public int ObjectId => (Item as ReferenceObject)?._baseObject.Id ?? 0;

		public ReadOnlyCollection<DesktopOperationItem> DependentItems => Items.Values.ToList().AsReadOnly();

		/// <summary>
		/// The node itself is not in the result unless a cycle of dependents leads back to it.
		/// </summary>
		public HashSet<DesktopOperationItem> GetAllDependentItems()
		{
			var result = new HashSet<DesktopOperationItem>();
			if (_items is not null)
			{
				foreach (var item in _items.Values)
				{
					item.MergeAllDependentItemsCore(result);
				}
			}
			return result;
		}

		/// <summary>
		/// Unlike GetAllDependentItems, this adds the node itself to the set as well.
		/// </summary>
		public void MergeAllDependentItems(HashSet<DesktopOperationItem> items)
		{
			if (items is null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			MergeAllDependentItemsCore(items);
		}

		private void MergeAllDependentItemsCore(HashSet<DesktopOperationItem> items)
		{
			// A false result means the node was already visited. That stops repeat walks of shared
			// dependents and endless recursion on cycles.
			if (!items.Add(this))
			{
				return;
			}

			if (_items is not null)
			{
				foreach (var item in _items.Values)
				{
					item.MergeAllDependentItemsCore(items);
				}
			}
		}

		public override string ToString()
		{
			return Item.ToString();
		}
	}
}
