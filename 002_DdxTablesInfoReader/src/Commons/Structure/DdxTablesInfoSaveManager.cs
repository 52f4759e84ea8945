/*
 * Writes a DdxTablesInfo or DdxTablesInfoCache to a file, choosing XML when the extension is
 * ".xml" in any case and binary otherwise. Both methods rebuild the caches before writing, which
 * changes the passed object.
 */
using System;
using System.IO;
using System.Text;
using DdxTablesInfoReader.Commons.Extensions;
using SelroLia.DOCs.Common;

namespace DdxTablesInfoReader.Commons.Structure
{
    /// <summary>
    /// Класс сохранения данных, полученных из <see cref="DdxTablesInfo"/>.
    /// </summary>
    public static class DdxTablesInfoSaveManager
    {
        #region Методы

        public static void SaveDdxTablesInfo(DdxTablesInfo ddxTablesInfo, String fileName)
        {
            if (ddxTablesInfo == null)
            {
                throw new ArgumentNullException(nameof(ddxTablesInfo));
            }

            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Rebuilding first removes groups without fields from ParameterGroups, so those groups
            // are not saved and are also gone from the caller's object.
            ddxTablesInfo.RebuildDdxTablesInfoCaches();

            FileInfo fileInfo = new FileInfo(fileName);

            if (fileInfo.Extension.ToLowerInvariant() == ".xml")
            {
                // Creates or truncates the file and writes the UTF-8 XML declaration line. The
                // stream below opens in Append mode so the serialized object follows that line
                // instead of overwriting it.
                File.WriteAllText(fileName, @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine, Encoding.UTF8);

                using (FileStream fileStream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Write))
                {
                    XmlHelper.Serialize(fileStream, typeof(DdxTablesInfo), ddxTablesInfo);
                }
            }
            else
            {
                BinarySerializerHelper.SaveBinary(fileName, ddxTablesInfo);
            }
        }

        public static void SaveDdxTablesInfoCache(DdxTablesInfoCache ddxTablesInfoCache, String fileName)
        {
            if (ddxTablesInfoCache == null)
            {
                throw new ArgumentNullException(nameof(ddxTablesInfoCache));
            }

            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // Applies the same rebuild, including removal of groups without fields, to each
            // DdxTablesInfo in the cache's Tables list.
            ddxTablesInfoCache.RebuildCaches();

            FileInfo fileInfo = new FileInfo(fileName);

            if (fileInfo.Extension.ToLowerInvariant() == ".xml")
            {
                File.WriteAllText(fileName, @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine, Encoding.UTF8);

                using (FileStream fileStream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.Write))
                {
                    XmlHelper.Serialize(fileStream, typeof(DdxTablesInfoCache), ddxTablesInfoCache);
                }
            }
            else
            {
                // Any non-XML extension, for example ".bin", takes the binary path.
                BinarySerializerHelper.SaveBinary(fileName, ddxTablesInfoCache);
            }
        }

        #endregion
    }
}
