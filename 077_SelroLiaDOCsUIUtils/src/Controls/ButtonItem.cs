/*
 * A toolbar button whose Caption, HintText and Icon dependency properties are copied into the base
 * Content, Hint and an IconShell Image. Each change rebuilds the super tip. The static constructor
 * registers ButtonItemLink as its link type, and OnInitialized applies the shared setup, including
 * the glyph template. Changes to Glyph are also turned into an IconShell.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Bars;
using SelroLia.DOCs.UI.Utils;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public class ButtonItem : BarButtonItem, IMenuItem
	{
		/// <summary>
		/// The change callbacks copy the new values into the base Content and Hint. The Caption and
		/// HintText getters read those base values, not these properties.
		/// </summary>
		public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(string), typeof(ButtonItem),
			new FrameworkPropertyMetadata((d, e) => ((ButtonItem)d).OnCaptionChanged(e.NewValue as string, e.OldValue as string)));
		public static readonly DependencyProperty HintTextProperty = DependencyProperty.Register("HintText", typeof(string), typeof(ButtonItem),
			new FrameworkPropertyMetadata((d, e) => ((ButtonItem)d).OnHintTextChanged(e.NewValue as string, e.OldValue as string)));
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(object), typeof(ButtonItem),
			new FrameworkPropertyMetadata((d, e) => ((ButtonItem)d).OnImageChanged(e.NewValue)));
		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(IconShell), typeof(ButtonItem));

		static ButtonItem()
		{
			BarManagerExtension.Register<ButtonItem, ButtonItemLink>();
		}

		protected override void OnInitialized(EventArgs e)
		{
			// Runs before the base OnInitialized, and forces the tooltip to be built while the
			// item is not yet loaded.
			this.Initialize();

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
		/// Reads return Image.Icon, the value IconStorage.Get produced, which need not be the
		/// object that was assigned.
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
			// Skipping unchanged values avoids rebuilding the tooltip for nothing.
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

			// A new Glyph is passed through IconStorage into Image, so Image follows glyphs that
			// are set directly.
			OnImageChanged(Glyph);
		}
	}
}
