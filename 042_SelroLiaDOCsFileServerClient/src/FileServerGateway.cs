using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.FileServerClient
{
    /// <summary>
    /// Derived classes supply the transport, the timeout and server metadata. This class keeps the
    /// working copies, read-only flags and locking consistent around those calls.
    /// </summary>
    public abstract class FileServerGateway
    {
        #region Properties
        /// <summary>
        /// Доступ к интерфейсу обратных вызовов.
        /// </summary>
        public IFileServerCallback Callback { get; }
        #endregion
        
        #region Constructor
        protected FileServerGateway(IFileServerCallback callback)
        {
            // UNC paths skip the drive check. Otherwise only fixed or network drives are accepted
            // as the working folder, and anything else (removable, optical, RAM) throws at
            // construction.
            if (!String.IsNullOrEmpty(callback.WorkingFolder) && !callback.WorkingFolder.StartsWith(@"\\"))
            {
                DriveInfo drivInfo = new DriveInfo(callback.WorkingFolder);
                if (drivInfo.DriveType != DriveType.Fixed && drivInfo.DriveType != DriveType.Network)
                    throw new InvalidOperationException(String.Format(Messages.DiskCanNotBeUsedForTheWorkingDirectory, drivInfo.Name));
            }
            // The callback is stored only after the drive check passes, so an unusable working
            // folder never produces an instance.
            Callback  = callback;
        }
        #endregion

        #region Create File Methods
        /// <summary>
        /// Создание файла в папке для работы с файлами на основе шаблона и возвращение его пути.
        /// </summary>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="templatePath"> Путь к файлу, на основе которого создается новый файл (шаблон). </param>
        /// <returns> Путь к созданному файлу. </returns>
        public string CreateFile(string fileName, string templatePath)
        {
            // The copied flag is discarded; callers of this overload get only the path.
            bool copied;
            return CreateFile(fileName, templatePath, out copied);
        }

        /// <summary>
        /// Создание файла в папке для работы с файлами на основе шаблона и возвращение его пути.
        /// </summary>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="templatePath"> Путь к файлу, на основе которого создается новый файл (шаблон). </param>
        /// <param name="copied">  </param>
        /// <returns> Путь к созданному файлу. </returns>
        public string CreateFile(string fileName, string templatePath, out bool copied)
        {
            copied = false;
            // The working subdirectory is created when missing, and the file name must resolve
            // inside the working folder.
            string filePath = MakePath(Callback.WorkingFolder, fileName, true);
            if (!String.IsNullOrWhiteSpace(templatePath))
            {
                // The template is opened through its long-path form so it can be compared with the
                // target.
                FileInfo templateFile = new FileInfo(PathHelper.GetLongPath(templatePath));
                FileInfo sourceFile = new FileInfo(filePath);
                if (sourceFile.Exists)
                {
                    // When the template already is the target file there is nothing to copy, and
                    // copied stays false.
                    if (PathHelper.IsLongPathEquals(templateFile.FullName, sourceFile.FullName))
                        return filePath;
                    // A refused overwrite returns the existing path unchanged, with copied false.
                    if (!Callback.CanOverwriteFile(filePath))
                        return filePath;
                    // The read-only flag is cleared so that CopyTo with overwrite can replace the
                    // file.
                    if (sourceFile.IsReadOnly)
                        sourceFile.IsReadOnly = false;
                }
                // This repeats the equality test for the case where the target did not exist yet.
                if (!PathHelper.IsLongPathEquals(templateFile.FullName, sourceFile.FullName))
                {
                    templateFile.CopyTo(filePath, true);
                    copied = true;
                    sourceFile.Refresh();
                    // The copy inherits the template's attributes, so a read-only template would
                    // leave a read-only working file.
                    if (sourceFile.IsReadOnly)
                        sourceFile.IsReadOnly = false;
                }
            }

            return filePath;
        }

        /// <summary>
        /// Создание файла в папке для работы с файлами на основе массива байт и возвращение его пути.
        /// </summary>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="bytes"> Байты содержащие информацию о файле. </param>
        /// <returns> Путь к созданному файлу. </returns>
        public string CreateFile(string fileName, byte[] bytes)
        {
            // A null array is rejected before any file is touched.
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            string filePath = MakePath(Callback.WorkingFolder, fileName, true);
            FileInfo file = new FileInfo(filePath);
            // A refused overwrite leaves the file untouched and still returns its path.
            if (file.Exists)
            {
                if (!Callback.CanOverwriteFile(filePath))
                    return filePath;
                if (file.IsReadOnly)
                    file.IsReadOnly = false;
            }

            File.WriteAllBytes(filePath, bytes);
            return filePath;
        }

        /// <summary>
        /// Создание файла в папке для работы с файлами на основе потока и возвращение его пути.
        /// </summary>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="stream"> Поток содержащий информацию о файле. </param>
        /// <returns> Путь к созданному файлу. </returns>
        public string CreateFile(string fileName, Stream stream)
        {
            string filePath = MakePath(Callback.WorkingFolder, fileName, true);
            // Existing files are handled as in the byte-array overload: ask before overwriting and
            // clear the read-only flag.
            FileInfo file = new FileInfo(filePath);
            if (file.Exists)
            {
                if (!Callback.CanOverwriteFile(filePath))
                    return filePath;
                if (file.IsReadOnly)
                    file.IsReadOnly = false;
            }
            
            // FileMode.Create truncates an existing file. The source stream is read from its
            // current position until Read returns 0.
            using (FileStream workingFile = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                var buffer = ArrayBuffers<byte>.Rent(StreamHelper.LargeBufferSize);
                int readCount;
                do
                {
                    readCount = stream.Read(buffer, 0, StreamHelper.LargeBufferSize);
                    // The final read of 0 bytes writes nothing, so the loop ends after one empty
                    // pass.
                    workingFile.Write(buffer, 0, readCount);
                }
                while(readCount > 0);
                ArrayBuffers<byte>.Return(buffer);
                return filePath;
            }
        }

        /// <summary>
        /// Создает контейнер файлов.
        /// </summary>
        /// <param name="fileContainerName">Имя контейнера файлов.</param>
        /// <param name="sourcePath">Путь к копируемой папке.</param>
        /// <param name="copied"></param>
        /// <returns>Путь к созданному контейнеру.</returns>
        public string CreateFileContainer(string fileContainerName, string sourcePath, out bool copied)
        {
            copied = false;
            string temp = fileContainerName;
            // A trailing separator makes MakePath treat the name as a directory and create the
            // container directory itself. Indexing the last character throws for an empty name.
            if (fileContainerName[fileContainerName.Length - 1] != Path.DirectorySeparatorChar)
            {
                temp = fileContainerName + Path.DirectorySeparatorChar;
            }
            var filePath = MakePath(Path.Combine(Callback.WorkingFolder, temp), string.Empty, true);
            // Both sides are long paths, so the equality check compares like with like.
            sourcePath = PathHelper.GetLongPath(sourcePath);
            // When the source is already the container, nothing is copied and copied stays false.
            if (PathHelper.IsLongPathEquals(sourcePath, filePath))
                return filePath;
            // The callback is asked only when the container already has entries. An empty
            // container is reused silently.
            if (Directory.GetFileSystemEntries(filePath).Length != 0)
            {
                if (!Callback.CanOverwriteFile(filePath))
                    return filePath;
            }
            // The container is emptied, but the directory itself is kept.
            string[] temporaryFiles = Directory.GetFiles(filePath, "*.*", SearchOption.TopDirectoryOnly);
            foreach (string temporaryFile in temporaryFiles)
            {
                File.Delete(temporaryFile);
            }
            string[] temporaryDirectories = Directory.GetDirectories(filePath, "*", SearchOption.TopDirectoryOnly);
            foreach (string temporaryDirectory in temporaryDirectories)
            {
                Directory.Delete(temporaryDirectory, true);
            }
            copied = true;
            // Directories are created before files, so every File.Copy target folder exists. Each
            // path is mapped by replacing the source prefix with the container path.
            string[] directories = Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories);
            foreach (string directory in directories)
            {
                // The prefix replacement assumes every enumerated path starts with the long-path
                // form of the source.
                Directory.CreateDirectory(directory.Replace(sourcePath, filePath));
            }
            string[] files = Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories);
            foreach (string file in files)
            {
                // No overwrite is requested, which works because the container was emptied above.
                File.Copy(file, file.Replace(sourcePath, filePath));
            }

            return filePath;
        }

        #endregion

        #region Load Methods
        /// <summary>
        /// Загрузка последней версии файла в папку для работы с файлами.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="isActual"></param>
        /// <returns> Путь к файлу с текущей версией. </returns>
        public string GetHeadRevision(string storage, int fileId, string fileName, int version, bool isActual)
        {
            // The single-file fetch does not assume a checkout; the callback decides.
            return GetHeadRevision(storage, fileId, fileName, version, false, isActual);
        }

        /// <summary>
        /// Загрузка последней версии файла в папку для работы с файлами.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="isActual"></param>
        /// <param name="token"></param>
        /// <returns> Путь к файлу с текущей версией. </returns>
        public ValueTask<string> GetHeadRevisionAsync(string storage, int fileId, string fileName, int version, bool isActual, CancellationToken token)
        {
            // Without a checkout assumption, the callback decides whether the local copy can be
            // used as it stands.
            return GetHeadRevisionAsync(storage, fileId, fileName, version, false, isActual, token);
        }

        /// <summary>
        /// Получение Stream'а из файлового сервера
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public Stream GetFileAsStream(FileLoadParameters parameters)
        {
            // The lock name combines the client view and the file id, so every operation on the
            // same file in the same view, across processes, is serialised.
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, parameters.FileId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                try
                {
                    return DownloadFileAsStream(parameters);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Получение Stream'а из файлового сервера
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async ValueTask<Stream> GetFileAsStreamAsync(FileLoadParameters parameters, CancellationToken token)
        {
            // The caller's token is replaced by one linked to the server timeout, so the download
            // stops at whichever limit is reached first.
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                return await DownloadFileAsStreamAsync(parameters, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Получение Stream'ов из файлового сервера
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public Dictionary<int, Stream> GetFilesAsStream(List<FileLoadParameters> parameters)
        {
            // Batch locks carry an "_m" suffix and are keyed by the first element only. They do
            // not collide with single-file locks, and an empty list throws at parameters[0].
            using (var mutex = new Mutex(false, string.Format("SelroLiaDOCsFileLock_{0}_{1}_m", Callback.ClientViewId, parameters[0].FileId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                try
                {
                    return DownloadFilesAsStream(parameters);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Получение Stream'ов из файлового сервера
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async ValueTask<Dictionary<int, Stream>> GetFilesAsStreamAsync(List<FileLoadParameters> parameters, CancellationToken token)
        {
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            // The linked token covers the whole batch download.
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                return await DownloadFilesAsStreamAsync(parameters, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Получение Stream'ов из файлового сервера
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public Dictionary<string, Stream> GetFilesByKeysAsStream(List<FileByKeyLoadParameters> parameters)
        {
            // The lock is keyed by the first file key, with the same "_m" suffix used for batches.
            // An empty list throws here.
            using (var mutex = new Mutex(false, string.Format("SelroLiaDOCsFileLock_{0}_{1}_m", Callback.ClientViewId, parameters[0].FileKey)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                try
                {
                    return DownloadFilesByKeysAsStream(parameters);
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Получение Stream'ов из файлового сервера
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public async ValueTask<Dictionary<string, Stream>> GetFilesByKeysAsStreamAsync(List<FileByKeyLoadParameters> parameters, CancellationToken token)
        {
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            // The linked token covers the whole download by keys.
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                return await DownloadFilesByKeysAsStreamAsync(parameters, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Загрузка последней версии файла по ключу к файловому серверу в папку для работы с файлами.
        /// </summary>
        /// <param name="storage">Хранилище.</param>
        /// <param name="fileKey">Ключ файла.</param>
        /// <param name="filePath"> Путь файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <returns>Путь к файлу с текущей версией.</returns>
        public string GetFileByKeyHeadRevision(string storage, string fileKey, string filePath, string fileName)
        {
            // This is locked per file key, separately from id-based locks.
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileKey)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                try
                {
                    var serverVersion = GetServerFileByKeyProperties(fileKey, storage);
                    // A null property set means the key is unknown to the server, and an empty
                    // string is returned without touching the disk.
                    if (serverVersion == null)
                    {
                        return string.Empty;
                    }
                    // The existing copy is kept when it matches the server.
                    if (File.Exists(filePath))
                    {
                        if (CompareFileProperties(filePath, serverVersion))
                        {
                            return filePath;
                        }
                    }
                    // The download writes straight to filePath, with no temporary file, and then
                    // stamps the server times on it. An empty string signals a failed download.
                    if (DownloadFileByKey(filePath, storage, fileKey, fileName))
                    {
                        var fileInfo = new FileInfo(filePath);

                        fileInfo.Refresh();
                        // The server times are stamped onto the file so the next comparison
                        // matches.
                        fileInfo.CreationTimeUtc = serverVersion.CreationTime;
                        fileInfo.LastWriteTimeUtc = serverVersion.LastWriteTime;
                        return filePath;
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// This is the core update routine for a single file. It leaves a checked-out local copy
        /// alone and returns early when the local copy already matches the server. Otherwise it
        /// downloads into a temporary file, replaces the working copy, and stamps the server's
        /// times on it, so the next comparison succeeds without a download. The read-only flag ends
        /// up mirroring the checkout state.
        /// </summary>
        private string GetHeadRevision(string storage, int fileId, string fileName, int version, bool checkedOut, bool isActual)
        {
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                string workingPath = fileName;
                try
                {
                    workingPath = MakePath(Callback.WorkingFolder, fileName, true);
                    var workingFile = new FileInfo(workingPath);
                    if (!checkedOut)
                    {
                        bool useCache;
                        // When the file is checked out and a local copy exists, or the callback
                        // says to use the cache, local edits take priority. The method returns
                        // without contacting the server.
                        checkedOut = Callback.IsCheckedOut(fileId, out useCache);
                        if (checkedOut && (workingFile.Exists || useCache))
                        {
                            return workingPath;
                        }
                    }
                    // On a web server, a copy that is not checked out is kept under ActualFolder
                    // instead of the working folder.
                    if (!checkedOut && Callback.IsWebServer)
                        workingPath = MakePath(Callback.ActualFolder, fileName, true);

                    var serverVersion = GetServerFileProperties(storage, fileId, fileName, version, false, isActual);
                    // The existing copy is kept when it matches the server.
                    if (File.Exists(workingPath))
                    {
                        if (CompareFileProperties(workingPath, serverVersion))
                        {
                            return workingPath;
                        }
                    }

                    // The download goes to a temporary file first. The existing working copy is
                    // deleted only after the download has succeeded, so a failed transfer leaves
                    // the old copy in place.
                    string tempPath = GetTempFilePath(workingPath);
                    try
                    {
                        if (DownloadFile(tempPath, storage, fileId, fileName, version, isActual))
                        {
                            if (workingFile.Exists)
                            {
                                // The read-only flag is cleared so that Delete can remove the old
                                // copy.
                                workingFile.IsReadOnly = false;
                                workingFile.Delete();
                            }
                            // The temporary file is renamed onto the working path, which is on the
                            // same volume.
                            File.Move(tempPath, workingPath);
                            workingFile.Refresh();
                            // The server's creation and write times are copied onto the file.
                            // CompareFileProperties relies on the write time, so skipping this
                            // would force a fresh download on every call.
                            workingFile.CreationTimeUtc = serverVersion.CreationTime;
                            workingFile.LastWriteTimeUtc = serverVersion.LastWriteTime;
                        }
                        else
                        {
                            throw new FileDownloadErrorException();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure in the replace step, including a false result from
                        // DownloadFile, surfaces as an IOException naming the file, with the cause
                        // kept as the inner exception.
                        throw new IOException(String.Format(Messages.UnableToUpdateFile, fileName), ex);
                    }
                    finally
                    {
                        // After a successful move the temporary file no longer exists, so this
                        // check only removes leftovers from a failed download.
                        if (File.Exists(tempPath))
                        {
                            File.Delete(tempPath);
                        }
                    }
                    workingFile.Refresh();
                    // The attribute is written only when it disagrees with the checkout state. The
                    // copy becomes writable when checked out and read-only otherwise.
                    if (workingFile.IsReadOnly == checkedOut)
                        workingFile.IsReadOnly = !checkedOut;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
                return workingPath;
            }
        }

        /// <summary>
        /// This async variant takes no system lock. Instead, the server timeout and the caller's
        /// token are linked, so the whole operation is cancelled when either one fires.
        /// </summary>
        private async ValueTask<string> GetHeadRevisionAsync(string storage, int fileId, string fileName, int version, bool checkedOut, bool isActual, CancellationToken token)
        {
            // The timeout request itself uses only the caller's token.
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                var workingPath = fileName;
                workingPath = MakePath(Callback.WorkingFolder, fileName, true);
                var workingFile = new FileInfo(workingPath);
                if (!checkedOut)
                {
                    bool useCache;
                    // A checked-out file with a local copy or a cache flag is returned without
                    // contacting the server.
                    checkedOut = Callback.IsCheckedOut(fileId, out useCache);
                    if (checkedOut && (workingFile.Exists || useCache))
                    {
                        return workingPath;
                    }
                }

                // On a web server, a copy that is not checked out goes under ActualFolder.
                if (!checkedOut && Callback.IsWebServer)
                    workingPath = MakePath(Callback.ActualFolder, fileName, true);

                var serverVersion = await GetServerFilePropertiesAsync(storage, fileId, fileName, version, false, isActual, token).ConfigureAwait(false);
                // The existing copy is kept when it matches the server.
                if (File.Exists(workingPath))
                {
                    if (CompareFileProperties(workingPath, serverVersion))
                    {
                        return workingPath;
                    }
                }

                string tempPath = GetTempFilePath(workingPath);
                try
                {
                    if (await DownloadFileAsync(tempPath, storage, fileId, fileName, version, isActual, token).ConfigureAwait(false))
                    {
                        if (workingFile.Exists)
                        {
                            // The read-only flag is cleared so that Delete can remove the old
                            // copy.
                            workingFile.IsReadOnly = false;
                            workingFile.Delete();
                        }
                        // The working copy is replaced only after a successful download.
                        File.Move(tempPath, workingPath);
                        workingFile.Refresh();
                        // The server times are stamped onto the file so the next comparison
                        // matches.
                        workingFile.CreationTimeUtc = serverVersion.CreationTime;
                        workingFile.LastWriteTimeUtc = serverVersion.LastWriteTime;
                    }
                    else
                    {
                        throw new FileDownloadErrorException();
                    }
                }
                finally
                {
                    // The temporary file is removed when the download or the move failed.
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                workingFile.Refresh();
                // The flag is written only when it differs: writable when checked out, read-only
                // otherwise.
                if (workingFile.IsReadOnly == checkedOut)
                    workingFile.IsReadOnly = !checkedOut;
                return workingPath;
            }
        }

        /// <summary>
        /// Загрузка последней версии файла (контейнера файлов) по идентификатору в папку для работы с файлами и распаковка загруженного файла.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <returns> Путь к файлу с текущей версией. </returns>
        public string GetHeadRevisionAndUnpack(string storage, int fileId, string fileName, int version)
        {
            // A container fetch without a checkout, always for the actual version.
            return GetHeadRevisionAndUnpack(storage, fileId, fileName, version, false, true);
        }

        /// <summary>
        /// Загрузка последней версии файла (контейнера файлов) по идентификатору в папку для работы с файлами и распаковка загруженного файла. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="token"></param>
        /// <returns> Путь к файлу с текущей версией. </returns>
        public ValueTask<string> GetHeadRevisionAndUnpackAsync(string storage, int fileId, string fileName, int version, CancellationToken token)
        {
            // As with the synchronous variant, the container is fetched without a checkout
            // assumption and for the actual version.
            return GetHeadRevisionAndUnpackAsync(storage, fileId, fileName, version, false, true, token);
        }

        /// <summary>
        /// This is the container counterpart of GetHeadRevision. The server returns a gzip archive,
        /// which is unpacked into the container's working directory. The directory's contents are
        /// cleared first, so files removed on the server do not linger locally.
        /// </summary>
        private string GetHeadRevisionAndUnpack(string storage, int fileContainerId, string fileContainerName, int version, bool checkedOut, bool isActual)
        {
            using (var mutex = new Mutex(false, string.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileContainerId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                var workingPath = fileContainerName;
                // A non-empty file name part means the name has no trailing separator. One is
                // added so the result denotes a directory.
                if (!string.IsNullOrEmpty(Path.GetFileName(fileContainerName)))
                {
                    workingPath = fileContainerName + Path.DirectorySeparatorChar;
                }
                try
                {
                    workingPath = MakePath(Callback.WorkingFolder, workingPath, false);
                    var workingDirectory = new DirectoryInfo(workingPath);
                    if (!checkedOut)
                    {
                        bool useCache;
                        // A checked-out container with a local directory or a cache flag is
                        // returned without contacting the server.
                        checkedOut = Callback.IsCheckedOut(fileContainerId, out useCache);
                        if (checkedOut && (workingDirectory.Exists || useCache))
                        {
                            return workingPath;
                        }
                    }
                    // With isContainer set, the server properties are expected to be
                    // FileContainerProperties, which carry the content checksum.
                    var serverVersion = (FileContainerProperties)GetServerFileProperties(storage, fileContainerId, fileContainerName, version, true, isActual);
                    // The existing container is kept when its checksum matches the server.
                    if (workingDirectory.Exists)
                    {
                        if (CompareFileContainerProperties(workingPath, serverVersion))
                        {
                            return workingPath;
                        }
                    }

                    string tempPath = GetTempFilePath(workingPath);
                    try
                    {
                        // Only the contents are removed; the directory itself stays. This happens
                        // before the download, so a failed download leaves the container empty
                        // rather than stale.
                        if (workingDirectory.Exists)
                        {
                            foreach (FileInfo fileinfo in workingDirectory.EnumerateFiles())
                            {
                                // Existing files are removed so that the unpacked archive defines
                                // the container contents.
                                fileinfo.Delete();
                            }
                            foreach (DirectoryInfo directoryInfo in workingDirectory.EnumerateDirectories())
                            {
                                // Subdirectories are removed recursively.
                                directoryInfo.Delete(true);
                            }
                        }
                        if (DownloadFile(tempPath, storage, fileContainerId, fileContainerName, version, isActual))
                        {
                            // The archive is unpacked into the cleared working directory. The
                            // temporary file is removed in the finally block below.
                            GZipHelper.DecompressToDirectory(tempPath, workingPath);
                        }
                        else
                        {
                            throw new FileDownloadErrorException();
                        }
                    }
                    finally
                    {
                        // The temporary archive is removed after unpacking or on failure.
                        if (File.Exists(tempPath))
                        {
                            File.Delete(tempPath);
                        }
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
                return workingPath;
            }
        }

        private async ValueTask<string> GetHeadRevisionAndUnpackAsync(string storage, int fileContainerId, string fileContainerName, int version, bool checkedOut, bool isActual, CancellationToken token)
        {
            // The timeout is fetched first, and it also bounds the download and unpack.
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                var workingPath = fileContainerName;
                if (!string.IsNullOrEmpty(Path.GetFileName(fileContainerName)))
                {
                    workingPath = fileContainerName + Path.DirectorySeparatorChar;
                }
                workingPath = MakePath(Callback.WorkingFolder, workingPath, false);
                var workingDirectory = new DirectoryInfo(workingPath);
                if (!checkedOut)
                {
                    bool useCache;
                    // A checked-out container with a local directory or a cache flag is returned
                    // without contacting the server.
                    checkedOut = Callback.IsCheckedOut(fileContainerId, out useCache);
                    if (checkedOut && (workingDirectory.Exists || useCache))
                    {
                        return workingPath;
                    }
                }
                var serverVersion = (FileContainerProperties)await GetServerFilePropertiesAsync(storage, fileContainerId, fileContainerName, version, true, isActual, token).ConfigureAwait(false);
                // The existing container is kept when its checksum matches the server.
                if (workingDirectory.Exists)
                {
                    if (CompareFileContainerProperties(workingPath, serverVersion))
                    {
                        return workingPath;
                    }
                }

                // The temporary archive sits beside the container directory, so unpacking into
                // that directory cannot overwrite it.
                string tempPath = GetTempFilePath(workingPath);
                try
                {
                    if (workingDirectory.Exists)
                    {
                        // Existing files are removed so that the unpacked archive defines the
                        // container contents.
                        foreach (FileInfo fileinfo in workingDirectory.EnumerateFiles())
                        {
                            fileinfo.Delete();
                        }
                        // Subdirectories are removed recursively.
                        foreach (DirectoryInfo directoryInfo in workingDirectory.EnumerateDirectories())
                        {
                            directoryInfo.Delete(true);
                        }
                    }
                    if (await DownloadFileAsync(tempPath, storage, fileContainerId, fileContainerName, version, isActual, token).ConfigureAwait(false))
                    {
                        // The archive is unpacked into the cleared working directory.
                        GZipHelper.DecompressToDirectory(tempPath, workingPath);
                    }
                    else
                    {
                        throw new FileDownloadErrorException();
                    }
                }
                finally
                {
                    if (File.Exists(tempPath))
                    {
                        // The temporary archive is removed whether or not unpacking succeeded.
                        File.Delete(tempPath);
                    }
                }
                return workingPath;
            }
        }
        #endregion

        #region GetFile 

        /// <summary>
        /// Получение указанной версии файла
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="fileId"></param>
        /// <param name="version"></param>
        /// <param name="destinationPath"></param>
        public void GetFileVersion(string storage, int fileId, int version, string destinationPath, bool isActual)
        {
            // The destination must be rooted. It is passed as both the target path and the file
            // name.
            if (!Path.IsPathRooted(destinationPath))
                throw new ArgumentException();

            // The long-path form lets destinations beyond the classic path limit be written.
            destinationPath = PathHelper.GetLongPath(destinationPath);
            if (!DownloadFile(destinationPath, storage, fileId, destinationPath, version, isActual))
                throw new FileDownloadErrorException();
        }

        /// <summary>
        /// Получение указанной версии файла
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="fileId"></param>
        /// <param name="version"></param>
        /// <param name="destinationPath"></param>
        public async ValueTask GetFileVersionAsync(string storage, int fileId, int version, string destinationPath, bool isActual, CancellationToken token)
        {
            if (!Path.IsPathRooted(destinationPath))
                throw new ArgumentException();

            // The long-path form lets destinations beyond the classic path limit be written.
            destinationPath = PathHelper.GetLongPath(destinationPath);
            if (!await DownloadFileAsync(destinationPath, storage, fileId, destinationPath, version, isActual, token).ConfigureAwait(false))
                throw new FileDownloadErrorException();
        }

        #endregion

        #region Check In/Out methods
        /// <summary>
        /// Захватывает файл и возвращает его путь в локальной папке.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла передаваемого на сервер файлов. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> </param>
        /// <returns> Путь к файлу. </returns>
        public string CheckOut(string storage, int fileId, string fileName, int version)
        {
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                string workingPath;
                try
                {
                    // With five arguments this resolves to the public overload, which passes
                    // isActual as true. The same named mutex is taken again inside it. A Windows
                    // named mutex is recursive for the thread that owns it, so the nested wait
                    // does not block.
                    workingPath = GetHeadRevision(storage, fileId, fileName, version, true);
                    var workingFile = new FileInfo(workingPath);
                    // A missing copy after the fetch means the checkout cannot proceed.
                    if (!workingFile.Exists)
                    {
                        throw new FileNotFoundException(Messages.UnableToCheckOutFile, workingPath);
                    }

                    // A checked-out copy must be editable. The head revision arrives read-only
                    // when the file was not yet marked as checked out.
                    workingFile.IsReadOnly = false;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
                return workingPath;
            }
        }

        /// <summary>
        /// Захватывает файл и возвращает его путь в локальной папке. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла передаваемого на сервер файлов. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="token"></param>
        /// <returns> Путь к файлу. </returns>
        public async ValueTask<string> CheckOutAsync(string storage, int fileId, string fileName, int version, CancellationToken token)
        {
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            // The server timeout bounds both the fetch and making the copy writable.
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                // The call resolves to the public async overload, with isActual set to true.
                string workingPath = await GetHeadRevisionAsync(storage, fileId, fileName, version, true, token).ConfigureAwait(false);
                var workingFile = new FileInfo(workingPath);
                // A missing copy after the fetch means the checkout cannot proceed.
                if (!workingFile.Exists)
                {
                    throw new FileNotFoundException(Messages.UnableToCheckOutFile, workingPath);
                }

                workingFile.IsReadOnly = false;
                return workingPath;
            }
        }

        /// <summary>
        /// Сохраняет файл.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="newVersion"> Новая версия файла. </param>
        /// <param name="keepCheckedOut"> Отсутствие отмены захвата. </param>
        /// <param name="throwIfNotCheckOut"></param>
        public void CheckIn(string storage, int fileId, string fileName, int newVersion, bool keepCheckedOut = false, bool throwIfNotCheckOut = true)
        {
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                try
                {
                    string workingPath = MakePath(Callback.WorkingFolder, fileName, false);
                    var workingFile = new FileInfo(workingPath);
                    // Check-in requires the working copy to exist before the checkout state is
                    // even queried.
                    if (!workingFile.Exists)
                    {
                        throw new FileNotFoundException(Messages.UnableToSaveFile, workingPath);
                    }

                    bool useCache;
                    // When throwIfNotCheckOut is false, a file that is not checked out is still
                    // uploaded. A cached checkout returns before any upload.
                    if (!Callback.IsCheckedOut(fileId, out useCache) && throwIfNotCheckOut)
                    {
                        throw new FileNotCheckedOutException();
                    }
                    // A cached checkout uploads nothing.
                    if (useCache)
                        return;
                    if (UploadFile(workingPath, storage, fileId, fileName, newVersion))
                    {
                        // After a successful upload the copy turns read-only, unless the checkout
                        // is kept.
                        workingFile.IsReadOnly = !keepCheckedOut;
                        return;
                    }

                    throw new FileUploadErrorException();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Сохраняет файл. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="newVersion"> Новая версия файла. </param>
        /// <param name="keepCheckedOut"> Отсутствие отмены захвата. </param>
        /// <param name="throwIfNotCheckOut"></param>
        /// <param name="token"></param>
        public async ValueTask CheckInAsync(string storage, int fileId, string fileName, int newVersion, bool keepCheckedOut = false, bool throwIfNotCheckOut = true,
            CancellationToken token = default)
        {
            // The server timeout bounds the whole check-in.
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                string workingPath = MakePath(Callback.WorkingFolder, fileName, false);
                var workingFile = new FileInfo(workingPath);
                // Check-in requires an existing working copy.
                if (!workingFile.Exists)
                {
                    throw new FileNotFoundException(Messages.UnableToSaveFile, workingPath);
                }

                bool useCache;
                if (!Callback.IsCheckedOut(fileId, out useCache) && throwIfNotCheckOut)
                {
                    throw new FileNotCheckedOutException();
                }
                // A cached checkout uploads nothing.
                if (useCache)
                    return;
                if (await UploadFileAsync(workingPath, storage, fileId, fileName, newVersion, token).ConfigureAwait(false))
                {
                    // The copy turns read-only after upload unless the checkout is kept, as in the
                    // synchronous version.
                    workingFile.IsReadOnly = !keepCheckedOut;
                    return;
                }

                throw new FileUploadErrorException();
            }
        }

        /// <summary>
        /// Поместить файл в хранилище
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="storage"></param>
        /// <param name="fileId"></param>
        /// <param name="fileName"></param>
        /// <param name="newVersion"></param>
        public void CheckIn(Stream stream, string storage, int fileId, string fileName, int newVersion)
        {
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                try
                {
                    // The stream is uploaded with empty FileProperties. A cached checkout uploads
                    // nothing.
                    if (!Callback.IsCheckedOut(fileId, out bool useCache))
                    {
                        throw new FileNotCheckedOutException();
                    }
                    // A cached checkout uploads nothing.
                    if (useCache)
                        return;
                    if (!UploadFile(stream, storage, fileId, fileName, newVersion, new FileProperties()))
                    {
                        throw new FileUploadErrorException();
                    }
                    return;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Поместить файл в хранилище
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="storage"></param>
        /// <param name="fileId"></param>
        /// <param name="fileName"></param>
        /// <param name="newVersion"></param>
        /// <param name="token"></param>
        public async ValueTask CheckInAsync(Stream stream, string storage, int fileId, string fileName, int newVersion, CancellationToken token)
        {
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            // The server timeout and the caller's token are linked for the upload.
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                if (!Callback.IsCheckedOut(fileId, out bool useCache))
                {
                    throw new FileNotCheckedOutException();
                }
                // A cached checkout uploads nothing.
                if (useCache)
                    return;
                if (!await UploadFileAsync(stream, storage, fileId, fileName, newVersion, new FileProperties(), token).ConfigureAwait(false))
                {
                    throw new FileUploadErrorException();
                }
                return;
            }
        }

        /// <summary>
        /// Сохраняет файлы через потоковую передачу любого размера.
        /// </summary>
        /// <param name="parameters"> любого размера. </param>
        /// <param name="throwIfNotCheckOut"></param>
        public void CheckInFilesAsStream(List<FileUploadParameters> parameters, bool throwIfNotCheckOut = true)
        {
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}_m", Callback.ClientViewId, parameters[0].FileId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                try
                {
                    // The list is walked backwards so that RemoveAt does not shift entries not yet
                    // visited. The caller's list is modified: entries served from cache are
                    // removed from it.
                    for (int i = parameters.Count - 1; i >= 0; i--)
                    {
                        bool useCache;
                        if (!Callback.IsCheckedOut(parameters[i].FileId, out useCache) && throwIfNotCheckOut)
                        {
                            throw new FileNotCheckedOutException();
                        }
                        // An entry served from cache is dropped from the batch.
                        if (useCache)
                            parameters.RemoveAt(i);
                    }
                    // When every entry was served from cache, no upload call is made.
                    if (parameters.Count == 0)
                        return;
                    if (!UploadFilesAsStream(parameters))
                    {
                        throw new FileUploadErrorException();
                    }
                    return;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Сохраняет файлы через потоковую передачу любого размера. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="parameters"> любого размера. </param>
        /// <param name="throwIfNotCheckOut"></param>
        /// <param name="token"></param>
        public async ValueTask CheckInFilesAsStreamAsync(List<FileUploadParameters> parameters, bool throwIfNotCheckOut = true, CancellationToken token = default)
        {
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            // The server timeout bounds the whole batch upload.
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                // The list is walked backwards for the same reason as in the synchronous version,
                // and cached entries are removed from the caller's list.
                for (int i = parameters.Count - 1; i >= 0; i--)
                {
                    bool useCache;
                    if (!Callback.IsCheckedOut(parameters[i].FileId, out useCache) && throwIfNotCheckOut)
                    {
                        throw new FileNotCheckedOutException();
                    }
                    // An entry served from cache is dropped from the batch.
                    if (useCache)
                        parameters.RemoveAt(i);
                }
                // An empty batch after filtering skips the upload.
                if (parameters.Count == 0)
                    return;
                if (!await UploadFilesAsStreamAsync(parameters, token).ConfigureAwait(false))
                {
                    throw new FileUploadErrorException();
                }
                return;
            }
        }

        /// <summary>
        /// Сохраняет на сервере файлов новую версию существующего файла. Копия загружается из указанного месторасположения и сохраняется по указанному имени.
        /// </summary>
        /// <param name="newFilePath"> Путь к локальному файлу на который будут присы заменены. </param>
        /// <param name="sourceFilePath"> Путь к загружаемой копии файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор существующего файла. </param>
        public void DuplicateAndUpload(string newFilePath, string sourceFilePath, string fileName, string storage, int fileId)
        {
            // Duplication is locked per file id, like check-in.
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                try
                {
                    // When the callback refuses duplication, the same exception as a failed upload
                    // is raised.
                    if (!Callback.AllowDuplicateFile(fileId))
                    {
                        throw new FileUploadErrorException();
                    }

                    // The target is converted to long-path form before its directory is derived.
                    newFilePath = PathHelper.GetLongPath(newFilePath);

                    // The parent directory is created when missing, so the copy has a target
                    // folder.
                    var directoryName = Path.GetDirectoryName(newFilePath);
                    if (string.IsNullOrEmpty(directoryName))
                    {
                        throw new ArgumentException(nameof(directoryName));
                    }
                    var directoryInfo = new DirectoryInfo(directoryName);
                    if (!directoryInfo.Exists)
                    {
                        directoryInfo.Create();
                    }

                    // Only an existing target needs its read-only flag cleared.
                    if (File.Exists(newFilePath))
                    {
                        var temporaryWritableFile = new FileInfo(newFilePath);
                        // The read-only flag is cleared first so that File.Copy with overwrite can
                        // replace an existing target.
                        temporaryWritableFile.IsReadOnly = false;
                    }
                    // The source is converted to long-path form, like the target.
                    sourceFilePath = PathHelper.GetLongPath(sourceFilePath);
                    // Overwrite is allowed, so an earlier duplicate at the same path is replaced.
                    File.Copy(sourceFilePath, newFilePath, true);
                    FileInfo fileInfo = new FileInfo(newFilePath);
                    // The copy must exist before the upload is attempted.
                    if (!fileInfo.Exists)
                    {
                        throw new FileNotFoundException(Messages.UnableToSaveFile, newFilePath);
                    }
                    // The copy is always uploaded as version 1 and left read-only afterwards.
                    if (UploadFile(newFilePath, storage, fileId, fileName, 1))
                    {
                        // Read-only marks the duplicate as not checked out, matching other files
                        // that are not checked out.
                        fileInfo.IsReadOnly = true;
                        return;
                    }
                    throw new FileUploadErrorException();
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Сохраняет на сервере файлов новую версию существующего файла. Копия загружается из указанного месторасположения и сохраняется по указанному имени.
        /// </summary>
        /// <param name="newFilePath"> Путь к файлу, который был сохранен в папку. </param>
        /// <param name="sourceFilePath"> Путь к загружаемой копии файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор существующего файла. </param>
        /// <param name="token"></param>
        public async ValueTask DuplicateAndUploadAsync(string newFilePath, string sourceFilePath, string fileName, string storage, int fileId, CancellationToken token)
        {
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            // The linked token ends the operation at the server timeout or on caller cancellation.
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                if (!Callback.AllowDuplicateFile(fileId))
                {
                    throw new FileUploadErrorException();
                }

                // The target is converted to long-path form before its directory is derived.
                newFilePath = PathHelper.GetLongPath(newFilePath);

                var directoryName = Path.GetDirectoryName(newFilePath);
                // A path with no directory part, such as a bare root, is rejected.
                if(string.IsNullOrEmpty(directoryName))
                {
                    throw new ArgumentException(nameof(directoryName));
                }
                var directoryInfo = new DirectoryInfo(directoryName);
                if (!directoryInfo.Exists)
                {
                    directoryInfo.Create();
                }

                // The read-only flag is cleared only when the target already exists.
                if (File.Exists(newFilePath))
                {
                    var temporaryWritableFile = new FileInfo(newFilePath);
                    temporaryWritableFile.IsReadOnly = false;
                }
                // The source is converted to long-path form, like the target.
                sourceFilePath = PathHelper.GetLongPath(sourceFilePath);
                // Any earlier duplicate at the same path is replaced.
                File.Copy(sourceFilePath, newFilePath, true);
                FileInfo fileInfo = new FileInfo(newFilePath);
                // The copy must exist before the upload is attempted.
                if (!fileInfo.Exists)
                {
                    throw new FileNotFoundException(Messages.UnableToSaveFile, newFilePath);
                }
                // The upload is always sent as version 1.
                if (await UploadFileAsync(newFilePath, storage, fileId, fileName, 1, token).ConfigureAwait(false))
                {
                    fileInfo.IsReadOnly = true;
                    return;
                }
                throw new FileUploadErrorException();
            }
        }

        /// <summary>
        /// Захватывает контейнер файлов и возвращает путь к нему.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileContainerId"> Идентификатор контейнера файлов. </param>
        /// <param name="fileContainerName"> Имя контейнера файлов. </param>
        /// <param name="version"> Версия контейнера файлов. </param>
        /// <returns> Путь к контейнеру файлов. </returns>
        public string CheckOutFileContainer(string storage, int fileContainerId, string fileContainerName, int version)
        {
            // The inner call takes the same named mutex again, which the owning thread may do.
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileContainerId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                string workingPath;
                try
                {
                    // The container is fetched with checkedOut and isActual both true, which skips
                    // the early return for cached checkouts.
                    workingPath = GetHeadRevisionAndUnpack(storage, fileContainerId, fileContainerName, version, true, true);
                    var workingDirectory = new DirectoryInfo(workingPath);
                    // A missing container after the fetch means the checkout cannot proceed.
                    if (!workingDirectory.Exists)
                    {
                        // The container must exist after checkout. All files in it are then made
                        // writable, recursively.
                        throw new DirectoryNotFoundException(workingPath);
                    }
                    foreach (var file in workingDirectory.GetFiles("*.*", SearchOption.AllDirectories))
                    {
                        // Every file in the container becomes writable once it is checked out.
                        file.IsReadOnly = false;
                    }
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
                return workingPath;
            }
        }

        /// <summary>
        /// Захватывает контейнер файлов и возвращает путь к нему. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileContainerId"> Идентификатор контейнера файлов. </param>
        /// <param name="fileContainerName"> Имя контейнера файлов. </param>
        /// <param name="version"> Версия контейнера файлов. </param>
        /// <param name="token"></param>
        /// <returns> Путь к контейнеру файлов. </returns>
        public async ValueTask<string> CheckOutFileContainerAsync(string storage, int fileContainerId, string fileContainerName, int version, CancellationToken token)
        {
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            // The server timeout bounds both the fetch and the attribute changes.
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                // This calls the private async routine with checkedOut true, so the container is
                // always compared with the server and refreshed if needed.
                string workingPath = await GetHeadRevisionAndUnpackAsync(storage, fileContainerId, fileContainerName, version, true, true, token).ConfigureAwait(false);
                var workingDirectory = new DirectoryInfo(workingPath);
                if (!workingDirectory.Exists)
                {
                    throw new DirectoryNotFoundException(workingPath);
                }

                // Unpacked files may carry read-only flags, so they are cleared so the checked-out
                // container is editable.
                foreach (var file in workingDirectory.GetFiles("*.*", SearchOption.AllDirectories))
                {
                    // Every file in the container becomes writable once it is checked out.
                    file.IsReadOnly = false;
                }
                return workingPath;
            }
        }

        /// <summary>
        /// Сохраняет контейнер файлов.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileContainerId"> Идентификатор контейнера файлов. </param>
        /// <param name="fileContainerName"> Имя контейнера файлов. </param>
        /// <param name="newVersion"> Новая версия контейнера файлов. </param>
        public void CheckInFileContainer(string storage, int fileContainerId, string fileContainerName, int newVersion)
        {
            // The container check-in is locked per container id.
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileContainerId)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                // This stays null until compression starts, which marks whether there is a file to
                // delete.
                string tempPath = null;
                try
                {
                    string workingPath = MakePath(Callback.WorkingFolder, fileContainerName, false);
                    var workingDirectory = new DirectoryInfo(workingPath);
                    // Check-in requires the container directory to exist.
                    if (!workingDirectory.Exists)
                    {
                        throw new DirectoryNotFoundException(workingPath);
                    }
                    bool useCache;
                    // A container must be checked out; there is no option to skip this check as
                    // there is for single files.
                    if (!Callback.IsCheckedOut(fileContainerId, out useCache))
                    {
                        throw new FileNotCheckedOutException();
                    }
                    // A cached checkout uploads nothing, and no archive is created.
                    if (useCache)
                        return;
                    // The checksum is taken from the working directory before compression. The
                    // same value is stored in the archive and sent with the upload, and it is what
                    // CompareFileContainerProperties later checks.
                    uint checksum = Adler32.CalculateChecksum(workingDirectory);
                    // The trailing separator is trimmed so that GetDirectoryName returns the
                    // container's parent. The archive is therefore created beside the container,
                    // not inside the directory being compressed.
                    tempPath = GetTempFilePath(workingPath.TrimEnd(Path.DirectorySeparatorChar));
                    GZipHelper.CompressDirectory(workingPath, tempPath, checksum);
                    if (!UploadFileContainer(tempPath, storage, fileContainerId, fileContainerName, newVersion, checksum))
                    {
                        throw new FileUploadErrorException();
                    }
                    return;
                }
                finally
                {
                    mutex.ReleaseMutex();
                    // The temporary archive is deleted on every path after the lock is released.
                    // It stays null when the method leaves before compression, for example on a
                    // missing directory or a cached checkout.
                    if (tempPath != null)
                    {
                        File.Delete(tempPath);
                    }
                }
            }
        }

        /// <summary>
        /// Сохраняет контейнер файлов. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileContainerId"> Идентификатор контейнера файлов. </param>
        /// <param name="fileContainerName"> Имя контейнера файлов. </param>
        /// <param name="newVersion"> Новая версия контейнера файлов. </param>
        /// <param name="token"></param>
        public async ValueTask CheckInFileContainerAsync(string storage, int fileContainerId, string fileContainerName, int newVersion, CancellationToken token)
        {
            TimeSpan timeout = await GetTimeoutAsync(token).ConfigureAwait(false);
            // The server timeout bounds compression and upload together.
            using (var cts = new CancellationTokenSource(timeout))
            using (var lts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                token = lts.Token;
                // This stays null until compression starts, which marks whether there is a file to
                // delete.
                string containerFilePath = null;
                try
                {
                    // The name is resolved without creating any directory. A missing container
                    // throws instead.
                    string workingPath = MakePath(Callback.WorkingFolder, fileContainerName, false);
                    var workingDirectory = new DirectoryInfo(workingPath);
                    if (!workingDirectory.Exists)
                    {
                        throw new DirectoryNotFoundException(workingPath);
                    }
                    bool useCache;
                    if (!Callback.IsCheckedOut(fileContainerId, out useCache))
                    {
                        throw new FileNotCheckedOutException();
                    }

                    // A cached checkout uploads nothing, and no archive is created.
                    if (useCache)
                    {
                        return;
                    }

                    var checksum = Adler32.CalculateChecksum(workingDirectory);
                    // The archive is placed beside the container for the same reason as in the
                    // synchronous version: it must not land inside the directory being compressed.
                    containerFilePath = GetTempFilePath(workingPath.TrimEnd(Path.DirectorySeparatorChar));
                    GZipHelper.CompressDirectory(workingPath, containerFilePath, checksum);
                    if (!await UploadFileContainerAsync(containerFilePath, storage, fileContainerId, fileContainerName, newVersion, checksum, token).ConfigureAwait(false))
                    {
                        throw new FileUploadErrorException();
                    }
                    return;
                }
                finally
                {
                    // The temporary archive is set only once compression has started, so it is
                    // deleted only then.
                    if (containerFilePath != null)
                    {
                        File.Delete(containerFilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Сохраняет файл по ключу.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileKey"> Ключ файла. </param>
        /// <param name="uploadFilePath"> Путь к загружаемому файлу на файловый сервер. </param>
        public void UploadFileByKey(string storage, string fileKey, string uploadFilePath)
        {
            // Nothing is checked locally; the path goes to the transport as given.
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileKey)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                try
                {
                    if (!UploadFileByKeyInternal(uploadFilePath, storage, fileKey))
                    {
                        throw new FileUploadErrorException();
                    }
                    return;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Сохраняет файл по ключу. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileKey"> Ключ файла. </param>
        /// <param name="uploadFilePath"> Путь к загружаемому файлу на файловый сервер. </param>
        /// <param name="token"></param>
        public async ValueTask UploadFileByKeyAsync(string storage, string fileKey, string uploadFilePath, CancellationToken token = default)
        {
            // The lock is per file key, matching the synchronous upload.
            using (var mutex = new Mutex(false, String.Format("SelroLiaDOCsFileLock_{0}_{1}", Callback.ClientViewId, fileKey)))
            {
                if (!mutex.WaitOne(GetTimeout()))
                    throw new TimeoutException();
                try
                {
                    // The path goes through MakePath, so a relative name must stay inside the
                    // working folder.
                    var workingPath = MakePath(Callback.WorkingFolder, uploadFilePath, false);
                    var workingFile = new FileInfo(workingPath);
                    // Upload by key requires the file to exist.
                    if (!workingFile.Exists)
                    {
                        throw new FileNotFoundException(Messages.UnableToSaveFile, workingPath);
                    }

                    // The upload is completed on this thread, so the mutex is released by its owner.
                    if (!Task.Run(() => UploadFileByKeyInternalAsync(workingPath, storage, fileKey, token).AsTask()).GetAwaiter().GetResult())
                    {
                        throw new FileUploadErrorException();
                    }

                    return;
                }
                finally
                {
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Отмена захвата файла.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        public void UndoCheckOut(string storage, int fileId, string fileName, int version)
        {
            // The local copy under ActualFolder is removed first. For a version above zero the
            // head revision is fetched again and marked read-only. For zero or below, only the
            // local copy is dropped.
            DeleteFile(fileName);
            if (version > 0)
            {
                // The head revision is re-fetched for the actual version, with a fresh lock.
                var file = new FileInfo(GetHeadRevision(storage, fileId, fileName, version, true));
                // After the fresh fetch the copy is forced read-only, because it is no longer
                // checked out.
                if (file.Exists)
                {
                    // The attribute is written only when needed.
                    if (!file.IsReadOnly)
                        file.IsReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Отмена захвата файла. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="token"></param>
        public async ValueTask UndoCheckOutAsync(string storage, int fileId, string fileName, int version, CancellationToken token)
        {
            // This mirrors UndoCheckOut. The async fetch runs under the server timeout but takes
            // no system lock.
            DeleteFile(fileName);
            if (version > 0)
            {
                // The head revision is re-fetched under the server timeout, for the actual
                // version.
                var file = new FileInfo(await GetHeadRevisionAsync(storage, fileId, fileName, version, true, token).ConfigureAwait(false));
                if (file.Exists)
                {
                    // The copy is forced read-only after the fresh fetch.
                    if (!file.IsReadOnly)
                        file.IsReadOnly = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Удаление файла из хранилища.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        public void DeleteFile(string storage, int fileId, string fileName)
        {
            // The server history is cleared first, and the local copy is removed only when that
            // succeeds.
            if (!ClearFileHistory(storage, fileId, fileName))
            {
                throw new FileDeleteErrorException();
            }
            DeleteFile(fileName);
        }

        /// <summary>
        /// Удаление файла из хранилища. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="token"></param>
        public async ValueTask DeleteFileAsync(string storage, int fileId, string fileName, CancellationToken token)
        {
            // The local copy stays in place when the server refuses the delete.
            if (!await ClearFileHistoryAsync(storage, fileId, fileName, token).ConfigureAwait(false))
            {
                throw new FileDeleteErrorException();
            }
            DeleteFile(fileName);
        }

        /// <summary>
        /// Получает путь к файлу по его имени.
        /// </summary>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="checkedOut"></param>
        /// <returns> Путь к файлу. </returns>
        public string GetFilePath(string fileName, bool checkedOut)
        {
            // Checked-out files are resolved against WorkingFolder and others against
            // ActualFolder. No directory is created.
            string filePath = checkedOut ? Callback.WorkingFolder : Callback.ActualFolder;
            return MakePath(filePath, fileName, false);
        }

        /// <summary>
        /// The version number is appended to the base name in the temp folder. For example,
        /// ("report.docx", 3) gives "%TEMP%\report_3.docx".
        /// </summary>
        public static string GetFileVersionPath(string fileName, int version)
        {
            // The version is inserted before the extension, so the original extension is kept.
            string versionName = string.Format("{0}_{1}", Path.GetFileNameWithoutExtension(fileName), version);
            return Path.Combine(Path.GetTempPath(), versionName + Path.GetExtension(fileName));
        }

        /// <summary>
        /// Проверяет, существует ли файл в папке для работы с файлами и совпадает ли он с версией на сервере.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="isContainer"></param>
        /// <returns> Результат проверки. </returns>
        public bool IsActual(string storage, int fileId, string fileName, int version, bool isContainer = false)
        {
            // A checked-out file always counts as actual, without checking the disk or the server.
            if (Callback.IsCheckedOut(fileId))
                return true;
            string filePath = MakePath(Callback.ActualFolder, fileName, false);
            // A missing local copy is reported as not actual before any server call is made.
            if (isContainer ? !Directory.Exists(filePath) : !File.Exists(filePath))
                return false;
            var serverProps = GetServerFileProperties(storage, fileId, fileName, version, isContainer, true);
            // Plain files use the timestamp, size and checksum comparison, and containers use the
            // content checksum only.
            if (!isContainer)
                return CompareFileProperties(filePath, serverProps);
            return CompareFileContainerProperties(filePath, (FileContainerProperties)serverProps);
        }

        /// <summary>
        /// Проверяет, существует ли файл в папке для работы с файлами и совпадает ли он с версией на сервере. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="isContainer"></param>
        /// <param name="token"></param>
        /// <returns> Результат проверки. </returns>
        public async ValueTask<bool> IsActualAsync(
            string storage,
            int fileId,
            string fileName,
            int version,
            bool isContainer = false,
            CancellationToken token = default)
        {
            // A checked-out file counts as actual without checking the disk or the server.
            if (Callback.IsCheckedOut(fileId))
                return true;
            string workingPath = MakePath(Callback.ActualFolder, fileName, false);
            if (isContainer ? !Directory.Exists(workingPath) : !File.Exists(workingPath))
                return false;

            // Containers and plain files use different comparisons, as in IsActual.
            var serverProps = await GetServerFilePropertiesAsync(storage, fileId, fileName, version, isContainer, true, token).ConfigureAwait(false);
            return isContainer ?
                CompareFileContainerProperties(workingPath, (FileContainerProperties)serverProps) :
                CompareFileProperties(workingPath, serverProps);
        }

        /// <summary>
        /// Удалить файл с актуальными данными.
        /// </summary>
        /// <param name="fileName"> Имя файла. </param>
        public void RemoveFileFromClient(string fileName)
        {
            DeleteFile(fileName);
        }

        /// <summary>
        /// A missing file is a no-op. The read-only flag is cleared because Delete fails on
        /// read-only files.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            // Only copies under ActualFolder are removed, and a missing file is ignored.
            var fileInfo = new FileInfo(MakePath(Callback.ActualFolder, fileName, false));
            if (!fileInfo.Exists)
            {
                return;
            }

            // Delete fails on read-only files.
            fileInfo.IsReadOnly = false;
            fileInfo.Delete();
        }

        /// <summary>
        /// Удалить каталог.
        /// </summary>
        /// <param name="directoryName"> Имя каталога. </param>
        /// <param name="recursive"> Нужно ли удалить все содержимое папки. </param>
        public void RemoveDirectoryFromClient(string directoryName, bool recursive = false)
        {
            // Only paths under ActualFolder are targeted.
            var directoryInfo = new DirectoryInfo(MakePath(Callback.ActualFolder, directoryName, false));
            if (directoryInfo.Exists)
            {
                // Read-only flags are cleared throughout the tree so the delete does not fail on
                // them. With recursive false, Delete still throws when the directory is not empty.
                foreach (var fileInfo in directoryInfo.EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    // The read-only bit is cleared without touching the other attributes.
                    fileInfo.Attributes &= ~FileAttributes.ReadOnly;
                }

                // Delete with recursive false throws when the directory still has entries.
                directoryInfo.Delete(recursive);
            }
        }

        /// <summary>
        /// A rooted fileName is returned as a long path as it stands and never goes through the
        /// containment check. An empty fileName yields the folder itself. A relative fileName is
        /// joined to folder and must resolve inside it, so names such as "..\x"
        /// throw ArgumentException.
        /// </summary>
        private string MakePath(string folder, string fileName, bool createDirectory)
        {
            if (Path.IsPathRooted(fileName))
                return PathHelper.GetLongPath(fileName);

            // A non-empty name is joined to the folder argument (the working folder when it is
            // unset, as ActualFolder is outside web-server mode), and the folder itself is
            // returned for an empty name.
            var baseFolder = folder ?? Callback.WorkingFolder;
            var tempPath = string.IsNullOrEmpty(fileName) ? folder : Path.Combine(baseFolder, fileName);
            if (!string.IsNullOrEmpty(fileName) && !IsInsideFolder(baseFolder, tempPath))
                throw new ArgumentException("FilePath: '" + tempPath + "'", nameof(fileName));
            // Only rooted results are converted to long-path form.
            if (Path.IsPathRooted(tempPath))
                tempPath = PathHelper.GetLongPath(tempPath);
            // When createDirectory is set, only the parent of the resulting path is created. For a
            // path ending in a separator, such as "Box\", the parent is "Box" itself, so the
            // container directory gets created. Any failure here is rethrown as ArgumentException
            // carrying the path.
            if (createDirectory)
            {
                try
                {
                    // Only the parent directory is created, never the file.
                    var directoryInfo = new DirectoryInfo(Path.GetDirectoryName(tempPath));
                    if (!directoryInfo.Exists)
                    {
                        directoryInfo.Create();
                    }
                }
                catch (Exception ex)
                {
                    // Any failure creating the directory is reported as an invalid path, with the
                    // cause kept as the inner exception.
                    throw new ArgumentException("FilePath: '" + tempPath + "'", ex);
                }
            }

            return tempPath;
        }

        /// <summary>
        /// Both paths are normalised and given exactly one trailing separator before the prefix
        /// test. Without that, a working folder "C:\Work" would wrongly accept "C:\Work2\a.txt",
        /// because "C:\Work2\" does not start with "C:\Work\". An empty folder is treated as the
        /// current directory, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // "." stands in for an empty working folder so that GetFullPath has something to
            // resolve.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder).TrimEnd(separators) + Path.DirectorySeparatorChar;
            // The candidate is normalised the same way as the base, so "a\..\b" resolves before
            // the prefix test.
            string fullPath = Path.GetFullPath(path).TrimEnd(separators) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The temporary name sits in the same directory as the target. The later File.Move is then
        /// a rename within one volume, and a half-downloaded file never replaces the working copy.
        /// The loop retries until the random name is unused.
        /// </summary>
        private static string GetTempFilePath(string workingPath)
        {
            string tempPath;
            do
            {
                // The random name is placed in the target's own directory, never in the system
                // temp folder.
                tempPath = Path.Combine(Path.GetDirectoryName(workingPath), Path.GetRandomFileName());
            }
            while (File.Exists(tempPath));
            // The returned name is known to be unused at the moment of the check.
            return tempPath;
        }

        /// <summary>
        /// A local copy counts as current only when its UTC write time and its length both equal
        /// the server's values. The checksum is compared as well unless the server reports 0. In
        /// that case it is skipped and no local checksum is computed.
        /// </summary>
        private static bool CompareFileProperties(string filePath, FileProperties serverVersion)
        {
            var localSize = new FileInfo(filePath);
            // Lengths are compared in bytes, and a length mismatch avoids computing the checksum.
            return localSize.LastWriteTimeUtc == serverVersion.LastWriteTime
                   && localSize.Length == serverVersion.Size
                   && (serverVersion.Checksum == 0 || serverVersion.Checksum == Adler32.CalculateChecksum(localSize));
        }

        /// <summary>
        /// A container is compared by content checksum alone, computed over the whole local
        /// directory. Timestamps and sizes play no part.
        /// </summary>
        private static bool CompareFileContainerProperties(string path, FileContainerProperties serverVersion)
        {
            // The checksum covers the whole directory tree, so any added, removed or changed file
            // makes the comparison fail.
            return Adler32.CalculateChecksum(new DirectoryInfo(path)) == serverVersion.ContentChecksum;
        }

        /// <summary>
        /// Получение пути к файлу в папке для работы с файлами.
        /// </summary>
        /// <param name="fileName">Имя файла.</param>
        /// <returns>Путь к файлу в папке для работы с файлами.</returns>
        public string GetWorkingPath(string fileName)
        {
            // The parent directory is created as a side effect.
            return MakePath(Callback.WorkingFolder, fileName, true);
        }

        #region abstract methods

        /// <summary>
        /// Окончательно удаляет файл.
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="fileId"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public abstract bool ClearFileHistory(string storage, int fileId, string fileName);

        /// <summary>
        /// Окончательно удаляет файл. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"></param>
        /// <param name="fileId"></param>
        /// <param name="fileName"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public abstract ValueTask<bool> ClearFileHistoryAsync(string storage, int fileId, string fileName, CancellationToken token);

        /// <summary>
        /// Получает timeout с сервера файлов.
        /// </summary>
        /// <returns> Timeout платформы. </returns>
        public abstract TimeSpan GetTimeout();

        /// <summary>
        /// Получает timeout с сервера файлов. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="token"></param>
        /// <returns> Timeout платформы. </returns>
        public abstract ValueTask<TimeSpan> GetTimeoutAsync(CancellationToken token);

        /// <summary>
        /// Получает список хранилищ.
        /// </summary>
        /// <returns> Список хранилищ. </returns>
        public abstract List<string> GetStorages();

        /// <summary>
        /// Получает список хранилищ. Операция выполняется асинхронно.
        /// </summary>
        /// <returns> Список хранилищ. </returns>
        public abstract ValueTask<List<string>> GetStoragesAsync(CancellationToken token);

        /// <summary>
        /// Получает свойства файла с сервера файлов по ключу.
        /// </summary>
        /// <param name="fileKey">Ключ файла.</param>
        /// <param name="storage">Хранилище.</param>
        public abstract FileProperties GetServerFileByKeyProperties(string fileKey, string storage);

        /// <summary>
        /// Получает свойства файла с сервера файлов.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="isContainer"></param>
        /// <param name="isActual"></param>
        /// <returns> Свойства файла. </returns>
        public abstract FileProperties GetServerFileProperties(string storage, int fileId, string fileName, int version, bool isContainer, bool isActual);

        /// <summary>
        /// Получает свойства файла с сервера файлов. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="isContainer"></param>
        /// <param name="isActual"></param>
        /// <param name="token"></param>
        /// <returns> Свойства файла. </returns>
        public abstract ValueTask<FileProperties> GetServerFilePropertiesAsync(string storage, int fileId, string fileName, int version, bool isContainer, bool isActual, CancellationToken token);

        /// <summary>
        /// Скачивает файл из файлового сервера в поток.
        /// </summary>
        /// <param name="stream"> Поток для записи файла. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <returns> Статус выполнения операции. </returns>
        public abstract bool DownloadFile(Stream stream, string storage, int fileId, string fileName, int version);

        /// <summary>
        /// Скачивает файл из файлового сервера в поток. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="stream"> Поток для записи файла. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="token"></param>
        /// <returns> Статус выполнения операции. </returns>
        public abstract ValueTask<bool> DownloadFileAsync(Stream stream, string storage, int fileId, string fileName, int version, CancellationToken token);

        /// <summary>
        /// Скачивает файл из файлового сервера.
        /// </summary>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="path"> Путь для файла в папке для работы с файлами. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="isActual"></param>
        /// <returns> Статус выполнения операции. </returns>
        protected abstract bool DownloadFile(string path, string storage, int fileId, string fileName, int version, bool isActual);

        /// <summary>
        /// Скачивает файл из файлового сервера. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="version"> Версия файла. </param>
        /// <param name="isActual"></param>
        /// <param name="token"></param>
        /// <returns> Статус выполнения операции. </returns>
        protected abstract ValueTask<bool> DownloadFileAsync(string path, string storage, int fileId, string fileName, int version, bool isActual, CancellationToken token);

        /// <summary>
        /// Скачивает файл из файлового сервера и отдает его в Stream
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected abstract Stream DownloadFileAsStream(FileLoadParameters parameters);

        /// <summary>
        /// Скачивает файл из файлового сервера и отдает его в Stream. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        protected abstract ValueTask<Stream> DownloadFileAsStreamAsync(FileLoadParameters parameters, CancellationToken token);

        /// <summary>
        /// Скачивает файлы из файлового сервера и отдает их в Stream из словаря
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected abstract Dictionary<int, Stream> DownloadFilesAsStream(List<FileLoadParameters> parameters);

        /// <summary>
        /// Скачивает файлы из файлового сервера и отдает их в Stream из словаря. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        protected abstract ValueTask<Dictionary<int, Stream>> DownloadFilesAsStreamAsync(List<FileLoadParameters> parameters, CancellationToken token);

        /// <summary>
        /// Скачивает файлы из файлового сервера и отдает их в Stream из словаря
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected abstract Dictionary<string, Stream> DownloadFilesByKeysAsStream(List<FileByKeyLoadParameters> parameters);

        /// <summary>
        /// Скачивает файлы из файлового сервера и отдает их в Stream из словаря. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        protected abstract ValueTask<Dictionary<string, Stream>> DownloadFilesByKeysAsStreamAsync(List<FileByKeyLoadParameters> parameters, CancellationToken token);


        /// <summary>
        /// Скачивает файл из файлового сервера по указанному ключу.
        /// </summary>
        /// <param name="filePath"> Путь для файла в папке для работы с файлами. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileKey"> Ключ файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <returns> Статус выполнения операции. </returns>
        public abstract bool DownloadFileByKey(string filePath, string storage, string fileKey, string fileName);

        /// <summary>
        /// Скачивает файл из файлового сервера по указанному ключу. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="path">Путь для файла в папке для работы с файлами.</param>
        /// <param name="storage">Хранилище.</param>
        /// <param name="fileKey">Ключ файла.</param>
        /// <param name="fileName">Имя файла.</param>
        /// <param name="token"></param>
        /// <returns>Статус выполнения операции.</returns>
        public abstract ValueTask<bool> DownloadFileByKeyAsync(string path, string storage, string fileKey, string fileName, CancellationToken token);

        /// <summary>
        /// Загружает файл на файловый сервер.
        /// </summary>
        /// <param name="path"> Путь для файла в папке для работы с файлами. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="newVersion"> Новая версия файла. </param>
        /// <returns> Статус выполнения операции. </returns>
        protected abstract bool UploadFile(string path, string storage, int fileId, string fileName, int newVersion);

        /// <summary>
        /// Загружает файл на файловый сервер. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="path"> Путь для файла в папке для работы с файлами. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="newVersion"> Новая версия файла. </param>
        /// <param name="token"></param>
        /// <returns> Статус выполнения операции. </returns>
        protected abstract ValueTask<bool> UploadFileAsync(string path, string storage, int fileId, string fileName, int newVersion, CancellationToken token);

        /// <summary>
        /// Загружает файл на файловый сервер.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="newVersion"> Новая версия файла. </param>
        /// <returns> Статус выполнения операции. </returns>
        public abstract bool UploadFile(Stream stream, string storage, int fileId, string fileName, int newVersion, FileProperties fileProperties);

        /// <summary>
        /// Загружает файл на файловый сервер. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор файла. </param>
        /// <param name="fileName"> Имя файла. </param>
        /// <param name="newVersion"> Новая версия файла. </param>
        /// <returns> Статус выполнения операции. </returns>
        public abstract ValueTask<bool> UploadFileAsync(Stream stream, string storage, int fileId, string fileName, int newVersion, FileProperties fileProperties, CancellationToken token);

        /// <summary>
        /// Загружает файлы на файловый сервер через потоковую передачу без ограничения размера файла.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public abstract bool UploadFilesAsStream(List<FileUploadParameters> parameters);

        /// <summary>
        /// Загружает файлы на файловый сервер через потоковую передачу без ограничения размера файла. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public abstract ValueTask<bool> UploadFilesAsStreamAsync(List<FileUploadParameters> parameters, CancellationToken token);

        /// <summary>
        /// Загружает контейнер файлов на файловый сервер.
        /// </summary>
        /// <param name="path"> Путь для файла в папке для работы с файлами. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор контейнера файлов. </param>
        /// <param name="fileName"> Имя контейнера файлов. </param>
        /// <param name="newVersion"> Новая версия контейнера файлов. </param>
        /// <param name="contentChecksum"> Контрольная сумма. </param>
        /// <returns> Статус выполнения операции. </returns>
        protected abstract bool UploadFileContainer(string path, string storage, int fileId, string fileName, int newVersion, uint contentChecksum);

        /// <summary>
        /// Загружает контейнер файлов на файловый сервер. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="path"> Путь для файла в папке для работы с файлами. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileId"> Идентификатор контейнера файлов. </param>
        /// <param name="fileName"> Имя контейнера файлов. </param>
        /// <param name="newVersion"> Новая версия контейнера файлов. </param>
        /// <param name="contentChecksum"> Контрольная сумма. </param>
        /// <param name="token"></param>
        /// <returns> Статус выполнения операции. </returns>
        protected abstract ValueTask<bool> UploadFileContainerAsync(string path, string storage, int fileId, string fileName, int newVersion, uint contentChecksum, CancellationToken token);

        /// <summary>
        /// Загружает файл на файловый сервер по указанному ключу.
        /// </summary>
        /// <param name="uploadFilePath"> Путь к файлу. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileKey"> Ключ файла. </param>
        /// <returns> Статус выполнения операции. </returns>
        protected abstract bool UploadFileByKeyInternal(string uploadFilePath, string storage, string fileKey);

        /// <summary>
        /// Загружает файл на файловый сервер по указанному ключу. Операция выполняется асинхронно.
        /// </summary>
        /// <param name="uploadFilePath"> Путь к файлу. </param>
        /// <param name="storage"> Хранилище. </param>
        /// <param name="fileKey"> Ключ файла. </param>
        /// <param name="token"></param>
        /// <returns> Статус выполнения операции. </returns>
        protected abstract ValueTask<bool> UploadFileByKeyInternalAsync(string uploadFilePath, string storage, string fileKey, CancellationToken token);
        #endregion
    }
}
