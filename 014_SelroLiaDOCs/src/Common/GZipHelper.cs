/*
 * Packs a directory tree into one gzip stream and unpacks it again. The stream holds the caller's
 * checksum as four bytes, then tagged entries, then an end tag. Every folder comes first, so empty
 * ones are restored. Every file follows with its relative path, last write time, length and raw
 * bytes. ReadContentChecksum needs only those first four bytes, and DecompressToDirectory walks
 * the entries in the order CompressDirectory wrote them.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// File containers: a directory tree packed into one gzip-compressed file that starts with the
    /// checksum of its content (Adler32 of the directory), then lists the folders and the files
    /// with their relative paths, times and bytes.
    /// </summary>
    public static class GZipHelper
    {
        /// <summary>
        /// Tag written before each entry; the zero tag ends the entry list.
        /// </summary>
        private const byte _directoryEntry = 1;
        private const byte _fileEntry = 2;
        private const byte _endEntry = 0;

        public static void CompressDirectory(string directory, string containerPath, uint contentChecksum)
        {
            // Trailing separators are trimmed so RelativePath can cut the root plus exactly one
            // separator.
            string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            using (FileStream file = File.Create(containerPath))
            using (var gzip = new GZipStream(file, CompressionLevel.Optimal))
            using (var writer = new BinaryWriter(gzip, Encoding.UTF8))
            {
                writer.Write(contentChecksum);

                foreach (string folder in Directory.EnumerateDirectories(root, "*", SearchOption.AllDirectories))
                {
                    writer.Write(_directoryEntry);
                    writer.Write(RelativePath(root, folder));
                }

                foreach (string path in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                {
                    var info = new FileInfo(path);
                    writer.Write(_fileEntry);
                    writer.Write(RelativePath(root, path));
                    writer.Write(info.LastWriteTimeUtc.ToBinary());
                    writer.Write(info.Length);
                    // The file's bytes go straight into the gzip stream after its length, with no
                    // framing; the reader takes exactly that many back.
                    using (FileStream content = info.OpenRead())
                        content.CopyTo(gzip);
                }

                writer.Write(_endEntry);
            }
        }

        /// <summary>
        /// The checksum the container was made with; only the start of the file is read.
        /// </summary>
        public static uint ReadContentChecksum(string containerPath)
        {
            using (FileStream file = File.OpenRead(containerPath))
            using (var gzip = new GZipStream(file, CompressionMode.Decompress))
            using (var reader = new BinaryReader(gzip, Encoding.UTF8))
                return reader.ReadUInt32();
        }

        public static void DecompressToDirectory(string containerPath, string directory)
        {
            Directory.CreateDirectory(directory);

            using (FileStream file = File.OpenRead(containerPath))
            using (var gzip = new GZipStream(file, CompressionMode.Decompress))
            using (var reader = new BinaryReader(gzip, Encoding.UTF8))
            {
                // Skips the checksum, which only ReadContentChecksum returns.
                reader.ReadUInt32();

                byte entry;
                while ((entry = reader.ReadByte()) != _endEntry)
                {
                    string path = Path.Combine(directory, reader.ReadString().Replace('/', Path.DirectorySeparatorChar));
                    if (entry == _directoryEntry)
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }

                    DateTime lastWriteTimeUtc = DateTime.FromBinary(reader.ReadInt64());
                    long length = reader.ReadInt64();
                    // Directory.CreateDirectory does nothing when the folder already exists, as it
                    // does after its directory entry or for files at the top level.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (FileStream content = File.Create(path))
                        CopyBytes(gzip, content, length);
                    // Set after the file stream is closed, so writing the content cannot overwrite
                    // the restored time.
                    File.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
                }
            }
        }

        private static string RelativePath(string root, string path)
        {
            // With root C:\data and path C:\data\a\b.txt this cuts eight characters and gives
            // a/b.txt. Forward slashes keep the container's paths the same on every platform.
            return path.Substring(root.Length + 1).Replace('\\', '/');
        }

        private static void CopyBytes(Stream source, Stream destination, long count)
        {
            byte[] buffer = new byte[81920];
            while (count > 0)
            {
                // Never asks for more than is left, so the next entry's tag stays unread. A count
                // of 100000 reads up to 81920 bytes, then 18080.
                int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
                // A zero read before count is reached means the container ended early.
                if (read == 0)
                    throw new EndOfStreamException("The file container ends before its last file.");

                destination.Write(buffer, 0, read);
                count -= read;
            }
        }
    }
}
