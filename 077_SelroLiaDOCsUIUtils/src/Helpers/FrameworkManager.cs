/*
 * Static visual-tree helpers. They parse XAML strings, search ancestors and descendants, resolve
 * ElementName bindings, move focus to a nearby focusable element, detect focused descendants,
 * resolve names during XAML loading and read type attributes. Most searches walk VisualTreeHelper
 * parents or children. FindContent instead climbs ContentControls and asks each one's FindName.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xaml;
using System.Xml;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.UI.Utils.Controls;

namespace SelroLia.DOCs.UI.Utils.Helpers
{
    public static partial class FrameworkManager
    {
        /// <summary>
        /// Any failure gives null instead of an exception. For example, a null string makes
        /// StringReader throw ArgumentNullException, which the outer catch turns into null.
        /// </summary>
        public static object Create(string xaml)
        {
            try
            {
                using (StringReader s = new StringReader(xaml))
                {
                    using (XmlReader x = XmlReader.Create(s))
                    {
                        try
                        {
                            return System.Windows.Markup.XamlReader.Load(x);
                        }
                        catch (System.Windows.Markup.XamlParseException)
                        {
                            return null;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Starts at reference's parent, so reference itself is never returned. It returns the
        /// first ancestor that IsInherit matches against any entry of types.
        /// </summary>
        public static DependencyObject FindParentInTree(DependencyObject reference, params Type[] types)
        {
            if (types == null)
            {
                throw new ArgumentNullException("types");
            }

            if ((types.Length < 1))
            {
                throw new InvalidOperationException("types");
            }

            if (types.Any((Type t) => t == null))
            {
                throw new InvalidOperationException("types");
            }

            if (reference == null)
            {
                return null;
            }

            do
            {
                // VisualTreeHelper.GetParent accepts only a Visual or Visual3D. A content element
                // such as a Run ends the walk with null here instead.
                if (!(reference is Visual) && !(reference is System.Windows.Media.Media3D.Visual3D))
                {
                    return null;
                }

                try
                {
                    reference = VisualTreeHelper.GetParent(reference);
                }
                catch
                {
                    return null;
                }
                if (reference != null && types.Any(t => reference.GetType().IsInherit(t)))
                {
                    return reference;
                }
            } while (reference != null);

            return null;
        }

        /// <summary>
        /// Works like the overload above, but it also records the path walked. If a Button's parent
        /// is a Grid inside the target Window, tree holds [Button, Grid, Window]. On failure, tree
        /// keeps the nodes visited.
        /// </summary>
        public static DependencyObject FindParentInTree(DependencyObject reference, out List<DependencyObject> tree, params Type[] types)
        {
            if (types == null)
            {
                throw new ArgumentNullException("types");
            }

            if ((types.Length < 1))
            {
                throw new InvalidOperationException("types");
            }

            if (types.Any((Type t) => t == null))
            {
                throw new InvalidOperationException("types");
            }

            // tree is created before the null check, so a null reference still returns an empty
            // list.
            tree = new List<DependencyObject>();
            if (reference == null)
            {
                return null;
            }

            tree.Add(reference);

            do
            {
                if (!(reference is Visual) && !(reference is System.Windows.Media.Media3D.Visual3D))
                {
                    return null;
                }

                try
                {
                    reference = VisualTreeHelper.GetParent(reference);
                }
                catch
                {
                    return null;
                }
                if (reference != null)
                {
                    tree.Add(reference);
                    if (types.Any(t => reference.GetType().IsInherit(t)))
                    {
                        return reference;
                    }
                }
            } while (reference != null);

            return null;
        }

        public static IEnumerable<T> FindChildrenInTree<T>(DependencyObject reference)
        {
            return FindChildrenInTree<T>(reference, 0);
        }

        public static T FindChildInTree<T>(DependencyObject reference)
        {
            // An empty result gives default(T).
            return FindChildrenInTree<T>(reference, 1).FirstOrDefault();
        }

        public static IEnumerable<T> FindChildrenInTree<T>(DependencyObject reference, int maxCount)
        {
            List<T> result = new List<T>();
            if (reference == null)
            {
                return result;
            }

            // Only the direct children are visited here, each with the shared result list. A
            // non-null answer from ProcessChildrenInTree ends the loop and is returned in place of
            // result.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(reference); i++)
            {
                var checkResult = ProcessChildrenInTree(VisualTreeHelper.GetChild(reference, i), result, maxCount);
                if (checkResult != null)
                {
                    return checkResult;
                }
            }

            return result;
        }

        /// <summary>
        /// Lists only the direct visual children in child order; null gives an empty list.
        /// </summary>
        public static IEnumerable<DependencyObject> GetChildren(DependencyObject reference)
        {
            List<DependencyObject> result = new List<DependencyObject>();
            if (reference == null)
            {
                return result;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(reference); i++)
            {
                result.Add(VisualTreeHelper.GetChild(reference, i));
            }

            return result;
        }

        public static T FindByName<T>(DependencyObject reference, string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            bool isFinded;
            // Matches with string ==, which is exact and case-sensitive; the found flag is
            // discarded.
            return FindByName<T>(reference, n => n == name, out isFinded);
        }

        public static T FindByName<T>(DependencyObject reference, Func<string, bool> nameFunc)
        {
            if (nameFunc == null)
            {
                throw new ArgumentNullException("nameFunc");
            }

            bool isFinded;
            return FindByName<T>(reference, nameFunc, out isFinded);
        }

        public static DependencyObject FindByBinding(DependencyObject reference, DependencyProperty property)
        {
            if (reference == null)
            {
                return null;
            }

            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            var binding = BindingOperations.GetBinding(reference, property);
            // Only a Binding with ElementName is followed. A property that is unbound, bound
            // through MultiBinding, or using Source or RelativeSource gives null.
            return binding?.ElementName == null ? null : FindContent(reference, binding.ElementName);
        }

        /// <summary>
        /// Asks the ContentControl returned by FindParentInTree&lt;ContentControl&gt; to resolve
        /// the name with FindName. If that fails, it repeats from that control, but the climb does
        /// not continue past a UserControl. A blank name throws.
        /// </summary>
        private static DependencyObject FindContent(DependencyObject reference, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (reference == null)
            {
                return null;
            }

            var parent = FindParentInTree<ContentControl>(reference);
            if (parent == null)
            {
                return null;
            }

            var result = parent.FindName(name) as DependencyObject;
            if (result != null)
            {
                return result;
            }

            return parent is UserControl ? null : FindContent(parent, name);
        }

        /// <summary>
        /// Climbs ancestors, preferring the logical Parent. At each level it searches the sibling
        /// subtrees, skipping the branch it came from, and focuses the first visible, focusable,
        /// unfocused element found. Children are scanned from index 0, so an element before current
        /// can win. The focused element is returned, or null when none is found.
        /// </summary>
        public static FrameworkElement AutoMoveFocus(FrameworkElement current, bool idle = true)
        {
            if (current == null)
            {
                return null;
            }

            FrameworkElement previous = current;
            FrameworkElement parent = (current.Parent ?? VisualTreeHelper.GetParent(current)) as FrameworkElement;
            while (parent != null)
            {
                FrameworkElement result = TryMoveFocus(parent, previous, idle);
                if (result != null)
                {
                    return result;
                }

                previous = parent;
                parent = (parent.Parent ?? VisualTreeHelper.GetParent(parent)) as FrameworkElement;
            }

            return null;
        }

        /// <summary>
        /// An element that already has focus is not chosen, but its subtree is still searched.
        /// Non-visible subtrees are skipped entirely.
        /// </summary>
        private static FrameworkElement TryMoveFocus(FrameworkElement parent, FrameworkElement child, bool idle)
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement element = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                if (element != null && element != child && element.Visibility == Visibility.Visible)
                {
                    if (element.Focusable && !element.IsFocused)
                    {
                        if (idle)
                        {
                            element.FocusIdle();
                        }
                        else
                        {
                            element.Focus();
                        }

                        return element;
                    }

                    FrameworkElement result = TryMoveFocus(element, child, idle);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        public static void MoveFocus()
        {
            // Moves keyboard focus to the next element in tab order; with no keyboard focus, it
            // clears focus.
            UIElement element = Keyboard.FocusedElement as UIElement;
            if (element != null)
            {
                TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
                element.MoveFocus(request);
            }
            else
            {
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// The element itself counts as focused. Descendants are searched only through visible
        /// FrameworkElements.
        /// </summary>
        public static bool HasFocusedChildren(FrameworkElement element)
        {
            if (element == null)
            {
                return false;
            }

            if (element.Focusable && element.IsFocused)
            {
                return true;
            }

            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                if (child != null && child.Visibility == Visibility.Visible)
                {
                    if (child.Focusable && child.IsFocused)
                    {
                        return true;
                    }

                    if (HasFocusedChildren(child))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static object GetMarkupElement(IServiceProvider serviceProvider, string name)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            // A name not yet defined during XAML loading gets a fixup token. The XAML loader then
            // supplies the value once the name exists.
            IXamlNameResolver resolver = serviceProvider.GetService(typeof(IXamlNameResolver)) as IXamlNameResolver;
            return resolver.Resolve(name) ??
                resolver.GetFixupToken([name], true);
        }

        public static T GetAttribute<T>(Type type) where T : System.Attribute
        {
            if (type == null)
            {
                return null;
            }

            Type attributeType = typeof(T);
            // TypeDescriptor also returns attributes added through type-description providers. The
            // first one of type T or a subtype is returned; a null type or no match gives null.
            foreach (System.Attribute attribute in TypeDescriptor.GetAttributes(type))
            {
                if (attributeType.IsAssignableFrom(attribute.GetType()))
                {
                    return attribute as T;
                }
            }

            return null;
        }
    }
}
