/*
 * A DevExpress tab item that applies a shared header template from the library's styles and copies
 * its header icon into the base icon.
 */
using System.Windows;
using DevExpress.Xpf.Core;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public class TabItem : DXTabItem
	{
		public TabItem()
		{
			// Set as a local value at construction, so a HeaderTemplate assigned in markup
			// replaces it, while a style setter cannot.
			HeaderTemplate = ResourceDictionaryManager.GetValue<DataTemplate>("/SelroLia.DOCs.UI.Utils;component/Controls/Styles.xaml", "TabItemHeaderTemplate");
		}

		public object HeaderIcon
		{
			get { return GetValue(HeaderIconProperty); }
			set { SetValue(HeaderIconProperty, value); SetValue(DXTabItem.IconProperty, value); }
		}

		/// <summary>
		/// HeaderIcon is registered on TabItem; its setter also writes DXTabItem.IconProperty.
		/// </summary>
		public static readonly DependencyProperty HeaderIconProperty =
			DependencyProperty.Register(nameof(HeaderIcon), typeof(object), typeof(TabItem));
	}
}
