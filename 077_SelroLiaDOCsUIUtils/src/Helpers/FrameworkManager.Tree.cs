using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
    /// <summary>
    /// The typed and by-name searches of the visual tree that FrameworkManager's other members call.
    /// </summary>
    public static partial class FrameworkManager
    {
        /// <summary>
        /// The nearest visual ancestor of type T; the reference itself is not tested.
        /// </summary>
        public static T FindParentInTree<T>(DependencyObject reference) where T : DependencyObject
        {
            return FindParentInTree(reference, typeof(T)) as T;
        }

        /// <summary>
        /// The nearest visual ancestor of type T whose Name is the given one.
        /// </summary>
        public static T FindParentByName<T>(DependencyObject reference, string name) where T : FrameworkElement
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            var parent = FindParentInTree<T>(reference);
            while (parent != null && parent.Name != name)
            {
                parent = FindParentInTree<T>(parent);
            }

            return parent;
        }

        /// <summary>
        /// Adds the child and then its descendants (depth first) that are T to the result; returns
        /// the result once it holds maxCount items (maxCount 0: no limit), otherwise null.
        /// </summary>
        private static IEnumerable<T> ProcessChildrenInTree<T>(DependencyObject child, List<T> result, int maxCount)
        {
            if (child is T item)
            {
                result.Add(item);
                if (maxCount > 0 && result.Count >= maxCount)
                {
                    return result;
                }
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(child); i++)
            {
                var checkResult = ProcessChildrenInTree(VisualTreeHelper.GetChild(child, i), result, maxCount);
                if (checkResult != null)
                {
                    return checkResult;
                }
            }

            return null;
        }

        /// <summary>
        /// The first descendant (depth first, the reference included) that is T and whose Name
        /// nameFunc accepts.
        /// </summary>
        private static T FindByName<T>(DependencyObject reference, Func<string, bool> nameFunc, out bool isFinded)
        {
            isFinded = false;
            if (reference == null)
            {
                return default(T);
            }

            if (reference is T item && reference is FrameworkElement element && nameFunc(element.Name))
            {
                isFinded = true;
                return item;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(reference); i++)
            {
                var result = FindByName<T>(VisualTreeHelper.GetChild(reference, i), nameFunc, out isFinded);
                if (isFinded)
                {
                    return result;
                }
            }

            return default(T);
        }
    }
}
