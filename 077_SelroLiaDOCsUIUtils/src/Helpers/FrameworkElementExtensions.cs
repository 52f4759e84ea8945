/*
 * Reports whether a FrameworkElement is loaded or has an unload pending, either for the element
 * alone or together with all its logical parents.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;


namespace SelroLia.DOCs.UI.Utils.Helpers
{
    public static class FrameworkElementExtensions
    {
        public static bool IsPreparingForUnload(this FrameworkElement element, bool withParents = false)
        {
            // With parents, it is true if the element or any logical ancestor is pending; a
            // non-null UnloadedPending value counts as pending.
            return withParents ?
                element.GetLogicalParents<FrameworkElement>().Concat(element).Any(x => x.IsPreparingForUnload(false)) :
                _unloadPendingPropertyGetter(element) != null;
        }

        public static bool IsLoaded(this FrameworkElement element, bool withParents = false)
        {
            return withParents ?
                element.GetLogicalParents<FrameworkElement>().Concat(element).All(x => IsLoaded(x, false)) :
                element.IsLoaded;
        }

        /// <summary>
        /// The getter for the non-public UnloadedPending member is built once, when the class is
        /// initialised.
        /// </summary>
        private static readonly Func<FrameworkElement, object[]> _unloadPendingPropertyGetter =
            TypeReflectionHelper.BuildGetter<FrameworkElement, object[]>("UnloadedPending");
    }
}
