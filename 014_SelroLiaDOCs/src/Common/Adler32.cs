using System;
using System.IO;
using System.Linq;
using System.Text;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Adler-32 checksums of files and of directory trees, as the file server and its clients
    /// compare them; an instance sums the bytes it is given piece by piece.
    /// </summary>
    public class Adler32
    {
        private const uint _modulus = 65521;

        /// <summary>
        /// The checksum of the bytes given so far (1 for none).
        /// </summary>
        public uint Value { get; private set; } = 1;

        public void Update(byte[] buffer, int offset, int count)
        {
            Value = Update(Value, new ReadOnlySpan<byte>(buffer, offset, count));
        }

        public void Update(ReadOnlySpan<byte> data)
        {
            Value = Update(Value, data);
        }

        public static uint CalculateChecksum(FileInfo file)
        {
            uint checksum = 1;
            using (FileStream stream = file.OpenRead())
                checksum = Update(checksum, stream);

            return checksum;
        }

        /// <summary>
        /// Covers every file of the tree, in ordinal order of their relative paths ('/'-separated):
        /// each path and then its content, so an added, removed, renamed or changed file changes
        /// the result.
        /// </summary>
        public static uint CalculateChecksum(DirectoryInfo directory)
        {
            string root = directory.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            uint checksum = 1;

            var files = directory.EnumerateFiles("*", SearchOption.AllDirectories)
                .Select(f => new { File = f, RelativePath = f.FullName.Substring(root.Length + 1).Replace('\\', '/') })
                .OrderBy(f => f.RelativePath, StringComparer.Ordinal);

            foreach (var entry in files)
            {
                byte[] name = Encoding.UTF8.GetBytes(entry.RelativePath);
                checksum = Update(checksum, name);
                using (FileStream stream = entry.File.OpenRead())
                    checksum = Update(checksum, stream);
            }

            return checksum;
        }

        private static uint Update(uint checksum, Stream stream)
        {
            byte[] buffer = new byte[81920];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                checksum = Update(checksum, new ReadOnlySpan<byte>(buffer, 0, read));

            return checksum;
        }

        private static uint Update(uint checksum, ReadOnlySpan<byte> buffer)
        {
            uint a = checksum & 0xFFFF;
            uint b = checksum >> 16;
            int offset = 0;
            int count = buffer.Length;
            while (count > 0)
            {
                // 5552 bytes is the most that can be summed before the sums may overflow.
                int block = Math.Min(count, 5552);
                count -= block;
                for (int i = 0; i < block; i++)
                {
                    a += buffer[offset++];
                    b += a;
                }
                a %= _modulus;
                b %= _modulus;
            }

            return (b << 16) | a;
        }
    }
}
