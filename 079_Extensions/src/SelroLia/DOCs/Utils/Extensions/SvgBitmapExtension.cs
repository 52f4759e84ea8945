using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using DevExpress.Utils;
using DevExpress.Utils.Svg;

using SelroLia.DOCs.Model.Plugins;

namespace SelroLia.DOCs.Utils.Extensions;

/// <summary>
/// Предоставляет функции расширения для класса <see cref="SvgBitmap"/>.
/// </summary>
public static class SvgBitmapExtension
{
	/// <summary>
	/// Преобразует <see cref="SvgBitmap"/> в <see cref="Icon"/>.
	/// </summary>
	/// <param name="svgBitmap">Преобразуемый <see cref="SvgBitmap"/>.</param>
	/// <param name="maxIconSize">Максимальный размер преобразуемой иконки.</param>
	public static Icon ToIcon(this SvgBitmap svgBitmap, IconSize maxIconSize = IconSize.Size32)
	{
		List<Bitmap> bitmaps = new();
		int maxIconSizeValue = (int)maxIconSize;

		try
		{
			// Renders every enum size up to maxIconSize, so the icon holds several square frames,
			// for example all sizes up to 32 x 32 (the model's large icon size).
			foreach (var iconSize in Enum.GetValues(typeof(IconSize)))
			{
				int iconSizeValue = (int)(IconSize)iconSize;
				if (iconSizeValue <= maxIconSizeValue)
				{
					bitmaps.Add(svgBitmap.RenderToBitmap(new Size(iconSizeValue, iconSizeValue), ImageFormat.Png));
				}
			}

			return bitmaps.RenderToIcon();
		}
		finally
		{
			// The icon is built before the finally block runs, so the bitmaps can be disposed even
			// when rendering fails partway.
			foreach (var item in bitmaps)
			{
				item.Dispose();
			}
		}
	}

	private static MemoryStream RenderToMemoryStream(this SvgBitmap svgBitmap, Size size, ImageFormat imageFormat)
	{
		MemoryStream ms = new();
		using (Image image = svgBitmap.Render(size, null, DefaultBoolean.Default, DefaultBoolean.Default))
		{
			image.Save(ms, imageFormat ?? ImageFormat.Png);
			// The stream is returned rewound to its start, and the caller owns its
			// disposal.
			ms.Position = 0;
			return ms;
		}
	}

	private static Bitmap RenderToBitmap(this SvgBitmap svgBitmap, Size size, ImageFormat imageFormat)
	{
		using MemoryStream ms = RenderToMemoryStream(svgBitmap, size, imageFormat);
		// Image.FromStream receives a stream positioned at its start.
		return (Bitmap)Image.FromStream(ms);
	}
}
