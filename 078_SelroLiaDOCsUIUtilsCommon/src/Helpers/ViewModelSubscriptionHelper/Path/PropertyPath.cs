/*
 * Path of concrete nodes from a live root object down to a changed value, in which filter-only
 * node types are not allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path
{
	public class PropertyPath : PropertyPathBase<PathNode, PropertyPath>
	{
		/// <summary>
		/// Инициализирует новый объект класса <see cref="T:SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path.PropertyPath"/>.
		/// </summary>
		/// <param name="root"></param>
		public PropertyPath(PathNode root) : base(root)
		{
			// Item is null both when no object was given and when the weakly held one has been
			// collected.
			if (root.Item == null)
			{
				throw new ArgumentException();
			}
		}

		private PropertyPath(List<PathNode> path) : base(path)
		{
			if (path.Any(x => x.NodeType == PathNodeType.Any || x.NodeType == PathNodeType.AnyWithChildren || x.NodeType == PathNodeType.Repeat))
			{
				throw new ArgumentException();
			}

			// Every node but the last that is still alive must hold an object. A node built with
			// no item counts as alive, so it is allowed only at the end; nodes whose object was
			// collected are exempt.
			if (path.Take(path.Count - 1).Any(x => x.IsAlive && x.Item == null))
			{
				throw new ArgumentException();
			}
		}

		/// <summary>
		/// Stays true until any node's held object is collected; nodes built without an item count
		/// as alive.
		/// </summary>
		public bool IsAlive => this.Path.All(x => x.IsAlive);

		protected override PropertyPath Create(List<PathNode> path)
		{
			return new PropertyPath(path);
		}
	}
}
