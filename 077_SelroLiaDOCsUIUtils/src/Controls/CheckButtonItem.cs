/*
 * A check item that works like ButtonItem. Caption, HintText and Icon are copied into Content,
 * Hint and an IconShell Image, and each change refreshes the super tip. Its static constructor
 * registers CheckButtonItemLink as its link type. Unlike ButtonItem, it initializes without the
 * shared glyph template.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Bars;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public class CheckButtonItem : BarCheckItem, IMenuItem
	{
		/// <summary>
		/// The change callbacks copy the new values into the base Content and Hint, which the
		/// Caption and HintText getters read back.
		/// </summary>
		public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(CheckButtonItem),
			new FrameworkPropertyMetadata((d, e) => ((CheckButtonItem)d).OnCaptionChanged(e.NewValue as string, e.OldValue as string)));
		public static readonly DependencyProperty HintTextProperty = DependencyProperty.Register("HintText", typeof(string), typeof(CheckButtonItem),
			new FrameworkPropertyMetadata((d, e) => ((CheckButtonItem)d).OnHintTextChanged(e.NewValue as string, e.OldValue as string)));
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(CheckButtonItem),
			new FrameworkPropertyMetadata((d, e) => ((CheckButtonItem)d).OnImageChanged(e.NewValue)));
		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(IconShell), typeof(CheckButtonItem));

		static CheckButtonItem()
		{
			BarManagerExtension.Register<CheckButtonItem, CheckButtonItemLink>();
		}

		protected override void OnInitialized(EventArgs e)
		{
			// Passing false skips the shared glyph template, so the check item keeps its base
			// glyph template. The tooltip is still forced.
			this.Initialize(false);

			base.OnInitialized(e);
		}

		public string Caption
		{
			get { return Content as string; }
			set { SetValue(CaptionProperty, value); }
		}

		public string HintText
		{
			get { return Hint as string; }
			set { SetValue(HintTextProperty, value); }
		}

		/// <summary>
		/// Returns the Icon inside the IconShell that IconStorage.Get produced, not the raw object
		/// that was set.
		/// </summary>
		public new object Icon
		{
			get { return Image?.Icon; }
			set { SetValue(IconProperty, value); }
		}

		public new IconShell Image
		{
			get { return (IconShell)GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}

		private void OnCaptionChanged(string newValue, string oldValue)
		{
			// Equal values return early, so the tooltip is not rebuilt.
			if (newValue == oldValue)
				return;

			Content = newValue;

			this.UpdateToolTip();
		}

		private void OnHintTextChanged(string newValue, string oldValue)
		{
			if (newValue == oldValue)
				return;

			Hint = newValue;

			this.UpdateToolTip();
		}

		private void OnImageChanged(object image)
		{
			Image = IconStorage.Get(image);

			this.UpdateToolTip();
		}

		protected override void OnGlyphChanged(ImageSource oldValue, ImageSource newValue)
		{
			base.OnGlyphChanged(oldValue, newValue);

			// Keeps Image in step with glyphs that are set directly on the item.
			OnImageChanged(Glyph);
		}
	}
}
