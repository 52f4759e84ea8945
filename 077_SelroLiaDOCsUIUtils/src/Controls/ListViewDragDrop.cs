/*
 * A ListView subclass that lets users move items by dragging, and that keeps its selection fixed
 * to whatever SetSelectedIndex last stored. A left-button press on an item arms a MouseMove
 * handler. Once the pointer leaves that item, the item is removed, an ItemsChanged Delete event is
 * raised, and a Move drag begins. OnDrop inserts the payload at the item under the pointer, or
 * appends it, and raises an Add event. A drag that ends with no effect reinserts the item.
 * Double-click toggles selection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using SelroLia.DOCs.UI.Utils.Helpers;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public partial class ListViewDragDrop : ListView
	{
		/// <summary>
		/// The selection the control keeps, where -1 means none; OnSelectionChanged snaps
		/// SelectedIndex back to this value, so clicks alone never change it.
		/// </summary>
		private int _selectedIndex = -1;
		public static readonly RoutedEvent ItemsChangedEvent;
		public static readonly RoutedEvent SelectedIndexChangedEvent;

		static ListViewDragDrop()
		{
			ItemsChangedEvent = EventManager.RegisterRoutedEvent("ItemsChanged", RoutingStrategy.Direct, typeof(CollectionChangedRoutedEventHandler), typeof(ListViewDragDrop));
			SelectedIndexChangedEvent = EventManager.RegisterRoutedEvent("SelectedIndexChanged", RoutingStrategy.Direct, typeof(IntRoutedEventHandler), typeof(ListViewDragDrop));

			// This callback raises SelectedIndexChanged on every change of the property, including
			// the snap-backs made in OnSelectionChanged.
			Selector.SelectedIndexProperty.OverrideMetadata(
				typeof(ListViewDragDrop),
				new FrameworkPropertyMetadata((d, e) =>
				{
					((ListViewDragDrop)d).RaiseSelectedIndexChangedEvent((int)e.NewValue);
				}));
		}

		public ListViewDragDrop()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The inverse of AllowDrop; the drag-start handlers also check it.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return !AllowDrop;
			}
			set
			{
				if (AllowDrop != !value)
				{
					AllowDrop = !value;
				}
			}
		}

		public event CollectionChangedRoutedEventHandler ItemsChanged
		{
			add
			{
				AddHandler(ItemsChangedEvent, value);
			}
			remove
			{
				RemoveHandler(ItemsChangedEvent, value);
			}
		}

		public event IntRoutedEventHandler SelectedIndexChanged
		{
			add
			{
				AddHandler(SelectedIndexChangedEvent, value);
			}
			remove
			{
				RemoveHandler(SelectedIndexChangedEvent, value);
			}
		}

		public int AddItem(ListViewDragDropItem item)
		{
			int i = Items.Add(item);

			// Items added before the control is loaded raise no event.
			if (IsLoaded)
				RaiseItemsChangedEvent(CollectionChangedRoutedEventArgs.ActionMode.Add, i);

			return i;
		}

		public void SetSelectedIndex(int value)
		{
			// The field must be set first, because assigning SelectedIndex runs
			// OnSelectionChanged, which would otherwise revert it to the old value.
			_selectedIndex = value;
			SelectedIndex = value;
		}

		private void RaiseItemsChangedEvent(CollectionChangedRoutedEventArgs.ActionMode action = CollectionChangedRoutedEventArgs.ActionMode.Refresh,
			int index = -1)
		{
			var args = new CollectionChangedRoutedEventArgs(ItemsChangedEvent, action, index);
			RaiseEvent(args);
		}

		private void RaiseSelectedIndexChangedEvent(int value)
		{
			IntRoutedEventArgs args = new IntRoutedEventArgs(SelectedIndexChangedEvent, value);
			RaiseEvent(args);
		}

		protected override void OnPreviewDragOver(DragEventArgs e)
		{
			e.Handled = true;
			base.OnPreviewDragOver(e);
		}

		protected override void OnDrop(DragEventArgs e)
		{
			if (IsReadOnly || !e.Data.GetDataPresent(typeof(ListViewDragDropItem)))
			{
				return;
			}

			ListViewItem draggedOpenTarget = FrameworkManager.FindParentInTree<ListViewItem>((DependencyObject)e.OriginalSource);
			// A drop over empty space gives -1, which appends the item below.
			int draggedOpenIndex = draggedOpenTarget == null ? -1 : ItemContainerGenerator.IndexFromContainer(draggedOpenTarget);

			object drop = e.Data.GetData(typeof(ListViewDragDropItem));

			if (drop == DependencyProperty.UnsetValue)
			{
				return;
			}

			// An item still in this list is removed first, so it is moved rather than duplicated.
			if (Items.Contains(drop))
			{
				Items.Remove(drop);
			}

			if (draggedOpenIndex == -1)
			{
				draggedOpenIndex = Items.Add(drop);
			}
			else
			{
				Items.Insert(draggedOpenIndex, drop);
			}

			RaiseItemsChangedEvent(CollectionChangedRoutedEventArgs.ActionMode.Add, draggedOpenIndex);

			base.OnDrop(e);
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			// Reverts any selection not made through SetSelectedIndex.
			if (SelectedIndex != _selectedIndex)
			{
				SelectedIndex = _selectedIndex;
			}

			base.OnSelectionChanged(e);
		}

		private ListViewItem _dropListViewItem;

		private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (IsReadOnly)
				return;
			_dropListViewItem = FrameworkManager.FindParentInTree<ListViewItem>((DependencyObject)e.OriginalSource);
			// Removing before adding keeps repeated presses from subscribing the handler more than
			// once.
			MouseMove -= ListBoxItem_MouseMove;
			MouseMove += ListBoxItem_MouseMove;
		}

		private void ListBoxItem_MouseMove(object sender, MouseEventArgs e)
		{
			if (IsReadOnly || e.LeftButton != MouseButtonState.Pressed)
			{
				_dropListViewItem = null;
				return;
			}

			if (_dropListViewItem == null) return;

			Point p = e.GetPosition(_dropListViewItem);

			// A non-null hit means the pointer is still over the pressed item, so the drag only
			// starts once it leaves.
			if (VisualTreeHelper.HitTest(_dropListViewItem, p) != null)
			{
				return;
			}

			// Unsubscribed before DoDragDrop, which blocks until the drag ends.
			MouseMove -= ListBoxItem_MouseMove;

			object item = ItemContainerGenerator.ItemFromContainer(_dropListViewItem);

			int index = Items.IndexOf(item);
			Items.Remove(item);
			RaiseItemsChangedEvent(CollectionChangedRoutedEventArgs.ActionMode.Delete, index);

			DataObject dataObject = new DataObject(typeof(ListViewDragDropItem), item);
			DragDropEffects result = DragDrop.DoDragDrop(_dropListViewItem, dataObject, DragDropEffects.Move);

			// A drag that ends without a drop puts the item back where it was.
			if (result == DragDropEffects.None && !Items.Contains(item))
			{
				// The list may have shrunk during the drag, so the index is clamped; for example,
				// index 4 with 3 items left inserts at 3, the end, and the event reports 3.
				Items.Insert(Math.Min(index, Items.Count), item);
				RaiseItemsChangedEvent(CollectionChangedRoutedEventArgs.ActionMode.Add, Math.Min(index, Items.Count - 1));
			}
		}

		private void ListViewItem_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			_dropListViewItem = null;
			ListViewItem item = sender as ListViewItem;
			int draggedOpenIndex = ItemContainerGenerator.IndexFromContainer(item);
			// Double-clicking the selected item clears the selection, and any other item selects
			// it; either way the choice goes through SetSelectedIndex, the only path
			// OnSelectionChanged honours.
			SetSelectedIndex(SelectedIndex == draggedOpenIndex ? -1 : draggedOpenIndex);
			e.Handled = true;
			return;
		}
	}

	/// <summary>
	/// Its type is the data format key for drags and the parameter type of AddItem.
	/// </summary>
	public class ListViewDragDropItem
	{
		public ListViewDragDropItem()
		{
		}

		public ListViewDragDropItem(object description, object details)
		{
			DescriptionContent = description;
			DetailsContent = details;
		}

		public object DescriptionContent
		{
			get; set;
		}
		public object DetailsContent
		{
			get; set;
		}
	}
}
