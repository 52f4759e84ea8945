using System;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.DatabaseToolkit
{
    /// <summary>
    /// Writes imported files into a storage of a running file server, as version files
    /// &lt;key id&gt;\&lt;version&gt; of that storage. Destination only: reading files back is not
    /// supported, as PackageFileProvider in turn is a source only.
    /// </summary>
    public class FileServerFileProvider : FileProvider
    {
        /// <summary>
        /// The version of the file server's protocol that its CheckVersion accepts.
        /// </summary>
        private const int FileServerVersion = 19;

        /// <param name="address">"host", "host:port" or "server\instance" of the file server.</param>
        /// <param name="storageName">Name of the storage in the file server's configuration.</param>
        public FileServerFileProvider(string address, string storageName)
        {
            Address = address;
            StorageName = storageName;
        }

        public string Address { get; }

        public string StorageName { get; }

        public override string PathName => Address + "\\" + StorageName;

        /// <summary>
        /// True when the file server at the address answers its version check with no error.
        /// </summary>
        public bool IsAlive()
        {
            if (string.IsNullOrWhiteSpace(Address))
                return false;

            try
            {
                using (FileClient client = CreateClient())
                {
                    RequestResult result = client.CheckVersion(FileServerVersion, new ClientCallContext(ServiceTimeouts.Short));
                    if (result?.Error != null)
                    {
                        ToolkitLogger.NLog.Warn($"File server '{Address}': {result.Error.GetErrorMessage()}");
                        return false;
                    }

                    return result != null;
                }
            }
            catch (Exception e)
            {
                ToolkitLogger.NLog.Warn(e, $"File server '{Address}' does not answer");
                return false;
            }
        }

        public override Stream CreateDestinationFile(GuidKey fileKey, int version, string relativePath)
        {
            if (fileKey == null)
            {
                throw new ArgumentNullException("fileKey");
            }

            // The content is gathered in a temporary file and sent when the stream is closed.
            return new UploadStream(this, Path.GetTempFileName(), fileKey.Id, version);
        }

        public override Stream OpenSourceFile(GuidKey fileKey, int version, string relativePath)
        {
            throw new NotSupportedException();
        }

        public override void TryGetFilePrameters(GuidKey sourceFileKey, int sourceVersion, string relativePath, out long? length, out DateTime? modifyTime)
        {
            throw new NotSupportedException();
        }

        public override bool FileExists(GuidKey fileKey, int version, string relativePath)
        {
            throw new NotSupportedException();
        }

        private FileClient CreateClient()
        {
            // An address without a port gets the file server's default port.
            ServiceSpecification specification = ServiceManager.AnalyzeAddress(Address, FileClient.Info.Name, ServerDefaultPort.FileServer, udpDiscovery: false);

            var settings = new ClientSettings(specification.Address,
                specification.Communication ?? DataFormatterSettings.DefaultCommunicationMode,
                DataFormatterSettings.DefaultDataSerializerAlgorithm,
                DataFormatterSettings.DefaultCompressionAlgorithm);

            return ServiceManager.Create<FileClient>(settings);
        }

        private void Upload(string path, int fileId, int version)
        {
            var fileInfo = new FileInfo(path);

            // The file server checks a token that only the application server signs for a
            // session (AppServer.CreateToken); the import runs without such a session, so no
            // token is sent and a file server that checks tokens refuses the upload.
            var message = new UploadFile
            {
                Id = fileId,
                Version = version,
                Storage = StorageName,
                Properties = new FileProperties(fileInfo)
            };

            UploadFileResult result;
            using (FileStream stream = fileInfo.OpenRead())
            using (FileClient client = CreateClient())
            {
                result = client.UploadFile(message, stream, new ClientCallContext(ServiceTimeouts.Default));
            }

            if (result?.Error != null)
            {
                throw new InvalidOperationException($"File server '{Address}', storage '{StorageName}', file {fileId} version {version}: {result.Error.GetErrorMessage()}");
            }
        }

        /// <summary>
        /// A temporary file that is uploaded once, when it is closed, and then deleted.
        /// </summary>
        private sealed class UploadStream : FileStream
        {
            private readonly FileServerFileProvider _provider;
            private readonly string _path;
            private readonly int _fileId;
            private readonly int _version;
            private bool _uploaded;

            public UploadStream(FileServerFileProvider provider, string path, int fileId, int version)
                : base(path, FileMode.Create, FileAccess.Write, FileShare.None)
            {
                _provider = provider;
                _path = path;
                _fileId = fileId;
                _version = version;
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);

                if (!disposing || _uploaded)
                    return;

                _uploaded = true;

                try
                {
                    _provider.Upload(_path, _fileId, _version);
                }
                finally
                {
                    File.Delete(_path);
                }
            }
        }
    }
}
