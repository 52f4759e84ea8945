using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SelroLia.DOCs.UI.Utils.Images
{
	/// <summary>
	/// Conversions between the icon forms the icon shells hold: GDI icons, WPF images and drawing
	/// brushes, and their gray (disabled) look.
	/// </summary>
	public static class ImageExtensions
	{
		/// <summary>
		/// The icon's own size when no size is given.
		/// </summary>
		public static BitmapSource ToBitmapSource(this System.Drawing.Icon icon, int size = 0)
		{
			var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty,
				size > 0 ? BitmapSizeOptions.FromWidthAndHeight(size, size) : BitmapSizeOptions.FromEmptyOptions());
			source.Freeze();
			return source;
		}

		/// <summary>
		/// The icon at 16 pixels.
		/// </summary>
		public static BitmapSource ToSmallBitmapSource(this System.Drawing.Icon icon) => icon.ToBitmapSource(16);

		/// <summary>
		/// The icon at 24 pixels.
		/// </summary>
		public static BitmapSource ToMediumBitmapSource(this System.Drawing.Icon icon) => icon.ToBitmapSource(24);

		/// <summary>
		/// The brush drawn on a bitmap of the given pixel size.
		/// </summary>
		public static BitmapSource ToBitmapSource(this DrawingBrush brush, int width, int height)
		{
			var visual = new DrawingVisual();
			using (var context = visual.RenderOpen())
			{
				context.DrawRectangle(brush, null, new Rect(0, 0, width, height));
			}

			var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			bitmap.Freeze();
			return bitmap;
		}

		public static DrawingBrush ToDrawingBrush(this ImageSource imageSource, int width, int height)
		{
			var brush = new DrawingBrush(new ImageDrawing(imageSource, new Rect(0, 0, width, height)));
			brush.Freeze();
			return brush;
		}

		public static FormatConvertedBitmap ToGrayImageSource(this ImageSource imageSource)
		{
			var source = imageSource as BitmapSource ?? ToBitmapSource(ToDrawingBrush(imageSource, (int)imageSource.Width, (int)imageSource.Height), (int)imageSource.Width, (int)imageSource.Height);
			var gray = new FormatConvertedBitmap(source, PixelFormats.Gray8, null, 0);
			gray.Freeze();
			return gray;
		}

		/// <summary>
		/// The gray image keeps no alpha: the original's transparency is put back through an
		/// opacity mask of the image itself.
		/// </summary>
		public static Brush ToGrayOpacityMask(this ImageSource grayImage)
		{
			var mask = new ImageBrush((grayImage as FormatConvertedBitmap)?.Source ?? grayImage);
			mask.Freeze();
			return mask;
		}

		public static DrawingBrush ToGrayDrawingBrush(this DrawingBrush brush)
		{
			var gray = brush.Clone();
			GrayDrawing(gray.Drawing);
			return gray;
		}

		private static void GrayDrawing(Drawing drawing)
		{
			switch (drawing)
			{
				case DrawingGroup group:
					foreach (var child in group.Children)
					{
						GrayDrawing(child);
					}
					break;
				case GeometryDrawing geometry:
					if (geometry.Brush != null)
					{
						geometry.Brush = geometry.Brush.ToGrayBrush();
					}
					if (geometry.Pen?.Brush != null)
					{
						geometry.Pen.Brush = geometry.Pen.Brush.ToGrayBrush();
					}
					break;
				case ImageDrawing image:
					image.ImageSource = image.ImageSource.ToGrayImageSource();
					break;
			}
		}

		/// <summary>
		/// The icon file's bytes.
		/// </summary>
		public static byte[] GetByteArray(this System.Drawing.Icon icon)
		{
			using (var stream = new MemoryStream())
			{
				icon.Save(stream);
				return stream.ToArray();
			}
		}
	}
}
