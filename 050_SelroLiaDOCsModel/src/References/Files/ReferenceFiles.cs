/*
 * Loads file contents as streams, downloads tfr files to local paths and checks files in, grouping
 * server work by each file's server id. In the stream loaders, files checked out by the current
 * user are read from the local working folder. All other files are queued per server id, each with
 * its file server connection, storage name and a list of request parameters. One batched call per
 * server then loads, downloads or checks in the whole list. Results are merged into dictionaries
 * keyed by file id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.FileServerClient;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.DataExchange;
using SelroLia.DOCs.Model.References.FileServers;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Files
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	public static class ReferenceFiles
	{
		/// <summary>
		/// Returns one stream per file id. For example, if A is checked out by the current user, B
		/// and D are on server 1 and C is on server 2, then localFiles is [A] and map is {1: [B,
		/// D], 2: [C]}. That gives two server calls and four entries. A null input gives an empty
		/// dictionary, and two files with the same id make a later Add throw.
		/// </summary>
		public static Dictionary<int, Stream> LoadAsStream(IEnumerable<FileObject> files)
		{
			if (files == null)
				return new Dictionary<int, Stream>();
		
			// This is only a capacity hint: the collection size when it is known, else 4. Each
			// per-server list gets this full count, not its own share.
			int count = files is ICollection collection ? collection.Count : 4; 

			List<FileObject> localFiles = new List<FileObject>();
			// Keyed by file server id, each entry holds that server's connection, its storage name
			// and the growing list of load requests for it.
			Dictionary<int, (FileServerConnection, string, List<FileLoadParameters>)> map = new Dictionary<int, (FileServerConnection, string, List<FileLoadParameters>)>();

			// Taken from the first file that needs one, then reused for every later file.
			ServerConnection connection = null;
			string workingFolder = null;
			foreach (FileObject file in files)
			{
				if (file.IsCheckedOutByCurrentUser)
				{
					connection ??= file.Reference.Connection;
					// Read once, so the working folder for all checked-out files comes from that
					// first connection.
					workingFolder ??= connection.WorkingFolder;

					localFiles.Add(file);
					// Checked-out files skip the name/path check here; GetLocalFileStream runs it
					// later when the stream is opened.
					continue;
				}

				(string name, string path) = file.GetFileNameAndPath();

				int fileServerId = file.Server.GetInt32();
				List<FileLoadParameters> parameters;
				string storageName;
				// The first file for a server id resolves the file server and opens its
				// connection. Later files with the same id only append to the cached list.
				if (!map.TryGetValue(fileServerId, out var tuple))
				{
					connection ??= file.Reference.Connection;
					FileServerObject fileServer = connection.References.FileServers.Find(fileServerId);
					FileServerConnection fsConnection = file.Reference.GetFileServer(fileServer, path);

					parameters = new List<FileLoadParameters>(count);
					storageName = fileServer.Storage.Value;
					map.Add(fileServerId, (fsConnection, storageName, parameters));
				}
				else
				{
					(_, storageName, parameters) = tuple;
				}

				parameters.Add(new FileLoadParameters(storageName, file.Id, name, file._baseObject.ObjectInfo.Version));
			}

			// Local streams go in first. CreateResult throws when checked-out files exist but no
			// working folder was obtained.
			Dictionary<int, Stream> result = CreateResult(localFiles, workingFolder, map);

			if (map.Count > 0)
			{
				foreach (var connectionData in map.Values)
				{
					// Sends one batched request per server. Append throws if a returned id is
					// already in the result.
					Append(connectionData.Item1.GetFilesAsStream(connectionData.Item3),
						result);
				}
			}

			return result;
		}

		/// <summary>
		/// Asks each object separately. The same object listed twice makes Add throw.
		/// </summary>
		public static Dictionary<GrbFileObject, bool> HasTfrFilesOnServer(ICollection<GrbFileObject> grbFileObjects)
		{
			var result = new Dictionary<GrbFileObject, bool>(grbFileObjects.Count);
			foreach (GrbFileObject grbFileObject in grbFileObjects)
			{
				result.Add(grbFileObject, grbFileObject.HasTfrFilesOnServer());
			}

			return result;
		}

		/// <summary>
		/// Ensures tfr files are present at their local paths and returns file id to local path for
		/// those that are. An existing local file is kept as is when the object is checked out by
		/// the current user or updateTfrIfExists is false; otherwise it is fetched again by key.
		/// Objects whose tfr the server does not return are left out of the result.
		/// </summary>
		public static Dictionary<int, string> LoadTfrFiles(ICollection<GrbFileObject> grbFileObjects, bool updateTfrIfExists = true, CancellationToken cancellationToken = default)
		{
			if (grbFileObjects == null)
				throw new ArgumentException(nameof(grbFileObjects));

			var map = new Dictionary<int, (FileServerConnection, string, List<FileByKeyLoadParameters>)>();
			var fileIdToKeyMap = new Dictionary<string, GrbFileObject>();

			var tfrFiles = new Dictionary<int, string>();
			var cachedFiles = new Dictionary<int, string>();

			ServerConnection connection = null;
			// Distinct drops repeated objects, so the Add calls below throw only when different
			// objects share a key or an id.
			foreach (GrbFileObject grbFileObject in grbFileObjects.Distinct())
			{
				cancellationToken.ThrowIfCancellationRequested();

				(string key, string name, string path) = grbFileObject.GetTfrFileInfo();
				// Downloaded streams come back keyed by tfr key, so this map leads back to the
				// object and, through tfrFiles, to its target path.
				fileIdToKeyMap.Add(key, grbFileObject);
				tfrFiles.Add(grbFileObject.Id, path);

				// When no local file exists, the object is queued for download whatever its
				// checkout state.
				if (File.Exists(path))
				{
					if (grbFileObject.IsCheckedOutByCurrentUser || !updateTfrIfExists)
					{
						cachedFiles.Add(grbFileObject.Id, path);
						continue;
					}
				}

				// The main file's path, not the tfr path, is what picks the file server
				// connection.
				string filePath = grbFileObject.GetFileNameAndPath().path;

				int fileServerId = grbFileObject.Server.GetInt32();
				List<FileByKeyLoadParameters> parameters;
				string storageName;
				if (!map.TryGetValue(fileServerId, out var tuple))
				{
					connection ??= grbFileObject.Reference.Connection;

					FileServerObject fileServer = connection.References.FileServers.Find(fileServerId);
					FileServerConnection fsConnection = grbFileObject.Reference.GetFileServer(fileServer, filePath);

					parameters = new List<FileByKeyLoadParameters>();
					storageName = fileServer.Storage.Value;
					map.Add(fileServerId, (fsConnection, storageName, parameters));
				}
				else
				{
					(_, storageName, parameters) = tuple;
				}

				// Requests the file by key; path is the local target the stream is written to
				// below.
				parameters.Add(new FileByKeyLoadParameters(storageName, key, name, path));
			}

			foreach (var connectionData in map.Values)
			{
				// Cancellation is checked per object, per server and per received file, so
				// cancelling can leave some tfr files already written.
				cancellationToken.ThrowIfCancellationRequested();

				foreach (var pair in connectionData.Item1.GetFilesByKeysAsStream(connectionData.Item3))
				{
					(string key, Stream stream) = (pair.Key, pair.Value);
					cancellationToken.ThrowIfCancellationRequested();

					int id = fileIdToKeyMap[key].Id;
					string filePath = tfrFiles[id];
					DataExchangeManager.WriteFile(filePath, stream);
					cachedFiles.Add(id, filePath);
				}
			}

			return cachedFiles;
		}

		/// <summary>
		/// Async twin of LoadAsStream with the same grouping and result. It awaits the working
		/// folder, file server list, lookup and connection, passing token to each.
		/// </summary>
		public static async Task<Dictionary<int, Stream>> LoadAsStreamAsync(IEnumerable<FileObject> files, CancellationToken token = default)
		{
			if (files == null)
				return new Dictionary<int, Stream>();
		
			int capacity = files is ICollection collection ? collection.Count : 4; 

			List<FileObject> localFiles = new List<FileObject>();
			Dictionary<int, (FileServerConnection, string, List<FileLoadParameters>)> map = new Dictionary<int, (FileServerConnection, string, List<FileLoadParameters>)>();

			ServerConnection connection = null;
			string workingFolder = null;
			foreach (FileObject file in files)
			{
				if (file.IsCheckedOutByCurrentUser)
				{
					connection ??= file.Reference.Connection;
					workingFolder ??= await connection.GetWorkingFolderAsync(token).ConfigureAwait(false);

					localFiles.Add(file);
					continue;
				}

				(string name, string path) = file.GetFileNameAndPath();

				int fileServerId = file.Server.GetInt32();
				List<FileLoadParameters> parameters;
				string storageName;
				if (!map.TryGetValue(fileServerId, out var tuple))
				{
					connection ??= file.Reference.Connection;
					// Awaited each time a new server id is met, before FindAsync looks that server
					// up.
					await connection.References.GetFileServersAsync(token).ConfigureAwait(false);

					FileServerObject fileServer = await connection.References.FileServers.FindAsync(fileServerId, token).ConfigureAwait(false);
					FileServerConnection fsConnection = await file.Reference.GetFileServerAsync(fileServer, path, token).ConfigureAwait(false);

					parameters = new List<FileLoadParameters>(capacity);
					storageName = fileServer.Storage.Value;
					map.Add(fileServerId, (fsConnection, storageName, parameters));
				}
				else
				{
					(_, storageName, parameters) = tuple;
				}

				parameters.Add(new FileLoadParameters(storageName, file.Id, name, file._baseObject.ObjectInfo.Version));
			}

			Dictionary<int, Stream> result = CreateResult(localFiles, workingFolder, map);

			if (map.Count > 0)
			{
				foreach (var connectionData in map.Values)
				{
					// Server requests run one after another, not in parallel.
					Append(await connectionData.Item1.GetFilesAsStreamAsync(connectionData.Item3, token).ConfigureAwait(false),
						result);
				}
			}

			return result;
		}

		/// <summary>
		/// Checks files in with one CheckInFilesAsStream call per server. Every data stream is
		/// opened before the first check-in, so a missing local file throws before anything is
		/// sent.
		/// </summary>
		internal static void Upload(IEnumerable<FileObject> files)
		{
			if (files == null)
				return;
		
			int count = files is ICollection collection ? collection.Count : 4; 
			Dictionary<int, (FileServerConnection, string, List<FileUploadParameters>)> map = new Dictionary<int, (FileServerConnection, string, List<FileUploadParameters>)>();

			ServerConnection connection = null;
			foreach (FileObject file in files)
			{
				(string name, string path) = file.GetSafeFileNameAndPath();

				int fileServerId = file.Server.GetInt32();
				List<FileUploadParameters> parameters;
				string storageName;
				if (!map.TryGetValue(fileServerId, out var tuple))
				{
					connection ??= file.Reference.Connection;
					SpecialReference<FileServerObject> fileServers = connection.References.FileServers;
					FileServerObject fileServer = fileServers.Find(fileServerId);
					FileServerConnection fsConnection = file.Reference.GetFileServer(fileServer, path);

					parameters = new List<FileUploadParameters>(count);
					storageName = fileServer.Storage.Value;
					map.Add(fileServerId, (fsConnection, storageName, parameters));
				}
				else
				{
					(_, storageName, parameters) = tuple;
				}

				// Takes over a pending stream set on the file, or opens the file at path.
				Stream dataStream = GetStreamForUpload(file, path);

				parameters.Add(new FileUploadParameters(storageName, file.Id, name, file._baseObject.ObjectInfo.Version, dataStream));
			}

			foreach (var connectionData in map.Values)
			{
				connectionData.Item1.CheckInFilesAsStream(connectionData.Item3, false);
			}
		}

		/// <summary>
		/// Async twin of Upload. The server lookup, connection and check-in are awaited with token,
		/// while data streams are still opened synchronously.
		/// </summary>
		internal static async Task UploadAsync(IEnumerable<FileObject> files, CancellationToken token = default)
		{
			if (files == null)
				return;

			int capacity = files is ICollection collection ? collection.Count : 4;
			Dictionary<int, (FileServerConnection, string, List<FileUploadParameters>)> map = new Dictionary<int, (FileServerConnection, string, List<FileUploadParameters>)>();

			ServerConnection connection = null;
			foreach (FileObject file in files)
			{
				(string name, string path) = file.GetSafeFileNameAndPath();

				int fileServerId = file.Server.GetInt32();
				List<FileUploadParameters> parameters;
				string storageName;
				if (!map.TryGetValue(fileServerId, out var tuple))
				{
					connection ??= file.Reference.Connection;
					await connection.References.GetFileServersAsync(token).ConfigureAwait(false);
					SpecialReference<FileServerObject> fileServers = connection.References.FileServers;

					FileServerObject fileServer = await fileServers.FindAsync(fileServerId, token).ConfigureAwait(false);
					FileServerConnection fsConnection = await file.Reference.GetFileServerAsync(fileServer, path, token).ConfigureAwait(false);

					parameters = new List<FileUploadParameters>(capacity);
					storageName = fileServer.Storage.Value;
					map.Add(fileServerId, (fsConnection, storageName, parameters));
				}
				else
				{
					(_, storageName, parameters) = tuple;
				}

				Stream dataStream = GetStreamForUpload(file, path);

				parameters.Add(new FileUploadParameters(storageName, file.Id, name, file._baseObject.ObjectInfo.Version, dataStream));
			}

			foreach (var connectionData in map.Values)
			{
				await connectionData.Item1.CheckInFilesAsStreamAsync(connectionData.Item3, false, token).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// A stream set on the file is handed over and cleared on the file. A second upload of the
		/// same object therefore reads from path, unless a stream is set again.
		/// </summary>
		private static Stream GetStreamForUpload(FileObject file, string path)
		{
			Stream result = file.DataStream;
			if (result != null)
				file.DataStream = null;

			if (result == null)
				result = File.OpenRead(path);

			return result;
		}

		private static Dictionary<int, Stream> CreateResult(List<FileObject> localFiles, string workingFolder, Dictionary<int, (FileServerConnection, string, List<FileLoadParameters>)> map)
		{
			// Capacity covers the local files plus every queued server request; for example, 1
			// local file and 3 queued requests give 4.
			Dictionary<int, Stream> result = new Dictionary<int, Stream>(localFiles.Count + map.Sum(p => p.Value.Item3.Count));

			if (localFiles.Count > 0)
			{
				if (workingFolder == null)
					throw new ArgumentException(nameof(workingFolder));

				FillLocalFiles(localFiles, workingFolder, result);
			}

			return result;
		}

		private static void FillLocalFiles(List<FileObject> localFiles, string workingFolder, Dictionary<int, Stream> result)
		{
			foreach (FileObject file in localFiles)
			{
				Stream value = GetLocalFileStream(file, workingFolder);
				result.Add(file.Id, value);
			}
		}

		private static void Append(Dictionary<int, Stream> map, Dictionary<int, Stream> result)
		{
			foreach (KeyValuePair<int, Stream> item in map)
			{
				result.Add(item.Key, item.Value);
			}
		}

		/// <summary>
		/// A missing local copy yields an empty MemoryStream instead of an error. If path is
		/// rooted, Path.Combine returns it unchanged and the working folder is ignored.
		/// </summary>
		private static Stream GetLocalFileStream(this FileObject fileObject, string workingFolder)
		{
			(_, string path) = fileObject.GetFileNameAndPath();

			var fileInfo = new FileInfo(Path.Combine(workingFolder, path));
			if (!fileInfo.Exists)
				return new MemoryStream();

			return fileInfo.OpenRead();
		}
		/// <summary>
		/// Rejects a file whose path equals its name, compared ordinally and ignoring case; for
		/// example, name "a.txt" with path "A.TXT" throws.
		/// </summary>
		private static (string name, string path) GetFileNameAndPath(this FileObject file)
		{
			string name = file.Name.Value;
			string path = file.Path.Value;

			if (string.Compare(path, name, StringComparison.OrdinalIgnoreCase) == 0)
				throw new InvalidOperationException(Messages.WrongFilePath);

			return (name, path);
		}

		private static (string name, string path) GetSafeFileNameAndPath(this FileObject file)
		{
			string name = file.Name.Value;
			string path = file.Path.Value;

			// Same check as GetFileNameAndPath, but applied only to objects that are neither newly
			// added nor partial.
			if (!file.IsAdded && !file._baseObject.ObjectInfo.Partial && string.Compare(path, name, StringComparison.OrdinalIgnoreCase) == 0)
				throw new InvalidOperationException(Messages.WrongFilePath);

			return (name, path);
		}
	}
}
