using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Utils
{
	/// <summary>Класс для работы с контейнером Open Packaging Conventions</summary>
	public static class PackageHelper
	{
		#region Static

		/// <summary>
		/// Characters listed here are percent-encoded before a part URI is built, so '#' is never
		/// read as a fragment marker.
		/// </summary>
		private static readonly Dictionary<Char, String> _invalidSymbols =
			new Dictionary<Char, String>()
			{
				{ '#', "%23" },
			};

		#endregion

		private const String _packageRelationshipType = @"http://schemas.microsoft.com/opc/2006/sample/document";
		private const String _resourceRelationshipType = @"http://schemas.microsoft.com/opc/2006/sample/required-resource";

		/// <summary>Создает новый объект  <see cref="Package" /> в указанном потоке.</summary>
		/// <param name="stream"><see cref="Stream" /> - поток</param>
		/// <returns><see cref="Package" /> - контейнер OPC</returns>
		public static Package Create(Stream stream)
		{
			return Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
		}

		/// <summary>
		/// Открывает объект <see cref="Package" /> в заданном потоке в режиме доступа "чтение".
		/// </summary>
		/// <param name="stream"><see cref="Stream" /> - поток</param>
		/// <returns><see cref="Package" /> - контейнер OPC</returns>
		public static Package Open(Stream stream)
		{
			return Package.Open(stream, FileMode.Open, FileAccess.Read);
		}

		/// <summary>Создает новый объект  <see cref="Package" /> по указанныму пути.</summary>
		/// <param name="filePath">Путь к файлу</param>
		/// <returns><see cref="Package" /> - контейнер OPC</returns>
		public static Package Create(String filePath)
		{
			return Package.Open(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
		}

		/// <summary>
		/// Открывает объект <see cref="Package" /> по заданному пути в режиме доступа "чтение".
		/// </summary>
		/// <param name="filePath">Путь к файлу</param>
		/// <returns><see cref="Package" /> - контейнер OPC</returns>
		public static Package Open(String filePath)
		{
			return Package.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		/// <summary>
		/// Создает относительный URI части пакета по заданному пути
		/// </summary>
		/// <param name="filePath">Путь к содержимому</param>
		/// <returns>URI части пакета - <see cref="Uri"/></returns>
		public static Uri CreateRelativeUri(String filePath)
		{
			// The Contains check only skips a Replace that would change nothing; it does not alter
			// the result.
			foreach (KeyValuePair<Char, String> symbol in _invalidSymbols)
			{
				if (filePath.Contains(symbol.Key))
				{
					filePath = filePath.Replace(symbol.Key.ToString(), symbol.Value);
				}
			}

			// Part URIs must be relative; CreatePartUri adds the leading slash, so "docs/a#1.xml"
			// becomes "/docs/a%231.xml".
			return PackUriHelper.CreatePartUri(new Uri(filePath, UriKind.Relative));
		}

		/// <summary>
		/// Добавляет в пакет XML часть.
		/// </summary>
		/// <param name="package">Пакет - <see cref="Package"/></param>
		/// <param name="fileName">Имя создаваемого документа</param>
		/// <returns>Созданная XML часть - <see cref="Stream"/></returns>
		public static Stream AddXmlContent(this Package package, String fileName)
		{
			if (package == null)
			{
				throw new ArgumentNullException(nameof(package));
			}

			try
			{
				Uri partUriDocument = CreateRelativeUri(fileName);

				// The relationship is added after the part exists, because its target is the URI
				// the package has normalized.
				PackagePart packagePartDocument = package.CreatePart(partUriDocument, "text/xml", CompressionOption.Maximum);

				package.CreateRelationship(packagePartDocument.Uri, TargetMode.Internal, _packageRelationshipType);

				return packagePartDocument.GetStream();
			}
			catch (Exception ex)
			{
				// Any failure, such as a duplicate part name or an invalid path, is rewrapped with
				// the file name for context.
				throw new InvalidOperationException(Texts.FilePathText + ": " + fileName, ex);
			}
		}

		/// <summary>
		/// Добавляет в пакет файловый ресурс.
		/// </summary>
		/// <param name="package">Пакет - <see cref="Package"/></param>
		/// <param name="fileName">Имя создаваемого документа</param>
		/// <returns>Созданная часть - <see cref="Stream"/></returns>
		public static Stream AddFile(this Package package, String fileName)
		{
			if (package == null)
			{
				throw new ArgumentNullException(nameof(package));
			}

			try
			{
				Uri partUri = CreateRelativeUri(fileName);

				PackagePart packagePart = package.CreatePart(partUri, "application/octet-stream", CompressionOption.Maximum);

				package.CreateRelationship(packagePart.Uri, TargetMode.Internal, _resourceRelationshipType);

				return packagePart?.GetStream();
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException(Texts.FilePathText + ": " + fileName, ex);
			}
		}

		/// <summary>Возвращает содержимое части с заданным именем.</summary>
		/// <param name="package">Пакет - <see cref="Package"/></param>
		/// <param name="fileName">Имя документа</param>
		/// <returns>Содержимое части - <see cref="Stream"/></returns>
		public static Stream GetFile(this Package package, String fileName)
		{
			if (package == null)
			{
				throw new ArgumentNullException(nameof(package));
			}

			try
			{
				Uri dataPartUri = CreateRelativeUri(fileName);

				// The lookup uses the same encoding as AddFile, so a name written with '#' is
				// found again; a missing part yields null, not an exception.
				return package.GetParts().FirstOrDefault(p => p.Uri == dataPartUri)?.GetStream();
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException(Texts.FilePathText + ": " + fileName, ex);
			}
		}
	}
}
