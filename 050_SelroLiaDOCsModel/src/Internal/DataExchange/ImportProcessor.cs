/*
 * Runs a data import against the server over one duplex streaming call. The constructors turn
 * ImportOptions into a DataImportMessage header, and ProcessInternal or ProcessInternalAsync
 * prepares the data source, writes that header, then starts SendAsync to push the data bytes on a
 * background task while the caller's loop reads ImportPartMessage parts back. Each part is routed
 * by its state to handlers that build progress texts, report locked objects, copy or attach file
 * contents and upload them, or pass imported objects to callbacks. A false result from the
 * progress callback ends the read loop, and callbacks go through ISynchronizeInvoke when it
 * reports InvokeRequired.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.DataExchange.Settings;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Utils;
using SelroLia.DOCs.RPC.Client;
using DocsResources = SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Internal.DataExchange
{
    /// <summary>
    /// Keeps per-run state across response parts, so one instance serves a single import: the
    /// header message, the prepared data stream, plain-format file streams and flags that make some
    /// headings appear only once.
    /// </summary>
    internal sealed class ImportProcessor : DataExchangeProcessor<ImportPartMessage>
    {
        #region Fields

        /// <summary>
        /// Request header, filled by the constructors and completed in PrepareDataStream with the
        /// handle, data format and stream length, then written before any data chunk.
        /// </summary>
        private readonly DataImportMessage _message;

        /// <summary>
        /// Stays null unless the options carried a DataStream; CopyFile uses it only when there is
        /// no plain-format file table, no package and no folder name.
        /// </summary>
        private readonly Func<FileObject, Stream> _searchFile;

        private readonly Model.DataExchange.ImportCallback _callback;
        private readonly Model.DataExchange.ImportObjectsCallback _objectsCallback;
        private readonly Model.DataExchange.ImportObjectsAsyncCallback _objectsAsyncCallback;
        private readonly Model.DataExchange.ImportLockedObjectsCallback _lockedObjectsCallback;
        /// <summary>
        /// When set and InvokeRequired is true, every callback is invoked through it instead of
        /// directly on the calling thread.
        /// </summary>
        private readonly ISynchronizeInvoke _synchronizeInvoke;

        /// <summary>
        /// Set by GetMessagesForLinkedObjects so the linked-objects heading is emitted at most once
        /// per run.
        /// </summary>
        private bool _linkedObjectsReported;

        /// <summary>
        /// Set after the first references batch so the references heading precedes only that batch.
        /// </summary>
        private bool _referenceImportStarted;
        /// <summary>
        /// True only for sync options with AutoCheckIn; it keeps file streams attached to objects
        /// instead of writing them to disk, and it turns on parallel copying for packages.
        /// </summary>
        private readonly bool _autoCheckIn;

        #endregion Fields

        #region Properties

        /// <summary>
        /// File id to content stream, filled by ReadPlain when the data has the plain-format
        /// marker; null for packages and other input, which sends CopyFile down its other branches.
        /// </summary>
        private Dictionary<int, Stream> _fileStreams;

        #endregion Properties

        #region Constructors

        public ImportProcessor(ServerConnection connection, Model.DataExchange.ImportOptions options)
            : base(connection, options.FileName, options.DataStream)
        {
            // Sync options need the derived message type because only it carries the master-server
            // and check-in fields.
            if (options is Model.DataExchange.SyncDataImportOptions syncOptions)
            {
                _message = new SyncDataImportMessage()
                {
                    MasterDataServer = syncOptions.MasterServer,
                    MasterServerDescription = syncOptions.MasterServerDescription,
                    UseMasterServerWhiteList = syncOptions.UseMasterServerWhiteList,
                    MasterServerReferences = syncOptions.MasterServerReferences,
                    AutoCheckIn = syncOptions.AutoCheckIn,
                    CheckInComment = syncOptions.CheckInComment,
                    SendVersionAndDates = syncOptions.SendVersionAndDates,
                    AutoUnlock = syncOptions.AutoUnlock,
                };
                _autoCheckIn = syncOptions.AutoCheckIn;
            }
            else
                _message = new DataImportMessage();


            _message.ImportStructure = options.IncludeStructure;
            _message.ImportObjects = options.IncludeObjects;
            _message.ImportViews = options.IncludeViews;
            _message.ImportDialogs = options.IncludeDialogs;
            _message.ImportAccesses = options.IncludeAccesses;
            _message.ImportSigningParameters = options.IncludeSigningParameters;

            // Imported objects are requested from the server only when a callback exists to
            // receive them.
            _message.SendImportedObjects = options.ObjectsCallback is not null || options.ObjectsAsyncCallback is not null;

            _message.DdxFileName = options.FileName;

            // Any other Mode value leaves the message's Mode at its default.
            switch (options.Mode)
            {
                case Model.DataExchange.ImportMode.NewInstance:
                    _message.Mode = Data.ImportMode.NewInstance;
                    break;
                case Model.DataExchange.ImportMode.Replace:
                    _message.Mode = Data.ImportMode.Replace;
                    break;
            }

            if (DataStream is not null)
            {
                // Rewinds a caller's stream so the package, plain and binary header checks see the
                // data from byte zero; a non-seekable stream is read from its current position.
                if (DataStream.CanSeek)
                    DataStream.Seek(0, SeekOrigin.Begin);

                _searchFile = options.SearchFile;
            }

            _callback = options.Callback;
            _objectsCallback = options.ObjectsCallback;
            _objectsAsyncCallback = options.ObjectsAsyncCallback;
            _lockedObjectsCallback = options.LockedObjectsCallback;
            _synchronizeInvoke = options.SynchronizeInvoke;
        }
        /// <summary>
        /// Same as the options-only constructor, then stores the per-reference settings on the
        /// header.
        /// </summary>
        public ImportProcessor(ServerConnection connection, IReadOnlyList<ImportReferenceSettings> settingsList, Model.DataExchange.ImportOptions options)
            : this(connection, options)
        {
            WriteReferenceSettings(_message, settingsList);
        }

        #endregion Constructors

        #region Methods

        #region ProcessMessageInternal

        protected override bool IsReferenceCatalogReloadNeeded => true;

        protected override void ProcessInternal(GCHandle handle)
        {
            PrepareDataStream(handle);

            // The call is disposed when the loop ends, whether the server finished or a callback
            // asked to stop.
            using (DuplexStreamingCall<ImportMessage, ImportPartMessage> call = Connection.Server.Import(new ModelCallContext(TimeSpan.MaxValue, null, null)))
            {
                // The header is written before SendAsync starts, so it always precedes the first
                // data chunk on the request stream.
                call.Request.Write(_message);
                // The send task is not awaited; data goes out concurrently while this thread reads
                // parts, and SendAsync completes the request side itself.
                _ = SendAsync(call);

                while (call.Response.MoveNext())
                {
                    // A false handler result, which comes from the progress callback, stops
                    // reading further parts.
                    if (!ProcessMessageInternal(call.Response.Current))
                        break;
                }
            }
        }
        /// <summary>
        /// Mirrors ProcessInternal, but passes the token to the call context and to every part
        /// handler.
        /// </summary>
        protected override async ValueTask ProcessInternalAsync(GCHandle handle, CancellationToken token)
        {
            PrepareDataStream(handle);

            using DuplexStreamingCall<ImportMessage, ImportPartMessage> call = Connection.Server.Import(new ModelCallContext(TimeSpan.MaxValue, token, null, null));
            await call.Request.WriteAsync(_message).ConfigureAwait(false);
            _ = SendAsync(call);

            while (await call.Response.MoveNextAsync().ConfigureAwait(false))
            {
                if (!await ProcessMessageInternalAsync(call.Response.Current, token).ConfigureAwait(false))
                    break;
            }
        }

        /// <summary>
        /// Must run before the header is written, because the handle, data format and stream length
        /// are set here; DataStream may be replaced up to three times along the way.
        /// </summary>
        private void PrepareDataStream(GCHandle handle)
        {
            // The GUID-to-id cache is cleared at the start of every run.
            Connection.GuidToIdCache.Clear();

            // The pinned handle is sent as a raw pointer value in the header.
            _message.ObjectHandle = GCHandle.ToIntPtr(handle);

            // No caller stream means the named file is opened read-only, with other readers
            // allowed.
            if (DataStream is null)
                DataStream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

            // A package is checked first; plain format is checked only when the data is not a
            // package, and it reads from the offset just past its marker.
            if (DataStream.IsPackageStream())
            {
                (PackageFile, DataStream) = DataExchangeManager.ReadPackage(DataStream);
            }
            else if (DataStream.TryHeaderEquals(DataExchangeManager.PlainFormatMarker, out int offset))
            {
                (DataStream, _fileStreams) = DataExchangeManager.ReadPlain(DataStream, offset, true);
            }

            (_message.DataFormat, DataStream) = TextDataManager.ParseFormat(DataStream, true, true);

            // Taken after all replacements, so it is the length of the stream SendAsync will
            // actually read.
            _message.StreamLength = DataStream.Length;
        }

        /// <summary>
        /// Pumps DataStream to the request in chunks of up to LargeBufferSize bytes from one rented
        /// buffer. The first chunk fixes the stream type through ReadHeader; later Binary chunks
        /// are bitwise complemented in place, and Data chunks go unchanged. Each write is awaited
        /// before the buffer is refilled by the next read.
        /// </summary>
        private Task SendAsync(DuplexStreamingCall<ImportMessage, ImportPartMessage> call) => TasksExtensions.StartOnDefaultScheduler<Task>(async () =>
                                                                                                                   {
                                                                                                                       byte[] buffer = null;
                                                                                                                       try
                                                                                                                       {
                                                                                                                           buffer = ArrayBuffers<byte>.Rent(StreamHelper.LargeBufferSize);
                                                                                                                           // Stays None only until the first chunk is read, so
                                                                                                                           // ReadHeader runs exactly once when there is any
                                                                                                                           // data.
                                                                                                                           ImportStreamType streamType = ImportStreamType.None;

                                                                                                                           int bytesRead;
                                                                                                                           while ((bytesRead = await DataStream.ReadAsync(buffer, 0, StreamHelper.LargeBufferSize).ConfigureAwait(false)) > 0)
                                                                                                                           {
                                                                                                                               ImportMessage message = null;
                                                                                                                               if (streamType == ImportStreamType.None)
                                                                                                                               {
                                                                                                                                   message = ReadHeader(buffer, bytesRead, ref streamType);
                                                                                                                               }
                                                                                                                               else if (streamType == ImportStreamType.Binary)
                                                                                                                               {
                                                                                                                                   // The whole chunk is complemented here because the
                                                                                                                                   // binary marker appeared only in the first chunk.
                                                                                                                                   for (int i = 0; i < bytesRead; i++)
                                                                                                                                       buffer[i] = (byte)~buffer[i];

                                                                                                                                   message = new ImportMessage(buffer, bytesRead, 0);
                                                                                                                               }
                                                                                                                               else
                                                                                                                                   message = new ImportMessage(buffer, bytesRead, 0);

                                                                                                                               await call.Request.WriteAsync(message).ConfigureAwait(false);
                                                                                                                           }

                                                                                                                           // On success, the request side is completed after the whole
                                                                                                                           // stream has been sent, which tells the server that
                                                                                                                           // no more data follows.
                                                                                                                           await call.Request.CompleteAsync().ConfigureAwait(false);
                                                                                                                       }
                                                                                                                       catch
                                                                                                                       {
                                                                                                                           // On any failure the request side is still completed
                                                                                                                           // so the server stops waiting for data; an error
                                                                                                                           // from that completion is ignored as well.
                                                                                                                           try
                                                                                                                           {
                                                                                                                               await call.Request.CompleteAsync().ConfigureAwait(false);
                                                                                                                           }
                                                                                                                           catch
                                                                                                                           {
                                                                                                                           }
                                                                                                                       }
                                                                                                                       finally
                                                                                                                       {
                                                                                                                           // The buffer is null if Rent itself threw.
                                                                                                                           if (buffer is not null)
                                                                                                                               ArrayBuffers<byte>.Return(buffer, false);
                                                                                                                       }
                                                                                                                       
                                                                                                                   });

        /// <summary>
        /// Only the first chunk is checked, so the binary marker must lie wholly inside it. When
        /// TryHeaderEquals finds the marker, its offset marks where the payload starts: with offset
        /// 4 and 100 bytes read, bytes 4 to 99 are complemented and the message covers 96 bytes
        /// from offset 4.
        /// </summary>
        private static ImportMessage ReadHeader(byte[] buffer, int bytesRead, ref ImportStreamType streamType)
        {
            if (buffer.TryHeaderEquals(DataExchangeManager.BinaryFormatMarker, out int offset))
            {
                streamType = ImportStreamType.Binary;

                for (int i = offset; i < bytesRead; i++)
                    buffer[i] = (byte)~buffer[i];

                return new ImportMessage(buffer, bytesRead - offset, offset);
            }

            // Input without the binary marker is treated as plain data for the rest of the stream.
            streamType = ImportStreamType.Data;
            return new ImportMessage(buffer, bytesRead, 0);
        }

        /// <summary>
        /// Returns null when the part has no object names or an unrecognised name type, which gives
        /// the callback a null message array. References get a heading on the first batch only;
        /// unresolved links and failed accesses are framed by blank lines, with each name formatted
        /// and indented four spaces, so two names yield four lines.
        /// </summary>
        private List<string> GetMessagesForProgress(ImportPartMessage message)
        {
            if (message.ObjectNames is { Length: > 0 })
            {
                switch (message.ObjectNameType)
                {
                    case ImportPartObjectNames.References:
                        List<string> referenceMessages = new(message.ObjectNames.Length + 3);

                        if (!_referenceImportStarted)
                            referenceMessages.Add(DocsResources.Strings.Texts.ReferencesToImport);

                        referenceMessages.AddRange(message.ObjectNames);

                        // Set after the heading check, so only the very first references batch
                        // gets the heading.
                        _referenceImportStarted = true;
                        return referenceMessages;
                    case ImportPartObjectNames.UnresolvedLinks:
                        List<string> unresolvedLinksMessages = new(message.ObjectNames.Length + 2) { string.Empty };

                        foreach (string s in message.ObjectNames)
                            unresolvedLinksMessages.Add("    " + string.Format(DocsResources.Strings.Messages.UnresolvedLinksImportMessage, s));

                        unresolvedLinksMessages.Add(string.Empty);

                        return unresolvedLinksMessages;
                    case ImportPartObjectNames.Accesses:
                        List<string> resultList = new(message.ObjectNames.Length + 2) { string.Empty };

                        foreach (string s in message.ObjectNames)
                            resultList.Add("    " + string.Format(DocsResources.Strings.Messages.FailedToAssignAccesses, s));

                        resultList.Add(string.Empty);

                        return resultList;
                }
            }

            return null;
        }
        /// <summary>
        /// Marks the heading as reported so later linked-object parts send no text.
        /// </summary>
        private List<string> GetMessagesForLinkedObjects()
        {
            _linkedObjectsReported = true;
            return new List<string>(2) { DocsResources.Strings.Messages.NewObjectsLinksRefereshingMessage, string.Empty };
        }
        /// <summary>
        /// Builds one text per locked object and, only when a locked-objects callback exists, a
        /// matching description list; otherwise the descriptions result is null. Error entries
        /// keyed zero or below are appended as standalone lines, while other entries appear only
        /// through a matching object id in GetMessageForLockedObject.
        /// </summary>
        private (List<string>, List<Model.DataExchange.ImportLockedObjectDescription>) GetMessagesForLockedObjects(ImportPartMessage message)
        {
            ReferenceObject[] lockedObjects = ConvertObjects(message.Objects);

            List<string> messages = new(lockedObjects.Length);
            List<Model.DataExchange.ImportLockedObjectDescription> descriptions = _lockedObjectsCallback is null ? null : new List<Model.DataExchange.ImportLockedObjectDescription>(lockedObjects.Length);

            foreach (ReferenceObject r in lockedObjects)
            {
                string description = GetMessageForLockedObject(r, message);
                messages.Add(description);
                descriptions?.Add(new Model.DataExchange.ImportLockedObjectDescription(r, description));
            }

            if (message.ErrorMessages is not null)
            {
                foreach (KeyValuePair<int, string> kv in message.ErrorMessages)
                {
                    if (kv.Key <= 0)
                        messages.Add(kv.Value);
                }
            }

            return (messages, descriptions);
        }

        /// <summary>
        /// Joins the base text and the server's per-object error with ". ", unless the error is
        /// missing or equals the generic ObjectLocked text, which would only repeat it; for example
        /// "Cannot change file X" plus "Checked out" gives "Cannot change file X. Checked out".
        /// </summary>
        private static string GetMessageForLockedObject(ReferenceObject obj, ImportPartMessage message)
        {
            string errorMessage = GetMessageForLockedObject(obj);
            string errorDescription = null;

            if (message.ErrorMessages is not null)
                message.ErrorMessages.TryGetValue(obj.Id, out errorDescription);

            return errorDescription is null || errorDescription == DocsResources.Strings.Texts.ObjectLocked
                ? errorMessage
                : errorMessage + ". " + errorDescription;
        }
        /// <summary>
        /// Objects that are not files use the reference-object text with the object and its
        /// reference; FolderObject uses the folder text and other files the file text, both with
        /// the path.
        /// </summary>
        private static string GetMessageForLockedObject(ReferenceObject obj)
        {
            if (obj is not FileReferenceObject file)
                return string.Format(DocsResources.Strings.Messages.ChangingOfReferenceObjectNotAvaliableError, obj, obj.Reference);

            return file is FolderObject 
                ? string.Format(DocsResources.Strings.Messages.ChangingOfFolderNotAvaliableError, file.Path) 
                : string.Format(DocsResources.Strings.Messages.ChangingOfFileNotAvaliableError, file.Path);
        }

        /// <summary>
        /// Returns success and a progress text instead of throwing, so one bad file cannot stop the
        /// others in a parallel loop. The source is taken in this order: plain-format stream table,
        /// package part, search callback when folderName is null, then a file under folderName.
        /// With auto check-in or a master-server id, the content stays attached as file.DataStream
        /// for upload; otherwise it is written to LocalPath.
        /// </summary>
        private (bool, string) CopyFile(FileObject file, string folderName, Dictionary<int, int> idCompliances)
        {
            try
            {
                string destinationPath = file.LocalPath;

                // Runs before any branch, so the directory is created and a read-only flag is
                // cleared even when the stream is only attached.
                ValidateDestinationPath(destinationPath);

                bool remainStream = _autoCheckIn || file.SystemFields.MasterServerId != 0;

                if (_fileStreams is not null)
                {
                    int id = file.Id;

                    // IdCompliances remaps the message's file id to the key used in the stream
                    // table; if id 15 maps to 42, stream 42 is used.
                    if (idCompliances is not null && idCompliances.TryGetValue(id, out int newId))
                        id = newId;

                    if (!_fileStreams.TryGetValue(id, out Stream stream))
                        throw new InvalidOperationException(string.Format(DocsResources.Strings.Messages.SourceFileNotFoundError, file.Path));

                    if (remainStream)
                    {
                        // A ChunkStream is not attached as is; the copy returned by
                        // StreamHelper.Copy is attached instead.
                        if (stream is ChunkStream)
                            stream = StreamHelper.Copy(stream, 262144, true, true);

                        file.DataStream = stream;
                    }
                    else
                        DataExchangeManager.WriteFile(destinationPath, stream);
                }
                else if (PackageFile is not null)
                {
                    // Package parts are looked up under "Files" joined with the object's relative
                    // path.
                    Uri fileUri = PackageHelper.CreateRelativeUri(Path.Combine("Files", file.Path));
                    PackagePart filePart = PackageFile.GetPart(fileUri);

                    if (remainStream)
                    {
                        // The part stream is left open, since it is handed to the file object.
                        file.DataStream = filePart.GetStream();
                    }
                    else
                    {
                        // FileMode.Create overwrites an existing destination file.
                        using (FileStream destinationFileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            using Stream partStream = filePart.GetStream();
                            StreamHelper.Copy(partStream, destinationFileStream, 262144, true, false);
                        }
                    }
                }
                else if (folderName is null)
                {
                    // A missing callback or a null result both raise the not-found error, which
                    // the catch below turns into the general copy-error text and writes to the
                    // log.
                    Stream srcStream = _searchFile?.Invoke(file);

                    if (srcStream is null)
                        throw new InvalidOperationException(string.Format(DocsResources.Strings.Messages.SourceFileNotFoundError, file.Path));

                    if (remainStream)
                        file.DataStream = srcStream;
                    else
                        DataExchangeManager.WriteFile(destinationPath, srcStream);
                }
                else
                {
                    // This branch always copies to disk, whatever remainStream is, and it reports
                    // a missing source directly without an exception.
                    string fileName = Path.Combine(folderName, file.Path);
                    fileName = PathHelper.GetLongPath(fileName, false);
                    if (!File.Exists(fileName))
                    {
                        return (false, string.Format(DocsResources.Strings.Messages.SourceFileNotFoundError, file.Path));
                    }
                    File.Copy(fileName, destinationPath, true);
                }

                // Reached by every branch that did not fail, whether the content was written or
                // only attached.
                return (true, string.Format(DocsResources.Strings.Messages.FileCopiedMessage, file.Path));
            }
            catch (Exception e)
            {
                LogWriterLight.Instance.WriteToLogFile(e.ToStringCustom());
                return (false, string.Format(DocsResources.Strings.Messages.FileCopyError, file.Path));
            }
        }

        /// <summary>
        /// Unknown states return true, so reading goes on; imported-objects parts go straight to
        /// the callbacks with no message texts.
        /// </summary>
        protected override bool ProcessMessageInternal(ImportPartMessage message) => message.State switch
        {
            // ProgressPart
            ImportPartState.Progress => ProcessProgress(message),

            // LinkedObjectsPart
            ImportPartState.LinkedObjects => ProcessLinkedObjects(message),

            // LockedObjectsPart
            ImportPartState.LockedObjects => ProcessLockedObjects(message),

            // FilesPart
            ImportPartState.Files => ProcessFiles(message),

            // ResultPart
            ImportPartState.ImportedObjects => SendCallbackMessages(message, null),

            _ => true,
        };
        /// <summary>
        /// Async twin of ProcessMessageInternal with the same routing, passing the token to each
        /// handler.
        /// </summary>
        protected override async Task<bool> ProcessMessageInternalAsync(ImportPartMessage message, CancellationToken token) => message.State switch
        {
            // ProgressPart
            ImportPartState.Progress => await ProcessProgressAsync(message, token).ConfigureAwait(false),

            // LinkedObjectsPart
            ImportPartState.LinkedObjects => await ProcessLinkedObjectsAsync(message, token).ConfigureAwait(false),

            // LockedObjectsPart
            ImportPartState.LockedObjects => await ProcessLockedObjectsAsync(message, token).ConfigureAwait(false),

            // FilesPart
            ImportPartState.Files => await ProcessFilesAsync(message, token).ConfigureAwait(false),

            // ResultPart
            ImportPartState.ImportedObjects => await SendCallbackMessagesAsync(message, null, token).ConfigureAwait(false),

            _ => true,
        };
        /// <summary>
        /// The progress text, which may be null, goes together with the part's counter and total.
        /// </summary>
        private bool ProcessProgress(ImportPartMessage message)
        {
            List<string> messages = GetMessagesForProgress(message);
            return SendCallbackMessages(message, messages?.ToArray());
        }
        private ValueTask<bool> ProcessProgressAsync(ImportPartMessage message, CancellationToken token)
        {
            List<string> messages = GetMessagesForProgress(message);
            return SendCallbackMessagesAsync(message, messages?.ToArray(), token);
        }
        /// <summary>
        /// The refresh heading is sent once, and only if at least 20 items remain: with TotalCount
        /// 100 and Counter 85 the gap is 15, so only counts are sent; at Counter 50 the gap is 50,
        /// so the heading goes out and later parts send counts only.
        /// </summary>
        private bool ProcessLinkedObjects(ImportPartMessage message)
        {
            if (_linkedObjectsReported || message.TotalCount - message.Counter < 20)
                return SendCallbackMessages(message, null);

            List<string> messages = GetMessagesForLinkedObjects();
            return SendCallbackMessages(message, messages.ToArray());
        }
        private ValueTask<bool> ProcessLinkedObjectsAsync(ImportPartMessage message, CancellationToken token)
        {
            if (_linkedObjectsReported || message.TotalCount - message.Counter < 20)
                return SendCallbackMessagesAsync(message, null, token);

            List<string> messages = GetMessagesForLinkedObjects();
            return SendCallbackMessagesAsync(message, messages.ToArray(), token);
        }
        /// <summary>
        /// The locked-objects callback runs before the progress callback, and its outcome never
        /// stops the import.
        /// </summary>
        private bool ProcessLockedObjects(ImportPartMessage message)
        {
            (List<string> messages, List<Model.DataExchange.ImportLockedObjectDescription> descriptions) = GetMessagesForLockedObjects(message);

            SendCallbackLockedObjects(descriptions);

            return SendCallbackMessages(message, messages.ToArray());
        }
        private ValueTask<bool> ProcessLockedObjectsAsync(ImportPartMessage message, CancellationToken token)
        {
            (List<string> messages, List<Model.DataExchange.ImportLockedObjectDescription> descriptions) = GetMessagesForLockedObjects(message);

            SendCallbackLockedObjects(descriptions);

            return SendCallbackMessagesAsync(message, messages.ToArray(), token);
        }

        /// <summary>
        /// Files are uploaded before their texts are reported, and the loop stops at the first text
        /// the progress callback rejects.
        /// </summary>
        private bool ProcessFiles(ImportPartMessage message)
        {
            (List<FileObject> files, string[] fileMessages) = ProcessCopyFiles(message, FolderName);

            // A null list means the part had no usable files, so nothing is uploaded or reported.
            if (files is null)
                return true;

            if (files.Count > 0)
                ReferenceFiles.Upload(files);

            foreach (string msg in fileMessages)
            {
                if (!SendCallbackMessage(message, msg))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Async twin of ProcessFiles, uploading with the token and reporting texts one at a time.
        /// </summary>
        private async Task<bool> ProcessFilesAsync(ImportPartMessage message, CancellationToken token)
        {
            (List<FileObject> files, string[] fileMessages) = ProcessCopyFiles(message, FolderName);

            if (files is null)
                return true;

            if (files.Count > 0)
                await ReferenceFiles.UploadAsync(files, token).ConfigureAwait(false);

            foreach (string msg in fileMessages)
            {
                if (!await SendCallbackMessageAsync(message, msg, token).ConfigureAwait(false))
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Returns the files to upload and one text per processed file; the text array is not
        /// shrunk when files are dropped, so texts still cover failures and disk writes.
        /// </summary>
        private (List<FileObject>, string[]) ProcessCopyFiles(ImportPartMessage message, string folderName)
        {
            if (message.Objects.IsNullOrEmptyReadOnlyCollection())
                return (null, null);

            List<FileObject> files = ConvertFileObjects(message.Objects);

            // If any file is not the actual version, only those are kept; if all are actual, all
            // are kept. Three files with one non-actual leave one; three actual files leave three.
            if (files.Any(f => !f.IsActualVersion))
                files = files.Where(f => !f.IsActualVersion).ToList();

            if (files.Count == 0)
                return (null, null);

            bool[] fileResults = new bool[files.Count];
            string[] fileMessages = new string[files.Count];

            // Package copies run one at a time unless auto check-in is on; every other case runs
            // in parallel.
            if (!_autoCheckIn && PackageFile is not null)
            {
                for (int i = 0; i < files.Count; i++)
                {
                    (fileResults[i], fileMessages[i]) = CopyFile(files[i], folderName, message.IdCompliances);
                }
            }
            else
            {
                ParallelOptions options = new ParallelOptions();
                // Half the processor count, at least one: 8 processors give 4, and 3 give 1.
                options.MaxDegreeOfParallelism = Environment.ProcessorCount > 1 ? Environment.ProcessorCount / 2 : 1;
                Parallel.For(0, files.Count, i =>
                                             {
                                                 (fileResults[i], fileMessages[i]) = CopyFile(files[i], folderName, message.IdCompliances);
                                             });
            }

            // Walks backwards so RemoveAt keeps the unvisited indexes valid. It drops failed files
            // and those written to disk, which are exactly the ones CopyFile did not attach a
            // stream to, so only attached streams are uploaded.
            for (int i = files.Count - 1; i >= 0; i--)
            {
                if (!fileResults[i] || (!_autoCheckIn && files[i].SystemFields.MasterServerId == 0))
                    files.RemoveAt(i);
            }

            return (files, fileMessages);
        }
      
        /// <summary>
        /// Converts each setting in list order; an empty list yields an empty array, not null.
        /// </summary>
        private static void WriteReferenceSettings(DataImportMessage message, IReadOnlyList<ImportReferenceSettings> referencesSettingsList)
        {
            ImportDataReferenceSettings[] settings = new ImportDataReferenceSettings[referencesSettingsList.Count];
            for (int i = 0; i < referencesSettingsList.Count; i++)
            {
                settings[i] = referencesSettingsList[i].ToServerSettings();
            }

            message.ReferenceSettings = settings;
        }

        /// <summary>
        /// Prepares the destination so a later overwrite can succeed: it creates any missing
        /// directory and clears the read-only flag. A path with no directory part makes
        /// DirectoryInfo throw, which CopyFile turns into a copy-error text.
        /// </summary>
        private static void ValidateDestinationPath(string destinationPath)
        {
            DirectoryInfo destinationDirectory = new DirectoryInfo(Path.GetDirectoryName(destinationPath));
            if (!destinationDirectory.Exists)
                destinationDirectory.Create();

            if (File.Exists(destinationPath))
                new FileInfo(destinationPath).IsReadOnly = false;
        }

        private bool SendCallbackMessages(ImportPartMessage message, string[] messages)
        {
            // The imported-objects part goes only to the imported-objects callbacks; the progress callback is
            // not called, and the result is always true. The async callback wins when both are
            // set.
            if (message.State == ImportPartState.ImportedObjects)
            {
                // The sync path blocks on the async callback through TaskSyncCall and passes no
                // cancellation token.
                if (_objectsAsyncCallback is not null)
                    TaskSyncCall.Execute(_objectsAsyncCallback.Invoke(message.ImportedObjects, CancellationToken.None));
                else if (_objectsCallback is not null)
                {
                    if (_synchronizeInvoke is { InvokeRequired: true })
                        _synchronizeInvoke.Invoke(_objectsCallback, new object[] { message.ImportedObjects });
                    else
                        _objectsCallback.Invoke(message.ImportedObjects);
                }

            }
            else if (_callback is not null)
            {
                // The progress callback's return value decides whether the import keeps reading;
                // without a callback the result is true.
                if (_synchronizeInvoke is { InvokeRequired: true })
                    return (bool)_synchronizeInvoke.Invoke(_callback, new object[] { messages, message.Counter, message.TotalCount });

                return _callback(messages, message.Counter, message.TotalCount);
            }

            return true;
        }
        /// <summary>
        /// Same rules as SendCallbackMessages, except the async objects callback is awaited with
        /// the caller's token.
        /// </summary>
        private async ValueTask<bool> SendCallbackMessagesAsync(ImportPartMessage message, string[] messages, CancellationToken token)
        {
            if (message.State == ImportPartState.ImportedObjects)
            {
                if (_objectsAsyncCallback is not null)
                    await _objectsAsyncCallback.Invoke(message.ImportedObjects, token).ConfigureAwait(false);
                else if (_objectsCallback is not null)
                {
                    if (_synchronizeInvoke is { InvokeRequired: true })
                        _synchronizeInvoke.Invoke(_objectsCallback, new object[] { message.ImportedObjects });
                    else
                        _objectsCallback.Invoke(message.ImportedObjects);
                }

            }
            else if (_callback is not null)
            {
                if (_synchronizeInvoke is { InvokeRequired: true })
                    return (bool)_synchronizeInvoke.Invoke(_callback, new object[] { messages, message.Counter, message.TotalCount });

                return _callback(messages, message.Counter, message.TotalCount);
            }

            return true;
        }
        /// <summary>
        /// Does nothing without a callback or when the list is null or empty; the list is null
        /// exactly when no callback was set.
        /// </summary>
        private void SendCallbackLockedObjects(List<Model.DataExchange.ImportLockedObjectDescription> lockedObjects)
        {
            if (_lockedObjectsCallback is null || lockedObjects.IsNullOrEmpty())
                return;

            if (_synchronizeInvoke is { InvokeRequired: true })
            {
                _synchronizeInvoke.Invoke(_lockedObjectsCallback, new object[] { lockedObjects });
                return;
            }

            _lockedObjectsCallback.Invoke(lockedObjects);
        }

        /// <summary>
        /// A null or empty text becomes a null array, so the callback receives counts without an
        /// empty entry.
        /// </summary>
        private bool SendCallbackMessage(ImportPartMessage message, string msg)
        {
            return SendCallbackMessages(message, string.IsNullOrEmpty(msg) ? null : new[] { msg });
        }
        private ValueTask<bool> SendCallbackMessageAsync(ImportPartMessage message, string msg, CancellationToken token)
        {
            return SendCallbackMessagesAsync(message, string.IsNullOrEmpty(msg) ? null : new[] { msg }, token);
        }

        #endregion ProcessMessageInternal

        #endregion Methods

        #region Nested Types

        /// <summary>
        /// None applies until the first chunk is read; Data is sent as read, and Binary is
        /// complemented after the marker.
        /// </summary>
        private enum ImportStreamType : int
        {
            None,
            Data,
            Binary
        }
        #endregion Nested Types
    }
}
