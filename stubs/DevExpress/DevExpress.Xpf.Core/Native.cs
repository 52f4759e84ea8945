// Compile-only stand-in for DevExpress.Xpf.Core.Native and DevExpress.Utils.Svg: SVG images read from a stream and drawn as
// a WPF image (here only the XML is read; no SVG is drawn).
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace DevExpress.Utils.Svg
{
	public class SvgImage
	{
		internal SvgImage(XDocument document)
		{
			Document = document;
		}

		internal XDocument Document { get; }
	}
}

namespace DevExpress.Xpf.Core.Native
{
	using DevExpress.Utils.Svg;

	public static class SvgImageHelper
	{
		/// <summary>
		/// The image in the stream; null when it is no SVG.
		/// </summary>
		public static SvgImage CreateImage(Stream stream)
		{
			var document = XDocument.Load(stream);
			return document.Root?.Name.LocalName == "svg" ? new SvgImage(document) : null;
		}
	}

	public static class WpfSvgRenderer
	{
		/// <summary>
		/// An empty image of the asked size: this stand-in draws no SVG.
		/// </summary>
		public static ImageSource CreateImageSource(SvgImage image, Size size, object palette, object state, bool usePalette, bool autoSize)
			=> new DrawingImage(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new Rect(size))));
	}
}
