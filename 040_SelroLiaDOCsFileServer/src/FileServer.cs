/*
 * Serves stored files through a WCF service contract, addressing each file by storage name,
 * integer id and integer version. Every operation opens a RequestMethodSession with its arguments
 * and builds a result object. Exceptions become an error on that result instead of reaching the
 * caller, and an unknown storage name becomes a StorageNotFound error. Checksums are shared
 * through FileServerService.Checksums: property queries read or fill that cache, and uploads write
 * the checksum they computed or checked. Files lie at storage root / id / version, so all versions
 * of one id share a folder.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.FileServerConfig;

namespace SelroLia.DOCs.FileServer
{
	/// <summary>
	/// With Single instancing and Multiple concurrency, one FileServer object handles all calls at
	/// the same time on several threads, so members keep no per-call state in fields; this class
	/// holds only the constant.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = "http://SelroLiaDOCsFileServer")]
	class FileServer : IFileServer
	{
		/// <summary>
		/// Thrown only by GetFileFolderPath, so each operation can map an unknown storage name to
		/// its own error code, apart from general failures.
		/// </summary>
		private class StorageNotFoundException : Exception
		{
			public StorageNotFoundException()
			{
			}
		}

		/// <summary>
		/// Clients must send exactly this number to CheckVersion; any other value, higher or lower,
		/// is reported as IncompatibleVersion with this number attached.
		/// </summary>
		private const int ServiceVersion = 3;

		public FileServer()
		{
		}

		public void Connect()
		{
			// Every call to Connect throws, so it never returns normally.
			throw new NotSupportedException();
		}

		public RequestResult CheckVersion(int version)
		{
			using (var session = new RequestMethodSession("CheckVersion", version))
			{
				RequestResult result = new RequestResult();

				if (version != ServiceVersion)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.IncompatibleVersion, ServiceVersion);
				}

				return result;
			}
		}

		public StoragesRequestResult GetStorages()
		{
			using (var session = new RequestMethodSession("GetStorages"))
			{
				StoragesRequestResult result = new StoragesRequestResult();

				try
				{
					// Only names are returned, in configuration order; storage paths stay on the
					// server.
					result.Objects = FileServerService.Config.Storages.Select(s => s.Name).ToList();
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}

				return result;
			}
		}

		public FilePropertiesRequestResult GetFileProperties(int id, int version, string storage)
		{
			using (var session = new RequestMethodSession("GetFileProperties", id, version, storage))
			{
				FilePropertiesRequestResult result = new FilePropertiesRequestResult();

				try
				{
					// GetFilePath throws StorageNotFoundException before any disk access when the
					// storage name is not configured.
					FileInfo fi = new FileInfo(GetFilePath(id, version, storage));
					if (fi.Exists)
					{
						uint checksum;
						// The cache is checked first so that a known checksum avoids reading the
						// file. On a miss, FileProperties works it out from the file and the value
						// is stored for later calls.
						if (FileServerService.Checksums.TryGetChecksum(id, version, storage, out checksum))
						{
							result.Value = new FileProperties(fi, checksum);
						}
						else
						{
							result.Value = new FileProperties(fi);
							FileServerService.Checksums.AddChecksum(id, version, storage, result.Value.Checksum);
						}
					}
					else
					{
						result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FileNotFound);
					}
				}
				catch (StorageNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, storage);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}

				return result;
			}
		}

		public FilePropertiesRequestResult GetFileContainerProperties(int id, int version, string storage)
		{
			using (var session = new RequestMethodSession("GetFileContainerProperties", id, version, storage))
			{
				FilePropertiesRequestResult result = new FilePropertiesRequestResult();

				try
				{
					FileInfo fi = new FileInfo(GetFilePath(id, version, storage));
					if (fi.Exists)
					{
						uint checksum;
						// For a container, the cached value is the checksum of the decompressed
						// content, so it goes to ContentChecksum; on a miss, GZipHelper reads it
						// from the gzip data.
						if (FileServerService.Checksums.TryGetChecksum(id, version, storage, out checksum))
						{
							result.Value = new FileContainerProperties(fi, 0) { ContentChecksum = checksum };
						}
						else
						{
							checksum = GZipHelper.ReadContentChecksum(fi.FullName);
							result.Value = new FileContainerProperties(fi) { ContentChecksum = checksum };
							FileServerService.Checksums.AddChecksum(id, version, storage, checksum);
						}
					}
					else
					{
						result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FileNotFound);
					}
				}
				catch (StorageNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, storage);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}

				return result;
			}
		}

		public DownloadFileResultMessage DownloadFile(DownloadFileMessage message)
		{
			using (var session = new RequestMethodSession("DownloadFile", message.Id, message.Version, message.Storage))
			{
				DownloadFileResultMessage result = new DownloadFileResultMessage();

				try
				{
					FileInfo fi = new FileInfo(GetFilePath(message.Id, message.Version, message.Storage));
					if (fi.Exists)
					{
						result.Size = fi.Length;
						// The stream stays open when it is handed to the result; the using block
						// disposes only the session, so closing the stream falls to the transport
						// after it sends the data.
						result.Stream = fi.OpenRead();
					}
					else
					{
						result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FileNotFound);
					}
				}
				catch (StorageNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, message.Storage);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}

				return result;
			}
		}

		public UploadFileResultMessage UploadFile(UploadFileMessage message)
		{
			using (var session = new RequestMethodSession("UploadFile", message.Id, message.Version, message.Storage, message.Properties))
			{
				UploadFileResultMessage result = new UploadFileResultMessage();

				try
				{
					// Passing true creates the id folder if it is missing, so the first version of
					// a new id can be written.
					string path = GetFilePath(message.Id, message.Version, message.Storage, true);
					Adler32 hashAlgorithm = new Adler32();

					// FileMode.Create truncates an existing version file, so uploading the same id
					// and version again replaces it; FileShare.None blocks other readers and
					// writers during the copy.
					using (FileStream fs = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
					{
						// 1 << 18 is 262144 bytes, a 256 KiB buffer. Each chunk is written and fed
						// to Adler-32 in one pass, so the file is not read a second time.
						byte[] buffer = new byte[1 << 18];
						int n = 0;
						while ((n = message.Stream.Read(buffer, 0, buffer.Length)) > 0)
						{
							fs.Write(buffer, 0, n);
							hashAlgorithm.Update(buffer, 0, n);
						}
					}

					FileInfo fi = new FileInfo(path);
					// Both the size and the Adler-32 of the received bytes must match the client's
					// claimed properties; otherwise the file stays on disk but the call reports
					// FileCorrupted.
					if (fi.Length == message.Properties.Size && hashAlgorithm.Value == message.Properties.Checksum)
					{
						// Timestamps are set only after the size and checksum check passes.
						fi.CreationTimeUtc = message.Properties.CreationTime;
						fi.LastWriteTimeUtc = message.Properties.LastWriteTime;

						uint checksum = message.Properties.Checksum;

						// For containers, the outer checksum already matched, and the decompressed
						// content is also checked against ContentChecksum. The cache then holds
						// the content checksum, which is what GetFileContainerProperties reads.
						if (message.Properties is FileContainerProperties properties)
						{
							checksum = GZipHelper.ReadContentChecksum(path);

							if (checksum != properties.ContentChecksum)
							{
								// The actual content checksum is cached even on a mismatch, so
								// later property queries report what is on disk rather than the
								// client's claim.
								FileServerService.Checksums.AddChecksum(message.Id, message.Version, message.Storage, checksum);
								result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FileCorrupted);
								return result;
							}
						}

						// After all checks pass the cache holds the verified checksum.
						FileServerService.Checksums.AddChecksum(message.Id, message.Version, message.Storage, checksum);
					}
					else
					{
						// On failure, the cache records the checksum of what was actually written.
						// For containers it tries the content checksum, and if the gzip data can't
						// be read it keeps the raw Adler-32 value.
						uint actual = hashAlgorithm.Value;
						if (message.Properties is FileContainerProperties)
						{
							try
							{
								actual = GZipHelper.ReadContentChecksum(path);
							}
							catch (Exception)
							{
							}
						}
						FileServerService.Checksums.AddChecksum(message.Id, message.Version, message.Storage, actual);
						result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FileCorrupted);
					}
				}
				catch (StorageNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, message.Storage);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}

				return result;
			}
		}

		public BooleanRequestResult ClearFileHistory(int id, string storage)
		{
			using (var session = new RequestMethodSession("ClearFileHistory", id, storage))
			{
				BooleanRequestResult result = new BooleanRequestResult();

				try
				{
					// Deletes the whole id folder, removing every version. If the folder doesn't
					// exist, Value stays false and no error is set.
					DirectoryInfo directory = new DirectoryInfo(GetFileFolderPath(id, storage));
					if (directory.Exists)
					{
						try
						{
							directory.Delete(true);
						}
						catch (IOException)
						{
							// The IOException can come from file handles still held by objects
							// that were never closed. Forcing a collection and running finalizers
							// can release them before a single retry; a second failure goes to the
							// general handler.
							GC.Collect();
							GC.WaitForPendingFinalizers();
							directory.Delete(true);
						}

						result.Value = true;
					}
				}
				catch (StorageNotFoundException)
				{
					result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, storage);
				}
				catch (Exception e)
				{
					result.Error = RequestResultErrorBuilder.Build(session.Method, e);
				}

				return result;
			}
		}

		private string GetFileFolderPath(int fileId, string storageName, bool create = false)
		{
			// Storage names match by exact, case-sensitive string equality, and the first match
			// wins if a name repeats.
			FileServerConfig.ServerConfiguration.Storage storage = FileServerService.Config.Storages.FirstOrDefault(s => s.Name == storageName);
			if (storage == null)
				throw new StorageNotFoundException();

			// For example, a storage path of /store with id 42 gives /store/42, and GetFilePath
			// with version 3 gives /store/42/3.
			string path = Path.Combine(storage.Path, fileId.ToString());

			if (create && !Directory.Exists(path))
				Directory.CreateDirectory(path);

			return path;
		}

		private string GetFilePath(int fileId, int fileVersion, string storage, bool createDir = false)
		{
			return Path.Combine(GetFileFolderPath(fileId, storage, createDir), fileVersion.ToString());
		}
	}
}
