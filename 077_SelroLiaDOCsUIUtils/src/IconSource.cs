/*
 * XAML markup extension that looks up Name in IconStorage's default resource set and returns the
 * icon converted to the form chosen by Type at Size; any other Type value returns the IconShell
 * itself.
 */
using System;
using System.Windows.Media;
using System.Windows.Markup;
using SelroLia.DOCs.UI.Utils.Images;

namespace SelroLia.DOCs.UI.Utils
{
	public sealed class IconSource : MarkupExtension
	{
		public string Name { get; set; }

		public int Size { get; set; } = 16;

		public IconType Type { get; set; }

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (string.IsNullOrEmpty(Name))
			{
				// A missing Name fails here, before any resource lookup.
				throw new InvalidOperationException();
			}
			IconShell icon = IconStorage.Get(Name);
			switch (Type)
			{
				case IconType.Svg:
					return icon.GetSvg(Size);
				case IconType.Icon:
					return icon.GetIcon(Size);
				case IconType.ImageSource:
					return icon.GetImageSource(Size);
				case IconType.DrawingBrush:
					return icon.GetDrawingBrush(Size);
				default:
					return icon;
			}
		}
	}
}
