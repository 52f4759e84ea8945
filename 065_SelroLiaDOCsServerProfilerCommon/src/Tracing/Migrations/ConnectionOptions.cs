/*
 * Holds settings for opening a trace database file, defaulting to a cache size of 8000, in-memory
 * temp storage and the system temp folder.
 */
using System.IO;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations
{
    public class ConnectionOptions
    {
        #region Fields

        public int CacheSize { get; set; } = 8000;

        public bool TempStoreInMemory { get; set; } = true;

        public bool RecreateDatabase { get; set; } = true;

        public bool Pooling { get; set; }

        public string FilePath { get; set; } = Path.GetTempPath();

        public bool ReadOnly { get; set; }

        public string FileName { get; set; }

        public static string FileNamePrefix => "tracelog";

        public static string FileExtension => ".db";

        /// <summary>
        /// Reformatted from the current clock on every read, so two reads can differ.
        /// </summary>
        public static string FileNamePattern => System.DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss");
        #endregion
    }
}
