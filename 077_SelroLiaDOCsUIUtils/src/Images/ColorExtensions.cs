/*
 * Draws a color as a square or rectangular bitmap swatch, with an optional frame, and makes
 * grayscale copies of colors and brushes. The size overloads all lead to the pixel-level
 * ToBitmapSource. ToGrayBrush applies ToGrayColor to every color that a solid or gradient brush
 * holds.
 */
namespace SelroLia.DOCs.UI.Utils.Images
{
	using System.Windows.Media.Imaging;

	public static class ColorExtensions
	{
		public static WriteableBitmap ToBitmapSource(this System.Windows.Media.Color color, int pixelWidth, int pixelHeight, bool useBorder = true, double dpiX = 96, double dpiY = 96)
		{
			var wBorderColor = System.Windows.Media.Colors.Black;

			var result = new WriteableBitmap(pixelWidth, pixelHeight, dpiX, dpiY, System.Windows.Media.PixelFormats.Bgra32, null);

			// The bytes are in B, G, R, A order to match the Bgra32 format above. Each pixel is
			// written separately through a 1×1 rect with a 4-byte stride.
			var cBytes = new byte[] { color.B, color.G, color.R, color.A };
			var wBytes = new byte[] { wBorderColor.B, wBorderColor.G, wBorderColor.R, wBorderColor.A };

			for (var x = 0; x < pixelWidth; x++)
				for (var y = 0; y < pixelHeight; y++)
				{
					var rect = new System.Windows.Int32Rect(x, y, 1, 1);
					// With the border on, every pixel in the outermost row or column is black, so
					// a 16×16 swatch gets 60 black pixels around a 14×14 fill.
					if (useBorder && (x == 0 || y == 0 || x == pixelWidth - 1 || y == pixelHeight - 1))
						result.WritePixels(rect, wBytes, 4, 0);
					else
						result.WritePixels(rect, cBytes, 4, 0);
				}

			return result;
		}

		public static WriteableBitmap ToBitmapSource(this System.Windows.Media.Color color, int size, bool useBorder = true)
		{
			return ToBitmapSource(color, size, size, useBorder);
		}

		public static WriteableBitmap ToSmallBitmapSource(this System.Windows.Media.Color color, bool useBorder = true)
		{
			return ToBitmapSource(color, 16, useBorder);
		}

		public static System.Windows.Media.Color ToGrayColor(this System.Windows.Media.Color color)
		{
			// The weights add up to 1, so the result stays within 0–255, and the cast truncates:
			// R=200, G=100, B=50 gives 60+59+5.5, which becomes 124.
			var grayValue = (byte)((color.R * 0.3) + (color.G * 0.59) + (color.B * 0.11));
			return System.Windows.Media.Color.FromArgb(color.A, grayValue, grayValue, grayValue);
		}

		public static System.Windows.Media.Brush ToGrayBrush(this System.Windows.Media.Brush brush)
		{
			if (brush is System.Windows.Media.SolidColorBrush solidColorBrush)
			{
				// The brush is cloned so the one passed in stays unchanged. Brush types not
				// handled below are returned as the same instance.
				var grayBrush = solidColorBrush.Clone();
				grayBrush.Color = ToGrayColor(grayBrush.Color);
				return grayBrush;
			}
			else if (brush is System.Windows.Media.GradientBrush gradientBrush)
			{
				var grayBrush = gradientBrush.Clone();
				foreach (System.Windows.Media.GradientStop gradientStop in grayBrush.GradientStops)
					gradientStop.Color = ToGrayColor(gradientStop.Color);
				return grayBrush;
			}
			else if (brush is System.Windows.Media.DrawingBrush drawingBrush)
			{
				return drawingBrush.ToGrayDrawingBrush();
			}

			return brush;
		}
	}
}
