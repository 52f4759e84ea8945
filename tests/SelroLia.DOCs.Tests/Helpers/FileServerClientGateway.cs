using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileServer.Contract;
using SelroLia.DOCs.FileServerClient;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Tests.Helpers
{
    /// <summary>
    /// 042's FileServerGateway over 041's file client (gRPC), for a client that works on the file
    /// server directly: the client model's own connection (050) is not in the build. Each request
    /// carries a file token made as the application server makes them (AppServer.CreateToken: five
    /// minutes from now, signed for the client, the file server's endpoint and the request's file
    /// ids); SignedFor names another server to sign for. The gateway's calls that the tests do not
    /// make are not supported.
    /// </summary>
    internal sealed class FileServerClientGateway : FileServerGateway, IDisposable
    {
        private const string ClientName = "test-client";

        private readonly FileClient _client;

        public FileServerClientGateway(string address, string workingFolder)
            : base(new Callback(workingFolder))
        {
            _client = ServiceManager.Create<FileClient>(new ClientSettings(address,
                CommunicationMode.GRPC, DataSerializerAlgorithm.Default, CompressionAlgorithm.None));
            SignedFor = _client.Channel.EndpointAddress;
        }

        public string SignedFor { get; set; }

        /// <summary>
        /// The error of the last request the server refused.
        /// </summary>
        public RequestResultError LastError { get; private set; }

        public FileClient Client => _client;

        public FileAuthToken Token(byte[] content)
        {
            var data = new FileAuthTokenData
            {
                RequestDate = DateTime.UtcNow,
                ExpirationDate = DateTime.UtcNow.AddMinutes(5),
                RequestId = Guid.NewGuid(),
            };
            data.Sign(new AuthInfo(ClientName, SignedFor), content);
            return new FileAuthToken(ClientName, data);
        }

        public FileAuthToken Token(int fileId) => Token(BitConverter.GetBytes(fileId));

        public bool CopyFileVersion(string sourceStorage, string destinationStorage, int fileId, int version)
        {
            return Succeeded(_client.CopyFileVersion(new CopyFileVersionMessage
            {
                Id = fileId,
                Version = version,
                SourceStorage = sourceStorage,
                DestinationeStorage = destinationStorage,
                Token = Token(fileId),
            }).Error);
        }

        public bool DeleteFileVersion(string storage, int fileId, int version)
        {
            var result = _client.DeleteFileVersion(fileId, version, storage, Token(fileId));
            return Succeeded(result.Error) && result.Value;
        }

        public override List<string> GetStorages()
        {
            var result = _client.GetStorages();
            return Succeeded(result.Error) ? result.Objects : null;
        }

        public override FileProperties GetServerFileProperties(string storage, int fileId, string fileName, int version, bool isContainer, bool isActual)
        {
            var result = isContainer
                ? _client.GetFileContainerProperties(fileId, version, storage, Token(fileId))
                : _client.GetFileProperties(fileId, version, storage, Token(fileId));
            return Succeeded(result.Error) ? result.Value : null;
        }

        public override bool ClearFileHistory(string storage, int fileId, string fileName)
        {
            var result = _client.ClearFileHistory(fileId, storage, Token(fileId));
            return Succeeded(result.Error) && result.Value;
        }

        public override TimeSpan GetTimeout() => TimeSpan.FromMinutes(1);

        public override ValueTask<TimeSpan> GetTimeoutAsync(CancellationToken token) => new ValueTask<TimeSpan>(GetTimeout());

        protected override bool DownloadFile(string path, string storage, int fileId, string fileName, int version, bool isActual)
        {
            using (var file = File.Create(path))
                return DownloadFile(file, storage, fileId, fileName, version);
        }

        public override bool DownloadFile(Stream stream, string storage, int fileId, string fileName, int version)
        {
            var message = _client.DownloadFile(new DownloadFile { Id = fileId, Version = version, Storage = storage, Token = Token(fileId) });
            if (!Succeeded(message.GetData().Error))
                return false;
            using (message.Stream)
                message.Stream.CopyTo(stream);
            return true;
        }

        protected override bool UploadFile(string path, string storage, int fileId, string fileName, int newVersion)
        {
            var file = new FileInfo(path);
            using (var stream = file.OpenRead())
                return UploadFile(stream, storage, fileId, fileName, newVersion, new FileProperties(file));
        }

        public override bool UploadFile(Stream stream, string storage, int fileId, string fileName, int newVersion, FileProperties fileProperties)
        {
            var message = new UploadFile { Id = fileId, Version = newVersion, Storage = storage, Properties = fileProperties, Token = Token(fileId) };
            return Succeeded(_client.UploadFile(message, stream).Error);
        }

        private bool Succeeded(RequestResultError error)
        {
            LastError = error ?? LastError;
            return error == null;
        }

        public void Dispose() => ((IDisposable)_client).Dispose();

        #region Not used by the tests

        public override ValueTask<bool> ClearFileHistoryAsync(string storage, int fileId, string fileName, CancellationToken token) => throw new NotSupportedException();
        public override ValueTask<List<string>> GetStoragesAsync(CancellationToken token) => throw new NotSupportedException();
        public override FileProperties GetServerFileByKeyProperties(string fileKey, string storage) => throw new NotSupportedException();
        public override ValueTask<FileProperties> GetServerFilePropertiesAsync(string storage, int fileId, string fileName, int version, bool isContainer, bool isActual, CancellationToken token) => throw new NotSupportedException();
        public override ValueTask<bool> DownloadFileAsync(Stream stream, string storage, int fileId, string fileName, int version, CancellationToken token) => throw new NotSupportedException();
        protected override ValueTask<bool> DownloadFileAsync(string path, string storage, int fileId, string fileName, int version, bool isActual, CancellationToken token) => throw new NotSupportedException();
        protected override Stream DownloadFileAsStream(FileLoadParameters parameters) => throw new NotSupportedException();
        protected override ValueTask<Stream> DownloadFileAsStreamAsync(FileLoadParameters parameters, CancellationToken token) => throw new NotSupportedException();
        protected override Dictionary<int, Stream> DownloadFilesAsStream(List<FileLoadParameters> parameters) => throw new NotSupportedException();
        protected override ValueTask<Dictionary<int, Stream>> DownloadFilesAsStreamAsync(List<FileLoadParameters> parameters, CancellationToken token) => throw new NotSupportedException();
        protected override Dictionary<string, Stream> DownloadFilesByKeysAsStream(List<FileByKeyLoadParameters> parameters) => throw new NotSupportedException();
        protected override ValueTask<Dictionary<string, Stream>> DownloadFilesByKeysAsStreamAsync(List<FileByKeyLoadParameters> parameters, CancellationToken token) => throw new NotSupportedException();
        public override bool DownloadFileByKey(string filePath, string storage, string fileKey, string fileName) => throw new NotSupportedException();
        public override ValueTask<bool> DownloadFileByKeyAsync(string path, string storage, string fileKey, string fileName, CancellationToken token) => throw new NotSupportedException();
        protected override ValueTask<bool> UploadFileAsync(string path, string storage, int fileId, string fileName, int newVersion, CancellationToken token) => throw new NotSupportedException();
        public override ValueTask<bool> UploadFileAsync(Stream stream, string storage, int fileId, string fileName, int newVersion, FileProperties fileProperties, CancellationToken token) => throw new NotSupportedException();
        public override bool UploadFilesAsStream(List<FileUploadParameters> parameters) => throw new NotSupportedException();
        public override ValueTask<bool> UploadFilesAsStreamAsync(List<FileUploadParameters> parameters, CancellationToken token) => throw new NotSupportedException();
        protected override bool UploadFileContainer(string path, string storage, int fileId, string fileName, int newVersion, uint contentChecksum) => throw new NotSupportedException();
        protected override ValueTask<bool> UploadFileContainerAsync(string path, string storage, int fileId, string fileName, int newVersion, uint contentChecksum, CancellationToken token) => throw new NotSupportedException();
        protected override bool UploadFileByKeyInternal(string uploadFilePath, string storage, string fileKey) => throw new NotSupportedException();
        protected override ValueTask<bool> UploadFileByKeyInternalAsync(string uploadFilePath, string storage, string fileKey, CancellationToken token) => throw new NotSupportedException();

        #endregion

        /// <summary>
        /// A client whose files are all checked out to it, in one working folder.
        /// </summary>
        private sealed class Callback : IFileServerCallback
        {
            public Callback(string workingFolder)
            {
                WorkingFolder = workingFolder;
            }

            public string WorkingFolder { get; }

            public string ActualFolder => WorkingFolder;

            public string Server => string.Empty;

            public int ClientViewId => 1;

            public bool IsWebServer => false;

            public bool IsCheckedOut(int fileId) => true;

            public bool IsCheckedOut(int fileId, out bool forDelete)
            {
                forDelete = false;
                return true;
            }

            public bool CanOverwriteFile(string filePath) => true;

            public bool AllowDuplicateFile(int fileId) => true;
        }
    }
}
