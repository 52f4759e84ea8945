/*
 * Process-wide registry that turns resource names or raw icon objects into IconShell instances,
 * reusing one instance per key. Named lookups are keyed by the resource manager's base name plus
 * the name. Object overloads cache only when a key is given, otherwise each call builds a fresh
 * shell. The GetImageSource helpers call Get and then IconShell.GetImageSource, so converted
 * images are also cached inside each shell.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.UI.Utils.Images;

namespace SelroLia.DOCs.UI.Utils
{
	public static class IconStorage
	{
		/// <summary>
		/// Lookup and insert are separate steps: two threads missing the same key may each build a
		/// shell, and only the first TryAdd is stored while the other caller keeps its own
		/// instance.
		/// </summary>
		private static readonly ConcurrentDictionary<string, IconShell> _cache = new ConcurrentDictionary<string, IconShell>();

		public static IconShell Get(string name, ResourceManager iconOwner = null)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			ResourceManager resourceManager = iconOwner ?? Icons.ResourceManager;
			// E.g. base name "X.Icons" and name "Save" give "X.Icons.Save", so equal names in
			// different resource sets do not collide.
			string text = resourceManager.BaseName + "." + name;
			if (_cache.TryGetValue(text, out var value))
			{
				return value;
			}
			// A missing resource yields null from GetObject, which makes the IconShell constructor
			// throw ArgumentNullException.
			object @object = resourceManager.GetObject(name, Icons.Culture);
			value = new IconShell(text, @object);
			_cache.TryAdd(text, value);
			return value;
		}

		public static IconShell Get(byte[] svgIcon, string key = null)
		{
			if (svgIcon == null)
			{
				throw new ArgumentNullException("svgIcon");
			}
			// Without a key the shell is neither looked up nor stored, and its own cache keys
			// start with the size alone.
			if (key == null)
			{
				return new IconShell(key, svgIcon);
			}
			if (_cache.TryGetValue(key, out var value))
			{
				return value;
			}
			value = new IconShell(key, svgIcon);
			_cache.TryAdd(key, value);
			return value;
		}

		public static IconShell Get(System.Drawing.Icon icon, string key = null)
		{
			if (icon == null)
			{
				throw new ArgumentNullException("icon");
			}
			if (key == null)
			{
				return new IconShell(key, icon);
			}
			if (_cache.TryGetValue(key, out var value))
			{
				return value;
			}
			value = new IconShell(key, icon);
			_cache.TryAdd(key, value);
			return value;
		}

		public static IconShell Get(ImageSource imageSource, string key = null)
		{
			if (imageSource == null)
			{
				throw new ArgumentNullException("imageSource");
			}
			if (key == null)
			{
				return new IconShell(key, imageSource);
			}
			if (_cache.TryGetValue(key, out var value))
			{
				return value;
			}
			value = new IconShell(key, imageSource);
			_cache.TryAdd(key, value);
			return value;
		}

		public static IconShell Get(Func<ImageSource> imageSourceGetter, string key = null)
		{
			if (imageSourceGetter == null)
			{
				throw new ArgumentNullException("imageSourceGetter");
			}
			// The getter runs only when no shell is cached for the key.
			if (key == null)
			{
				return new IconShell(key, imageSourceGetter());
			}
			if (_cache.TryGetValue(key, out var value))
			{
				return value;
			}
			value = new IconShell(key, imageSourceGetter());
			_cache.TryAdd(key, value);
			return value;
		}

		public static IconShell Get(DrawingBrush drawingBrush, string key = null)
		{
			if (drawingBrush == null)
			{
				throw new ArgumentNullException("drawingBrush");
			}
			if (key == null)
			{
				return new IconShell(key, drawingBrush);
			}
			if (_cache.TryGetValue(key, out var value))
			{
				return value;
			}
			value = new IconShell(key, drawingBrush);
			_cache.TryAdd(key, value);
			return value;
		}

		public static IconShell Get(object icon, string key = null)
		{
			// Null and DependencyProperty.UnsetValue return null instead of throwing.
			if (icon == null || icon == DependencyProperty.UnsetValue)
			{
				return null;
			}
			if (icon is IconShell result)
			{
				return result;
			}
			// A string is treated as a resource name in the default Icons set; the key argument is
			// ignored.
			if (icon is string name)
			{
				return Get(name);
			}
			// Only the four payload types IconShell supports are accepted.
			if (!(icon is System.Drawing.Icon) && !(icon is byte[]) && !(icon is ImageSource) && !(icon is DrawingBrush))
			{
				throw new InvalidOperationException(icon.GetType().FullName);
			}
			if (key == null)
			{
				return new IconShell(key, icon);
			}
			if (_cache.TryGetValue(key, out var value))
			{
				return value;
			}
			value = new IconShell(key, icon);
			_cache.TryAdd(key, value);
			return value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ImageSource GetImageSource(string name, ResourceManager iconOwner = null)
		{
			// This overload always asks for the 16-pixel image.
			return Get(name, iconOwner).GetImageSource(16);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ImageSource GetImageSource(string name, int size, ResourceManager iconOwner = null)
		{
			return Get(name, iconOwner).GetImageSource(size);
		}

		public static ImageSource GetImageSource(byte[] svgIcon, int size = 16, string key = null)
		{
			return Get(svgIcon, key).GetImageSource(size);
		}

		public static ImageSource GetImageSource(System.Drawing.Icon icon, int size = 16, string key = null)
		{
			return Get(icon, key).GetImageSource(size);
		}

		public static ImageSource GetImageSource(ImageSource imageSource, int size = 16, string key = null)
		{
			return Get(imageSource, key).GetImageSource(size);
		}

		public static ImageSource GetImageSource(DrawingBrush drawingBrush, int size = 16, string key = null)
		{
			return Get(drawingBrush, key).GetImageSource(size);
		}

		public static ImageSource GetImageSource(object icon, int size = 16, string key = null)
		{
			return Get(icon, key).GetImageSource(size);
		}
	}
}
