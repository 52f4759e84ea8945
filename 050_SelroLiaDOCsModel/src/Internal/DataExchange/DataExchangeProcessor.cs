/*
 * Runs one data exchange either on a caller-supplied stream or on a file path plus a sibling
 * folder named after that file. Process and ProcessAsync pin the instance with a GCHandle and run
 * the subclass's ProcessInternal. After that they either commit the output or clean it up. When a
 * subclass calls InitializeTempFileName, output goes to temporary paths; FinishProcess moves them
 * over the real file and folder after success, and ClearOnError deletes them after a failure. A
 * non-empty ServerCallbackCriticalError turns an otherwise finished run into an
 * InvalidOperationException. ConvertObjects and ConvertFileObjects turn server data objects into
 * model objects, reloading the reference catalog at most once when a subclass asks for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.Internal.DataExchange
{
	abstract class DataExchangeProcessor<T>
	{
		private readonly object _syncRoot = new object();

		private FileReference _fileReference;
		private bool _catalogReloaded;

		private readonly string _fileName;
		private readonly string _folderName;
		private string _tempFileName;
		private string _tempFolderName;

		protected DataExchangeProcessor(ServerConnection connection, string fileName, Stream dataStream)
		{
			Connection = connection;
			DataStream = dataStream;

			if (dataStream == null)
			{
				_fileName = fileName;
				// The folder sits beside the file and takes its name without extension, e.g.
				// "dir/data.ext" gives "dir/data".
				_folderName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
				// With no stream supplied, any stream later assigned to DataStream belongs to this
				// processor and is closed at the end, unless a PackageFile is used instead.
				CanCloseDataStream = true;
			}
		}

		public ServerConnection Connection { get; private set; }

		/// <summary>
		/// Once InitializeTempFileName has run, subclasses that write through FileName and
		/// FolderName write to the temporary paths.
		/// </summary>
		protected internal string FileName => _tempFileName ?? _fileName;
		protected internal string FolderName => _tempFolderName ?? _folderName;

		/// <summary>
		/// Does nothing on a second call or in stream mode, where _fileName is null. "a.dat"
		/// becomes "a.dat.tmp"; if that file or the matching folder already exists, it tries
		/// "a.dat.1.tmp", then "a.dat.2.tmp", and so on.
		/// </summary>
		protected void InitializeTempFileName()
		{
			if (_tempFileName != null)
			{
				return;
			}

			if (_fileName != null && _folderName != null)
			{
				_tempFileName = _fileName + ".tmp";
				_tempFolderName = _folderName + ".tmp";

				for (int suffix = 1; File.Exists(_tempFileName) || Directory.Exists(_tempFolderName); ++suffix)
				{
					_tempFileName = $"{_fileName}.{suffix}.tmp";
					_tempFolderName = $"{_folderName}.{suffix}.tmp";
				}
			}
		}

		public void Process()
		{
			// The handle is valid only while ProcessInternal runs; the finally block frees it on
			// both success and failure.
			var handle = GCHandle.Alloc(this);
			try
			{
				ProcessInternal(handle);

				FinishProcess();
			}
			catch
			{
				// Cleanup runs before rethrowing; a recorded critical error replaces the original
				// exception with its message.
				ClearOnError();
				if (string.IsNullOrEmpty(ServerCallbackCriticalError))
					throw;
				throw new InvalidOperationException(ServerCallbackCriticalError);
			}
			finally
			{
				handle.Free();
			}
		}

		public async ValueTask ProcessAsync(CancellationToken token)
		{
			var handle = GCHandle.Alloc(this);
			try
			{
				await ProcessInternalAsync(handle, token).ConfigureAwait(false);

				FinishProcess();
			}
			catch
			{
				ClearOnError();
				if (string.IsNullOrEmpty(ServerCallbackCriticalError))
					throw;
				throw new InvalidOperationException(ServerCallbackCriticalError);
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>
		/// Closing the package or owned stream first means nothing still holds the temporary file
		/// open when it is moved.
		/// </summary>
		private void FinishProcess()
		{
			if (!string.IsNullOrEmpty(ServerCallbackCriticalError))
				throw new InvalidOperationException(ServerCallbackCriticalError);

			if (PackageFile != null)
			{
				PackageFile.Close();
			}
			else if (CanCloseDataStream && DataStream != null)
			{
				DataStream.Close();
			}

			if (_tempFolderName != null && Directory.Exists(_tempFolderName))
			{
				// Directory.Move and File.Move fail when the target exists, so the old folder and
				// file are deleted first.
				if (Directory.Exists(_folderName))
				{
					Directory.Delete(_folderName, true);
				}

				Directory.Move(_tempFolderName, _folderName);
			}

			if (_tempFileName != null && File.Exists(_tempFileName))
			{
				if (File.Exists(_fileName))
				{
					File.Delete(_fileName);
				}

				File.Move(_tempFileName, _fileName);
			}
		}

		private void ClearOnError()
		{
			if (PackageFile != null)
			{
				PackageFile.Close();
			}
			else if (CanCloseDataStream && DataStream != null)
			{
				DataStream.Close();
			}

			if (_tempFolderName != null && Directory.Exists(_tempFolderName))
			{
				Directory.Delete(_tempFolderName, true);
			}

			if (_tempFileName != null && File.Exists(_tempFileName))
			{
				File.Delete(_tempFileName);
			}
		}

		protected abstract void ProcessInternal(GCHandle handle);
		protected abstract ValueTask ProcessInternalAsync(GCHandle handle, CancellationToken token);

		/// <summary>
		/// Created lazily on first use, after the optional catalog reload.
		/// </summary>
		private FileReference Files
		{
			get
			{
				if (_fileReference == null)
				{
					ReloadReferenceCatalog();
					_fileReference = new FileReference(Connection);
				}
				return _fileReference;
			}
		}

		/// <summary>
		/// Unlike ConvertObjects, this takes no lock. Items that do not convert to a FileObject are
		/// dropped, so the list can be shorter than the input.
		/// </summary>
		protected internal List<FileObject> ConvertFileObjects(IReadOnlyCollection<ReferenceDataObject> fileObjects)
		{
			var filesList = new List<FileObject>(fileObjects.Count);
			var files = Files;
			var rootObject = files.Root;
			var loadSettings = new LoadSettings(files.ParameterGroup);
			foreach (var item in fileObjects)
			{
				if (ObjectConverter.CreateObject(item, rootObject, loadSettings) is FileObject file)
					filesList.Add(file);
			}

			return filesList;
		}

		protected ReferenceObject[] ConvertObjects(IReadOnlyCollection<ReferenceDataObject> objects)
		{
			lock (_syncRoot)
			{
				// Empty input returns early without touching the catalog.
				if (objects.Count == 0)
					return Array.Empty<ReferenceObject>();

				ReloadReferenceCatalog();

				// The group of the first object is used for every object, so all objects are
				// expected to share one group.
				var reference = Connection.ReferenceCatalog.Find(objects.First().GroupId).CreateReference();
				var convertedObjects = new ReferenceObject[objects.Count];
				var rootObject = reference.Root;
				var loadSettings = new LoadSettings(reference.ParameterGroup);

				var i = 0;
				foreach (var item in objects)
					convertedObjects[i++] = ObjectConverter.CreateObject(item, rootObject, loadSettings);

				return convertedObjects;
			}
		}

		private void ReloadReferenceCatalog()
		{
			// _catalogReloaded limits the reload to once per processor.
			if (!_catalogReloaded && IsReferenceCatalogReloadNeeded)
			{
				Connection.ReferenceCatalog.Load();
				_catalogReloaded = true;
			}
		}

		protected virtual bool IsReferenceCatalogReloadNeeded => false;

		protected internal Package PackageFile { get; set; }

		protected internal Stream DataStream { get; set; }

		protected bool CanCloseDataStream { get; }

		protected internal string ServerCallbackCriticalError { get; set; }

		protected internal bool BinaryFormat { get; set; }

		protected abstract bool ProcessMessageInternal(T message);
		protected abstract Task<bool> ProcessMessageInternalAsync(T message, CancellationToken token);
	}
}
