/*
 * Bridges a DataGrid's Sorting event to an attached routed event. Setting the EnableSorting
 * attached property to true subscribes a shared handler to the grid's Sorting event. That handler
 * re-raises it as the Sorting routed event, and listeners attach to it through AddSortingHandler
 * and RemoveSortingHandler. Every member ignores objects that are not DataGrids.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public static class DataGridExtensions
    {
        /// <summary>
        /// Direct routing means only handlers added on the grid itself receive the event; it does
        /// not bubble to parent elements.
        /// </summary>
        public static readonly RoutedEvent SortingEvent = EventManager.RegisterRoutedEvent(
            "Sorting", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataGridExtensions));

		public static readonly DependencyProperty EnableSortingProperty = DependencyProperty.RegisterAttached(
			"EnableSorting", typeof(bool), typeof(DataGridExtensions),
			new FrameworkPropertyMetadata(false, OnEnableSortingChanged));

		public static bool GetEnableSorting(DependencyObject obj)
        {
			return (bool)obj.GetValue(EnableSortingProperty);
        }

        public static void SetEnableSorting(DependencyObject obj, bool value)
        {
			obj.SetValue(EnableSortingProperty, value);
        }

		/// <summary>
		/// Runs only when the property value actually changes, so setting true again does not
		/// subscribe the handler a second time.
		/// </summary>
		private static void OnEnableSortingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			if (obj is DataGrid dataGrid)
			{
				if ((bool)e.NewValue)
                {
					dataGrid.Sorting += DataGridSorting;
                }
                else
                {
					dataGrid.Sorting -= DataGridSorting;
				}
			}
		}

		private static void DataGridSorting(object sender, DataGridSortingEventArgs e)
		{
			if (sender is DataGrid dataGrid && GetEnableSorting(dataGrid))
            {
                // Wraps the original arguments instead of copying their fields, so listeners work
                // on the same DataGridSortingEventArgs the grid raised.
                dataGrid.RaiseEvent(new DataGridExSortingEventArgs(SortingEvent, e));
            }
		}

		public static void AddSortingHandler(DependencyObject obj, RoutedEventHandler handler)
        {
            if(obj is DataGrid dataGrid)
			{
				dataGrid.AddHandler(SortingEvent, handler);
			}
        }

		public static void RemoveSortingHandler(DependencyObject obj, RoutedEventHandler handler)
		{
			if (obj is DataGrid dataGrid)
			{
				dataGrid.RemoveHandler(SortingEvent, handler);
			}
		}

		public class DataGridExSortingEventArgs : RoutedEventArgs
		{
			public DataGridExSortingEventArgs(RoutedEvent routedEvent, DataGridSortingEventArgs sourceEventArgs)
				: base(routedEvent)
			{
				SourceEventArgs = sourceEventArgs;
			}

			public DataGridSortingEventArgs SourceEventArgs { get; set; }
		}
	}
}
