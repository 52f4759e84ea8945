/*
 * Streams an export to a remote caller through a response writer. The constructor copies the
 * request's options onto the base export gateway. ExportAsync then picks one of four export paths,
 * depending on which settings and ids the request carries. Text output collects in a 64 MiB memory
 * stream, and the OutputAsync override sends it as ExportPartMessage stream parts, throttled
 * unless forced. Files queued through ExportFileAsync go out in batches of ExportStepSize. A false
 * result from the writer ends the export with an ExportCanceled fault, and an ExportException is
 * logged and rethrown as a size-limited fault.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging.ExportLog;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Model.Plugins;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    public sealed class ExportToClientGateway : ExportGateway, IDisposable
    {
        /// <summary>
        /// 64 MiB (1024*1024*64 bytes) has three roles: the initial capacity of _output, the
        /// buffered size at which OutputAsync stops throttling, and the largest stream part sent in
        /// one message.
        /// </summary>
        const int _bufferSize = 1024 * 1024 * 64;
        /// <summary>
        /// Minimum gap between unforced stream sends while the buffer stays under _bufferSize.
        /// </summary>
        static readonly TimeSpan _minWriteInterval = TimeSpan.FromSeconds(4);

        private readonly ExportMessage _exportParameters;

        /// <summary>
        /// Files waiting to be sent. The list is created lazily by ExportFileAsync and cleared
        /// after every send attempt.
        /// </summary>
        private List<ReferenceDataObject> _files;
        /// <summary>
        /// Text buffer handed to the base export methods. It is created in ExportAsync, emptied
        /// after each OutputAsync and closed when ExportAsync ends.
        /// </summary>
        private MemoryStream _output;
        /// <summary>
        /// Starts at DateTime.MinValue, so the interval check never holds back the first
        /// OutputAsync call.
        /// </summary>
        private DateTime _lastWrite;

        private readonly ResponseWriter<ExportPartMessage> _callerProxy;

        public ExportToClientGateway(Database.DatabaseGateway database, ClientSessionData session,
            ExportMessage exportParameters, ResponseWriter<ExportPartMessage> callerProxy)
            : base(database, session)
        {
            _exportParameters = exportParameters ?? throw new ArgumentNullException(nameof(exportParameters));
            _callerProxy = callerProxy ?? throw new ArgumentNullException(nameof(callerProxy));

            Initialize();
        }

        private void Initialize()
        {
            // The log context is built from the requested file name and is later passed to the
            // success or error log entry.
            LogContext = new ExportLogContext(_exportParameters.FileName);

            Mode = _exportParameters.ExportMode;
            EncryptionMode = _exportParameters.EncryptionMode;
            DialogsMode = _exportParameters.DialogsMode;
            ObjectsMode = _exportParameters.ObjectsMode;
            LinkedObjectsMode = _exportParameters.LinkedObjectsMode;

            IncludePrototypes = _exportParameters.ExportPrototypes;
            IncludeStructure = _exportParameters.ExportStructure;
            IncludeViews = _exportParameters.ExportViews;
            IncludeMacros = _exportParameters.ExportMacros;
            IncludeAccesses = _exportParameters.ExportAccesses;
            IncludeRevisionNamingRules = _exportParameters.IncludeRevisionNamingRules;
            IncludeConfigurators = _exportParameters.IncludeConfigurators;
            IncludeProductsApplicability = _exportParameters.IncludeProductsApplicability;
            IncludeObjectStages = _exportParameters.IncludeObjectStages;
            IncludeSigningParameters = _exportParameters.IncludeSigningParameters;
            IncludeCoordinates = _exportParameters.IncludeCoordinates;

            DataFormat = _exportParameters.DataFormat;
            Indent = _exportParameters.Indent;
            AdditionalSettings = _exportParameters.AdditionalSettings;
            // HasSettings is true whenever a Settings list is present, even an empty one.
            // HasStructure also counts structure settings given without the ExportStructure flag.
            HasSettings = _exportParameters.Settings != null;
            HasStructure = _exportParameters.ExportStructure || _exportParameters.StructureSettings != null;
            ApplicationIds = _exportParameters.ApplicationIds;

            // Sync requests carry extra transfer flags and never include settings info. Other
            // requests include it only when neither Settings nor StructureSettings is given.
            if (_exportParameters is SyncDataExportMessage syncData)
            {
                TransferMasterServer = syncData.TransferMasterServer;
                SendAuthors = syncData.SendAuthors;
                SendVersionAndDates = syncData.SendVersionAndDates;
                SendSignatures = syncData.SendSignatures;
                SendMasterServer = syncData.SendMasterServer;
                SendWithStage = syncData.SendWithStage;
                VerifyLockState = syncData.VerifyLockState;

                UseMasterServerWhiteList = syncData.UseMasterServerWhiteList;
                MasterServerReferences = syncData.MasterServerReferences;

                IncludeSettingsInfo = false;
            }
            else
            {
                IncludeSettingsInfo = _exportParameters.Settings == null && _exportParameters.StructureSettings == null;
            }
        }

        public async ValueTask ExportAsync()
        {
            var logger = new ExportLogGateway(Session, Database);

            try
            {
                _output = new MemoryStream(_bufferSize);

                // Branch order decides the path: per-reference Settings come first, then
                // StructureSettings alone, then the objects mode. A request with both Settings and
                // StructureSettings takes the first path and passes both.
                if (HasSettings)
                {
                    if (_exportParameters.StructureSettings != null)
                    {
                        await ExportReferencesAsync(_exportParameters.StructureSettings, _exportParameters.Settings, _output);
                    }
                    else
                    {
                        var linkedObjects = new LinkedObjectsCollection();

                        // Each settings item becomes one entry keyed by its ReferenceId, holding
                        // that item's ObjectIds and settings.
                        foreach (var settings in _exportParameters.Settings)
                        {
                            var referenceObjects = new ReferenceLinkedObjects(settings.ObjectIds, settings);

                            linkedObjects.Add(settings.ReferenceId, referenceObjects);
                        }

                        await ExportLinkedObjectsAsync(linkedObjects, _output);
                    }
                }
                else if (_exportParameters.StructureSettings != null)
                {
                    if (!_exportParameters.ObjectIDs.IsNullOrEmpty())
                    {
                        var structuredObjects = new LinkedObjectsCollection();

                        foreach (var ids in _exportParameters.ObjectIDs)
                        {
                            // Each id group is paired with the first structure setting whose
                            // ReferenceId equals its GroupId. When none matches, StructureSettings
                            // stays null and no prototypes are added.
                            var structureSettings = _exportParameters.StructureSettings.FirstOrDefault(s => s.ReferenceId == ids.GroupId);
                            var referenceObjects = new ReferenceLinkedObjects(ids.Objects) { StructureSettings = structureSettings };

                            if (structureSettings?.Prototypes != null)
                                referenceObjects.AddRange(structureSettings.Prototypes);

                            structuredObjects.Add(ids.GroupId, referenceObjects);
                        }

                        await ExportReferencesAsync(structuredObjects, _output);
                    }
                    else
                    {
                        await ExportReferencesAsync(_exportParameters.StructureSettings, _output);
                    }
                }
                else if (_exportParameters.ObjectsMode.OneOf(ExportObjectsMode.All, ExportObjectsMode.None))
                {
                    var ids = _exportParameters.ObjectIDs.Select(g => g.GroupId).ToArray();

                    await ExportReferencesAsync(ids, _output);
                }
                else
                {
                    // Any other mode exports exactly the listed objects, with one
                    // ReferenceLinkedObjects per group.
                    var linkedObjects = new LinkedObjectsCollection();

                    foreach (var objectIds in _exportParameters.ObjectIDs)
                    {
                        var referenceObjects = new ReferenceLinkedObjects();

                        foreach (var objectId in objectIds.Objects)
                            referenceObjects.Add(objectId);

                        linkedObjects.Add(objectIds.GroupId, referenceObjects);
                    }

                    await ExportLinkedObjectsAsync(linkedObjects, _output);
                }

                // Sends the last partial batch. Full batches of ExportStepSize were already sent
                // by ExportFileAsync, so fewer files remain here.
                await ExportFilesAsync();

                logger.LogSuccess(LogContext);
            }
            catch (ExportException e)
            {
                NLogHelper.Log.Error(e);
                logger.LogError(e, LogContext);
                throw CreateExportFault(e);
            }
            finally
            {
                _output.Close();
            }
        }

        private static ServiceDetailException CreateExportFault(ExportException e)
        {
            var error = new ExportFaultDetail()
            {
                Code = e.Code,
                Information = e.Information,
                Message = e.Message,
            };

            // Information and Message are each cut to 1024 characters plus "...". A 3000-character
            // message becomes 1027 characters; one of 1024 characters or fewer is unchanged.
            int maxSize = 1024;
            if (error.Information != null && error.Information.Length > maxSize)
                error.Information = error.Information.Substring(0, maxSize) + "...";

            if (error.Message != null && error.Message.Length > maxSize)
                error.Message = error.Message.Substring(0, maxSize) + "...";

            return Fault.Build(FaultType.ExportError, CustomErrorData.Create(error));
        }

        public async ValueTask ExportFileAsync(ReferenceDataObject file)
        {
            // Example with ExportStepSize 100: the 100th file triggers a send and empties the
            // list, so the 101st file starts a new batch.
            if (_files == null)
                _files = new List<ReferenceDataObject>(ExportStepSize);

            _files.Add(file);
            if (_files.Count == ExportStepSize)
                await ExportFilesAsync();
        }

        private async ValueTask ExportFilesAsync()
        {
            // Returns when no file was ever queued (null list) or the last batch was already sent.
            if (_files.IsNullOrEmpty())
                return;

            try
            {
                var message = new ExportPartMessage
                {
                    TotalCount = TotalCount,
                    Counter = Counter,
                    ObjectHandle = _exportParameters.ObjectHandle,
                    State = ExportPartState.Files,
                    Objects = _files
                };

                if (!await _callerProxy.WriteAsync(message))
                    throw Fault.Build(FaultType.ExportCanceled);
            }
            finally
            {
                // Cleared even when the write fails or is cancelled, so a batch is never sent
                // twice.
                _files.Clear();
            }
        }

        protected internal override async ValueTask<IExportObjectSpecialAction> CreateObjectSpecialActionAsync(ParameterGroup group)
        {
            // Queued files are sent before the next group's action is created, so they go out
            // ahead of anything that group produces.
            await ExportFilesAsync();

            if (group.Key.Guid == SystemParameterGroups.Files)
            {
                var classGateway = new ClassesGateway(this);

                // The group key must be a PrimaryKey here, or the cast throws. Its numeric id
                // selects the reference classes handed to the file action together with this
                // gateway.
                return new ExportFileSpecialAction(classGateway.GetReferenceClasses(((PrimaryKey)group.Key).Id, true, false), this);
            }

            return await base.CreateObjectSpecialActionAsync(group);
        }

        internal override async ValueTask OutputAsync(TextDataWriter writer, List<string> references, bool force)
        {
            // Flushing first makes writer.Output hold everything written so far before its length
            // is checked.
            writer.Flush();
            // Skips empty output. Unforced calls without references also wait while the buffer is
            // under 64 MiB and the last send is under 4 s old. Example: force false, references
            // null, 10 MB buffered, 2 s since the last send gives an early return.
            if (writer.Output.Length == 0 || (!force && references == null && _output.Length < _bufferSize && DateTime.UtcNow.Subtract(_lastWrite) < _minWriteInterval))
                return;

            // Stamped before sending, so a failed send still counts toward the interval.
            _lastWrite = DateTime.UtcNow;
            try
            {
                var message = new ExportPartMessage
                {
                    TotalCount = TotalCount,
                    Counter = Counter,
                    ObjectHandle = _exportParameters.ObjectHandle,
                    State = ExportPartState.Stream,
                };

                // The same message object is reused for every chunk below, so each chunk repeats
                // these object names.
                if (!references.IsNullOrEmpty())
                {
                    message.ObjectNameType = ExportPartObjectNames.References;
                    message.ObjectNames = references.ToArray();
                }

                // writer.Output must be a MemoryStream for this cast. TryGetBuffer exposes its
                // array without copying; when it cannot, the message goes out with no stream part.
                if (((MemoryStream)writer.Output).TryGetBuffer(out var buffer))
                {
                    message.StreamPart = buffer;

                    if (buffer.Count <= _bufferSize)
                    {
                        await WriteAsync(message);
                    }
                    else
                    {
                        // Splits oversized output into 64 MiB parts. For example, 150 MiB is sent
                        // as 64, 64 and then 22 MiB.
                        var offset = 0;

                        while (true)
                        {
                            var left = buffer.Count - offset;

                            // When the length is an exact multiple of 64 MiB, left reaches 0 and
                            // the loop ends without sending an empty part.
                            if (left < _bufferSize)
                            {
                                if (left > 0)
                                {
                                    message.StreamPart = new ArraySegment<byte>(buffer.Array, offset, left);

                                    await WriteAsync(message);
                                }

                                break;
                            }

                            message.StreamPart = new ArraySegment<byte>(buffer.Array, offset, _bufferSize);

                            await WriteAsync(message);

                            offset += _bufferSize;
                        }
                    }
                }
                else
                {
                    await WriteAsync(message);
                }
            }
            finally
            {
                // Resets _output even when a send fails, so old text is not sent again.
                _output.SetLength(0);

                GarbageCollectorRunner.Collect();
            }
        }

        private async Task WriteAsync(ExportPartMessage message)
        {
            // A false result from the writer is treated as the caller ending the export.
            if (!await _callerProxy.WriteAsync(message))
                throw Fault.Build(FaultType.ExportCanceled);
        }

        public void Dispose()
        {
            // _output is null if ExportAsync never ran.
            _output?.Dispose();
        }
    }
}
