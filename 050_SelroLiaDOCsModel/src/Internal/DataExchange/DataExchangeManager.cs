using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Compression;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.Internal.DataExchange
{
    internal static class DataExchangeManager
    {
        public static readonly byte[] BinaryFormatMarker = Encoding.UTF8.GetBytes("BinaryFormat");
        public static readonly byte[] PlainFormatMarker = Encoding.UTF8.GetBytes("PlainFormat");


        /// <summary>
        /// Creates the target directory when it is missing and overwrites any existing file.
        /// </summary>
        public static void WriteFile(string destinationPath, Stream stream)
        {
            var fi = new FileInfo(destinationPath);
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
            }

            using var fs = fi.Create();
            StreamHelper.Copy(stream, fs);
            fs.Flush();
        }

        /// <summary>
        /// Метод читает пакет и возвращает Package и Stream магазина
        /// </summary>
        public static (Package Package, Stream Stream) ReadPackage(Stream stream)
        {
            Package package = Package.Open(stream, FileMode.Open, FileAccess.Read);
            Stream packageContent = package.GetPart(ExportMessageProcessor.ContentPartUri).GetStream();

            return (package, packageContent);
        }

        /// <param name="headerLength"> Длина заголовка, после которого начиниается сервисная информация: алгоритм сжатия, количество файлов, длины файлов, имена файлов  </param>
        /// <param name="readFiles">Если false, то возвращает только основной поток без файлов </param>
        /// <exception cref="NotSupportedException"></exception>
        public static (Stream Stream, Dictionary<int, Stream> Files) ReadPlain(Stream stream, int headerLength, bool readFiles = true)
        {
            // Заголовки в plain стриме.
            // Короткий заголовок, всегда есть, содержит сервисную информацию (5 байт):
            //  - algorithm: Алгоритм компресии
            //  - count: Количество файлов + 1 (дата)
            // Длинный заголовок, содержит информацию о размере каждого файла или данных.
            //  - sizes: Массив длин файлов
            //  - fileIds: ID файлов


            int minHeaderLength = headerLength
                                  + 1 // algorithm
                                  + 4; // count

            if (stream.Length <= minHeaderLength)
            {
                throw new NotSupportedException("length");
            }

            byte[] headerBuffer = stream.ReadExactly(minHeaderLength);
            CompressionAlgorithm algorithm = (CompressionAlgorithm)headerBuffer[headerLength];
            int count = BytesConverter.ReadInt32(ref headerBuffer, headerLength + 1);

            if (count <= 0)
            {
                throw new NotSupportedException(Resources.Strings.Texts.SizeColumnCaption);
            }

            // Для всех потоков (файлов) длина 8, для ID файла 4
            int headerSizesLength = count * (sizeof(long) + sizeof(int));

            if (stream.Length <= minHeaderLength + headerSizesLength)
            {
                throw new NotSupportedException("length");
            }

            headerBuffer = stream.ReadExactly(headerSizesLength);
            long[] sizes = BytesConverter.ReadInt64Array(ref headerBuffer, count, 0);
            int sizeLength = sizeof(long) * count;
            int[] fileIds = BytesConverter.ReadInt32Array(ref headerBuffer, count, sizeLength);

            IReadOnlyList<Stream> streams = StreamHelper.ReadStreams(stream, sizes);
            if (algorithm != CompressionAlgorithm.Uncompressed)
            {
                // Read only first stream if no need read files
                int decompressStreamsCount = readFiles ? count : 1;

                var decompressedStreams = new Stream[decompressStreamsCount];
                for (int i = 0; i < decompressStreamsCount; i++)
                {
                    Stream compressedStream = streams[i];
                    using Stream uncompressStream = CompressionManager.GetDecompressStream(compressedStream, algorithm);
                    // The output buffer starts at twice the compressed length and grows as needed.
                    var streamCopy = new ConcatenatedStream(compressedStream.Length * 2);
                    StreamHelper.Copy(uncompressStream, streamCopy);
                    decompressedStreams[i] = streamCopy.TryGetBufferStream(out var ms) ? ms : streamCopy;
                }

                streams = decompressedStreams;
            }

            Dictionary<int, Stream> dictionary = null;
            if (readFiles)
            {
                // The files are keyed by their Id. When readFiles is false the dictionary stays
                // null rather than empty.
                dictionary = new Dictionary<int, Stream>(count - 1);
                for (int i = 1; i < count; i++)
                {
                    dictionary[fileIds[i]] = streams[i];
                }
            }

            Stream dataStream = streams[0];
            // The data stream is rewound because it has just been written or read to its end.
            dataStream.Seek(0, SeekOrigin.Begin);
            return (dataStream, dictionary);
        }
    }
}
