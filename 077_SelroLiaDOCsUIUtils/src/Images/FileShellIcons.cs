/*
 * Returns small and large shell icons for a file extension and caches one ImageSource per
 * extension, with a separate dictionary for each size. Both public getters go through GetIcon,
 * which calls the size-specific extractor through DispatcherHelper.Run only when the cache has no
 * entry yet. Entries are only ever added, never removed.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Media;
using SelroLia.DOCs.ShellExtension;
using SelroLia.DOCs.UI.Utils.Helpers;

namespace SelroLia.DOCs.UI.Utils.Images
{
	public static class FileShellIcons
	{
		public static ImageSource GetSmallIcon(string fileExtension)
		{
			return GetIcon(fileExtension, _smallIconsCache, GetSmallIconInternal);
		}

		public static ImageSource GetLargeIcon(string fileExtension)
		{
			return GetIcon(fileExtension, _largeIconsCache, GetLargeIconInternal);
		}

		private static ImageSource GetSmallIconInternal(string fileExtension)
		{
			return ShellIconExtensions.ExtractSmallIconByExtension(fileExtension).ToSmallBitmapSource();
		}

		private static ImageSource GetLargeIconInternal(string fileExtension)
		{
			return ShellIconExtensions.ExtractLargeIconByExtension(fileExtension).ToMediumBitmapSource();
		}

		private static ImageSource GetIcon(string fileExtension, ConcurrentDictionary<string, ImageSource> iconsCache, Func<string, ImageSource> imageSourceFactory)
		{
			// A null extension is stored under the empty-string key, because dictionary keys
			// cannot be null. Keys compare case-sensitively, so ".PDF" and ".pdf" are cached
			// separately.
			if (fileExtension == null)
				fileExtension = string.Empty;

			var imageSource = iconsCache.GetOrAdd(fileExtension, ext =>
			{
				return DispatcherHelper.Run(() =>
				{
					return imageSourceFactory(ext);
				});
			});

			return imageSource;
		}

		private static readonly ConcurrentDictionary<string, ImageSource> _smallIconsCache = new ConcurrentDictionary<string, ImageSource>();
		private static readonly ConcurrentDictionary<string, ImageSource> _largeIconsCache = new ConcurrentDictionary<string, ImageSource>();
	}
}
