#nullable enable
namespace SelroLia.DOCs.Model
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Windows.Interop;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Xml;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Helpers;
	using SelroLia.DOCs.Resources;
	using SelroLia.DOCs.ShellExtension;
	using SelroLia.DOCs.Resources.Icons;

	using ImageList = System.Windows.Forms.ImageList;
	using ColorDepth = System.Windows.Forms.ColorDepth;

	/// <summary>
	/// Представляет изображение, которое может быть привязано к объекту системы SelroLia DOCs.
	/// </summary>
	public class IconImage : ICloneable
	{
		#region Nested types

		/// <summary>
		/// Представляет информацию о масштабе системы.
		/// </summary>
		// ReSharper disable once ClassNeverInstantiated.Global
		public class SystemScaleInfo
		{
			/// <summary>
			/// Масштаб.
			/// </summary>
			public readonly float Scale;

			/// <summary>
			/// DPI.
			/// </summary>
			public readonly int Dpi;

			/// <summary>
			/// Конструктор.
			/// </summary>
			public SystemScaleInfo(float scale, int dpi)
			{
				Scale = scale;
				Dpi   = dpi;
			}
		}

		#endregion

		#region Static

		#region Dynamic size

		//Параметр определяет, будут ли возвращены более мелкие иконки (не больше 16х16). Если true, то иконки будут увеличиваться до 24х24
		private static bool? _largeFont;

		#endregion

		#region StaticFields

		// Списки изображений.
		private static readonly ImageList _smallImageList  = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = SmallIconSize  };
		/// <summary>
		/// The lists are shared by all instances and are used only under _imageListSyncRoot while a
		/// conversion runs.
		/// </summary>
		private static readonly ImageList _mediumImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = MediumIconSize };
		private static readonly ImageList _largeImageList  = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = LargeIconSize  };
		private static readonly Object _imageListSyncRoot = new Object();
		/// <summary>
		/// Icons loaded from resources are keyed by "BaseName.name" and live for the whole process.
		/// </summary>
		private static readonly ConcurrentDictionary<string, IconImage> _cache = new ConcurrentDictionary<string, IconImage>();

		#endregion

		#endregion

		#region Private fields

		private Image?        _small;
		private Image?        _medium;
		private Image?        _large;
		// Typed object so that the class loads where WPF's PresentationCore is missing (Mono).
		private object        _imageSource;
		private readonly Icon _icon;

		/// <summary>
		/// When set, the image is vector only: the raster properties return null and _icon is not
		/// used.
		/// </summary>
		private SvgImage? _svg;

		#endregion

		#region Constructor

		private IconImage(Icon icon)
		{
			_icon = icon;
		}

		private IconImage()
		{
			
		}
		
		/// <inheritdoc cref="IconImage"/>
		public IconImage(Stream stream)
		: this(new Icon(stream))
		{
		}

		/// <inheritdoc cref="IconImage"/>
		public IconImage(byte[] bytes)
		{
			// SVG is tried first, and any bytes that fail that test are treated as raster.
			_svg = SvgImage.TryCreate(bytes);
			if (_svg != null)
				return;

			// Outside Windows the raster bytes are only stored, because System.Drawing.Icon is not
			// built there and InternalIcon would later throw.
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				IconSource = bytes;
				return;
			}

			using (var stream = new MemoryStream(bytes))
			{
				_icon = new Icon(stream);
			}
		}

		internal static IconImage GetIconImage(byte[] serverSource)
		{
			// Server values carry a 4-byte marker before SVG data; without the marker the bytes
			// are read as an icon.
			var svg = SvgImage.TryCreateFromServer(serverSource);
			if (svg != null)
			{
				return new IconImage { _svg = svg };
			}

			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				return new IconImage { IconSource = serverSource };

			using var stream = new MemoryStream(serverSource);
			// This returns through the implicit Icon-to-IconImage conversion.
			return new Icon(stream)!;
		}

		/// <inheritdoc cref="IconImage"/>
		public IconImage(string path)
		: this(new Icon(path))
		{
		}

		/// <summary>
		/// These constructors are used only by Get, which sets Key to the cache key.
		/// </summary>
		private IconImage(byte[] svgIcon, string key)
		: this(svgIcon)
		{
			Key = key;
		}

		private IconImage(Icon drawingIcon, string key)
		: this(drawingIcon)
		{
			Key = key;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Возвращает признак, что изображение вероктороное.
		/// </summary>
		public bool IsSvgImage => _svg != null;

		/// <summary>
		/// Возвращает данные вектороного изображения.
		/// </summary>
		public byte[]? SvgSource => _svg?.Source;

		/// <summary>
		/// Возвращает данные прорастрового изображения.
		/// </summary>
		public byte[]? IconSource { get; private set; }

		/// <summary>
		/// Does not work in Linux.
		/// </summary>
		public Icon? InternalIcon =>
			IsSvgImage
				? null
				: _icon ?? throw new ObjectDisposedException(typeof(IconImage).ToString());

		#region Images

		private Image ConvertInternalIcon(ImageList imageList)
		{
			// The shared list is changed and then emptied, so calls from different threads must
			// not overlap.
			lock (_imageListSyncRoot)
			{
				using (var icon = new Icon(InternalIcon!, imageList.ImageSize))
				{
					// ImageList rescales the icon to its ImageSize. It is then taken out so that
					// the list always stays empty.
					imageList.Images.Add(icon);
				}

				var image = imageList.Images[0];
				imageList.Images.RemoveAt(0);

				return image;
			}
		}

		private ImageSource ConvertToImageSource()
		{
			// 16 pixels times the system scale, so a scale of 1.5 gives a 24x24 bitmap.
			int size = (int)(GetScaleMetric() * 16);
			var source = Imaging.CreateBitmapSourceFromHIcon(InternalIcon!.Handle, new System.Windows.Int32Rect(0, 0, InternalIcon.Width, InternalIcon.Height), BitmapSizeOptions.FromWidthAndHeight(size, size));
			// A frozen source can be used from threads other than the one that created it.
			source.Freeze();
			return source;
		}

		/// <summary>
		/// Маленькое изображение. Размер зависит от разрешения экрана системы.
		/// </summary>
		/// <remarks>
		/// Не работает в Linux.
		/// </remarks>
		public Image? SmallImage
		{
			get
			{
				if (IsSvgImage)
					return null;

				// Converted once and then cached. The size is fixed by the list at the time the
				// static field was first created.
				return _small ??= ConvertInternalIcon(_smallImageList);
			}
		}

		/// <summary>
		/// Среднее изображение. Размер 24х24.
		/// </summary>
		/// <remarks>
		/// Не работает в Linux.
		/// </remarks>
		public Image? MediumImage
		{
			get
			{
				if (IsSvgImage)
					return null;

				return _medium ??= ConvertInternalIcon(_mediumImageList);
			}
		}

		/// <summary>
		/// Большое изображение. Размер 32х32.
		/// </summary>
		/// <remarks>
		/// Не работает в Linux.
		/// </remarks>
		public Image? LargeImage
		{
			get
			{
				if (IsSvgImage)
					return null;

				return _large ??= ConvertInternalIcon(_largeImageList);
			}
		}

		/// <summary>
		/// Получает данные изображения.
		/// </summary>
		/// <remarks>
		/// Не работает в Linux.
		/// Используйте extention с этого assembly. <br/> <see cref="ToImageSourceExtentions.GetImageSource(IconImage)"/>
		/// </remarks>
		[Obsolete("Use GetImageSource() extension in UI")]
		public ImageSource? ImageSource
		{
			get
			{
				if (IsSvgImage)
					return null;

				return (ImageSource)(_imageSource ??= ConvertToImageSource());
			}
		}
		#endregion

		#endregion

		#region Operators

		/// <summary>
		/// Implicit <see cref="Icon"/> to <see cref="IconImage"/> cast.
		/// </summary>
		public static implicit operator IconImage?(Icon? icon)
		{
			if (icon != null)
				return new IconImage(icon);

			return null;
		}

		#endregion

		#region IIconProvider

		/// <summary>
		/// Сохраняет данные изображения.
		/// </summary>
		public void Save(Stream outputStream)
		{
			if (IsSvgImage)
			{
				// SVG is written as its raw bytes, without the server marker.
				outputStream.Write(_svg!.Source, 0, _svg.Source.Length);
				return;
			}

			// Outside Windows the stored raster bytes are written as they are.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// The icon is re-encoded at 24 pixels, so saving does not keep the original frames
				// or sizes.
				using (var bitmap = InternalIcon!.ToBitmap())
				using (var icon = ImageOperations.GetIconFromBitmap(bitmap, 24))
				{
					icon.Save(outputStream);
				}
				return;
			}

			if (IconSource != null)
				outputStream.Write(IconSource, 0, IconSource.Length);
		}

		/// <summary>
		/// Преобразует данные изображения в байт-массив.
		/// </summary>
		public byte[]? Serialize()
		{
			if (IsSvgImage)
				return _svg!.Source;

			using (var memory = new MemoryStream())
			{
				Save(memory);
				return memory.ToArray();
			}
		}

		internal byte[]? GetServerValue()
		{
			// Only SVG gets the marker prefix; raster images are sent as a saved .ico.
			if (IsSvgImage)
				return _svg!.ToServerValue();

			return Serialize();
		}
		#endregion

		#region ICloneable

		/// <summary>
		/// Создаёт копию IconImage.
		/// </summary>
		public object Clone()
		{
			if (IsSvgImage)
				return new IconImage { _svg = _svg };

			if (_icon == null && IconSource != null)
				return new IconImage { IconSource = IconSource };

			// The copy shares the same Icon object, and the SVG branch shares its SvgImage.
			return new IconImage(InternalIcon!);
		}

		#endregion

		#region Static properties

		#region SizeExtent

		/// <summary>
		/// Размер маленькой иконки.
		/// </summary>
		public static Size SmallIconSize =>
			IsLargeFont
				? new Size(24, 24)
				: new Size(16, 16);

		/// <summary>
		/// Размер средней иконки.
		/// </summary>
		public static Size MediumIconSize => new Size(24, 24);

		/// <summary>
		/// Размер большой иконки.
		/// </summary>
		public static Size LargeIconSize => new Size(32, 32);
		#endregion

		/// <summary>
		/// Возвращает признак, что экран с увеличенным масштабом. 24х24.
		/// </summary>
		public static bool IsLargeFont
		{
			get
			{
				// Computed once per process, so a later change in scale does not affect it.
				if (_largeFont != null) return _largeFont.Value;

				_largeFont = GetScaleMetric() > 1.0f;
				return _largeFont.Value;
			}
		}
		#endregion

		/// <inheritdoc cref="IconImage"/>
		public string? Key { get; }

		/// <summary>
		/// Загружает иконку из ресурсов по ее имени.
		/// </summary>
		/// <param name="name">Имя иконки.</param>
		/// <param name="iconOwner"><see cref="ResourceManager"/> владелеца иконки.</param>
		/// <returns>Загруженная иконка.</returns>
		public static IconImage Get(string name, System.Resources.ResourceManager? iconOwner = null)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentNullException(nameof(name));

			var owner = iconOwner ?? Icons.ResourceManager;
			string cacheKey = owner.BaseName + "." + name;
			// The check and the add below are not atomic. Two callers may both build the image,
			// and the first one added wins.
			if (_cache.TryGetValue(cacheKey, out var iconImage))
				return iconImage;
			object? obj;
			try
			{
				obj = owner.GetObject(name, Icons.Culture);
			}
			catch (Exception exception) when (exception
			                                  is ArgumentNullException
			                                  or System.Resources.MissingManifestResourceException
			                                  or System.Resources.MissingSatelliteAssemblyException)
			{
				// Missing-resource errors are passed on, while any other failure while reading
				// returns null.
				throw;
			}
			catch
			{
				return null;
			}

			// A byte[] resource is given to the byte[] constructor, which tries SVG first and
			// otherwise treats the bytes as raster.
			if (obj is byte[] svgIcon)
				iconImage = new IconImage(svgIcon, cacheKey);
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
			         && obj is Icon drawingIcon)
				iconImage = new IconImage(drawingIcon, cacheKey);
			else
				throw new NotSupportedException(name);
			_cache.TryAdd(cacheKey, iconImage);
			return iconImage;
		}

		#region SystemScaleHelpers
		/// <summary>
		/// Получает значение текущего масштаба системы.
		/// </summary>
		public static float GetScaleMetric()
		{
			// A web server has no screen, so scale is fixed at 1.
			if (ServerConnection.IsWebServer)
				return 1f;
			return ScreenScaleManager.GetScaleMetric();
		}
		#endregion
	}

	internal class SvgImage
	{
		private static readonly byte[] _svgIconType = { 0xFF, 0x00, 0x00, 0xFF };
		private static readonly string _svgTagName = "svg";

		private SvgImage(byte[] source)
		{
			Source = source;
		}

		public byte[] Source { get; }

		public static SvgImage? TryCreate(byte[] source)
		{
			using var stream = new MemoryStream(source);

			try
			{
				// Anything shorter than 3 bytes is treated as not SVG.
				if (stream.Length < 3)
				{
					return null;
				}

				using (var reader = new StreamReader(stream))
				{
					var buffer = new char[1];

					// Only the first decoded character is checked as a quick filter before the XML
					// parse.
					var count = reader.Read(buffer, 0, buffer.Length);
					if (count <= 0)
					{
						return null;
					}

					// Проверяем, является ли первый символ символом начала тэга
					if (buffer[0] != '<')
					{
						return null;
					}

					// The StreamReader has buffered ahead, so the stream is rewound before
					// XmlReader reads it from the start.
					stream.Seek(0, SeekOrigin.Begin);

					using var xml = XmlReader.Create(stream,
						new XmlReaderSettings
						{
							DtdProcessing = DtdProcessing.Ignore
						});

					// Any element named "svg" is accepted, at any depth; malformed XML is caught
					// below and gives null.
					while (xml.Read())
					{
						if (xml.NodeType == XmlNodeType.Element
						    && xml.Name == _svgTagName)
						{
							return new SvgImage(source);
						}
					}
				}
			}
			catch
			{
				// ignored
			}
			return null;
		}

		public static SvgImage? TryCreateFromServer(byte[] serverSource)
		{
			if (serverSource.IsNullOrEmpty())
				return null;

			var source = FromServerValue(serverSource);
			if (source != null)
				return new SvgImage(source);

			return null;
		}

		internal byte[]? ToServerValue()
		{
			if (Source.IsNullOrEmpty())
				return null;
			// The result is the marker plus the SVG bytes, which FromServerValue reverses.
			return _svgIconType.Concat(Source).ToArray();
		}

		private static byte[]? FromServerValue(object? value)
		{
			if (value is byte[] svgBytes && IsServerSvgByteArray(svgBytes))
			{
				return svgBytes.Skip(4).ToArray();
			}

			return null;
		}

		private static bool IsServerSvgByteArray(byte[] array)
		{
			// At least one byte must follow the 4-byte marker.
			if (array.IsNullOrEmpty() || array.Length < 5)
				return false;
			return
				array[0] == _svgIconType[0]
				&& array[1] == _svgIconType[1]
				&& array[2] == _svgIconType[2]
				&& array[3] == _svgIconType[3];
		}
	}
}
