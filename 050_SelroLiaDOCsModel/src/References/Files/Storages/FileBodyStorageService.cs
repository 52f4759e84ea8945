/*
 * Copies or deletes the body of one file version on file server storages. Storage ids are resolved
 * to file server objects through the file server reference. Copy takes one of two paths. Storages
 * on the same server address are copied by a single server-side call. Storages on different
 * addresses are downloaded from the source and uploaded to the destination with the source's file
 * properties. Every operation opens fresh FileServerConnection objects built from a server address
 * and the reference's connection; nothing is kept between calls.
 */
using System;
using System.IO;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References.FileServers;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Files.Storages
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    /// <summary>
    /// Сервис, который копирует или удаляет тело файла с указанного хранилища.
    /// </summary>
    internal class FileBodyStorageService : IFileBodyStorageService
    {
        /// <summary>
        /// Used both to look up storages by id and as the source of the server connection and
        /// callbacks.
        /// </summary>
        private readonly FileServerReference _fileServerReference;

        /// <summary>
        /// Создает экземпляр класса <see cref="FileBodyStorageService"/>.
        /// </summary>
        /// <param name="fileServerReference">Справочник, описывающий файл-сервера.</param>
        internal FileBodyStorageService(FileServerReference fileServerReference)
        {
            // A null reference is rejected at construction so later lookups can rely on it.
            _fileServerReference =
                fileServerReference ?? throw new ArgumentNullException(nameof(fileServerReference));
        }

        /// <inheritdoc />
        public void Copy(ObjectVersion objectVersion, StorageId sourceStorageId, StorageId destinationStorageId)
        {
            // Both ids are resolved before any transfer, so an unknown id fails before data moves.
            var sourceStorage = GetFileServerStorage(sourceStorageId);
            var destinationStorage = GetFileServerStorage(destinationStorageId);

            if (IsSameFileServer(sourceStorage, destinationStorage))
            {
                CopyBetweenStorages(objectVersion, sourceStorage, destinationStorage);
            }
            else
            {
                CopyBetweenServers(objectVersion, sourceStorage, destinationStorage);
            }
        }

        /// <summary>
        /// Only addresses are compared, ignoring case, so "HOST01" and "host01" count as one
        /// server, while different spellings of the same host take the download-and-upload path.
        /// </summary>
        private static bool IsSameFileServer(
            FileServerObject sourceStorage,
            FileServerObject destinationStorage) =>
            string.Equals(
            sourceStorage.ServerAddress,
            destinationStorage.ServerAddress,
            StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Find returning null becomes an InvalidOperationException naming the reference and the
        /// missing id.
        /// </summary>
        private FileServerObject GetFileServerStorage(StorageId storageId)
        {
            return _fileServerReference.Find(storageId.Value) ??
                throw new InvalidOperationException(
                    string.Format(
                        Messages.ObjectWithIdNotFoundInReference,
                        _fileServerReference.Name,
                        storageId.Value));
        }

        private void CopyBetweenStorages(
            ObjectVersion objectVersion,
            FileServerObject sourceStorage,
            FileServerObject destinationStorage)
        {
            // One connection to the source server is enough, since the server copies between its
            // own two storages.
            var fileServerConnection = new FileServerConnection(
                FileServerCallback.Create(
                    sourceStorage.ServerAddress,
                    _fileServerReference), 
                _fileServerReference.Connection);

            fileServerConnection.CopyFileVersion(
                sourceStorage.Storage,
                destinationStorage.Storage,
                objectVersion.ObjectId.Value,
                objectVersion.Version,
                objectVersion.ObjectName);
        }

        /// <summary>
        /// The properties are read before the download so the upload can carry them to the
        /// destination copy.
        /// </summary>
        private void CopyBetweenServers(
            ObjectVersion objectVersion,
            FileServerObject sourceStorage,
            FileServerObject destinationStorage)
        {
            var sourceFileServerConnection = new FileServerConnection(
                FileServerCallback.Create(
                    sourceStorage.ServerAddress,
                    _fileServerReference),
                _fileServerReference.Connection);

            var sourceFileProperties = sourceFileServerConnection.GetServerFileProperties(
                sourceStorage.Storage,
                objectVersion.ObjectId.Value,
                objectVersion.ObjectName,
                objectVersion.Version,
                false,
                false);

            // The download hands back an open stream through the out parameter; the using below
            // disposes it after the upload, including when the upload throws.
            sourceFileServerConnection.DownloadStream(
                sourceStorage.Storage,
                objectVersion.ObjectId.Value,
                objectVersion.ObjectName,
                objectVersion.Version,
                out Stream stream);

            using (stream)
            {
                // The destination connection is created only after the source stream is open.
                var destinationFileServerConnection = new FileServerConnection(
                    FileServerCallback.Create(
                        destinationStorage.ServerAddress,
                        _fileServerReference),
                    _fileServerReference.Connection);

                // The source stream is wrapped in a buffer of StreamHelper.DefaultBufferSize for
                // the upload.
                using (var bufferedStream = new BufferedStream(stream, StreamHelper.DefaultBufferSize))
                {
                    destinationFileServerConnection.UploadFile(
                        bufferedStream,
                        destinationStorage.Storage,
                        objectVersion.ObjectId.Value,
                        objectVersion.ObjectName,
                        objectVersion.Version,
                        sourceFileProperties);
                }
            }
        }

        /// <inheritdoc />
        public void Delete(ObjectVersion objectVersion, StorageId storageId)
        {
            // Delete resolves the storage, connects to that storage's server and removes only the
            // given version of the object on it.
            var fileServerStorage = GetFileServerStorage(storageId);

            var fileServerConnection = new FileServerConnection(
                FileServerCallback.Create(
                    fileServerStorage.ServerAddress,
                    _fileServerReference),
                    _fileServerReference.Connection);

            fileServerConnection.DeleteFileVersion(
                fileServerStorage.Storage,
                objectVersion.ObjectId.Value,
                objectVersion.Version);
        }
    }
}
