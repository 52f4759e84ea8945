/*
 * Builds and fills DevExpress toolbars, and saves and restores docking layouts. Items are created
 * on the BarManager and added to its Items collection, then a link to each is placed on a target
 * bar. The target bar is found by caption, or falls back to the first bar, which is created with a
 * default caption when no bar exists. Separators use the same bar lookup. The item classes here
 * call Register from their static constructors and Initialize from OnInitialized, and
 * UpdateToolTip rebuilds their super tips. The workspace methods cache the last serialized layout
 * string in the DockLayoutManager's Tag.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public static class BarManagerExtension
	{
		#region AddBar
		/// <summary>
		/// Creates a bar that shows no drag widget, accepts no drops and has no customization menu,
		/// but allows quick customization, and adds it to the manager. When containerName is null
		/// or whitespace, DockInfo is left unset.
		/// </summary>
		public static Bar AddBar(this BarManager barManager, string caption, string containerName = null)
		{
			if (barManager == null)
				throw new ArgumentNullException(nameof(barManager));

			var bar = new Bar
			{
				Caption = caption,
				UseWholeRow = DevExpress.Utils.DefaultBoolean.False,
				ShowDragWidget = false,
				AllowQuickCustomization = DevExpress.Utils.DefaultBoolean.True,
				AllowCustomizationMenu = false,
				AllowDrop = false,
			};

			if (!String.IsNullOrWhiteSpace(containerName))
			{
				bar.DockInfo = new BarDockInfo { ContainerName = containerName };
			}

			barManager.Bars.Add(bar);

			return bar;
		}
		#endregion

		#region AddMainBar
		/// <summary>
		/// Returns the first bar in Bars, so the "main" bar is whichever was added first. A new bar
		/// captioned with Texts.ToolbarText is created only when Bars is empty, so the result is
		/// never null.
		/// </summary>
		public static Bar GetOrAddMainBar(this BarManager barManager)
		{
			return (
				barManager.Bars.FirstOrDefault()
				?? barManager.AddBar(Texts.ToolbarText)
			);
		}
		#endregion

		#region AddBarItem
		/// <summary>
		/// Looks up by caption only when barCaption has non-whitespace text. A blank caption, or a
		/// lookup that yields null, falls back to the main bar, so the caller always gets a bar.
		/// </summary>
		public static Bar GetOrAddBar(this BarManager barManager, string barCaption)
		{
			var bar = default(Bar);

			if (!String.IsNullOrWhiteSpace(barCaption))
			{
				bar = barManager.Bars.GetBarByCaption(barCaption);
			}

			return (bar ?? barManager.GetOrAddMainBar());
		}

		/// <summary>
		/// Creates the item and adds it to barManager.Items, but places no link on any bar. With no
		/// icon and the Default mode, the mode becomes ContentOnlyAlways, so the item shows its
		/// content. For example, icon null with Default gives ContentOnlyAlways, while icon null
		/// with an explicit mode keeps that mode.
		/// </summary>
		public static T CreateBarItem<T>(this BarManager barManager, string caption, IconShell icon = null, string hint = null,
			KeyGesture keyGesture = null, BarItemDisplayMode displayMode = BarItemDisplayMode.Default, ICommand command = null,
			ItemClickEventHandler clickHandler = null) where T : BarItem, IMenuItem, new()
		{
			if (barManager == null)
				throw new ArgumentNullException(nameof(barManager));

			var barItem = new T
			{
				Caption = caption,
				Image = icon,
				HintText = hint,
				KeyGesture = keyGesture,
				BarItemDisplayMode = icon == null && displayMode == BarItemDisplayMode.Default
					? BarItemDisplayMode.ContentOnlyAlways
					: displayMode,
				Command = command
			};

			// Command and clickHandler can both be given, and both are attached.
			if (clickHandler != null)
				barItem.ItemClick += clickHandler;

			barManager.Items.Add(barItem);

			return barItem;
		}

		/// <summary>
		/// Only creates the link and sets its alignment; the caller must add it to a bar's
		/// ItemLinks.
		/// </summary>
		private static BarItemLink CreateBarItemLink(BarItem barItem, BarItemAlignment alignment = BarItemAlignment.Default)
		{
			var barItemLink = barItem.CreateLink();
			barItemLink.Alignment = alignment;
			return barItemLink;
		}

		public static T AddBarItem<T>(this BarManager barManager, string caption, IconShell icon = null, string hint = null, KeyGesture keyGesture = null,
			BarItemDisplayMode displayMode = BarItemDisplayMode.Default, BarItemAlignment aligment = BarItemAlignment.Default, string barCaption = null,
			ICommand command = null, ItemClickEventHandler clickHandler = null) where T : BarItem, IMenuItem, new()
		{
			return AddBarItem<T>(barManager, caption, out _, icon, hint, keyGesture, displayMode, aligment, barCaption, command, clickHandler);
		}

		/// <summary>
		/// The bar is resolved before the item is created. The item goes into barManager.Items, and
		/// its link goes onto the bar. The link is also returned through the out parameter, for
		/// callers that need to adjust or remove it later.
		/// </summary>
		public static T AddBarItem<T>(this BarManager barManager, string caption, out BarItemLink barItemLink, IconShell icon = null, string hint = null, KeyGesture keyGesture = null,
			BarItemDisplayMode displayMode = BarItemDisplayMode.Default, BarItemAlignment aligment = BarItemAlignment.Default, string barCaption = null,
			ICommand command = null, ItemClickEventHandler clickHandler = null) where T : BarItem, IMenuItem, new()
		{
			if (barManager == null)
				throw new ArgumentNullException(nameof(barManager));

			var bar = barManager.GetOrAddBar(barCaption);
			var barItem = barManager.CreateBarItem<T>(caption, icon, hint, keyGesture, displayMode, command, clickHandler);

			barItemLink = CreateBarItemLink(barItem, aligment);
			bar.ItemLinks.Add(barItemLink);

			return barItem;
		}

		public static T AddBarItem<T>(this Bar bar, string caption, IconShell icon = null, string hint = null,
			KeyGesture keyGesture = null, BarItemDisplayMode displayMode = BarItemDisplayMode.Default, BarItemAlignment aligment = BarItemAlignment.Default,
			ICommand command = null, ItemClickEventHandler clickHandler = null) where T : BarItem, IMenuItem, new()
		{
			return AddBarItem<T>(bar, caption, out _, icon, hint, keyGesture, displayMode, aligment, command, clickHandler);
		}

		public static T AddBarItem<T>(this Bar bar, string caption, out BarItemLink barItemLink, IconShell icon = null, string hint = null,
			KeyGesture keyGesture = null, BarItemDisplayMode displayMode = BarItemDisplayMode.Default, BarItemAlignment aligment = BarItemAlignment.Default,
			ICommand command = null, ItemClickEventHandler clickHandler = null) where T : BarItem, IMenuItem, new()
		{
			if (bar == null)
				throw new ArgumentNullException(nameof(bar));

			var barManager = bar.Manager;

			// A bar with no Manager gets nothing: no item is created, and both the return value
			// and barItemLink are null, so callers must handle null.
			if (barManager == null)
			{
				barItemLink = null;
				return null;
			}

			var barItem = barManager.CreateBarItem<T>(caption, icon, hint, keyGesture, displayMode, command, clickHandler);

			barItemLink = CreateBarItemLink(barItem, aligment);
			bar.ItemLinks.Add(barItemLink);

			return barItem;
		}

		/// <summary>
		/// Places a link to an item that already exists, on the main bar when bar is null. This
		/// method does not add barItem to barManager.Items.
		/// </summary>
		public static BarItemLink AddBarItem(this BarManager barManager, BarItem barItem, Bar bar = null, BarItemAlignment aligment = BarItemAlignment.Default)
		{
			if (barManager == null)
				throw new ArgumentNullException(nameof(barManager));

			if (bar == null)
				bar = barManager.GetOrAddMainBar();

			var barItemLink = CreateBarItemLink(barItem, aligment);

			bar.ItemLinks.Add(barItemLink);

			return barItemLink;
		}
		#endregion

		#region AddSeparatorLink
		/// <summary>
		/// The separator goes onto the bar that GetOrAddBar resolves from barCaption, so a blank or
		/// unmatched caption puts it on the main bar.
		/// </summary>
		public static BarItemLinkSeparator AddSeparatorLink(this BarManager barManager, BarItemAlignment alignment = BarItemAlignment.Default, string barCaption = null)
		{
			if (barManager == null)
				throw new ArgumentNullException(nameof(barManager));

			var bar = barManager.GetOrAddBar(barCaption);
			var barItemLinkSeparator = new BarItemLinkSeparator { Alignment = alignment };

			bar.ItemLinks.Add(barItemLinkSeparator);

			return barItemLinkSeparator;
		}

		public static BarItemLinkSeparator AddSeparatorLink(this Bar bar, BarItemAlignment alignment = BarItemAlignment.Default)
		{
			if (bar == null)
				throw new ArgumentNullException(nameof(bar));

			// As with AddBarItem on a Bar, a bar without a manager gets no separator, and null is
			// returned.
			if (bar.Manager == null)
				return null;

			var barItemLinkSeparator = new BarItemLinkSeparator { Alignment = alignment };

			bar.ItemLinks.Add(barItemLinkSeparator);

			return barItemLinkSeparator;
		}
		#endregion

		#region Utils
		/// <summary>
		/// Tells BarItemLinkCreator to build a TBarItemLink whenever it creates a link for
		/// TBarItem.
		/// </summary>
		internal static void Register<TBarItem, TBarItemLink>()
			where TBarItem : BarItem
			where TBarItemLink : BarItemLink, new()
		{
			BarItemLinkCreator.Default.RegisterObject(typeof(TBarItem), typeof(TBarItemLink), _ => new TBarItemLink());
		}

		/// <summary>
		/// Lets tooltips show on disabled items. Loads the shared glyph template when initGlyph is
		/// true. Builds the tooltip with force set, because the item is usually not loaded yet at
		/// this point.
		/// </summary>
		internal static void Initialize<T>(this T barItem, bool initGlyph = true) where T : BarItem, IMenuItem
		{
			ToolTipService.SetShowOnDisabled(barItem, true);

			if (initGlyph)
			{
				barItem.GlyphTemplate = ResourceDictionaryManager.GetValue<DataTemplate>(ControlsResourcesNames.Bar, "BarItemGlyphTemplate");
			}

			UpdateToolTip(barItem, true);
		}

		/// <summary>
		/// Does nothing until the item is loaded, unless force is set. The super tip is rebuilt
		/// from the image, caption, hint and key gesture.
		/// </summary>
		internal static void UpdateToolTip<T>(this T barItem, bool force = false) where T : BarItem, IMenuItem
		{
			if (!force && !barItem.IsLoaded)
				return;

			barItem.SuperTip = ToolTipManager.CreateSuperTip(barItem.Image, barItem.Caption, barItem.HintText, barItem.KeyGesture);
		}
		#endregion

		#region Workspace
		/// <summary>
		/// The stream is rewound after saving because the reader starts at the current position,
		/// which would be the end. The text read back is cached in Tag before it is returned.
		/// </summary>
		public static string SerializeWorkspace(this DockLayoutManager layoutManager)
		{
			if (layoutManager == null)
				throw new ArgumentNullException(nameof(layoutManager));

			using (var stream = new MemoryStream())
			{
				layoutManager.SaveLayoutToStream(stream);
				stream.Seek(0, SeekOrigin.Begin);

				using (var reader = new StreamReader(stream))
				{
					var data = reader.ReadToEnd();
					layoutManager.Tag = data;
					return data;
				}
			}
		}

		/// <summary>
		/// Null data is rejected. Any exception thrown while restoring is caught and discarded, so
		/// the caller gets no sign of it. Tag is not updated here, so GetWorkspaceData can still
		/// return the string that was cached earlier.
		/// </summary>
		public static void ApplyWorkspace(this DockLayoutManager layoutManager, string data)
		{
			if (layoutManager == null)
				throw new ArgumentNullException(nameof(layoutManager));

			if (data == null)
				throw new ArgumentNullException(nameof(data));

			try
			{
				using (var stream = StringsHelper.GenerateStreamFromString(data))
				{
					layoutManager.RestoreLayoutFromStream(stream);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the string cached in Tag. Only when no string is cached does it serialize, which
		/// also fills the cache. Later calls then return that stored string, even if the layout has
		/// changed since.
		/// </summary>
		public static string GetWorkspaceData(this DockLayoutManager layoutManager)
		{
			if (layoutManager == null)
				throw new ArgumentNullException(nameof(layoutManager));

			var data = layoutManager.Tag as string;

			if (data == null)
				return layoutManager.SerializeWorkspace();

			return data;
		}
		#endregion
	}
}
