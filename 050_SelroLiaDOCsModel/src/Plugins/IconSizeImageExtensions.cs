/*
 * Scales a source image into transparent square bitmaps, one for each IconSize value up to a
 * limit. It also packs a set of images into an ICO stream that is loaded as an Icon. RenderToIcon
 * writes the directory header and one entry per frame, followed by the frame data from
 * GetFrameData: a 32-bit BITMAPINFOHEADER, the colour rows bottom-up and a one-bit AND mask.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace SelroLia.DOCs.Model.Plugins
{
    /// <summary>
    /// Turns images into icons of the sizes of <see cref="IconSize"/>.
    /// </summary>
    public static class IconSizeImageExtensions
    {
        /// <summary>
        /// Renders the image into a square image of every <see cref="IconSize"/> up to
        /// <paramref name="maxIconSize"/>, keeping its proportions (centred on a transparent
        /// background). The caller disposes the images.
        /// </summary>
        public static List<Image> GenerateIconSizesImageList(this Image image, IconSize maxIconSize)
        {
            if (image is null)
                throw new ArgumentNullException(nameof(image));

            var images = new List<Image>();
            // The numeric value of each IconSize is used as the side of the square in pixels.
            foreach (IconSize iconSize in Enum.GetValues(typeof(IconSize)))
            {
                int size = (int)iconSize;
                if (size > (int)maxIconSize)
                    continue;

                // The bitmap is not disposed here; it goes into the returned list.
                var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb);
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Transparent);
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                    // The smaller ratio makes the whole image fit in the square. A 64x32 image at
                    // size 16 gets scale min(0.25, 0.5) = 0.25, so it is drawn at 16x8 and placed
                    // at (0, 4).
                    float scale = Math.Min((float)size / image.Width, (float)size / image.Height);
                    float width = image.Width * scale;
                    float height = image.Height * scale;
                    graphics.DrawImage(image, (size - width) / 2, (size - height) / 2, width, height);
                }

                images.Add(bitmap);
            }

            return images;
        }

        /// <summary>
        /// Builds one icon that holds every image as a frame (32 bits a pixel, with alpha).
        /// </summary>
        public static Icon RenderToIcon(this IEnumerable<Image> images)
        {
            if (images is null)
                throw new ArgumentNullException(nameof(images));

            // The sequence is read only once; frames and frameData share indices, so entry i
            // describes data block i.
            List<Image> frames = images.ToList();
            List<byte[]> frameData = frames.Select(GetFrameData).ToList();

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // ICONDIR: reserved, type 1 (icon), count.
                writer.Write((short)0);
                writer.Write((short)1);
                writer.Write((short)frames.Count);

                // The first frame starts after the 6-byte header and 16 bytes per entry, so three
                // frames put it at 54.
                int offset = 6 + 16 * frames.Count;
                for (int i = 0; i < frames.Count; i++)
                {
                    // ICONDIRENTRY: a side of 256 is written as 0.
                    writer.Write((byte)(frames[i].Width >= 256 ? 0 : frames[i].Width));
                    writer.Write((byte)(frames[i].Height >= 256 ? 0 : frames[i].Height));
                    // Writes a colour count of 0 (no palette) and the reserved byte, then one
                    // plane and 32 bits a pixel.
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((short)1);
                    writer.Write((short)32);
                    // Each entry records the size and start of its block. The offset then advances
                    // by that size, so the blocks follow one another in entry order.
                    writer.Write(frameData[i].Length);
                    writer.Write(offset);
                    offset += frameData[i].Length;
                }

                foreach (byte[] data in frameData)
                    writer.Write(data);

                writer.Flush();
                // Rewound so the Icon constructor reads from the header.
                stream.Position = 0;
                return new Icon(stream);
            }
        }

        /// <summary>
        /// One icon frame: BITMAPINFOHEADER, the colour rows bottom-up (BGRA) and the AND mask
        /// (a bit set where the pixel is fully transparent).
        /// </summary>
        private static byte[] GetFrameData(Image image)
        {
            int width = image.Width;
            int height = image.Height;
            // Each mask row holds one bit a pixel, padded to a multiple of 4 bytes: width 16 gives
            // 4 bytes, width 48 gives 8.
            int maskStride = (width + 31) / 32 * 4;

            // Redrawing into a 32bppArgb bitmap gives four bytes a pixel whatever the source
            // format.
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.Transparent);
                    graphics.DrawImage(image, 0, 0, width, height);
                }

                var pixels = new byte[width * height * 4];
                BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < height; y++)
                        System.Runtime.InteropServices.Marshal.Copy(bits.Scan0 + y * bits.Stride, pixels, y * width * 4, width * 4);
                }
                finally
                {
                    bitmap.UnlockBits(bits);
                }

                using (var stream = new MemoryStream())
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(40);
                    writer.Write(width);
                    // The height is doubled because an ICO frame counts the colour rows and the
                    // mask together. After the planes and bit count come compression 0
                    // (uncompressed) and the data size.
                    writer.Write(height * 2);
                    writer.Write((short)1);
                    writer.Write((short)32);
                    writer.Write(0);
                    // The data size is the colour bytes plus the mask bytes: a 16x16 frame gives
                    // 1024 + 64 = 1088.
                    writer.Write(pixels.Length + maskStride * height);
                    writer.Write(0);
                    writer.Write(0);
                    writer.Write(0);
                    writer.Write(0);

                    for (int y = height - 1; y >= 0; y--)
                        writer.Write(pixels, y * width * 4, width * 4);

                    for (int y = height - 1; y >= 0; y--)
                    {
                        // A fresh zeroed row for each line keeps the padding bits clear.
                        var mask = new byte[maskStride];
                        for (int x = 0; x < width; x++)
                        {
                            // Byte 3 of each BGRA pixel is alpha. Bits are set most significant
                            // first, so x = 9 sets 0x40 in byte 1.
                            if (pixels[(y * width + x) * 4 + 3] == 0)
                                mask[x / 8] |= (byte)(0x80 >> (x % 8));
                        }

                        writer.Write(mask);
                    }

                    writer.Flush();
                    return stream.ToArray();
                }
            }
        }
    }
}
