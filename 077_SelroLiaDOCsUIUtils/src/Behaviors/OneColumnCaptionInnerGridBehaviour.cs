/*
 * Gives the first column of a Grid and the first column of the nearest enclosing Grid the same
 * minimum width, so their contents line up. When the inner grid loads, and only if both first
 * columns are Auto-sized, each column's MinWidth is set to the larger of their measured widths.
 * The two columns are remembered so that Unloaded or detaching can reset their MinWidth to 0.
 * Loaded and Unloaded swap subscriptions with each other, so the sizing runs again each time the
 * grid is loaded anew.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;
using SelroLia.DOCs.UI.Utils.Helpers;

namespace SelroLia.DOCs.UI.Utils.Behaviors
{
    public sealed class OneColumnCaptionInnerGridBehaviour : Behavior<Grid>
    {
        private ColumnDefinition _captionColumn;
        private ColumnDefinition _captionOwnerColumn;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first keeps the handler from running twice, and Unloaded subscribes it
            // again. Unloaded is hooked here even when the checks below return early.
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.Unloaded += AssociatedObject_Unloaded;

            var owner = FrameworkManager.FindParentInTree<Grid>(AssociatedObject);
            if (owner == null)
                return;

            var captionColumn = AssociatedObject.ColumnDefinitions.FirstOrDefault();
            var captionOwnerColumn = owner.ColumnDefinitions.FirstOrDefault();
            if (captionColumn == null || !captionColumn.Width.IsAuto || captionOwnerColumn == null || !captionOwnerColumn.Width.IsAuto)
                return;

            // Background priority runs the lambda after the layout pass has measured the columns,
            // so ActualWidth holds real sizes: with widths 80 and 120, both columns get MinWidth
            // 120.
            AssociatedObject.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    var maxContentWidth = Math.Max(captionColumn.ActualWidth, captionOwnerColumn.ActualWidth);
                    captionColumn.MinWidth = captionOwnerColumn.MinWidth = maxContentWidth;

                    _captionColumn = captionColumn;
                    _captionOwnerColumn = captionOwnerColumn;
                })
                , DispatcherPriority.Background);
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
            AssociatedObject.Loaded += AssociatedObject_Loaded;

            DetachColumns();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            AssociatedObject.Unloaded -= AssociatedObject_Unloaded;

            DetachColumns();
        }

        private void DetachColumns()
        {
            if (_captionColumn != null)
            {
                _captionColumn.MinWidth = 0;
                _captionColumn = null;
            }

            if (_captionOwnerColumn != null)
            {
                _captionOwnerColumn.MinWidth = 0;
                _captionOwnerColumn = null;
            }
        }
    }
}
