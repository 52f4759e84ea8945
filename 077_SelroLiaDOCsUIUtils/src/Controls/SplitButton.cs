/*
 * A DevExpress bar split-button item that exposes Caption, HintText and Icon as its own dependency
 * properties and forwards each change to the base Content, Hint and an IconShell kept in Image,
 * refreshing the tooltip through BarManagerExtension. The static constructor pairs the item with
 * SplitButtonItemLink in BarManagerExtension, and OnInitialized passes the instance to
 * BarManagerExtension before base initialisation.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using DevExpress.Xpf.Bars;
using SelroLia.DOCs.UI.Utils.Helpers;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public class SplitButtonItem : BarSplitButtonItem, IMenuItem
	{
		static SplitButtonItem()
		{
			CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(SplitButtonItem), new FrameworkPropertyMetadata((d, e) =>
			{
				((SplitButtonItem)d).OnCaptionChanged(e.NewValue as string, e.OldValue as string);
			}));

			HintTextProperty = DependencyProperty.Register("HintText", typeof(string), typeof(SplitButtonItem), new FrameworkPropertyMetadata((d, e) =>
			{
				((SplitButtonItem)d).OnHintTextChanged(e.NewValue as string, e.OldValue as string);
			}));

			IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(SplitButtonItem), new FrameworkPropertyMetadata((d, e) =>
			{
				((SplitButtonItem)d).OnImageChanged(e.NewValue);
			}));

			ImageProperty = DependencyProperty.Register("Image", typeof(IconShell), typeof(SplitButtonItem));

			BarManagerExtension.Register<SplitButtonItem, SplitButtonItemLink>();
		}

		protected override void OnInitialized(EventArgs e)
		{
			BarManagerExtension.Initialize(this, true);
			base.OnInitialized(e);
		}

		public static readonly DependencyProperty CaptionProperty;
		public static readonly DependencyProperty HintTextProperty;
		public static readonly DependencyProperty IconProperty;
		public static readonly DependencyProperty ImageProperty;

		public string Caption
		{
			get
			{
				// Reads back the base Content rather than CaptionProperty, so a caption set
				// through Content directly is reported here too.
				return base.Content as string;
			}
			set
			{
				SetValue(CaptionProperty, value);
			}
		}

		public string HintText
		{
			get
			{
				return base.Hint as string;
			}
			set
			{
				SetValue(HintTextProperty, value);
			}
		}

		public object Icon
		{
			get
			{
				// Returns the icon held by Image, not the raw value stored in IconProperty.
				return Image?.Icon;
			}
			set
			{
				SetValue(IconProperty, value);
			}
		}
		public IconShell Image
		{
			get
			{
				return (IconShell)GetValue(ImageProperty);
			}
			set
			{
				SetValue(ImageProperty, value);
			}
		}

		private void OnCaptionChanged(string newValue, string oldValue)
		{
			// Equal strings skip the update, so reassigning the same caption leaves Content and
			// the tooltip alone.
			if (newValue == oldValue)
				return;

			Content = newValue;
			BarManagerExtension.UpdateToolTip(this, false);
		}

		private void OnHintTextChanged(string newValue, string oldValue)
		{
			if (newValue == oldValue)
				return;

			Hint = newValue;
			BarManagerExtension.UpdateToolTip(this, false);
		}

		private void OnImageChanged(object image)
		{
			// Every icon source, whether set through Icon or Glyph, is resolved through
			// IconStorage into the Image property.
			Image = IconStorage.Get(image);
			BarManagerExtension.UpdateToolTip(this, false);
		}

		protected override void OnGlyphChanged(ImageSource oldValue, ImageSource newValue)
		{
			base.OnGlyphChanged(oldValue, newValue);
			// Assigning Glyph directly also refreshes Image and the tooltip.
			OnImageChanged(Glyph);
		}
	}

	public class SplitButtonItemLink : BarSplitButtonItemLink
	{
	}
}
