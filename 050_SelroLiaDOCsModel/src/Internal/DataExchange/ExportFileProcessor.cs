/*
 * Writes the file contents of an export, using a strategy that Create picks from ExportOptions.
 * Each Process call handles one ExportPartMessage. DataStreamExportFileProcessor only collects
 * file ids. The others convert the objects through ExportProcessor.ConvertFileObjects and load
 * their content with ReferenceFiles. The save variants write each file to a package part or into
 * the export folder right away. The plain variants keep the streams and, in OnComplete, build one
 * output: a header, then the processor's own data, then every file, optionally compressed.
 * Returning false from Process signals that the export should stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Utils;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Compression;
using SelroLia.DOCs.Model.DataExchange;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.DataExchange
{
	abstract class ExportFileProcessor
	{
		protected readonly ExportProcessor _processor;

		public ExportFileProcessor(ExportProcessor processor)
		{
			_processor = processor;
		}

		public abstract bool Process(ExportPartMessage message);
		public abstract ValueTask<bool> ProcessAsync(ExportPartMessage message, CancellationToken token);

		public static ExportFileProcessor Create(ExportProcessor processor, ExportOptions options)
		{
			// PlainFormat is checked first and wins over UsePackage. A caller stream without a
			// package only collects ids, and the package is the fallback.
			if (options.PlainFormat)
			{
				if (options.PlainCompression != CompressionAlgorithm.None)
					return new PlainCompressionExportFileProcessor(processor, options);

				return new PlainExportFileProcessor(processor);
			}
			else if (options.DataStream != null && !options.UsePackage)
			{
				return new DataStreamExportFileProcessor(processor, options);
			}
			else if (!options.UsePackage)
			{
				return new FolderExportFileProcessor(processor);
			}

			return new PackageExportFileProcessor(processor);
		}

		public virtual void OnComplete()
		{
		}
	}

	sealed class DataStreamExportFileProcessor : ExportFileProcessor
	{
		private readonly List<int> _fileIds;

		public DataStreamExportFileProcessor(ExportProcessor processor, ExportOptions options) : base(processor)
		{
			// Ids go into options.FileIds, which is created if null, so the caller reads them from
			// the options after export; no file content is loaded.
			_fileIds = options.FileIds ?? (options.FileIds = new List<int>());
		}

		public override bool Process(ExportPartMessage message)
		{
			foreach (var fileObject in message.Objects)
			{
				_fileIds.Add(((PrimaryKey)fileObject.Key).Id);
			}

			return true;
		}

		public override ValueTask<bool> ProcessAsync(ExportPartMessage message, CancellationToken token)
		{
			foreach (var fileObject in message.Objects)
			{
				_fileIds.Add(((PrimaryKey)fileObject.Key).Id);
			}

			return new ValueTask<bool>(true);
		}
	}

	abstract class LoadExportFileProcessor : ExportFileProcessor
	{
		protected LoadExportFileProcessor(ExportProcessor processor) : base(processor)
		{
		}

		public sealed override bool Process(ExportPartMessage message)
		{
			var files = _processor.ConvertFileObjects(message.Objects);
			// Nothing is loaded when no object converts to a file.
			if (files.Count == 0)
				return true;

			// The resulting streams are keyed by file id.
			var streams = ReferenceFiles.LoadAsStream(files);

			return WriteFiles(files, streams, message);
		}

		public sealed override async ValueTask<bool> ProcessAsync(ExportPartMessage message, CancellationToken token)
		{
			var files = _processor.ConvertFileObjects(message.Objects);
			if (files.Count == 0)
				return true;

			var streams = await ReferenceFiles.LoadAsStreamAsync(files, token).ConfigureAwait(false);

			return WriteFiles(files, streams, message);
		}

		protected abstract bool WriteFiles(List<FileObject> files, Dictionary<int, Stream> streams, ExportPartMessage message);
	}

	class PlainExportFileProcessor : LoadExportFileProcessor
	{
		private readonly Stream _outputStream;
		private readonly List<Dictionary<int, Stream>> _fileStreams = new List<Dictionary<int, Stream>>();

		public PlainExportFileProcessor(ExportProcessor processor) : base(processor)
		{
			// The processor's own export data is buffered in a ConcatenatedStream, and the
			// original output is kept for OnComplete to write into.
			_outputStream = _processor.DataStream;
			_processor.DataStream = new ConcatenatedStream();
		}

		protected override bool WriteFiles(List<FileObject> files, Dictionary<int, Stream> streams, ExportPartMessage message)
		{
			if (streams.Count > 0)
			{
				// Nothing is written yet; all file streams are held until OnComplete.
				_fileStreams.Add(streams);
			}

			return true;
		}

		public sealed override void OnComplete()
		{
			PrepareWriteToPlainFormat();

			// With no files, the data goes out without any header.
			if (CanDirectlyWrite())
			{
				WriteToOutputStream(_processor.DataStream);
				return;
			}

			// The processor's data counts as entry id 0. With two files: count 3, lengths [data,
			// f1, f2], ids [0, id1, id2], streams [header, data, f1, f2].
			var totalFilesCount = 1 + _fileStreams.Sum(p => p.Count);

			var lengths = new List<long>(totalFilesCount) { _processor.DataStream.Length };
			var ids = new List<int>(totalFilesCount) { 0 };
			var streams = new List<Stream>(totalFilesCount + 1) { null, _processor.DataStream };

			// Used only as the MemoryStream's initial capacity.
			var totalHeaderLength = DataExchangeManager.PlainFormatMarker.Length + sizeof(int) + 1/*settings*/ + totalFilesCount * 12;

			foreach (var fileStreams in _fileStreams)
			{
				foreach (var fileStream in fileStreams)
				{
					lengths.Add(fileStream.Value.Length);
					ids.Add(fileStream.Key);
					streams.Add(fileStream.Value);
				}
			}

			var totalFilesCountBytes = BytesConverter.Get(totalFilesCount);
			var lengthsBytes = BytesConverter.Get(lengths);
			var idsBytes = BytesConverter.Get(ids);
			totalHeaderLength += totalFilesCountBytes.Length + lengthsBytes.Length + idsBytes.Length;

			var header = new MemoryStream(totalHeaderLength);
			header.Write(DataExchangeManager.PlainFormatMarker, 0, DataExchangeManager.PlainFormatMarker.Length);
			header.WriteByte(GetSettingsByte());
			header.Write(totalFilesCountBytes, 0, totalFilesCountBytes.Length);
			header.Write(lengthsBytes, 0, lengthsBytes.Length);
			header.Write(idsBytes, 0, idsBytes.Length);
			header.Flush();
			// Fills the null placeholder in slot 0, so the header comes before the data and the
			// files.
			streams[0] = header;

			WriteToOutputStream(new ConcatenatedStream(streams));
		}

		protected virtual bool CanDirectlyWrite()
		{
			return _fileStreams.Count == 0;
		}

		protected virtual byte GetSettingsByte()
		{
			return 0;
		}

		protected virtual void PrepareWriteToPlainFormat()
		{
			// Uses the buffered stream directly when the ConcatenatedStream can supply one.
			if (_processor.DataStream is ConcatenatedStream stream && stream.TryGetBufferStream(out var bufferStream))
			{
				_processor.DataStream = bufferStream;
			}
		}

		private void WriteToOutputStream(Stream stream)
		{
			// A concatenated output takes the stream by reference without copying. A MemoryStream
			// is written out in one call, and any other stream is copied.
			if (_outputStream is ConcatenatedStream concatenatedStream)
			{
				concatenatedStream.Add(stream);
				return;
			}

			if (stream is MemoryStream memoryStream)
			{
				memoryStream.WriteTo(_outputStream);
				return;
			}

			StreamHelper.Copy(stream, _outputStream);
		}
	}

	sealed class PlainCompressionExportFileProcessor : PlainExportFileProcessor
	{
		/// <summary>
		/// Size hint used when a stream cannot seek and its file has no known size.
		/// </summary>
		private const int _defaultSize = 1024 * 1024;

		private readonly CompressionAlgorithm _plainCompression;
		private Stream _realDataStream;

		public PlainCompressionExportFileProcessor(ExportProcessor processor, ExportOptions options) : base(processor)
		{
			_plainCompression = options.PlainCompression;
			// The processor's data is written through a compressing wrapper, and the real stream
			// is kept so PrepareWriteToPlainFormat can restore it.
			_realDataStream = _processor.DataStream;
			_processor.DataStream = CompressionManager.GetCompressStream(_processor.DataStream, options.PlainCompression);
		}

		protected override bool WriteFiles(List<FileObject> files, Dictionary<int, Stream> streams, ExportPartMessage message)
		{
			if (streams.Count == 0)
				return true;

			// Each file is compressed in parallel into its own buffer. The loop runs over a
			// snapshot array, and the lock guards the replacement writes into the shared
			// dictionary.
			Parallel.ForEach(streams.ToArray(), pair =>
			{
				// Buffer size is the stream length if seekable, otherwise the file's Size,
				// otherwise 1 MiB.
				var size = pair.Value.CanSeek ? pair.Value.Length : (files.FirstOrDefault(f => f.Id == pair.Key)?.Size ?? _defaultSize);

				var newStream = ConcatenatedStream.Create(size);
				var compressStream = CompressionManager.GetCompressStream(newStream, _plainCompression);
				StreamHelper.Copy(pair.Value, compressStream);
				compressStream.Flush();

				lock (streams)
				{
					streams[pair.Key] = newStream;
				}
			});

			return base.WriteFiles(files, streams, message);
		}

		protected override void PrepareWriteToPlainFormat()
		{
			// Flushes the compressor and restores the real stream only once.
			if (_realDataStream != null)
			{
				_processor.DataStream.Flush();
				_processor.DataStream = _realDataStream;
				_realDataStream = null;
			}

			base.PrepareWriteToPlainFormat();
		}

		protected override bool CanDirectlyWrite()
		{
			// A header is always written, because its settings byte carries the compression
			// algorithm.
			return false;
		}

		protected override byte GetSettingsByte()
		{
			return (byte)_plainCompression;
		}
	}

	abstract class SaveExportFileProcessor : LoadExportFileProcessor
	{
		public SaveExportFileProcessor(ExportProcessor processor) : base(processor)
		{
		}

		protected sealed override bool WriteFiles(List<FileObject> files, Dictionary<int, Stream> streams, ExportPartMessage message)
		{
			// Streams are matched to files by id, and streams with no matching file are skipped.
			// Seekable streams are rewound before writing. After each file the callback is told; a
			// false answer stops the export. Any exception records ServerCallbackCriticalError,
			// which DataExchangeProcessor raises as an InvalidOperationException.
			var fileDictionary = new Dictionary<int, FileObject>(files.Count);
			foreach (var file in files)
			{
				fileDictionary[file.Id] = file;
			}

			foreach (var pair in streams)
			{
				if (fileDictionary.TryGetValue(pair.Key, out var file))
				{
					try
					{
						var stream = pair.Value;
						if (stream.CanSeek)
						{
							stream.Seek(0, SeekOrigin.Begin);
						}

						WriteFile(file, stream);

						var msg = string.Format(Messages.FileCopiedMessage, file.Path);
						if (!SendCallbackMessage(message, msg))
						{
							return false;
						}
					}
					catch
					{
						_processor.ServerCallbackCriticalError = string.Format(Messages.FileCopyError, file.Path);
						return false;
					}
				}
			}

			return true;
		}

		protected abstract void WriteFile(FileObject file, Stream stream);

		private bool SendCallbackMessage(ExportPartMessage message, string msg)
		{
			// With no callback, the export always continues. Otherwise the call moves to the
			// SynchronizeInvoke thread when that is required.
			if (_processor.Callback != null)
			{
				var names = msg == null ? null : new[] { msg };

				if (_processor.SynchronizeInvoke != null && _processor.SynchronizeInvoke.InvokeRequired)
				{
					return (bool)_processor.SynchronizeInvoke.Invoke(_processor.Callback, new object[] { names, message.Counter, message.TotalCount });
				}

				return _processor.Callback(names, message.Counter, message.TotalCount);
			}

			return true;
		}
	}

	sealed class PackageExportFileProcessor : SaveExportFileProcessor
	{
		private const string _resourceRelationshipType = "http://schemas.microsoft.com/opc/2006/sample/required-resource";

		public PackageExportFileProcessor(ExportProcessor processor) : base(processor)
		{
		}

		protected override void WriteFile(FileObject file, Stream stream)
		{
			// Each file becomes a part under "Files/" plus its path, stored with maximum
			// compression and linked from the package by a relationship.
			var packageUri = PackageHelper.CreateRelativeUri(Path.Combine("Files", file.Path));

			var packagePart = _processor.PackageFile.CreatePart(packageUri, "application/octet-stream", CompressionOption.Maximum);

			using (var packageStream = packagePart.GetStream())
			{
				StreamHelper.Copy(stream, packageStream);
			}

			_processor.PackageFile.CreateRelationship(packagePart.Uri, TargetMode.Internal, _resourceRelationshipType);
		}
	}

	sealed class FolderExportFileProcessor : SaveExportFileProcessor
	{
		public FolderExportFileProcessor(ExportProcessor processor) : base(processor)
		{
		}

		protected override void WriteFile(FileObject file, Stream stream)
		{
			// FolderName resolves to the temporary folder when one was set up.
			DataExchangeManager.WriteFile(Path.Combine(_processor.FolderName, file.Path), stream);
		}
	}
}
