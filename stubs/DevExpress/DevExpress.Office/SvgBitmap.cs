// Stand-in for DevExpress's SvgBitmap (DevExpress.Utils.Svg) and DefaultBoolean (DevExpress.Utils):
// an SVG image read by the Svg package and drawn by it into a bitmap of the size asked for.
using System;
using System.Drawing;
using System.IO;
using Svg;

namespace DevExpress.Utils
{
	public enum DefaultBoolean
	{
		True,
		False,
		Default,
	}
}

namespace DevExpress.Utils.Svg
{
	/// <summary>
	/// The colours an image is drawn with; the stand-in draws an image in its own colours.
	/// </summary>
	public interface ISvgPaletteProvider
	{
	}

	public class SvgBitmap
	{
		private readonly SvgDocument _document;

		private SvgBitmap(SvgDocument document)
		{
			_document = document;
		}

		public static SvgBitmap FromStream(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			return new SvgBitmap(SvgDocument.Open<SvgDocument>(stream));
		}

		/// <summary>
		/// The image drawn at imageSize (the picture scaled to fill it), on a transparent background.
		/// </summary>
		public Image Render(Size imageSize, ISvgPaletteProvider paletteProvider, DefaultBoolean useAntiAlias = DefaultBoolean.Default, DefaultBoolean useCache = DefaultBoolean.Default)
		{
			return _document.Draw(imageSize.Width, imageSize.Height);
		}
	}
}
