/*
 * Loads preprocessed DDX table data from XML or binary files, either as one DdxTablesInfo or as a
 * DdxTablesInfoCache merged from many files found in folders. Every load path ends by rebuilding
 * the lookup dictionaries, because the search methods read those dictionaries rather than the
 * lists. The folder overload resolves each folder and passes its file list to the file-list
 * overload. That overload reads each file with LoadDdxTablesInfoCache and merges it into one
 * cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DdxTablesInfoReader.Commons.Extensions;
using SelroLia.DOCs.Common;

namespace DdxTablesInfoReader.Commons.Structure
{
    /// <summary>
	/// Класс управляет загрузкой данных в структуру <see cref="DdxTablesInfo"/>.
	/// </summary>
	public static class DdxTablesInfoLoadManager
    {
        #region Методы

        public static DdxTablesInfo LoadDdxTablesInfo(String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            FileInfo fileInfo = new FileInfo(fileName);

            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException(fileName);
            }

            DdxTablesInfo ddxTables;

            // The extension check ignores case, so "Data.XML" is read as XML. Any other extension,
            // including ".bin", goes to the binary reader.
            if (fileInfo.Extension.ToLowerInvariant() == ".xml")
            {
                ddxTables = XmlHelper.DeserializeFromFile<DdxTablesInfo>(fileName);
            }
            else
            {
                ddxTables = BinarySerializerHelper.OpenBinary<DdxTablesInfo>(fileName);
            }

            if (ddxTables != null)
            {
                // Rebuilding drops parameter groups with no fields and refills the Guid and
                // table-name dictionaries from the lists.
                ddxTables.RebuildDdxTablesInfoCaches();
            }

            return ddxTables;
        }

        public static DdxTablesInfoCache LoadDdxTablesInfoCache(String fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            FileInfo fileInfo = new FileInfo(fileName);

            if (!fileInfo.Exists)
            {
                throw new FileNotFoundException(fileName);
            }

            DdxTablesInfoCache ddxTablesInfoCache;

            if (fileInfo.Extension.ToLowerInvariant() == ".xml")
            {
                ddxTablesInfoCache = XmlHelper.DeserializeFromFile<DdxTablesInfoCache>(fileName);
            }
            else
            {
                ddxTablesInfoCache = BinarySerializerHelper.OpenBinary<DdxTablesInfoCache>(fileName);
            }

            if (ddxTablesInfoCache != null)
            {
                // Rebuilds the dictionaries of every DdxTablesInfo in the cache's Tables list.
                ddxTablesInfoCache.RebuildCaches();
            }

            return ddxTablesInfoCache;
        }

        /// <summary>
        /// Загрузка предварительно обработанных данных ddx-файлов.
        /// </summary>
        /// <param name="cache">Кеш предварительно обработанных данных ddx-файлов.</param>
        /// <param name="folders">Список папок с наборами ddx-файлов.</param>
        /// <param name="ddxInfoMask">Маска доступа к файлам предварительно обработанных данных ddx-файлов.</param>
        /// <returns>Кеш предварительно обработанных данных ddx-файлов.</returns>
        public static DdxTablesInfoCache LoadDdxTablesInfo(DdxTablesInfoCache cache, IEnumerable<String> folders, String ddxInfoMask = "*.cache.bin")
        {
            // Directory of the executing assembly, used as the base for folder names that do not
            // exist as given.
            String binFolder = new DirectoryInfo(Assembly.GetExecutingAssembly().Location).Parent.FullName;

            if (folders != null && folders.Any())
            {
                foreach (String folder in folders)
                {
                    // A folder is tried as given first, then relative to the assembly directory. A
                    // folder found in neither place leaves the cache unchanged. Files matching the
                    // mask are searched in all subdirectories.
                    cache = Directory.Exists(folder) 
                        ? LoadDdxTablesInfo(cache, Directory.EnumerateFiles(folder, ddxInfoMask, SearchOption.AllDirectories))
                        : Directory.Exists(Path.Combine(binFolder, folder))
                        ? LoadDdxTablesInfo(cache, Directory.EnumerateFiles(Path.Combine(binFolder, folder), ddxInfoMask, SearchOption.AllDirectories))
                        : cache;
                }
            }

            // If cache was null and no file was loaded, this call does nothing and null is
            // returned, because RebuildCaches tolerates a null cache.
            cache.RebuildCaches();

            return cache;
        }

        /// <summary>
        /// Загрузка предварительно обработанных данных ddx-файлов.
        /// </summary>
        /// <param name="cache">Кеш предварительно обработанных данных ddx-файлов.</param>
        /// <param name="fileNames">Список файлов с предварительно обработанными данными ddx-файлов.</param>
        /// <returns>Кеш предварительно обработанных данных ddx-файлов.</returns>
        public static DdxTablesInfoCache LoadDdxTablesInfo(DdxTablesInfoCache cache, IEnumerable<String> fileNames)
        {
            if (fileNames == null || !fileNames.Any())
            {
                // With no files the passed cache is returned as is, even when it is null.
                return cache;
            }

            if (cache == null)
            {
                cache = new DdxTablesInfoCache();
            }

            foreach (var fileName in fileNames)
            {
                DdxTablesInfoCache loadCache = LoadDdxTablesInfoCache(fileName);
                // A file that no longer exists makes LoadDdxTablesInfoCache throw
                // FileNotFoundException. That ends the loop, with earlier files already merged
                // into the cache object.
                cache.Merge(loadCache);
            }

            return cache;
        }

        #endregion
    }
}
