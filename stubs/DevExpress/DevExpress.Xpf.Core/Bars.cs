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

	public enum BarItemDisplayMode { Default, Content, ContentAndGlyph, ContentOnlyAlways }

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
		/// <summary>
		/// Content and the other item settings here are plain properties, not dependency properties
		/// as in DevExpress, so bindings, styles and triggers cannot set them and no change is
		/// announced.
		/// </summary>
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

		public KeyGesture KeyGesture { get; set; }

		public DevExpress.Xpf.Core.SuperTip SuperTip { get; set; }

		public bool ShowScreenTip { get; set; } = true;

		public event ItemClickEventHandler ItemClick;

		protected virtual void OnGlyphChanged(System.Windows.Media.ImageSource oldValue, System.Windows.Media.ImageSource newValue)
		{
		}

		/// <summary>
		/// A new link to the item, of the link type registered for the item's type.
		/// </summary>
		public BarItemLink CreateLink()
		{
			var link = BarItemLinkCreator.Default.Create(GetType()) ?? new BarItemLink();
			link.Item = this;
			return link;
		}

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
		public ObservableCollection<BarItem> Items { get; } = new ObservableCollection<BarItem>();
	}

	/// <summary>
	/// Which link class is made for which item class.
	/// </summary>
	public class BarItemLinkCreator
	{
		private readonly System.Collections.Generic.Dictionary<Type, Func<object, object>> _creators = new System.Collections.Generic.Dictionary<Type, Func<object, object>>();

		public static BarItemLinkCreator Default { get; } = new BarItemLinkCreator();

		public void RegisterObject(Type itemType, Type linkType, Func<object, object> create) => _creators[itemType] = create;

		internal BarItemLink Create(Type itemType)
		{
			for (var type = itemType; type != null; type = type.BaseType)
			{
				if (_creators.TryGetValue(type, out var create))
					return (BarItemLink)create(null);
			}

			return null;
		}
	}

	public class BarDockInfo
	{
		public string ContainerName { get; set; }
	}

	public class BarCollection : ObservableCollection<Bar>
	{
		public Bar GetBarByCaption(string caption) => System.Linq.Enumerable.FirstOrDefault(this, x => x.Caption == caption);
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
		public BarItemAlignment Alignment { get; set; }
	}

	[ContentProperty("Items")]
	public class ToolBarControl : Control
	{
		public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
	}

	public class Bar : FrameworkContentElement
	{
		public ObservableCollection<BarItemLinkBase> ItemLinks { get; } = new ObservableCollection<BarItemLinkBase>();

		public string Caption { get; set; }

		public DevExpress.Utils.DefaultBoolean UseWholeRow { get; set; }

		public bool ShowDragWidget { get; set; } = true;

		public DevExpress.Utils.DefaultBoolean AllowQuickCustomization { get; set; }

		public bool AllowCustomizationMenu { get; set; } = true;

		public BarDockInfo DockInfo { get; set; }

		/// <summary>
		/// The manager whose Bars hold this bar.
		/// </summary>
		public BarManager Manager { get; internal set; }
	}

	public class BarManager : ContentControl
	{
		public ObservableCollection<BarItem> Items { get; } = new ObservableCollection<BarItem>();

		public BarCollection Bars { get; } = new BarCollection();

		public BarManager()
		{
			Bars.CollectionChanged += (s, e) =>
			{
				foreach (Bar bar in e.NewItems ?? new Bar[0])
					bar.Manager = this;
			};
		}
	}
}
