using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
	/// <summary>
	/// Extension methods for working with controls.
	/// </summary>
	public static class DependencyObjectExtensions
	{
		#region Logical tree

		/// <summary>
		/// Returns all logical parents for specified control.
		/// </summary>
		/// <param name="element">Element to search.</param>
		/// <returns>List of direct parents.</returns>
		public static IEnumerable<DependencyObject> GetLogicalParents(this DependencyObject element)
		{
			// Flatten starts with the element itself, so Except removes it; Except also removes
			// duplicates from the result.
			return element.Flatten(LogicalTreeHelper.GetParent).Except(element);
		}

		/// <summary>
		/// Returns all logical parents of specified type for specified control.
		/// </summary>
		/// <typeparam name="T">Type to be returned.</typeparam>
		/// <param name="element">Control to start search from.</param>
		/// <returns>All logical parents.</returns>
		public static IEnumerable<T> GetLogicalParents<T>(this DependencyObject element) where T : DependencyObject
		{
			return element.GetLogicalParents().SafeCast<T>();
		}

		/// <summary>
		/// Returns first logical parent of specified type.
		/// </summary>
		/// <typeparam name="T">Type of object to search for.</typeparam>
		/// <param name="element">Element to start search.</param>
		/// <returns>First occurrence parent control of specified type.</returns>
		public static T GetLogicalParent<T>(this DependencyObject element) where T : DependencyObject
		{
			return element.GetLogicalParents<T>().FirstOrDefault();
		}

		/// <summary>
		/// Returns all logical children for specified control.
		/// </summary>
		/// <param name="element">Control to start search from.</param>
		/// <param name="recursive">Recursion should be applied or not.</param>
		/// <returns>All logical children of specified control.</returns>
		public static IEnumerable<DependencyObject> GetLogicalChildren(this DependencyObject element, bool recursive)
		{
			// Recursive mode walks every descendant and excludes the root.
			// LogicalTreeHelper.GetChildren can also return non-DependencyObject content such as
			// strings, and SafeCast filters those out.
			return recursive
					? element.FlattenMany(x => x.GetLogicalChildren(false)).Except(element)
					: LogicalTreeHelper.GetChildren(element).SafeCast<DependencyObject>();
		}

		/// <summary>
		/// Returns all logical children for specified control to convert to specified type.
		/// </summary>
		/// <typeparam name="T">Type to be returned.</typeparam>
		/// <param name="element">Control to start search from.</param>
		/// <param name="recursive">Recursion should be applied or not.</param>
		/// <returns>All logical children of specified type.</returns>
		public static IEnumerable<T> GetLogicalChildren<T>(this DependencyObject element, bool recursive) where T : DependencyObject
		{
			return element.GetLogicalChildren(recursive).SafeCast<T>();
		}

		/// <summary>
		/// Returns the first logical parent of the specified type.
		/// </summary>
		/// <typeparam name="T">Type of object to search for.</typeparam>
		/// <param name="element">Starting element to search.</param>
		/// <param name="recursive">Should the recursion apply to the children of the current control.</param>
		/// <returns>The first occurrence of a specified control type. Other elements will be skipped.</returns>
		public static T GetLogicalChild<T>(this DependencyObject element, bool recursive) where T : DependencyObject
		{
			return element.GetLogicalChildren<T>(recursive).FirstOrDefault();
		}

		#endregion

		#region Visual tree

		/// <summary>
		/// Returns all visual parents for specified control.
		/// </summary>
		/// <param name="element">Element to search.</param>
		/// <returns>List of direct visual parents.</returns>
		public static IEnumerable<DependencyObject> GetVisualParents(this DependencyObject element)
		{
			return element.Flatten(VisualTreeHelper.GetParent).Except(element);
		}

		/// <summary>
		/// Returns all visual parents of specified type for specified control.
		/// </summary>
		/// <typeparam name="T">Type to be returned.</typeparam>
		/// <param name="element">Control to start search from.</param>
		/// <returns>All visual parents.</returns>
		public static IEnumerable<T> GetVisualParents<T>(this DependencyObject element) where T : DependencyObject
		{
			return element.GetVisualParents().SafeCast<T>();
		}

		/// <summary>
		/// Returns first visual parent of specified type.
		/// </summary>
		/// <typeparam name="T">Type of object to search for.</typeparam>
		/// <param name="element">Element to start search.</param>
		/// <returns>First occurrence parent control of specified type.</returns>
		public static T GetVisualParent<T>(this DependencyObject element) where T : DependencyObject
		{
			return element.GetVisualParents<T>().FirstOrDefault();
		}

		/// <summary>
		/// Returns all visual children for specified control.
		/// </summary>
		/// <param name="element">Control to start search from.</param>
		/// <param name="recursive">Recursion should be applied or not.</param>
		/// <returns>All visual children of specified control.</returns>
		public static IEnumerable<DependencyObject> GetVisualChildren(this DependencyObject element, bool recursive)
		{
			if (recursive)
			{
				return element.FlattenMany(x => x.GetVisualChildren(false)).Except(element);
			}

			// VisualTreeHelper throws for anything that is not a Visual or a Visual3D, so such
			// objects are reported as having no children.
			if (!(element is Visual) && !(element is System.Windows.Media.Media3D.Visual3D))
			{
				return Enumerable.Empty<DependencyObject>();
			}

			int childrenCount = VisualTreeHelper.GetChildrenCount(element);
			if (childrenCount == 0)
			{
				return Enumerable.Empty<DependencyObject>();
			}

			DependencyObject[] result = new DependencyObject[childrenCount];
			for (int i = 0; i < childrenCount; i++)
			{
				result[i] = VisualTreeHelper.GetChild(element, i);
			}

			return result;
		}

		/// <summary>
		/// Returns all visual children for specified control to convert to specified type.
		/// </summary>
		/// <typeparam name="T">Type to be returned.</typeparam>
		/// <param name="element">Control to start search from.</param>
		/// <param name="recursive">Recursion should be applied or not.</param>
		/// <returns>All visual children of specified type.</returns>
		public static IEnumerable<T> GetVisualChildren<T>(this DependencyObject element, bool recursive) where T : DependencyObject
		{
			return element.GetVisualChildren(recursive).SafeCast<T>();
		}

		/// <summary>
		/// Returns the first visual parent of the specified type.
		/// </summary>
		/// <typeparam name="T">Type of object to search for.</typeparam>
		/// <param name="element">Starting element to search.</param>
		/// <param name="recursive">Should the recursion apply to the children of the current control.</param>
		/// <returns>The first occurrence of a specified control type. Other elements will be skipped.</returns>
		public static T GetVisualChild<T>(this DependencyObject element, bool recursive) where T : DependencyObject
		{
			return element.GetVisualChildren<T>(recursive).FirstOrDefault();
		}

		#endregion

		#region Misc

		/// <summary>
		/// Returns all visual and logical parents of the specified control.
		/// </summary>
		/// <param name="item">An object to search.</param>
		/// <returns>Enumerator object.</returns>
		public static IEnumerable<DependencyObject> GetAllParents(this DependencyObject item)
		{
			// Logical parents come first; an element present in both trees appears once.
			return item.GetLogicalParents().Concat(item.GetVisualParents()).Distinct();
		}

		/// <summary>
		/// Returns all visual and logical children of the specified control.
		/// </summary>
		/// <param name="item">An object to search.</param>
		/// <param name="recursive">Recursion should be applied or not.</param>
		/// <returns>Enumerator object.</returns>
		public static IEnumerable<DependencyObject> GetAllChildren(this DependencyObject item, bool recursive)
		{
			return item.GetLogicalChildren(recursive).Concat(item.GetVisualChildren(recursive)).Distinct();
		}

		/// <summary>
		/// Returns all the roots of the tree.
		/// </summary>
		/// <param name="item">An object for which you need to find a root.</param>
		/// <returns>Roots for specified object.</returns>
		public static IEnumerable<DependencyObject> GetRoots(this DependencyObject item)
		{
			// The element itself is included so that it counts as a root when it has no parent;
			// the candidates that remain are those that are not a child of any other candidate.
			var logicalRoots = item.GetLogicalParents().Concat(item).GetNotChilded(x => x.GetLogicalChildren(false));
			var visualRoots = item.GetVisualParents().Concat(item).GetNotChilded(x => x.GetVisualChildren(false));
			return logicalRoots.Concat(visualRoots).Distinct();
		}

		/// <summary>
		/// Returns only items which are roots for selected children.
		/// </summary>
		/// <param name="items">Items to be filtered.</param>
		/// <param name="childrenGetter">Func called to obtain children of specified control.</param>
		/// <returns>List of controls which does not have the children in param list.</returns>
		public static IEnumerable<DependencyObject> GetNotChilded(this IEnumerable<DependencyObject> items, System.Func<DependencyObject, IEnumerable<DependencyObject>> childrenGetter)
		{
			var result = items.ToHashSet();

			// Iterates over a snapshot because the set is modified inside the loop.
			foreach (var item in result.ToArray())
			{
				childrenGetter(item).ForEach(x => result.Remove(x));
			}

			return result;
		}

		/// <summary>
		/// Returns collection with modified properties.
		/// </summary>
		/// <remarks>Useful for testing and debugging purposes. Not designed to be used in a production code.</remarks>
		/// <param name="item">An item to look through.</param>
		/// <returns>Collection of modified properties.</returns>
		public static IEnumerable<LocalValueEntry> GetAllLocalSavedProperties(this DependencyObject item)
		{
			// A null item yields an empty sequence rather than throwing, because the iterator body
			// only runs on enumeration.
			if (item == null)
			{
				yield break;
			}

			var enumerator = item.GetLocalValueEnumerator();
			while (enumerator.MoveNext())
			{
				yield return enumerator.Current;
			}
		}

		/// <summary>
		/// Allows to find required parent control using property condition.
		/// </summary>
		/// <param name="item">An item to search in.</param>
		/// <param name="condition">Condition to determine the needed control.</param>
		/// <returns>The control or null if not found.</returns>
		public static DependencyObject FindParent(this DependencyObject item, System.Func<DependencyObject, bool> condition)
		{
			// Walks logical parents only, testing from the immediate parent upward; the item
			// itself is never tested.
			var parent = LogicalTreeHelper.GetParent(item);

			if (parent == null)
			{
				return null;
			}

			return condition(parent) ? parent : FindParent(parent, condition);
		}

		#endregion
	}
}
