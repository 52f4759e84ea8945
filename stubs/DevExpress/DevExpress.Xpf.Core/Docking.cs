// Compile-only stand-in for DevExpress.Xpf.Docking: a layout of groups and document panels.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Docking.Base;

namespace DevExpress.Xpf.Docking
{
	public abstract class BaseLayoutItem : ContentControl
	{
		public object Caption { get; set; }

		public bool AllowClose { get; set; } = true;

		public bool ShowCloseButton { get; set; } = true;

		public DataTemplate CaptionTemplate { get; set; }

		public bool AllowContextMenu { get; set; } = true;

		public bool AllowRename { get; set; } = true;

		/// <summary>
		/// The element the item shows.
		/// </summary>
		public UIElement Control => Content as UIElement;
	}

	public class LayoutPanel : BaseLayoutItem
	{
	}

	public class DocumentPanel : LayoutPanel
	{
	}

	[ContentProperty("Items")]
	public class LayoutGroup : BaseLayoutItem
	{
		public ObservableCollection<BaseLayoutItem> Items { get; } = new ObservableCollection<BaseLayoutItem>();

		public Orientation Orientation { get; set; }
	}

	public class DocumentGroup : LayoutGroup
	{
		public int SelectedTabIndex { get; set; }

		public BaseLayoutItem SelectedItem => SelectedTabIndex >= 0 && SelectedTabIndex < Items.Count ? Items[SelectedTabIndex] : null;

		public event SelectedItemChangedEventHandler SelectedItemChanged;
	}

	[ContentProperty("LayoutRoot")]
	public class DockLayoutManager : Control
	{
		/// <summary>
		/// Writes nothing here, and RestoreLayoutFromStream reads nothing, unlike DevExpress, which
		/// saves and restores the whole layout.
		/// </summary>
		public void SaveLayoutToStream(System.IO.Stream stream)
		{
		}

		public void RestoreLayoutFromStream(System.IO.Stream stream)
		{
		}

		/// <summary>
		/// LayoutRoot is only stored: this control has no template and shows none of it, unlike
		/// DevExpress, which lays out its groups and panels.
		/// </summary>
		public LayoutGroup LayoutRoot { get; set; }

		public BaseLayoutItem ActiveDockItem { get; set; }

		public event DockItemActivatedEventHandler DockItemActivated;

		public event DockItemCancelEventHandler DockItemClosing;
	}
}

namespace DevExpress.Xpf.Docking.Base
{
	public class DockItemActivatedEventArgs : RoutedEventArgs
	{
		public BaseLayoutItem Item { get; set; }

		public BaseLayoutItem OldItem { get; set; }
	}

	public delegate void DockItemActivatedEventHandler(object sender, DockItemActivatedEventArgs ea);

	public class ItemCancelEventArgs : RoutedEventArgs
	{
		public BaseLayoutItem Item { get; set; }

		public bool Cancel { get; set; }
	}

	public delegate void DockItemCancelEventHandler(object sender, ItemCancelEventArgs e);

	public class SelectedItemChangedEventArgs : RoutedEventArgs
	{
		public BaseLayoutItem Item { get; set; }

		public BaseLayoutItem PrevItem { get; set; }
	}

	public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);
}
