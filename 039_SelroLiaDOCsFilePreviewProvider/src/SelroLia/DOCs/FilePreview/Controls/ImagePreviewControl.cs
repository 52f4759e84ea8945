/*
 * A PictureBox that shows either a picture file scaled to fit or the file's associated icon at its
 * own size, with size text and printing; saving is not supported.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using SelroLia.DOCs.Model.FilePreview.Contract;

namespace SelroLia.DOCs.FilePreview.Controls
{
    /// <summary>
    /// The built-in preview of the <c>picture</c> type (the image file, scaled to the control) and of
    /// the <c>icon</c> type (the icon the system associates with the file).
    /// </summary>
    internal sealed class ImagePreviewControl : PictureBox, IFilePreviewControl
    {
        public ImagePreviewControl(bool icon)
        {
            Icon = icon;
            // Zoom scales the picture and keeps its proportions; CenterImage leaves the icon
            // unscaled in the middle.
            SizeMode = icon ? PictureBoxSizeMode.CenterImage : PictureBoxSizeMode.Zoom;
            CanPrint = true;
        }

        public bool Icon { get; }

        public bool CanPrint { get; set; }

        public bool SupportsSaving => false;

        public string FilePreviewInformation { get; private set; } = string.Empty;

        public void ShowFile(string fileName)
        {
            // The previous image is freed first, so a null or missing file leaves the control
            // empty with no size text instead of still showing the old file.
            Image?.Dispose();
            Image = null;
            FilePreviewInformation = string.Empty;
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return;

            if (Icon)
            {
                using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(fileName))
                    Image = icon?.ToBitmap();
            }
            else
            {
                // A copy, so that the file is not kept locked while it is shown.
                using (var image = Image.FromFile(fileName))
                    Image = new Bitmap(image);
            }

            // The size text is in pixels, for example "800 x 600"; it stays empty when no image
            // was made.
            if (Image != null)
                FilePreviewInformation = $"{Image.Width} x {Image.Height}";
        }

        public void ShowFile(string fileName, object context) => ShowFile(fileName);

        public void ShowFileWithParameters(string fileName, string parameters) => ShowFile(fileName);

        public bool SaveAs(string filePath) => false;

        public void Print()
        {
            if (!CanPrint || Image == null)
                return;

            using (var document = new PrintDocument())
            {
                document.PrintPage += (s, e) =>
                {
                    var bounds = e.MarginBounds;
                    // The image is fitted into the margins without being enlarged: a 2000 x 1000
                    // image in 600 x 800 margins gives scale min(0.3, 0.8) = 0.3 and is drawn at
                    // 600 x 300, while a smaller image keeps its size.
                    var scale = Math.Min((float)bounds.Width / Image.Width, (float)bounds.Height / Image.Height);
                    e.Graphics.DrawImage(Image, bounds.Left, bounds.Top, Image.Width * Math.Min(scale, 1), Image.Height * Math.Min(scale, 1));
                };
                document.Print();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The control owns the bitmap copy, so the bitmap is freed together with the control.
            if (disposing)
                Image?.Dispose();
            base.Dispose(disposing);
        }
    }
}
