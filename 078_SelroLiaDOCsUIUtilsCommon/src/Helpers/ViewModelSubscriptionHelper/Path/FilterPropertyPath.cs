/*
 * Describes a filter path whose nodes may include wildcards and nested Repeat paths, and validates
 * it in two places. The private constructor, reached when a path is extended or its last node
 * replaced, rejects wildcards anywhere but at the end. CheckTypes walks the nodes from the root,
 * carrying each node's element type forward as the current type. It throws ArgumentException at
 * the first node that does not fit that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path
{
	public class FilterPropertyPath : PropertyPathBase<FilterPathNode, FilterPropertyPath>
	{
		/// <summary>
		/// Инициализирует новый объект класса <see cref="T:SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path.FilterPropertyPath"/>.
		/// </summary>
		/// <param name="root"></param>
		public FilterPropertyPath(FilterPathNode root) : base(root)
		{
		}

		private FilterPropertyPath(List<FilterPathNode> path) : base(path)
		{
			// Any and AnyWithChildren may only end a path: Root.*.Name is rejected, while
			// Root.Name.* is accepted.
			bool isInvalidRepeat = path.Take(path.Count - 1).Any(x => x.NodeType == PathNodeType.Any || x.NodeType == PathNodeType.AnyWithChildren);

			if (isInvalidRepeat)
			{
				throw new ArgumentException();
			}
		}

		public void CheckTypes(IPropertyChangeAdapter[] adapters, Type[] collectionTypes)
		{
			this.CheckTypesCore(null, adapters, collectionTypes);
		}

		private Type CheckTypesCore(Type currentType, IPropertyChangeAdapter[] adapters, Type[] collectionTypes)
		{
			bool isValid = true;

			foreach (var node in this.Path)
			{
				switch (node.NodeType)
				{
				case PathNodeType.Property:
					// The property must be public and instance-level on the current type or on
					// what FlattenMany yields from its interfaces. Its type must be assignable in
					// either direction to the node's element type.
					var prop = currentType
						.AsEnumerable()
						.SkipNulls()
						.FlattenMany(x => x.GetInterfaces())
						.SelectMany(x => x.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
						.FirstOrDefault(x => x.Name == node.PropertyName && (x.PropertyType.IsInherit(node.ElemenType) || node.ElemenType.IsInherit(x.PropertyType)));

					isValid &= prop != null;
					// Some adapter must also be able to subscribe to the type that owns the
					// property.
					isValid &= adapters.Any(x => x.CanSubscribe(currentType));
					break;
				case PathNodeType.CollectionItem:
					// Because && binds tighter than ||, any interface passing IsInherit against
					// non-generic IEnumerable satisfies this on its own; a null current type
					// fails.
					isValid = isValid && currentType?.GetInterfaces().Any(
						          x => x.IsConstructedGenericType &&
						               x.GetGenericTypeDefinition().IsInherit(typeof(IEnumerable<>)) &&
						               x.GetGenericArguments().Single().IsInherit(node.ElemenType)
						               || x.IsInherit(typeof(System.Collections.IEnumerable))
					          ) == true;
					isValid &= TypeHelper.GetAllParentTypes(currentType).Any(x => collectionTypes.Contains(x));
					break;
				case PathNodeType.Repeat:
					// A repeated segment must start at the current type and, when checked from
					// there, end back on it, so it can chain any number of times.
					isValid &= node.Path.Path.First().ElemenType == currentType;
					isValid &= node.Path.CheckTypesCore(currentType, adapters, collectionTypes) == currentType;
					break;
				case PathNodeType.Root:
				case PathNodeType.Any:
				case PathNodeType.AnyWithChildren:
					break;
				default:
					throw new ArgumentOutOfRangeException();
				}

				if (!isValid)
				{
					throw new ArgumentException();
				}

				// The current type starts as null, so the first Root node sets it to that node's
				// element type.
				currentType = node.ElemenType;
			}

			return currentType;
		}

		protected override FilterPropertyPath Create(List<FilterPathNode> path)
		{
			return new FilterPropertyPath(path);
		}
	}
}
