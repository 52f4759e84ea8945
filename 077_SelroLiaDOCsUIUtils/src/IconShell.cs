/*
 * Wraps one icon payload (SVG bytes, a GDI+ Icon, an ImageSource or a DrawingBrush) under a key
 * and converts it on demand into the form and size a caller asks for. Every public getter goes
 * through Get, which raises the size to at least 16 and caches the result per instance under key,
 * size and a suffix naming the output kind, so repeated requests return the same object. Each Core
 * method switches on the runtime type of Icon; a type it cannot handle throws
 * NotSupportedException.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Utils.Svg;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Icons;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.UI.Utils.Helpers;
using SelroLia.DOCs.UI.Utils.Images;

namespace SelroLia.DOCs.UI.Utils
{
	public sealed class IconShell : IIconShell, INotifyPropertyChanged
	{
		/// <summary>
		/// Values are stored as object so one dictionary can hold every output kind; a null result
		/// (such as unparsable SVG) is cached as well and returned again.
		/// </summary>
		private readonly ConcurrentDictionary<string, object> _cache = new ConcurrentDictionary<string, object>();

		public event PropertyChangedEventHandler PropertyChanged;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IconShell(string key, object icon)
		{
			this.Key = key;
			this.Icon = icon;
			// An instance never holds a null Icon; Key may be null, as IconStorage passes null
			// keys through.
			if (this.Icon == null)
			{
				throw new ArgumentNullException("icon");
			}
		}

		public string Key { get; }

		public object Icon { get; }


		/// <summary>
		/// Reports which of the four supported payload kinds Icon holds; any other type throws.
		/// </summary>
		public IconType Type
		{
			get
			{
				if (this.Icon is byte[])
				{
					return IconType.Svg;
				}
				if (this.Icon is System.Drawing.Icon)
				{
					return IconType.Icon;
				}
				if (this.Icon is ImageSource)
				{
					return IconType.ImageSource;
				}
				if (this.Icon is DrawingBrush)
				{
					return IconType.DrawingBrush;
				}
				throw new NotSupportedException(this.Icon.GetType().FullName);
			}
		}

		/// <summary>
		/// Only Icon and ImageSource payloads know their size; SVG bytes and brushes report a fixed
		/// 16.
		/// </summary>
		public double Width
		{
			get
			{
				if (this.Icon is System.Drawing.Icon drawingIcon)
				{
					return drawingIcon.Width;
				}
				if (this.Icon is ImageSource imageSource)
				{
					return imageSource.Width;
				}
				return 16d;
			}
		}

		public double Height
		{
			get
			{
				if (this.Icon is System.Drawing.Icon drawingIcon)
				{
					return drawingIcon.Height;
				}
				if (this.Icon is ImageSource imageSource)
				{
					return imageSource.Height;
				}
				return 16d;
			}
		}

		private void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public override string ToString()
		{
			return $"{this.Type.EnumToString()} {this.Key}";
		}

		public ImageSource GetImageSource(int size = 16)
		{
			return this.Get(GetImageSourceCore, "IS", size);
		}

		/// <summary>
		/// Uses the same "IS" suffix as the public overload, so both share one cache entry per
		/// size.
		/// </summary>
		object IIconShell.GetImageSource(int size)
		{
			return this.Get(GetImageSourceCore, "IS", size);
		}

		public ImageSource GetSmallImageSource() => GetImageSource(16);

		object IIconShell.GetSmallImageSource() => GetSmallImageSource();

		public ImageSource GetMediumImageSource() => GetImageSource(32);

		object IIconShell.GetMediumImageSource() => GetMediumImageSource();

		public ImageSource GetLargeImageSource() => GetImageSource(48);

		object IIconShell.GetLargeImageSource() => GetLargeImageSource();

		public ImageSource GetExtraLargeImageSource() => GetImageSource(64);

		object IIconShell.GetExtraLargeImageSource() => GetExtraLargeImageSource();

		public ImageSource Small => GetImageSource(16);

		object IIconShell.Small => Small;

		public ImageSource Medium => GetImageSource(32);

		public ImageSource Large => GetImageSource(48);

		public ImageSource ExtraLarge => GetImageSource(64);

		private ImageSource GetImageSourceCore(int size)
		{
			// SVG is rendered at exactly size by size; unparsable bytes yield null.
			if (this.Icon is byte[] svg)
			{
				using (MemoryStream stream = new MemoryStream(svg))
				{
					SvgImage image = SvgImageHelper.CreateImage(stream);
					if (image == null)
					{
						return null;
					}
					return WpfSvgRenderer.CreateImageSource(image, new System.Windows.Size(size, size), null, null, false, true);
				}
			}
			if (this.Icon is System.Drawing.Icon icon)
			{
				// Without DPI scaling the icon converts directly; otherwise IconConvertations
				// scales the size by the system factor, e.g. 16 at 150% becomes 24 pixels.
				if (!ScreenManager.UsingDpiScale)
				{
					return icon.ToBitmapSource(size);
				}

				return SelroLia.DOCs.UI.Utils.IconConvertations.GetImageSource(icon, size);
			}
			// An ImageSource payload is returned unchanged whatever size was asked for.
			if (this.Icon is ImageSource result)
			{
				return result;
			}
			if (this.Icon is DrawingBrush brush)
			{
				return brush.ToBitmapSource(size, size);
			}
			throw new NotSupportedException(this.Icon.GetType().FullName);
		}

		public FormatConvertedBitmap GetGrayImageSource(int size = 16)
		{
			return this.Get(GetGrayImageSourceCore, "GIS", size);
		}

		private FormatConvertedBitmap GetGrayImageSourceCore(int size)
		{
			// Calls the Core method rather than the cached getter, so the color image is built
			// again and the gray result is cached separately under "GIS".
			ImageSource imageSource = GetImageSourceCore(size);
			if (imageSource == null)
			{
				return null;
			}
			return imageSource.ToGrayImageSource();
		}

		public System.Drawing.Icon GetIcon(int size = 16)
		{
			return this.Get(GetIconCore, "I", size);
		}

		private System.Drawing.Icon GetIconCore(int size)
		{
			if (!(this.Icon is System.Drawing.Icon icon))
			{
				throw new NotSupportedException(this.Icon.GetType().FullName);
			}
			// Only the width is compared; a differing width produces a new Icon at size by size
			// from the original.
			if (icon.Width != size)
			{
				return new System.Drawing.Icon(icon, size, size);
			}
			return icon;
		}

		public byte[] GetSvg(int size = 16)
		{
			return this.Get(GetSvgCore, "SVG", size);
		}

		private byte[] GetSvgCore(int size)
		{
			if (this.Icon is byte[] result)
			{
				return result;
			}
			if (!(this.Icon is System.Drawing.Icon icon))
			{
				throw new NotSupportedException(this.Icon.GetType().FullName);
			}
			// The temporary resized icon is disposed once its bytes are taken; an SVG payload is
			// returned as is at any size.
			if (icon.Width != size)
			{
				using (System.Drawing.Icon icon2 = new System.Drawing.Icon(icon, size, size))
				{
					return icon2.GetByteArray();
				}
			}
			return icon.GetByteArray();
		}

		public DrawingBrush GetDrawingBrush(int size = 16)
		{
			return this.Get(GetDrawingBrushCore, "DB", size);
		}

		private DrawingBrush GetDrawingBrushCore(int size)
		{
			if (this.Icon is byte[] svg)
			{
				using (MemoryStream stream = new MemoryStream(svg))
				{
					SvgImage image = SvgImageHelper.CreateImage(stream);
					if (image == null)
					{
						return null;
					}
					return WpfSvgRenderer.CreateImageSource(image, new System.Windows.Size(size, size), null, null, false, true).ToDrawingBrush(size, size);
				}
			}
			if (this.Icon is System.Drawing.Icon icon)
			{
				// A matching width converts the stored icon directly; otherwise a resized copy is
				// made and disposed after conversion.
				if (icon.Width == size)
				{
					return icon.ToBitmapSource().ToDrawingBrush(size, size);
				}
				using (System.Drawing.Icon icon2 = new System.Drawing.Icon(icon, size, size))
				{
					return icon2.ToBitmapSource().ToDrawingBrush(size, size);
				}
			}
			if (this.Icon is ImageSource imageSource)
			{
				return imageSource.ToDrawingBrush(size, size);
			}
			if (this.Icon is DrawingBrush result)
			{
				return result;
			}
			throw new NotSupportedException(this.Icon.GetType().FullName);
		}

		public System.Windows.Media.Brush GetGrayDrawingBrush(int size = 16)
		{
			return this.Get(GetGrayDrawingBrushCore, "GDB", size);
		}

		private System.Windows.Media.Brush GetGrayDrawingBrushCore(int size)
		{
			return GetDrawingBrushCore(size).ToGrayBrush();
		}

		/// <summary>
		/// Sizes below 16 are raised to 16, so a request for 8 shares the cache entry for 16.
		/// </summary>
		private T Get<T>(Func<int, T> getIcon, string iconSuffix, int size) where T : class
		{
			if (size < 16)
			{
				size = 16;
			}
			// E.g. Key "Icons.Save", size 32 and suffix "IS" give "Icons.Save32IS"; a null Key
			// concatenates as empty, giving "32IS".
			string key = this.Key + size + iconSuffix;
			// Under contention GetOrAdd may run getIcon more than once, but only one result is
			// kept; "as T" relies on each suffix always storing the same type.
			return _cache.GetOrAdd(key, (string k) => getIcon(size)) as T;
		}
	}
}
