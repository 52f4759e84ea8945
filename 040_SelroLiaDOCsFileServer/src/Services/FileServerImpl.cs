/*
 * Serves the file-server RPC calls over configured storage folders. A versioned file is stored at
 * its storage path, then its file id, then its version, and key-addressed files live in a shared
 * key_value_files folder under each storage. Apart from CheckVersion and GetStorages, each public
 * call opens a RequestMethodSession, checks the caller's FileAuthToken against bytes built from
 * the requested ids or keys, and resolves paths through GetFileFolderPath, which turns an unknown
 * storage name into StorageNotFoundException. Versioned uploads stream to disk while computing an
 * Adler-32 checksum, compare it with the client's properties, and record it in the shared
 * FileServerService.Checksums cache before handing the file to full-text indexing. Failures inside
 * the try blocks are returned in the result's Error field instead of being thrown.
 */
namespace SelroLia.DOCs.FileServer.Services
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    using Common;
    using Common.Helpers;
    using FileServer.Contract;
    using Data;
    using FileServerConfig;
    using FullTextSearch.Domain.Services.Files;
    using FullTextSearch.Infastructure;
    using RPC.Server;
    using RPC.Services;
    using AuthenticationService.Contract;

    internal sealed class FileServerImpl : Contract.FileServer
    {
        /// <summary>
        /// Folder name, relative to a storage root, that holds every file addressed by key instead
        /// of by id and version. Keys become plain file names inside it, so all keys of one storage
        /// share this one folder.
        /// </summary>
        private const string _keyValueFiles = "key_value_files";

        /// <summary>
        /// Hands a newly stored file version to full-text indexing by building an UploadedFile
        /// record and passing it to a handler that is created from the service config on each call.
        /// UploadFileAsync calls this only after the size, checksum and container checks have
        /// passed, so a rejected upload is never indexed. Key uploads never reach it.
        /// </summary>
        private static void OnFileUploaded(int fileId, int fileVersion, string storage, string path)
        {
            var parameters = new UploadedFile
            {
                FileId = fileId,
                FileVersion = fileVersion,
                FilePath = path,
                StorageName = storage,
            };

            var handler = FullTextSearchFactory.CreateIndexUploadedFileHandler(FileServerService.Config);
            handler.Handle(parameters);
        }

        /// <summary>
        /// Int overload: the folder of a versioned file is named by the decimal file id, so id 42
        /// resolves to the storage path combined with 42.
        /// </summary>
        private static string GetFileFolderPath(int fileId, string storageName, bool create = false)
        {
            return GetFileFolderPath(fileId.ToString(), storageName, create);
        }

        /// <summary>
        /// Finds the storage by exact, case-sensitive name in the configured list. An unknown name
        /// throws StorageNotFoundException, which each public method turns into a StorageNotFound
        /// error carrying that name. With create set, the folder is made on demand; only the upload
        /// and copy paths ask for this, while readers and deleters get the path whether or not it
        /// exists.
        /// </summary>
        private static string GetFileFolderPath(string folder, string storageName, bool create = false)
        {
            var storage = FileServerService.Config.Storages.FirstOrDefault(s => s.Name == storageName)
                          ?? throw new StorageNotFoundException(storageName);

            var path = Path.Combine(storage.Path, folder);

            if (create && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// A version is stored as a file named by its version number inside the id folder, so id 42
        /// version 3 lands at &lt;storage path&gt;/42/3. Every version of one file shares that
        /// folder.
        /// </summary>
        private static string GetFilePath(int fileId, int fileVersion, string storage, bool createDir = false)
        {
            return Path.Combine(GetFileFolderPath(fileId, storage, createDir), fileVersion.ToString());
        }

        /// <summary>
        /// Key overload: the caller's key is used directly as the file name under the given folder.
        /// </summary>
        private static string GetFilePath(string folder, string fileName, string storage, bool createDir = false)
        {
            return Path.Combine(GetFileFolderPath(folder, storage, createDir), fileName);
        }

        /// <summary>
        /// Puts the token's client and the caller's endpoint address into an AuthInfo and asks the
        /// token data to verify them against the request's content bytes. The return value of
        /// Verify is ignored, so only an exception from Verify stops the request, and the caller's
        /// catch turns that exception into the result error.
        /// </summary>
        private static void ValidateAuthToken(ServerCallContext context, FileAuthToken token, byte[] content)
        {
            var info = new AuthInfo(token.Client, context.GetEndpointAddress());
            token.AuthTokenData.Verify(info, content);
        }

        /// <summary>
        /// Verifies over the four bytes from BitConverter, which follow the machine's byte order;
        /// for example, id 1 on a little-endian host gives 01 00 00 00.
        /// </summary>
        private static void ValidateAuthToken(ServerCallContext context, FileAuthToken token, int fileId)
        {
            ValidateAuthToken(context, token, BitConverter.GetBytes(fileId));
        }

        private static void ValidateAuthToken(ServerCallContext context, FileAuthToken token, string fileKey)
        {
            ValidateAuthToken(context, token, System.Text.Encoding.UTF8.GetBytes(fileKey));
        }

        /// <summary>
        /// Multi-id requests are verified over the id array as serialized by BytesConverter.
        /// </summary>
        private static void ValidateAuthToken(ServerCallContext context, FileAuthToken token, int[] fileIds)
        {
            ValidateAuthToken(context, token, BytesConverter.Get(fileIds));
        }

        /// <summary>
        /// Keys are sorted ordinally and their UTF-8 bytes joined with no separator, so the order
        /// of keys in the request does not matter: keys b and a, or keys a and b, both yield the
        /// bytes of ab.
        /// </summary>
        private static void ValidateAuthToken(ServerCallContext context, FileAuthToken token, string[] fileKeys)
        {
            var bytes = fileKeys.OrderBy(k => k, StringComparer.Ordinal).SelectMany(System.Text.Encoding.UTF8.GetBytes).ToArray();
            ValidateAuthToken(context, token, bytes);
        }

        /// <summary>
        /// Versioned batch deletes are verified over (id, version) pairs, taken in enumeration
        /// order with no sorting before BytesConverter serializes them, unlike the key overload.
        /// </summary>
        private static void ValidateAuthToken(ServerCallContext context, FileAuthToken token, IEnumerable<ObjectVersion> fileIdsWithVersion)
        {
            var bytes = fileIdsWithVersion
                .Select(f => (f.ObjectId, f.Version))
                .ToArray();

            ValidateAuthToken(context, token, BytesConverter.Get(bytes));
        }

        /// <summary>
        /// Gives a copied file the source's creation and last-write times. CopyFileVersion calls it
        /// only after the copy's length and checksum have matched the source.
        /// </summary>
        private static void CopyTimestampProperties(FileInfo sourceFile, FileInfo destinationFile)
        {
            destinationFile.CreationTimeUtc = sourceFile.CreationTime;
            destinationFile.LastWriteTimeUtc = sourceFile.LastWriteTime;
        }

        /// <summary>
        /// Computes a full-file Adler-32 over the bytes on disk. It is used when no cached checksum
        /// exists and to verify a fresh copy.
        /// </summary>
        private static uint CalculateChecksum(FileInfo destinationFile)
        {
            return Adler32.CalculateChecksum(destinationFile);
        }

        /// <summary>
        /// Collects ids in request order with duplicates kept, so index i of the result matches
        /// Files[i]. DownloadFiles relies on this to line up sizes and streams.
        /// </summary>
        private static int[] GetFileIds(DownloadFiles message)
        {
            var files = message.Files;
            var ids = new int[files.Count];

            for (var i = 0; i < files.Count; i++)
            {
                ids[i] = files[i].Id;
            }

            return ids;
        }

        /// <summary>
        /// Returns ids and declared sizes as parallel arrays in request order. The sizes tell
        /// StreamHelper where each file ends inside the single uploaded stream.
        /// </summary>
        private static (int[] ids, long[] sizes) GetFileIdsAndSizes(UploadFiles message)
        {
            var files = message.Files;
            var ids = new int[files.Count];
            var sizes = new long[files.Count];

            for (var i = 0; i < files.Count; i++)
            {
                ids[i] = files[i].Id;
                sizes[i] = files[i].Size;
            }

            return (ids, sizes);
        }

        /// <summary>
        /// Writes one versioned upload and decides whether to accept it: a null return means
        /// success, and any other value is the error to report. FileMode.Create truncates and
        /// replaces any earlier bytes for the same id and version, and FileShare.None keeps other
        /// openers out while writing.
        /// </summary>
        private static async ValueTask<RequestResultError> UploadFileAsync(int fileId, int fileVersion, string storage, FileProperties properties, Stream stream)
        {
            var path = GetFilePath(fileId, fileVersion, storage, createDir: true);
            // Keeps a running checksum over exactly the bytes written, fed chunk by chunk so the
            // accept check needs no second read of the file.
            var adler = new Adler32();

            using (var fileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // Pooled buffer. Only the first count bytes of each read are valid, so both the
                // write and the checksum update use count rather than the buffer length.
                var buffer = ArrayBuffers<byte>.Rent(StreamHelper.DefaultBufferSize);
                int count;
                while ((count = await stream.ReadAsync(buffer, 0, StreamHelper.DefaultBufferSize).ConfigureAwait(false)) > 0)
                {
                    await fileStream.WriteAsync(buffer, 0, count).ConfigureAwait(false);
                    adler.Update(buffer.AsSpan(0, count));
                }
                ArrayBuffers<byte>.Return(buffer);
            }

            var destFile = new FileInfo(path);

            // Because && binds tighter than ||, IgnoreChecksum alone accepts the upload. Otherwise
            // both the length on disk and the streamed checksum must equal the declared Size and
            // Checksum; a 10-byte file declared as 11 bytes is rejected even when the checksums
            // agree.
            if (properties.IgnoreChecksum || destFile.Length == properties.Size && adler.Value == properties.Checksum)
            {
                // Timestamps come from the client's properties, not from the time of upload. They
                // are set before the container check, so they stay applied even if that check
                // fails.
                destFile.CreationTimeUtc = properties.CreationTime;
                destFile.LastWriteTimeUtc = properties.LastWriteTime;

                // When the client asked to skip the check, its Checksum is not used and the file
                // is read again to compute one; otherwise the declared value already equals the
                // streamed one.
                var checksum = properties.IgnoreChecksum ? Adler32.CalculateChecksum(destFile) : properties.Checksum;

                // For container uploads, the value to cache is replaced by the checksum stored
                // inside the gzip content. GetFileContainerProperties later serves this value from
                // the same id, version and storage cache slot.
                if (properties is FileContainerProperties containerProperties)
                {
                    checksum = GZipHelper.ReadContentChecksum(path);

                    // On a content mismatch, the content checksum is still recorded for this id,
                    // version and storage, the written file stays on disk, and UploadError is
                    // returned without indexing.
                    if (checksum != containerProperties.ContentChecksum)
                    {
                        FileServerService.Checksums.AddChecksum(fileId, fileVersion, storage, checksum);
                        return RequestResultErrorBuilder.Build(RequestErrorCode.UploadError);
                    }
                }

                // Accepted path: the cache entry is set before indexing, so later property lookups
                // can skip reading the file.
                FileServerService.Checksums.AddChecksum(fileId, fileVersion, storage, checksum);
            }
            else
            {
                // Rejected path: the cache records the checksum of what was actually written, or
                // for containers the embedded content checksum when it can be read. If that read
                // fails, the stream checksum is kept silently. The file itself stays on disk.
                uint actual = adler.Value;
                if (properties is FileContainerProperties)
                {
                    try
                    {
                        actual = GZipHelper.ReadContentChecksum(path);
                    }
                    catch (Exception)
                    {
                    }
                }
                FileServerService.Checksums.AddChecksum(fileId, fileVersion, storage, actual);
                return RequestResultErrorBuilder.Build(RequestErrorCode.UploadError);
            }

            OnFileUploaded(fileId, fileVersion, storage, path);

            return null;
        }

        /// <summary>
        /// Stores a key-addressed file under key_value_files with the same streaming copy as
        /// versioned uploads, but with no size or checksum comparison, no cache entry and no
        /// indexing. It returns null, meaning success, whenever the copy completes.
        /// </summary>
        private static async ValueTask<RequestResultError> UploadKeyFileAsync(string fileKey, string storage, Stream stream)
        {
            var path = GetFilePath(_keyValueFiles, fileKey, storage, createDir: true);
            var adler = new Adler32();

            using (var fileStream = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var buffer = ArrayBuffers<byte>.Rent(StreamHelper.DefaultBufferSize);
                int count;
                while ((count = await stream.ReadAsync(buffer, 0, StreamHelper.DefaultBufferSize).ConfigureAwait(false)) > 0)
                {
                    await fileStream.WriteAsync(buffer, 0, count).ConfigureAwait(false);
                    adler.Update(buffer.AsSpan(0, count));
                }
                ArrayBuffers<byte>.Return(buffer);
            }

            return null;
        }

        /// <summary>
        /// Accepts only protocol version 19. Any other value, higher or lower, sets a
        /// VersionNotSupported error, with 19 passed to the error builder. No token is checked.
        /// </summary>
        public override ValueTask<RequestResult> CheckVersion(int version, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new RequestResult();

            if (version != 19)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.VersionNotSupported, 19);
            }

            return new ValueTask<RequestResult>(result);
        }

        /// <summary>
        /// Lists the configured storage names in configuration order. No token is required.
        /// </summary>
        public override ValueTask<StoragesRequestResult> GetStorages(ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new StoragesRequestResult();

            try
            {
                result.Objects = FileServerService.Config.Storages.Select(s => s.Name).ToList();
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<StoragesRequestResult>(result);
        }

        /// <summary>
        /// Reports the properties of a key-addressed file. A missing file yields a null Value with
        /// no error, unlike GetFileProperties, which reports FileNotFound. On a cache miss, the
        /// properties are built from the file alone and their Checksum is cached under the key and
        /// storage for later calls.
        /// </summary>
        public override ValueTask<FilePropertiesRequestResult> GetFileByKeyProperties(string fileKey, string storage, FileAuthToken authToken, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new FilePropertiesRequestResult();

            try
            {
                ValidateAuthToken(context, authToken, fileKey);

                // Resolved without create, so an unknown storage still throws, while a missing key
                // folder only makes Exists false.
                var fileInfo = new FileInfo(Path.Combine(GetFileFolderPath(_keyValueFiles, storage), fileKey));
                if (fileInfo.Exists)
                {
                    if (FileServerService.Checksums.TryGetChecksum(fileKey, storage, out var checksum))
                    {
                        result.Value = new FileProperties(fileInfo, checksum);
                    }
                    else
                    {
                        result.Value = new FileProperties(fileInfo);
                        FileServerService.Checksums.AddChecksum(fileKey, storage, result.Value.Checksum);
                    }
                }
                else
                {
                    result.Value = null;
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<FilePropertiesRequestResult>(result);
        }

        public override ValueTask<FilePropertiesRequestResult> GetFileProperties(int id, int version, string storage, FileAuthToken authToken, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new FilePropertiesRequestResult();

            try
            {
                // Only the id is verified. Version and storage are not part of the checked bytes,
                // so one token covers every version of the file in any storage.
                ValidateAuthToken(context, authToken, id);

                var fileInfo = new FileInfo(GetFilePath(id, version, storage));

                if (fileInfo.Exists)
                {
                    // A cached value for this id, version and storage is used without reading the
                    // file, so an entry left by an upload or copy skips the full checksum pass.
                    if (FileServerService.Checksums.TryGetChecksum(id, version, storage, out var checksum))
                    {
                        result.Value = new FileProperties(fileInfo, checksum);
                    }
                    else
                    {
                        result.Value = new FileProperties(fileInfo);
                        FileServerService.Checksums.AddChecksum(id, version, storage, result.Value.Checksum);
                    }
                }
                else
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FileNotFound, id);
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<FilePropertiesRequestResult>(result);
        }

        /// <summary>
        /// Works like GetFileProperties but for gzip containers, where the checksum that matters is
        /// that of the packed content. On a cache hit, the cached value is taken as the content
        /// checksum and the outer checksum is reported as 0. On a miss, the content checksum is
        /// read from the gzip data and cached. Both methods use the same id, version and storage
        /// cache key.
        /// </summary>
        public override ValueTask<FilePropertiesRequestResult> GetFileContainerProperties(int id, int version, string storage, FileAuthToken authToken, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new FilePropertiesRequestResult();

            try
            {
                ValidateAuthToken(context, authToken, id);

                var fileInfo = new FileInfo(GetFilePath(id, version, storage));

                if (fileInfo.Exists)
                {
                    if (FileServerService.Checksums.TryGetChecksum(id, version, storage, out var contentChecksum))
                    {
                        result.Value = new FileContainerProperties(fileInfo, checksum: 0)
                        {
                            ContentChecksum = contentChecksum,
                        };
                    }
                    else
                    {
                        contentChecksum = GZipHelper.ReadContentChecksum(fileInfo.FullName);
                        result.Value = new FileContainerProperties(fileInfo)
                        {
                            ContentChecksum = contentChecksum,
                        };
                        FileServerService.Checksums.AddChecksum(id, version, storage, contentChecksum);
                    }
                }
                else
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FileNotFound, id);
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<FilePropertiesRequestResult>(result);
        }

        /// <summary>
        /// Opens the requested version for reading and returns it with its size. The stream is not
        /// disposed here; it goes out with the message. A missing file gives FileNotFound and a
        /// null stream.
        /// </summary>
        public override ValueTask<Message<DownloadFileResult>> DownloadFile(DownloadFile message, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new DownloadFileResult();
            Stream stream = null;

            try
            {
                ValidateAuthToken(context, message.Token, message.Id);

                var fileInfo = new FileInfo(GetFilePath(message.Id, message.Version, message.Storage));

                if (fileInfo.Exists)
                {
                    result.Size = fileInfo.Length;
                    stream = fileInfo.OpenRead();
                }
                else
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FileNotFound, message.Id);
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<Message<DownloadFileResult>>(Message.Create(result, stream));
        }

        /// <summary>
        /// Opens several versions at once and returns them as one concatenated stream whose parts
        /// follow request order. Ids and Sizes tell the client where each file ends. Files are
        /// opened in parallel, but each iteration writes only its own array index, so the order is
        /// kept.
        /// </summary>
        public override ValueTask<Message<DownloadFilesResult>> DownloadFiles(DownloadFiles message, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new DownloadFilesResult();
            Stream stream = null;

            try
            {
                var ids = GetFileIds(message);
                var sizes = new long[ids.Length];
                var streams = new Stream[ids.Length];

                ValidateAuthToken(context, message.Token, ids);

                // For a missing file, the iteration records FileNotFound and calls Break, which
                // stops iterations with higher indexes from starting while lower ones may still
                // run. Exceptions thrown inside the body, including StorageNotFoundException, come
                // out wrapped in AggregateException and so land in the general catch.
                Parallel.For(0, message.Files.Count, (i, s) =>
                {
                    var fileInfo = message.Files[i];
                    var fileInfoStream = new FileInfo(GetFilePath(fileInfo.Id, fileInfo.Version, fileInfo.Storage));

                    if (fileInfoStream.Exists)
                    {
                        sizes[i] = fileInfoStream.Length;
                        streams[i] = fileInfoStream.OpenRead();
                    }
                    else
                    {
                        result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FileNotFound, fileInfo.Id);
                        s.Break();
                    }
                });

                // Ids, sizes and the combined stream are set only when no file was missing;
                // otherwise the client gets just the error and a null stream.
                if (result.Error == null)
                {
                    result.Ids = ids;
                    result.Sizes = sizes;
                    stream = new ConcatenatedStream(streams);
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<Message<DownloadFilesResult>>(Message.Create(result, stream));
        }

        /// <summary>
        /// Batch download by key. Keys whose files do not exist are skipped silently, so Keys and
        /// Sizes list only the files found, in request order, and the client has to match results
        /// by key rather than by position in its request.
        /// </summary>
        public override ValueTask<Message<DownloadFilesByKeysResult>> DownloadFilesByKeys(DownloadFilesByKeys message, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new DownloadFilesByKeysResult();
            Stream stream = null;

            try
            {
                var keys = message.FilesByKeys.Select(k => k.FileKey).ToArray();
                ValidateAuthToken(context, message.Token, keys);

                var existsFiles = new List<FileInfo>();
                var existsKeys = new List<string>();

                foreach (var fileInfo in message.FilesByKeys)
                {
                    var fileInfoStream = new FileInfo(Path.Combine(GetFileFolderPath(_keyValueFiles, fileInfo.Storage), fileInfo.FileKey));
                    if (fileInfoStream.Exists)
                    {
                        existsFiles.Add(fileInfoStream);
                        existsKeys.Add(fileInfo.FileKey);
                    }
                }

                // When none of the keys exist, the result carries no error, no keys and no stream.
                if (existsFiles.Count == 0)
                {
                    return new ValueTask<Message<DownloadFilesByKeysResult>>(Message.Create(result, (Stream)null));
                }

                var sizes = new long[existsKeys.Count];
                var streams = new Stream[existsKeys.Count];

                // Existence has already been checked, so this parallel pass only reads lengths and
                // opens streams, each at its own index.
                Parallel.For(0, existsFiles.Count, (i, s) =>
                {
                    var fileInfoStream = existsFiles[i];
                    sizes[i] = fileInfoStream.Length;
                    streams[i] = fileInfoStream.OpenRead();
                });

                if (result.Error == null)
                {
                    result.Keys = existsKeys.ToArray();
                    result.Sizes = sizes;
                    stream = new ConcatenatedStream(streams);
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<Message<DownloadFilesByKeysResult>>(Message.Create(result, stream));
        }

        /// <summary>
        /// Single-key download. A missing file is not an error but a Size of 0 with a null stream,
        /// while an existing empty file gives Size 0 with an open stream.
        /// </summary>
        public override ValueTask<Message<DownloadFileResult>> DownloadFileByKey(DownloadFileByKey message, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new DownloadFileResult();
            Stream stream = null;

            try
            {
                ValidateAuthToken(context, message.Token, message.FileKey);

                var fileInfo = new FileInfo(Path.Combine(GetFileFolderPath(_keyValueFiles, message.Storage), message.FileKey));

                if (fileInfo.Exists)
                {
                    result.Size = fileInfo.Length;
                    stream = fileInfo.OpenRead();
                }
                else
                {
                    result.Size = 0;
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<Message<DownloadFileResult>>(Message.Create(result, stream));
        }

        /// <summary>
        /// Verifies the token over the id, then streams the request body straight to disk through
        /// UploadFileAsync. A null error from it means the version was stored, cached and sent to
        /// indexing.
        /// </summary>
        public override async ValueTask<UploadFileResult> UploadFile(UploadFile message, Stream stream, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);
            var result = new UploadFileResult();

            try
            {
                ValidateAuthToken(context, message.Token, message.Id);

                result.Error = await UploadFileAsync(message.Id, message.Version, message.Storage, message.Properties, stream).ConfigureAwait(false);
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return result;
        }

        /// <summary>
        /// Batch upload in one stream: ReadStreamsAsync splits the body into per-file streams using
        /// the declared sizes, and the files are stored one after another in request order. The
        /// first failure stops the loop and becomes the returned error; files stored before it stay
        /// stored.
        /// </summary>
        public override async ValueTask<UploadFileResult> UploadFiles(UploadFiles message, Stream stream, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new UploadFileResult();

            try
            {
                var (ids, sizes) = GetFileIdsAndSizes(message);
                ValidateAuthToken(context, message.Token, ids);

                var streams = await StreamHelper.ReadStreamsAsync(stream, sizes, 262144, context.CancellationToken).ConfigureAwait(false);

                // Bounded by the number of streams read, which are paired with message.Files by
                // index.
                for (var i = 0; i < streams.Count; i++)
                {
                    var file = message.Files[i];
                    var s = streams[i];

                    // Rewinding makes the copy start at the first byte of the part, wherever the
                    // earlier read left the position.
                    if (s.CanSeek)
                    {
                        s.Seek(0, SeekOrigin.Begin);
                    }

                    result.Error = await UploadFileAsync(file.Id, file.Version, file.Storage, file.Properties, s).ConfigureAwait(false);
                    if (result.Error != null)
                    {
                        break;
                    }
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return result;
        }

        /// <summary>
        /// Key uploads are verified over the key's UTF-8 bytes and stored with no checksum check
        /// and no indexing.
        /// </summary>
        public override async ValueTask<UploadFileResult> UploadFileByKey(UploadFileByKey message, Stream stream, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);
            var result = new UploadFileResult();

            try
            {
                ValidateAuthToken(context, message.Token, message.FileKey);
                result.Error = await UploadKeyFileAsync(message.FileKey, message.Storage, stream).ConfigureAwait(false);
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return result;
        }

        /// <summary>
        /// Deletes the id's whole folder, which removes every version in that storage at once.
        /// Value is true only when the folder existed; a missing folder leaves Value unset and
        /// reports no error.
        /// </summary>
        public override ValueTask<BooleanRequestResult> ClearFileHistory(int id, string storage, FileAuthToken authToken, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new BooleanRequestResult();

            try
            {
                ValidateAuthToken(context, authToken, id);

                var directoryInfo = new DirectoryInfo(GetFileFolderPath(id, storage));

                if (directoryInfo.Exists)
                {
                    FileSystemHelper.DeleteDirectoryRecursively(directoryInfo);
                    result.Value = true;
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<BooleanRequestResult>(result);
        }

        /// <summary>
        /// Deletes one version; the token covers only the id. DeleteFileVersionCore returns true
        /// even when the version did not exist, so Value reports that the call completed, not that
        /// something was removed.
        /// </summary>
        public override ValueTask<BooleanRequestResult> DeleteFileVersion(int id, int version, string storage, FileAuthToken authToken, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new BooleanRequestResult();

            try
            {
                ValidateAuthToken(context, authToken, id);

                result.Value = DeleteFileVersionCore(id, version, storage, context);
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<BooleanRequestResult>(result);
        }

        /// <summary>
        /// Deletes many versions in one storage, verified over the (id, version) pairs. Value holds
        /// the result of the last deletion. An exception stops the loop, with earlier deletions
        /// already done, and an empty collection leaves Value unset.
        /// </summary>
        public override ValueTask<BooleanRequestResult> DeleteFilesVersions(IReadOnlyCollection<ObjectVersion> idsWithVersion, string storage, FileAuthToken authToken, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new BooleanRequestResult();

            try
            {
                ValidateAuthToken(context, authToken, idsWithVersion);

                foreach (var file in idsWithVersion)
                {
                    result.Value = DeleteFileVersionCore(file.ObjectId, file.Version, storage, context);
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<BooleanRequestResult>(result);
        }

        /// <summary>
        /// Removes the version file and then, if the id folder is left empty, the folder as well,
        /// so an id with no versions left has no folder behind it. Nothing happens when the file is
        /// absent.
        /// </summary>
        private static bool DeleteFileVersionCore(int id, int version, string storage, ServerCallContext context)
        {
            var fileInfo = new FileInfo(GetFilePath(id, version, storage));

            if (fileInfo.Exists)
            {
                FileSystemHelper.DeleteFile(fileInfo);

                var directoryInfo = new DirectoryInfo(GetFileFolderPath(id, storage));

                if (directoryInfo.Exists && directoryInfo.IsEmpty())
                {
                    FileSystemHelper.DeleteDirectory(directoryInfo);
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike the versioned delete, Value here shows whether a file was actually removed: true
        /// when the key's file existed, false otherwise.
        /// </summary>
        public override ValueTask<BooleanRequestResult> DeleteFileByKey(string fileKey, string storage, FileAuthToken authToken, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new BooleanRequestResult();

            try
            {
                ValidateAuthToken(context, authToken, fileKey);

                result.Value = DeleteFileByKeyCore(fileKey, storage);
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<BooleanRequestResult>(result);
        }

        private static bool DeleteFileByKeyCore(string fileKey, string storage)
        {
            var fileInfo = new FileInfo(Path.Combine(GetFileFolderPath(_keyValueFiles, storage), fileKey));

            if (fileInfo.Exists)
            {
                FileSystemHelper.DeleteFile(fileInfo);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Copies one version from one storage to another and checks the copy against the source
        /// checksum, taken from the cache or computed from the source file. Storage names that are
        /// equal ignoring case count as the same storage, and the call then returns success without
        /// copying, even though storage lookup matches names with exact case.
        /// </summary>
        public override ValueTask<CopyFileVersionResultMessage> CopyFileVersion(CopyFileVersionMessage message, ServerCallContext context)
        {
            using var session = new RequestMethodSession(context);

            var result = new CopyFileVersionResultMessage();

            try
            {
                ValidateAuthToken(context, message.Token, message.Id);

                if (string.Equals(message.SourceStorage, message.DestinationeStorage, StringComparison.OrdinalIgnoreCase))
                {
                    return new ValueTask<CopyFileVersionResultMessage>(result);
                }

                var sourceFile = new FileInfo(GetFilePath(message.Id, message.Version, message.SourceStorage));

                if (!sourceFile.Exists)
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.FileNotFound, message.Id);
                    return new ValueTask<CopyFileVersionResultMessage>(result);
                }

                if (!FileServerService.Checksums.TryGetChecksum(message.Id, message.Version, message.SourceStorage, out var checksum))
                {
                    checksum = CalculateChecksum(sourceFile);
                }

                // createDir makes the id folder in the destination storage, and CopyTo with
                // overwrite set replaces any copy already there.
                var destinationeFileName = GetFilePath(message.Id, message.Version, message.DestinationeStorage, createDir: true);
                var resultStream = sourceFile.CopyTo(destinationeFileName, true);
                var calculatedChecksum = CalculateChecksum(resultStream);

                // The copy is accepted only when its length and recomputed checksum match the
                // source; the destination then takes the source's timestamps and gets its own
                // cache entry. On a mismatch, UploadError is returned and the copied file stays in
                // the destination storage.
                if (sourceFile.Length == resultStream.Length && checksum == calculatedChecksum)
                {
                    CopyTimestampProperties(sourceFile, resultStream);
                    FileServerService.Checksums.AddChecksum(message.Id, message.Version, message.DestinationeStorage, calculatedChecksum);
                }
                else
                {
                    result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.UploadError);
                }
            }
            catch (StorageNotFoundException error)
            {
                result.Error = RequestResultErrorBuilder.Build(RequestErrorCode.StorageNotFound, error.StorageName);
            }
            catch (Exception error)
            {
                result.Error = RequestResultErrorBuilder.Build(session.Method, error);
            }

            return new ValueTask<CopyFileVersionResultMessage>(result);
        }
    }
}
