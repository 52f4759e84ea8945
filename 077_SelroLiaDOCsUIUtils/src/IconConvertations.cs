/*
 * Converts System.Drawing icons into frozen WPF image sources sized for the display scale.
 * GetImageSource scales the requested size, GetDesiredIcon decodes the icon's frames and picks
 * one, and ConvertIcon resizes it if its width still differs, then sets the DPI and freezes it.
 * Undecodable icons fall back to a cached placeholder bitmap.
 */
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.IO;
using System.Linq;
using System;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.ShellExtension;
using SelroLia.DOCs.UI.Utils.Images;

namespace SelroLia.DOCs.UI.Utils
{
	public static class IconConvertations
	{
		private static Bitmap _dummyIcon;

		/// <summary>
		/// Read once when the type initializes, so later changes to the system scale are not picked
		/// up.
		/// </summary>
		private static readonly SystemScaleInfo _scaleMetric = ScreenScaleManager.GetSystemScaleInfo();

		public static ImageSource GetImageSource(Icon icon, int size = 16)
		{
			// The cast truncates: scale 1.5 with size 16 gives 24, while 1.3 gives 20.8, which
			// becomes 20.
			int size2 = (int)((double)_scaleMetric.Scale * size);
			return ConvertIcon(icon, size2, _scaleMetric.Dpi);
		}

		private static ImageSource ConvertIcon(Icon icon, int size, int dpi)
		{
			SharedBitmapSource sharedBitmapSource = new SharedBitmapSource(GetDesiredIcon(icon, size));
			if (sharedBitmapSource.PixelWidth != size)
			{
				// Disposes the original once Resize has produced its replacement.
				using (SharedBitmapSource sharedBitmapSource2 = sharedBitmapSource)
				{
					sharedBitmapSource = sharedBitmapSource2.Resize(size, size, System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor);
				}
			}
			sharedBitmapSource.Bitmap.SetResolution(dpi, dpi);
			sharedBitmapSource.Freeze();
			return sharedBitmapSource;
		}

		private static Bitmap GetDesiredIcon(Icon icon, int size)
		{
			try
			{
				using (MemoryStream stream = new MemoryStream())
				{
					icon.Save(stream);
					stream.Seek(0L, SeekOrigin.Begin);
					IconBitmapDecoder iconBitmapDecoder = new IconBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None);
					BitmapFrame[] source = Enumerable.ToArray(Enumerable.OrderBy(iconBitmapDecoder.Frames, (BitmapFrame x) => x.Width));
					// Frames are sorted by width, and the first one at least as wide as size wins;
					// if none is, the widest is used. With frames 16, 32 and 48, size 24 picks 32
					// and size 64 picks 48.
					return BitmapFromSource(Enumerable.FirstOrDefault(source, (BitmapFrame x) => (!(x.Width < (double)size)) ? true : false) ?? Enumerable.Last(source));
				}
			}
			catch (Exception ex) when (ex is FileFormatException || ex is NotSupportedException)
			{
				// The placeholder is built at the size of the first failing call and then reused,
				// and each call gets its own copy.
				return new Bitmap(_dummyIcon ?? (_dummyIcon = new Icon(Icons.Documents, size, size).ToBitmap()));
			}
		}

		public static Bitmap BitmapFromSource(this BitmapSource bitmapsource)
		{
			FormatConvertedBitmap formatConvertedBitmap = new FormatConvertedBitmap();
			formatConvertedBitmap.BeginInit();
			formatConvertedBitmap.Source = bitmapsource;
			formatConvertedBitmap.DestinationFormat = PixelFormats.Bgra32;
			formatConvertedBitmap.EndInit();
			Bitmap bitmap = new Bitmap(formatConvertedBitmap.PixelWidth, formatConvertedBitmap.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			// Int32Rect.Empty copies the whole image into the locked buffer of Height times Stride
			// bytes.
			formatConvertedBitmap.CopyPixels(System.Windows.Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
			bitmap.UnlockBits(bitmapData);
			return bitmap;
		}
	}
}
