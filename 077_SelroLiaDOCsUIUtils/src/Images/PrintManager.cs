/*
 * Saves a visual element as a raster image or as a single-page XPS document, mostly through a save
 * dialog. SaveScreenShotToFile drives the flow: it asks for a path, then either calls
 * CreateXpsDocument, or asks for a resolution and passes the result of CreateScreenShot to
 * SaveImageToFile. Both render paths switch the visual to high-quality bitmap scaling, size their
 * output from the visual's actual bounds, and mirror right-to-left elements with
 * CreateInverceTransform. The last chosen dialog filter is kept in a static field and reused on
 * the next call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.UI.Utils.Controls;
using SelroLia.DOCs.UI.Utils.Dialogs;

namespace SelroLia.DOCs.UI.Utils.Images
{
	public static class PrintManager
	{
		/// <summary>
		/// Picks the encoder from the path's extension, case-insensitively, so "Shot.JPG" gets JPEG
		/// at quality 80. An unsupported extension throws before the file is opened, so an existing
		/// file is left untouched; a supported one is overwritten.
		/// </summary>
		public static void SaveImageToFile(BitmapSource image, string filePath)
		{
			if (image == null)
				throw new ArgumentNullException(nameof(image));

			if (filePath == null)
				throw new ArgumentNullException(nameof(filePath));

			string ext = System.IO.Path.GetExtension(filePath).TrimStart('.').ToLower();

			// ReSharper disable once SwitchStatementMissingSomeCases
			BitmapEncoder encoder;
			switch (ext)
			{
				case "bmp":
					encoder = new BmpBitmapEncoder();
					break;

				case "gif":
					encoder = new GifBitmapEncoder();
					break;

				case "jpg":
				case "jpeg":
					encoder = new JpegBitmapEncoder { QualityLevel = 80 };
					break;

				case "png":
					encoder = new PngBitmapEncoder { Interlace = PngInterlaceOption.On };
					break;

				case "tif":
				case "tiff":
					encoder = new TiffBitmapEncoder { Compression = TiffCompressOption.Zip };
					break;

				default:
					throw new NotSupportedException(Messages.ImportErrorExceptionMessage);
			}

			using (FileStream stream = new FileStream(filePath, FileMode.Create))
			{
				BitmapFrame frame = BitmapFrame.Create(image);

				encoder.Frames.Add(frame);
				encoder.Save(stream);

				stream.Close();
			}
		}

		/// <summary>
		/// Writes the visual as one XPS page sized to its bounds rounded up, so bounds of 200.2 ×
		/// 99.5 give a 201 × 100 page.
		/// </summary>
		[SuppressMessage("Microsoft.Security", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Объект dispose-ится вместе с package")]
		public static void CreateXpsDocument(Visual reference, string fileName)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			// This leaves the scaling mode changed on the caller's visual after the call returns.
			if (RenderOptions.GetBitmapScalingMode(reference) != BitmapScalingMode.HighQuality)
				RenderOptions.SetBitmapScalingMode(reference, BitmapScalingMode.HighQuality);

			using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
			{
				using (Package package = Package.Open(fileStream, FileMode.Create))
				{
					using (XpsDocument xpsDocument = new XpsDocument(package))
					{
						XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsDocument);

						Vector bounds = reference.GetActualBounds();

						int width = (int)Math.Ceiling(bounds.X);
						int height = (int)Math.Ceiling(bounds.Y);

						PrintTicket printTicket = new PrintTicket
						{
							PageMediaSize = new PageMediaSize(width, height)
						};

						FrameworkElement frameworkElement = reference as FrameworkElement;

						// A right-to-left element is mirrored only while it is written; the
						// finally block restores its own transform even if Write throws.
						if (frameworkElement != null && frameworkElement.FlowDirection == FlowDirection.RightToLeft)
						{
							Transform trans = frameworkElement.RenderTransform;
							try
							{
								frameworkElement.RenderTransform = CreateInverceTransform(width);
								writer.Write(reference, printTicket);
							}
							finally
							{
								frameworkElement.RenderTransform = trans;
							}
						}
						else
						{
							writer.Write(reference, printTicket);
						}

						// The document and package are closed before the flush so their content
						// has been written into the stream.
						xpsDocument.Close();
						package.Close();
						fileStream.Flush();
					}
				}
			}
		}

		/// <summary>
		/// Создает снимок визуального компонента.
		/// </summary>
		/// <param name="reference">Визуальный элемент для получения снимка.</param>
		/// <param name="resolution">Разрешение печати.</param>
		/// <param name="background">Кисть для заливки фона снимка.</param>
		/// <param name="dpi">Количество точек на дюйм.</param>
		/// <returns>Снимок визального элемента в виде растрового изображения.</returns>
		public static BitmapSource CreateScreenShot(Visual reference, double resolution = 300, Brush background = null, double dpi = 96)
		{
			if (reference == null)
				throw new ArgumentNullException("reference");

			if (RenderOptions.GetBitmapScalingMode(reference) != BitmapScalingMode.HighQuality)
				RenderOptions.SetBitmapScalingMode(reference, BitmapScalingMode.HighQuality);

			Vector bounds = reference.GetActualBounds();

			int width = (int)Math.Ceiling(bounds.X);
			int height = (int)Math.Ceiling(bounds.Y);

			// Pixel size is the logical size times resolution/dpi. For 200 × 100 at 300 and 96,
			// the scale is 3.125 and the bitmap is 625 × 312, since the cast truncates 312.5. The
			// bitmap's DPI is set to the resolution, so it still maps to 200 × 100 logical units.
			double scale = resolution / dpi;

			RenderTargetBitmap screenShot = new RenderTargetBitmap((int)(width * scale), (int)(height * scale), resolution, resolution, PixelFormats.Pbgra32);

			if (background == null)
			{
				background = Brushes.White;
			}

			// The background rectangle is rendered first, so the visual is drawn over it; with no
			// brush given, it is white.
			Rectangle rect = new Rectangle { Fill = background, Width = width, Height = height };
			rect.Arrange(new Rect(0, 0, width, height));
			screenShot.Render(rect);

			screenShot.Render(reference);

			BitmapFrame frame = BitmapFrame.Create(screenShot);

			if (reference is FrameworkElement && ((FrameworkElement)reference).FlowDirection == FlowDirection.RightToLeft)
			{
				return new TransformedBitmap(frame, CreateInverceTransform(width));
			}

			return frame;
		}

		/// <summary>
		/// One-based index into the dialog filter; 1 selects PNG.
		/// </summary>
		private static int _saveDialogFilterIndex = 1;

		private static string _saveScreenShotFormat;

		/// <summary>
		/// Built once on first use, so the localized texts read at that moment are kept for all
		/// later calls. It has six single-format entries, then one entry for all of them.
		/// </summary>
		private static string SaveScreenShotFormat
		{
			get
			{
				if (_saveScreenShotFormat == null)
				{
					_saveScreenShotFormat = string.Format(
						"{0} PNG|*.png" +
						"|{0} JPEG|*.jpg" +
						"|{0} BMP|*.bmp" +
						"|{0} GIF|*.gif" +
						"|{0} TIFF|*.tif" +
						"|{0} XPS|*.xps" +
						"|{1}|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.tif;*.tiff;*.xps",
						Texts.ImageInFormatText,
						Texts.ImagesFileText);
				}

				return _saveScreenShotFormat;
			}
		}

		/// <summary>
		/// Сохраняет снимок визуального компонента на диск.
		/// </summary>
		/// <param name="reference">Визуальный элемент для получения снимка.</param>
		/// <param name="fileName">Имя файла с расширением, содержащий только букву диска и полный путь к файлу (включая расширение).</param>
		/// <param name="background">Кисть для заливки фона снимка.</param>
		/// <param name="dpi">Количество точек на дюйм.</param>
		/// <returns>Путь к файлу результата печати.</returns>
		public static string SaveScreenShotToFile(Visual reference, string fileName, Brush background = null, double dpi = 96)
		{
			var sfd = new Microsoft.Win32.SaveFileDialog
			{
				Filter = SaveScreenShotFormat,
				FilterIndex = _saveDialogFilterIndex,
				FileName = fileName
			};

			bool result;
			// If the dialog rejects the suggested file name with ArgumentException, it is shown
			// again with no suggested name.
			try
			{
				result = sfd.ShowDialog().GetValueOrDefault();
			}
			catch (ArgumentException)
			{
				sfd.FileName = null;
				result = sfd.ShowDialog().GetValueOrDefault();
			}

			string outputFile = sfd.FileName;

			if (!result || string.IsNullOrEmpty(outputFile))
			{
				return null;
			}

			// The filter is remembered only after a confirmed choice, so a cancelled dialog keeps
			// the previous one.
			_saveDialogFilterIndex = sfd.FilterIndex;

			// Only ".xps" goes to XPS. Any other extension becomes a screenshot, and one that
			// SaveImageToFile does not know makes it throw NotSupportedException.
			if (System.IO.Path.GetExtension(outputFile).TrimStart('.').ToLower() == "xps")
			{
				CreateXpsDocument(reference, outputFile);
			}
			else
			{
				IntegerInputWindow inputWindow = new IntegerInputWindow { LabelText = Texts.PrintResolutionText, Value = 300 };

				bool? resolutionAccepted = inputWindow.ShowDialog();

				// Only an explicit false cancels; a null dialog result still saves, using the
				// window's current value.
				if (resolutionAccepted == false) return null;
				int resolution = inputWindow.Value;

				SaveImageToFile(CreateScreenShot(reference, resolution, background, dpi), outputFile);
			}

			return outputFile;
		}

		/// <summary>
		/// Mirrors horizontally about x = width/2, so x maps to width − x: with width 200, a point
		/// at 10 moves to 190.
		/// </summary>
		private static ScaleTransform CreateInverceTransform(double width)
		{
			return new ScaleTransform(-1, 1, width / 2, 0);
		}
	}
}
