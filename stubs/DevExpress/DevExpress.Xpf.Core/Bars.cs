// Compile-only stand-in for DevExpress.Xpf.Bars: bar items as content elements of a toolbar.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace DevExpress.Xpf.Bars
{
	public enum BarItemAlignment { Default, Near, Far }

	public enum BarItemDisplayMode { Default, Content, ContentAndGlyph }

	public class ItemClickEventArgs : RoutedEventArgs
	{
		public ItemClickEventArgs(BarItem item, BarItemLink link)
		{
			Item = item;
			Link = link;
		}

		public BarItem Item { get; }

		public BarItemLink Link { get; }
	}

	public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

	public abstract class BarItem : FrameworkContentElement
	{
		public object Content { get; set; }

		public object Glyph { get; set; }

		public object LargeGlyph { get; set; }

		public object Hint { get; set; }

		public bool IsVisible { get; set; } = true;

		public new bool IsEnabled { get; set; } = true;

		public ICommand Command { get; set; }

		public object CommandParameter { get; set; }

		public BarItemAlignment Alignment { get; set; }

		public BarItemDisplayMode BarItemDisplayMode { get; set; }

		public DataTemplate GlyphTemplate { get; set; }

		public event ItemClickEventHandler ItemClick;

		public void PerformClick() => ItemClick?.Invoke(this, new ItemClickEventArgs(this, null));
	}

	public class BarButtonItem : BarItem
	{
	}

	public class BarCheckItem : BarItem
	{
		public bool? IsChecked { get; set; }
	}

	public class BarSplitButtonItem : BarItem
	{
	}

	public class BarLinkContainerItem : BarItem
	{
		public ObservableCollection<BarItemLinkBase> ItemLinks { get; } = new ObservableCollection<BarItemLinkBase>();
	}

	public class BarSubItem : BarLinkContainerItem
	{
	}

	public class BarItemLinkBase : FrameworkContentElement
	{
	}

	public class BarItemLink : BarItemLinkBase
	{
		public BarItem Item { get; set; }

		public BarItemAlignment Alignment { get; set; }
	}

	public class BarButtonItemLink : BarItemLink
	{
	}

	public class BarCheckItemLink : BarItemLink
	{
	}

	public class BarSplitButtonItemLink : BarItemLink
	{
	}

	public class BarSubItemLink : BarItemLink
	{
	}

	public class BarLinkContainerItemLink : BarItemLink
	{
	}

	public class BarItemLinkSeparator : BarItemLinkBase
	{
	}

	[ContentProperty("Items")]
	public class ToolBarControl : Control
	{
		public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
	}

	public class Bar : FrameworkContentElement
	{
		public ObservableCollection<BarItemLinkBase> ItemLinks { get; } = new ObservableCollection<BarItemLinkBase>();
	}

	public class BarManager : ContentControl
	{
		public ObservableCollection<BarItem> Items { get; } = new ObservableCollection<BarItem>();

		public ObservableCollection<Bar> Bars { get; } = new ObservableCollection<Bar>();
	}
}
