/*
 * Presents a GDI+ Bitmap to WPF as a BitmapSource without copying it up front. Size and resolution
 * are read straight from the bitmap, and CopyPixels locks it and copies the requested rows out as
 * 32-bit BGRA whenever WPF asks for pixels. Resize draws a scaled copy into a new bitmap, which
 * gets its own instance. Clones made through Freezable share one Bitmap, and Dispose disposes it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PixelFormat = System.Windows.Media.PixelFormat;

namespace SelroLia.DOCs.UI.Utils.Images
{
	/// <summary>
	/// A WPF image over a GDI bitmap it shares (no copy is made): WPF reads the bitmap's pixels
	/// when it draws. Disposing it disposes the bitmap.
	/// </summary>
	public sealed class SharedBitmapSource : BitmapSource, IDisposable
	{
		public SharedBitmapSource(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; private set; }

		public override int PixelWidth => Bitmap.Width;

		public override int PixelHeight => Bitmap.Height;

		public override double DpiX => Bitmap.HorizontalResolution;

		public override double DpiY => Bitmap.VerticalResolution;

		public override PixelFormat Format => PixelFormats.Bgra32;

		public override BitmapPalette Palette => null;

		/// <summary>
		/// Size in device-independent units: 192 pixels at 192 dpi gives 96.0.
		/// </summary>
		public override double Width => PixelWidth * 96.0 / DpiX;

		public override double Height => PixelHeight * 96.0 / DpiY;

		public SharedBitmapSource Resize(int width, int height, InterpolationMode interpolationMode)
		{
			var resized = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			// The Graphics is disposed before the new bitmap is wrapped, so drawing is finished by
			// then; the source bitmap is left untouched.
			using (var graphics = Graphics.FromImage(resized))
			{
				graphics.InterpolationMode = interpolationMode;
				graphics.DrawImage(Bitmap, new System.Drawing.Rectangle(0, 0, width, height));
			}

			return new SharedBitmapSource(resized);
		}

		public override void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
		{
			if (sourceRect.IsEmpty)
			{
				// An empty rectangle stands for the whole image.
				sourceRect = new Int32Rect(0, 0, PixelWidth, PixelHeight);
			}

			// LockBits converts to 32bpp ARGB if the bitmap holds another format; in memory those
			// bytes lie as B, G, R, A, which matches Bgra32.
			var data = Bitmap.LockBits(new System.Drawing.Rectangle(sourceRect.X, sourceRect.Y, sourceRect.Width, sourceRect.Height),
				ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			try
			{
				var row = new byte[sourceRect.Width * 4];
				for (int y = 0; y < sourceRect.Height; y++)
				{
					// Locked rows can be padded (data.Stride may exceed Width*4), so each row is
					// copied on its own: 10 pixels give 40 bytes, placed at byte offset + y*stride
					// in the caller's array.
					System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
					Buffer.BlockCopy(row, 0, pixels, offset + y * stride, row.Length);
				}
			}
			finally
			{
				// Unlocking in finally keeps the bitmap from staying locked if a copy throws.
				Bitmap.UnlockBits(data);
			}
		}

		protected override Freezable CreateInstanceCore() => new SharedBitmapSource(Bitmap);

		protected override void CloneCore(Freezable sourceFreezable)
		{
			// The clone refers to the same Bitmap object; base.CloneCore then copies the
			// dependency properties.
			Bitmap = ((SharedBitmapSource)sourceFreezable).Bitmap;
			base.CloneCore(sourceFreezable);
		}

		public void Dispose()
		{
			Bitmap?.Dispose();
		}
	}
}
