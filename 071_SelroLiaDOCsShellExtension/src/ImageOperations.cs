/*
 * Converts between icons and bitmaps and derives new images: icons become bitmaps, bitmaps become
 * resized icons, images turn grayscale or into encoded bytes, and solid square icons are drawn
 * from scratch. The deleteSource flags pass ownership of the input to the method, which then
 * disposes it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.ShellExtension
{
	public static class ImageOperations
	{
		public static Image ConvertIconToImage(Icon icon, Size size, bool deleteSourceIcon)
		{
			if (icon == null)
				return null;

			// Asking for a size picks the closest image in the icon, and ToBitmap yields a bitmap
			// independent of both icons, so each icon can be disposed afterwards.
			var tmpIcon = new Icon(icon, size);
			var image = tmpIcon.ToBitmap();

			tmpIcon.Dispose();
			if (deleteSourceIcon)
				icon.Dispose();

			return image;
		}

		/// <summary>
		/// An icon of size x size pixels drawn from the bitmap.
		/// </summary>
		public static Icon GetIconFromBitmap(Bitmap bitmap, int size)
		{
			if (bitmap == null)
				throw new ArgumentNullException(nameof(bitmap));

			using (var resized = new Bitmap(bitmap, new Size(size, size)))
			using (var icon = Icon.FromHandle(resized.GetHicon()))
				return (Icon)icon.Clone();
		}

		public static Image GetGrayscaleImage(Icon sourceIcon, Size size, bool deleteSourceIcon)
		{
			return GetGrayscaleImage(ConvertIconToImage(sourceIcon, size, deleteSourceIcon), true);
		}
		public static Image GetGrayscaleImage(Image sourceImage, bool deleteSourceImage)
		{
			if (sourceImage == null)
				throw new ArgumentNullException("image");

			var image = (Image)sourceImage.Clone();

			var attributes = new ImageAttributes();
			var colorMatrix = new ColorMatrix();
			// Every output channel becomes the mean of the input red, green and blue, so a pixel
			// (90, 120, 150) turns into (120, 120, 120); alpha keeps its identity entry.
			colorMatrix.Matrix00 = colorMatrix.Matrix01 = colorMatrix.Matrix02 = colorMatrix.Matrix10 = colorMatrix.Matrix11 = colorMatrix.Matrix12 = colorMatrix.Matrix20 = colorMatrix.Matrix21 = colorMatrix.Matrix22 = 0.33333334f;
			attributes.SetColorMatrix(colorMatrix);

			var grahpics = Graphics.FromImage(image);
			grahpics.DrawImage(image, new Rectangle(0, 0, image.Width, image.Height),
				0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
			grahpics.Dispose();

			if (deleteSourceImage)
				sourceImage.Dispose();

			return image;
		}

		public static byte[] ConvertImageToByteArray(Image bitmap)
		{
			if (bitmap == null)
				return null;

			// When no encoder matches the raw format, as for an in-memory bitmap, the bytes are
			// written as PNG instead.
			var codecInfo = ImageCodecInfo.GetImageEncoders().FirstOrDefault(c => c.FormatID == bitmap.RawFormat.Guid);
			var imageBytes = default(byte[]);
			using (var memoryStream = new MemoryStream())
			{
				bitmap.Save(memoryStream, codecInfo == null ? ImageFormat.Png : bitmap.RawFormat);
				imageBytes = memoryStream.ToArray();
			}

			return imageBytes;
		}

		public static Icon GetSolidIcon(Size size, int rgbColor, int transparentBorderWidth, int borderWidth, int blur)
		{
			var bitmap = new Bitmap(size.Width, size.Height);
			bitmap.MakeTransparent();
			// The top byte of rgbColor is read as alpha, while borderColor below is always opaque.
			var color = Color.FromArgb(rgbColor);
			if (color.IsEmpty)
				return null;

			// The border is the fill color darkened by blur per channel and clamped at zero: with
			// blur 50 a channel of 200 becomes 150 and one of 30 becomes 0.
			var r = color.R > blur ? color.R - blur : 0;
			var g = color.G > blur ? color.G - blur : 0;
			var b = color.B > blur ? color.B - blur : 0;
			var borderColor = Color.FromArgb(r, g, b);

			using (var graphics = Graphics.FromImage(bitmap))
			{
				using (var wrBrush = new SolidBrush(borderColor))
				{
					// For a 16 x 16 size, transparentBorderWidth 1 and borderWidth 2, this
					// rectangle spans 14 x 14 from (1,1) and the fill below spans 10 x 10 from
					// (3,3).
					graphics.FillRectangle(wrBrush, transparentBorderWidth, transparentBorderWidth, size.Width - transparentBorderWidth * 2, size.Height - transparentBorderWidth * 2);
				}

				using (var wBrush = new SolidBrush(color))
				{
					graphics.FillRectangle(wBrush, transparentBorderWidth + borderWidth, transparentBorderWidth + borderWidth, size.Width - (transparentBorderWidth + borderWidth) * 2, size.Height - (transparentBorderWidth + borderWidth) * 2);
				}
			}

			// Icon.FromHandle does not own the handle, so the icon is cloned before the handle is
			// released with DestroyIcon.
			var hIcon = bitmap.GetHicon();
			bitmap.Dispose();
			Icon icon;
			using (var tmpIcon = Icon.FromHandle(hIcon))
				icon = (Icon)tmpIcon.Clone();
			DestroyIcon(hIcon);
			return icon;
		}

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);
	}
}
