/*
 * Turns raw icon bytes into 16×16 images, caches them under keys prefixed with the icon resource
 * base name, and serves images by key. AddToCache first tries to read the bytes as a Windows icon,
 * then as SVG, removing a four-byte marker header if one is present. Keys whose bytes can't be
 * turned into an image are remembered, so GetImageSource returns the shared "Reference" image for
 * them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.UI.Utils;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
	public static class ImageStorage
	{
		private static readonly string _keyPrefix = $"{Icons.ResourceManager.BaseName}.";
		private static readonly byte[] _svgIconTypeMarker = { 255, 0, 0, 255 };
		private static readonly HashSet<string> _baseIconReferencesKeys = new HashSet<string>();

		public static void AddToCache(string key, byte[] iconBytes)
		{
			// A null key is ignored, so nothing is cached or remembered for it.
			if (key == null)
				return;

			var iconKey = _keyPrefix + key;
			var iconSource = ConvertToImageSource(iconBytes);
			if (iconSource == null)
			{
				_baseIconReferencesKeys.Add(key);
			}
			else
			{
				IconStorage.Get(iconSource, iconKey);
			}
		}

		public static ImageSource GetImageSource(string key)
		{
			if (_baseIconReferencesKeys.Contains(key))
			{
				key = "Reference";
			}
			return IconStorage.GetImageSource(key);
		}

		private static ImageSource ConvertToImageSource(byte[] iconBytes)
		{
			if (iconBytes.IsNullOrEmpty())
				return null;

			// Icon parsing is tried first and returns null on any failure, so SVG parsing only
			// runs as the fallback.
			return GetIconImageSource(iconBytes) ?? GetSvgImageSource(iconBytes);
		}

		private static ImageSource GetIconImageSource(byte[] iconBytes)
		{
			try
			{
				using (var ms = new MemoryStream(iconBytes))
				using (var icon = new Icon(ms))
					return IconConvertations.GetImageSource(icon, 16);
			}
			catch
			{
				return null;
			}
		}

		private static ImageSource GetSvgImageSource(byte[] iconBytes)
		{
			try
			{
				if (IsServerSvgByteArray(iconBytes))
                    iconBytes = iconBytes.Skip(4).ToArray();

				using (var ms = new MemoryStream(iconBytes))
				{
					var image = SvgImageHelper.CreateImage(ms);
					if (image == null)
						return null;

					return WpfSvgRenderer.CreateImageSource(image, new System.Windows.Size(16, 16), null, null, false, true);
				}
			}
			catch
			{
				return null;
			}
		}

		private static bool IsServerSvgByteArray(byte[] array)
		{
			// Arrays shorter than five bytes never count as marked, so a bare four-byte marker
			// with no SVG body after it is not stripped.
			if (array.Length < 5)
			{
				return false;
			}
            return _svgIconTypeMarker.SequenceEqual(array.Take(4));
		}
	}
}
