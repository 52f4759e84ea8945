/*
 * Serves file downloads and file property lookups from a local disk cache, going to a remote file
 * server only when the cached copy is missing. Cached files live under the configured caching
 * storage path as a folder per file id holding one file per version. On a miss the remote content
 * is streamed into that cache file, checked against the reported size, and then reopened from disk
 * for the caller. Remote clients are version-checked once and kept in a shared concurrent
 * dictionary for reuse. Property lookups reuse checksums from the service's checksum store or
 * compute and store them.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.CachingFileServer
{
	internal static class FileGateway
	{
		/// <summary>
		/// Returns an open read stream on the cached file and sets result.Size from its length. A
		/// failed server lookup or a remote error sets result.Error and returns null. Passing true
		/// to GetFilePath creates the id folder first.
		/// </summary>
		public static async ValueTask<Stream> DownloadFile(DownloadCachingFile message, DownloadFileResult result, ServerCallContext context)
		{
			string filePath = GetFilePath(message.Id, message.Version, true);

			if (TryDownloadFile(filePath, result, out var stream))
				return stream;

			// A blank RealServer makes GetFileServer throw ArgumentNullException instead of
			// returning an error.
			var (server, error) = await GetFileServer(message.RealServer, context).ConfigureAwait(false);

			if (server == null)
			{
				result.Error = error;
				return null;
			}

			var fileMessage = await DownloadFile(server, message, result, context).ConfigureAwait(false);
			// A null response with no error also ends here, so the caller gets null with
			// result.Error unset.
			if (fileMessage == null)
			{
				return null;
			}
			// A size mismatch or write failure deletes the partial file and rethrows, so an
			// incomplete copy is not left for the next TryDownloadFile to serve.
			await WriteFile(filePath, message.FileName, message.RealServer, fileMessage).ConfigureAwait(false);

			// The return value is ignored; if the file vanished after writing, stream is null.
			TryDownloadFile(filePath, result, out stream);

			return stream;
		}

		/// <summary>
		/// Deletes every cached version of a file except the highest one and ignoreFileVersion.
		/// Example: versions 1, 3 and 7 with ignoreFileVersion 3 remove only 1. Names that do not
		/// parse as an integer, or parse as 0, are never touched. The default 0 never matches a
		/// listed version, so it deletes all but the newest.
		/// </summary>
		public static void DeleteOldVersions(int fileId, int ignoreFileVersion = 0)
		{
			var fileDirectory = new DirectoryInfo(GetFileFolderPath(fileId));

			if (!fileDirectory.Exists)
				return;

			var filesOrderedByDescending = fileDirectory.GetFiles().Select(f =>
			{
				if (!int.TryParse(f.Name, out int currentVersion))
					currentVersion = 0;

				return new {Version = currentVersion, Name = f.FullName};
			}).Where(f => f.Version != 0).OrderBy(f => f.Version).ToList();

			if (filesOrderedByDescending.Count == 0) return;

			// Dropping the last entry keeps the newest version from deletion.
			filesOrderedByDescending.RemoveAt(filesOrderedByDescending.Count - 1);

			foreach (var file in filesOrderedByDescending)
			{
				if (file.Version != ignoreFileVersion)
					TryRemoveFile(file.Name);
			}
		}

		/// <summary>
		/// Returns false and logs when deletion fails. On IOException it forces a collection and
		/// runs pending finalizers, which can close unreferenced file streams still holding the
		/// file, and then retries once.
		/// </summary>
		private static bool TryRemoveFile(string filePath)
		{
			try
			{
				File.Delete(filePath);
			}
			catch (IOException)
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();

				try
				{
					File.Delete(filePath);
				}
				catch (Exception e)
				{
					CachingFileServerService.NLog.Error(e);
					return false;
				}
			}
			catch (Exception e)
			{
				CachingFileServerService.NLog.Error(e);
				return false;
			}

			return true;
		}

		/// <summary>
		/// FileMode.Create truncates an existing cache file, and FileShare.None keeps other opens
		/// out while writing. The catch sits outside the using, so the stream is already closed
		/// when TryRemoveFile deletes the file.
		/// </summary>
		private static async ValueTask WriteFile(string path, string fileName, string server, Message<DownloadFileResult> result)
		{
			string dirName = Path.GetDirectoryName(path);
			var fileDirectory = new DirectoryInfo(dirName);
			if (!fileDirectory.Exists)
				fileDirectory.Create();

			try
			{
				using (var stream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
					await WriteFile(stream, fileName, server, result).ConfigureAwait(false);
			}
			catch
			{
				TryRemoveFile(path);
				throw;
			}
		}

		/// <summary>
		/// Copies the remote stream in DefaultBufferSize chunks through a rented buffer, disposes
		/// the remote stream, and throws InvalidOperationException when the copied byte count
		/// differs from the size the server reported.
		/// </summary>
		private static async ValueTask WriteFile(Stream stream, string fileName, string server, Message<DownloadFileResult> result)
		{
			long size = 0;
			using (result.Stream)
			{
				var buffer = ArrayBuffers<byte>.Rent(StreamHelper.DefaultBufferSize);
				int readBytes;
				while ((readBytes = await result.Stream.ReadAsync(buffer, 0, StreamHelper.DefaultBufferSize).ConfigureAwait(false)) > 0)
				{
					await stream.WriteAsync(buffer, 0, readBytes).ConfigureAwait(false);
					size += readBytes;
				}
				ArrayBuffers<byte>.Return(buffer, false);
			}

			if (result.GetData().Size != size)
				throw new InvalidOperationException(string.Format(Strings.Texts.ErrorLoadingFileFromServer, fileName, server));
		}

		/// <summary>
		/// Sets result.Size only on a hit; a miss leaves result untouched and returns false.
		/// </summary>
		private static bool TryDownloadFile(string filePath, DownloadFileResult result, out Stream stream)
		{
			var file = new FileInfo(filePath);

			if (!file.Exists)
			{
				stream = null;
				return false;
			}

			result.Size = file.Length;
			stream = file.OpenRead();

			return true;
		}

		/// <summary>
		/// Shared by all calls and keyed by the upper-cased server address, so differently cased
		/// addresses reuse one client.
		/// </summary>
		private static readonly ConcurrentDictionary<string, FileClient> _fileServers = new ConcurrentDictionary<string, FileClient>();

		/// <summary>
		/// Builds the remote request from the caching message, including its auth token, and uses
		/// the caller's timeout. A remote error is logged and copied into result before returning
		/// null.
		/// </summary>
		private static async ValueTask<Message<DownloadFileResult>> DownloadFile(FileClient server, DownloadCachingFile cachingMessage, DownloadFileResult result, ServerCallContext context)
		{
			var message = new DownloadFile
			{
				Id = cachingMessage.Id,
				Version = cachingMessage.Version,
				Storage = cachingMessage.Storage,
				Token = cachingMessage.FileServerAuthToken
			};

			var data = await server.DownloadFileAsync(message, new ClientCallContext(context.OperationTimeout)).ConfigureAwait(false);
			var resultError = data?.GetData()?.Error;

			if (resultError != null)
			{
				var errorMessage = GetServerFilePropertiesErrorMessage(resultError, cachingMessage.RealServer, cachingMessage.Storage, cachingMessage.FileName);
				CachingFileServerService.NLog.Error(errorMessage);
				result.Error = resultError;
				return null;
			}

			return data;
		}

		/// <summary>
		/// Reuses a cached client while its channel state is Unknown or Opened; otherwise it
		/// creates a new client and runs a version check. Only a client that passes the check is
		/// stored, so a failed check is retried on the next call.
		/// </summary>
		private static async ValueTask<(FileClient, RequestResultError)> GetFileServer(string serverAddress, ServerCallContext context)
		{
			if (string.IsNullOrWhiteSpace(serverAddress))
			{
				throw new ArgumentNullException(nameof(serverAddress));
			}

			var key = serverAddress.ToUpperInvariant();

			if (_fileServers.TryGetValue(key, out var fileServer) &&
				fileServer.Channel.State is ServiceState.Unknown or ServiceState.Opened)
			{
				return (fileServer, null);
			}

			var settings = new ClientSettings(serverAddress,
				DataFormatterSettings.SupportingCommunicationMode,
				DataSerializerAlgorithm.MessagePack,
				CompressionAlgorithm.GZip,
				DateTimeKind.Unspecified,
				DateTimeKind.Unspecified,
				null,
				null,
				true,
				null,
				10
			);

			fileServer = ServiceManager.Create<FileClient>(settings);

			var checkResult = await fileServer.CheckVersionAsync(19, new ClientCallContext(context.OperationTimeout)).ConfigureAwait(false);

			if (checkResult?.Error != null)
			{
				var errorMessage = GetCheckVersionErrorMessage(checkResult.Error, serverAddress);
				CachingFileServerService.NLog.Error(errorMessage);
				return (null, checkResult.Error);
			}

			_fileServers[key] = fileServer;
			return (fileServer, null);

		}

		private static string GetCheckVersionErrorMessage(IRequestResultError error, string serviceName)
		{
			var reqError = (RequestResultError)error;
			string errorMessage;
			if (reqError.Code == RequestErrorCode.VersionNotSupported)
			{
				errorMessage = string.Format(Strings.Texts.FileServerIsNotSupportedVersion, serviceName);
			}
			else
			{
				errorMessage = string.Format(Strings.Texts.ServerErrorFormat, serviceName, reqError.GetErrorMessage());
			}

			return errorMessage;
		}

		private static string GetServerFilePropertiesErrorMessage(IRequestResultError error, string serverAddress, string storage, string fileName)
		{
			var reqError = (RequestResultError)error;
			string errorMessage;
			switch (reqError.Code)
			{
				case RequestErrorCode.StorageNotFound:
					errorMessage = string.Format(Strings.Texts.FileServerDoesNotContainASection, serverAddress, storage);
					break;
				case RequestErrorCode.FileNotFound:
					errorMessage = string.Format(Strings.Texts.FileServerDousNotContainAFile, serverAddress, fileName);
					break;
				default:
					errorMessage = string.Format(Strings.Texts.ServerErrorFormat, serverAddress, reqError.GetErrorMessage());
					break;
			}
			return errorMessage;
		}

		/// <summary>
		/// Throws StorageNotFoundException when no caching path is configured. Example: path
		/// "/cache" and id 42 give "/cache/42".
		/// </summary>
		private static string GetFileFolderPath(int fileId, bool create = false)
		{
			string path = CachingFileServerService.Config.CachingStorage?.Path;

			if (string.IsNullOrWhiteSpace(path))
				throw new StorageNotFoundException();

			var pathName = Path.Combine(path, fileId.ToString());

			if (create && !Directory.Exists(pathName))
				Directory.CreateDirectory(pathName);

			return pathName;
		}

		/// <summary>
		/// The version number is the file name, e.g. "/cache/42/3", which is the format
		/// DeleteOldVersions parses.
		/// </summary>
		private static string GetFilePath(int fileId, int fileVersion, bool createDir = false) => Path.Combine(GetFileFolderPath(fileId, createDir), fileVersion.ToString());

		/// <summary>
		/// A local hit returns without contacting the remote server. On a miss the remote result
		/// replaces the passed-in object, so callers must use the returned value. Remote errors are
		/// only logged here, not changed.
		/// </summary>
		public static async ValueTask<FilePropertiesRequestResult> FillFileProperties(CachingFilePropertiesRequest request,
			FilePropertiesRequestResult result, ServerCallContext context)
		{
			if (TryGetFileProperties(request, result))
				return result;

			var (server, error) = await GetFileServer(request.RealServer, context).ConfigureAwait(false);

			if (server == null)
			{
				result.Error = error;
				return result;
			}

			result = server.GetFileProperties(request.Id, request.Version, request.Storage, request.FileServerAuthToken,
				new ClientCallContext(context.OperationTimeout));

			ProcessResultLog(request, result);

			return result;
		}

		/// <summary>
		/// Same flow as FillFileProperties, but the local path reports the content checksum read
		/// from the gzip file.
		/// </summary>
		public static async ValueTask<FilePropertiesRequestResult> FillFileContainerProperties(CachingFilePropertiesRequest request,
			FilePropertiesRequestResult result, ServerCallContext context)
		{
			if (TryGetFileContainerProperties(request, result))
				return result;

			var (server, error) = await GetFileServer(request.RealServer, context).ConfigureAwait(false);

			if (server == null)
			{
				result.Error = error;
				return result;
			}

			result = server.GetFileContainerProperties(request.Id, request.Version, request.Storage,
				request.FileServerAuthToken, new ClientCallContext(context.OperationTimeout));

			ProcessResultLog(request, result);

			return result;
		}

		/// <summary>
		/// No folder is created for lookups. A stored checksum for id, version and storage is
		/// reused; otherwise FileProperties computes it and it is stored for later calls.
		/// </summary>
		private static bool TryGetFileProperties(CachingFilePropertiesRequest request, FilePropertiesRequestResult result)
		{
			string filePath = GetFilePath(request.Id, request.Version);
			var file = new FileInfo(filePath);

			if (!file.Exists)
				return false;

			if (CachingFileServerService.Checksums.TryGetChecksum(request.Id, request.Version, request.Storage, out uint checksum))
			{
				result.Value = new FileProperties(file, checksum);
			}
			else
			{
				result.Value = new FileProperties(file);
				CachingFileServerService.Checksums.AddChecksum(request.Id, request.Version, request.Storage, result.Value.Checksum);
			}

			return true;
		}

		private static bool TryGetFileContainerProperties(CachingFilePropertiesRequest request, FilePropertiesRequestResult result)
		{
			string filePath = GetFilePath(request.Id, request.Version);
			var file = new FileInfo(filePath);

			if (!file.Exists)
				return false;

			// This reads the same checksum store key as TryGetFileProperties, so whichever lookup
			// runs first for an id, version and storage sets the value both of them later read.
			if (CachingFileServerService.Checksums.TryGetChecksum(request.Id, request.Version, request.Storage, out uint checksum))
			{
				result.Value = new FileContainerProperties(file, 0u)
				{
					ContentChecksum = checksum
				};
			}
			else
			{
				checksum = GZipHelper.ReadContentChecksum(file.FullName);

				result.Value = new FileContainerProperties(file)
				{
					ContentChecksum = checksum
				};

				CachingFileServerService.Checksums.AddChecksum(request.Id, request.Version, request.Storage, checksum);
			}

			return true;
		}

		/// <summary>
		/// Only logs; the result is passed back unchanged.
		/// </summary>
		private static void ProcessResultLog(CachingFilePropertiesRequest request, FilePropertiesRequestResult result)
		{
			if (result?.Error == null)
				return;

			var errorMessage = GetServerFilePropertiesErrorMessage(result.Error, request.RealServer, request.Storage, request.FileName);
			CachingFileServerService.NLog.Error(errorMessage);
		}

		/// <summary>
		/// On success fills result with this machine's name and the remote channel's endpoint
		/// address; a failed version check copies its error instead.
		/// </summary>
		public static async ValueTask GetFileServerChannelName(string serverAddress, AuthInfoRequestResult result, ServerCallContext context)
		{
			var getFileServerResult = await GetFileServer(serverAddress, context).ConfigureAwait(false);

			if (getFileServerResult.Item2 != null)
			{
				result.Error = getFileServerResult.Item2;
				return;
			}

			result.Value = new AuthInfo(Environment.MachineName, getFileServerResult.Item1.Channel.EndpointAddress);
		}
	}
}
