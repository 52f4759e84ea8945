/*
 * Loads file contents for a set of entities as streams keyed by entity id, with a blocking and an
 * async variant that share the same grouping logic. Each entity must be of a file type. Entities
 * checked out by the current user are opened from a local working folder. All others are grouped
 * by file server id, so each server gets one batched request. CreateResult first fills the local
 * streams, then Append merges each server's payload into the same dictionary, so an id that
 * appears twice makes Dictionary.Add throw.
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
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.Entities
{
	public static class EntityFiles
	{
		public static Dictionary<int, Stream> LoadAsStream(IEnumerable<Entity> files)
		{
			if (files == null)
				return new Dictionary<int, Stream>();

			// Sizes each per-server list for the whole input: the collection count when files
			// implements ICollection, otherwise 4. For example, 10 entities give every server list
			// 10 slots.
			int capacity = files is ICollection collection ? collection.Count : 4;

			var localFiles = new List<Entity>();
			var map = new Dictionary<int, (FileServerConnection, string, List<FileLoadParameters>)>();

			ServerConnection connection = null;
			string workingFolder = null;

			foreach (Entity entity in files)
			{
				// Any entity whose class is not a file type aborts the whole call, with the class
				// name as the message.
				if (!(entity.Class is FileType fileType && fileType.IsFile))
					throw new NotSupportedException(entity.Class.Name);

				if (entity.IsCheckedOutByCurrentUser)
				{
					// The connection and working folder come from the first checked-out entity and
					// are reused for every later local file.
					if (connection == null)
						connection = entity.ParameterGroup.Connection;

                    if (workingFolder == null)
                        workingFolder = connection.WorkingFolder;

					localFiles.Add(entity);

					continue;
				}

				(string name, string path) = entity.GetFileNameAndPath();
				int fileServerId = entity.GetParameter<int>(FileReferenceObject.FieldKeys.FileServerId);

				// The first entity seen for a server id creates that server's entry and adds
				// itself to it; later entities with the same id reuse the stored working folder
				// and list.
				if (!map.TryGetValue(fileServerId, out (FileServerConnection serverConnection, string workingFolder, List<FileLoadParameters> parameters) entry))
				{
					if (connection == null)
						connection = entity.ParameterGroup.Connection;

					// The value read here is discarded before Find is called on the same property,
					// matching the awaited GetFileServersAsync call in the async loader.
					_ = connection.References.FileServers;

					var fileServer = connection.References.FileServers.Find(fileServerId);

					var fileServerConnection = entity._table.EntitySet.GetFileServer(fileServer, path);

					var list = new List<FileLoadParameters>(capacity);

					// The server's Storage value becomes the working folder for every load
					// parameter sent to that server.
					string fileServerWorkingFolder = fileServer.Storage.Value;

					map.Add(fileServerId, (fileServerConnection, fileServerWorkingFolder, list));

					list.Add(new FileLoadParameters(fileServerWorkingFolder, entity.Id, name, entity.Version));
				}
				else
				{
					entry.parameters.Add(new FileLoadParameters(entry.workingFolder, entity.Id, name, entity.Version));
				}
			}

			// Local streams are added before any server is contacted, so a failing server request
			// is raised after local files are already open.
			Dictionary<int, Stream> result = CreateResult(localFiles, workingFolder, map);

			if (map.Count > 0)
			{
				// Servers are queried one at a time, one request per distinct file server id.
				foreach ((FileServerConnection fileServerConnection, _, var list) in map.Values)
				{
					Dictionary<int, Stream> payloads = fileServerConnection.GetFilesAsStream(list);

					Append(payloads, result);
				}
			}

			return result;
		}

		/// <summary>
		/// Mirrors LoadAsStream step for step, but awaits the working folder, server lookups and
		/// downloads, passing the token to each awaited call.
		/// </summary>
		public static async Task<Dictionary<int, Stream>> LoadAsStreamAsync(IEnumerable<Entity> files, CancellationToken token = default)
		{
			if (files == null)
				return new Dictionary<int, Stream>();

			int capacity = files is ICollection collection ? collection.Count : 4;

			var localFiles = new List<Entity>();
			var map = new Dictionary<int, (FileServerConnection, string, List<FileLoadParameters>)>();

			ServerConnection connection = null;
			string workingFolder = null;

			foreach (Entity entity in files)
			{
				if (!(entity.Class is FileType fileType && fileType.IsFile))
					throw new NotSupportedException(entity.Class.Name);

				if (entity.IsCheckedOutByCurrentUser)
				{
					if (connection == null)
						connection = entity.ParameterGroup.Connection;

					if (workingFolder == null)
						workingFolder = await connection.GetWorkingFolderAsync(token).ConfigureAwait(false);

					localFiles.Add(entity);

					continue;
				}

				(string name, string path) = entity.GetFileNameAndPath();
				int fileServerId = entity.GetParameter<int>(FileReferenceObject.FieldKeys.FileServerId);

				if (!map.TryGetValue(fileServerId, out (FileServerConnection serverConnection, string workingFolder, List<FileLoadParameters> parameters) entry))
				{
					if (connection == null)
						connection = entity.ParameterGroup.Connection;

					await connection.References.GetFileServersAsync(token).ConfigureAwait(false);

					var fileServer = await connection.References.FileServers.FindAsync(fileServerId, token).ConfigureAwait(false);

					var fileServerConnection = await entity._table.EntitySet.GetFileServerAsync(fileServer, path, token).ConfigureAwait(false);

					var list = new List<FileLoadParameters>(capacity);

					string fileServerWorkingFolder = fileServer.Storage.Value;

					map.Add(fileServerId, (fileServerConnection, fileServerWorkingFolder, list));

					list.Add(new FileLoadParameters(fileServerWorkingFolder, entity.Id, name, entity.Version));
				}
				else
				{
					entry.parameters.Add(new FileLoadParameters(entry.workingFolder, entity.Id, name, entity.Version));
				}
			}

			Dictionary<int, Stream> result = CreateResult(localFiles, workingFolder, map);

			if (map.Count > 0)
			{
				foreach ((FileServerConnection fileServerConnection, _, var list) in map.Values)
				{
					Dictionary<int, Stream> payloads = await fileServerConnection.GetFilesAsStreamAsync(list, token).ConfigureAwait(false);

					Append(payloads, result);
				}
			}

			return result;
		}

		private static Dictionary<int, Stream> CreateResult(List<Entity> localFiles, string workingFolder, Dictionary<int, (FileServerConnection, string, List<FileLoadParameters>)> map)
		{
			// Capacity is the local count plus every server list's count. For example, 2 local
			// files and server lists of 3 and 1 give 6.
			var result = new Dictionary<int, Stream>(localFiles.Count + map.Sum(p => p.Value.Item3.Count));

			if (localFiles.Count > 0)
			{
				FillLocalFiles(localFiles, workingFolder, result);
			}

			return result;
		}

		private static void FillLocalFiles(List<Entity> localFiles, string workingFolder, Dictionary<int, Stream> result)
		{
			foreach (Entity localFile in localFiles)
			{
				Stream stream = localFile.GetLocalFileStream(workingFolder);

				result.Add(localFile.Id, stream);
			}
		}

		private static void Append(Dictionary<int, Stream> map, Dictionary<int, Stream> result)
		{
			foreach (KeyValuePair<int, Stream> kvp in map)
				result.Add(kvp.Key, kvp.Value);
		}
	}
}
