/*
 * Builds one export request for the server from the export options and from whatever objects,
 * references or settings lists the caller passes, then reads the server's reply parts and sends
 * each part on by its state. The private constructor copies the shared options into the message
 * and turns model enums into data-layer enums. Each public constructor then adds its own payload.
 * ProcessInternal and its async twin store the handle in the message, call Export and feed every
 * part to ProcessMessageInternal. They finish with the file processor's OnComplete. Stream parts
 * go to a message processor that is created lazily, and Files parts go to the file processor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.DataExchange;
using SelroLia.DOCs.Model.DataExchange.Settings;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.DataExchange
{
    /// <summary>
    /// Представляет класс, осуществляющий процесс экспорта данных.
    /// </summary>
    internal sealed class ExportProcessor : DataExchangeProcessor<ExportPartMessage>
    {
		/// <summary>
		/// The one request sent by ProcessInternal. The constructors must finish filling it before
		/// processing starts.
		/// </summary>
		private readonly ExportMessage _message;

		/// <summary>
		/// Stays null until the first Stream part arrives, then is reused for every later Stream
		/// part.
		/// </summary>
		private ExportMessageProcessor _messageProcessor;

		/// <summary>
		/// Built once in the constructor from the same options. It receives Files parts and the
		/// final OnComplete call.
		/// </summary>
		private readonly ExportFileProcessor _fileProcessor;

		private ExportProcessor(ServerConnection connection, ExportOptions options) : base(connection, options.FileName, options.DataStream)
		{
			InitializeTempFileName();

			BinaryFormat = options.BinaryFormat;

			UsePackage = options.UsePackage;

			Callback = options.Callback;
			SynchronizeInvoke = options.SynchronizeInvoke;

			// Created after BinaryFormat, UsePackage, Callback and SynchronizeInvoke are set, so
			// those values are already in place on this instance when it is handed over.
			_fileProcessor = ExportFileProcessor.Create(this, options);

			if (options is SyncDataExportOptions syncOptions)
			{
				// Sync options produce the derived message type, which carries the synchronization
				// flags. Without a stage, SendWithStage is sent as 0.
				_message = new SyncDataExportMessage
				{
					TransferMasterServer = syncOptions.TransferMasterServer,
					SendAuthors = syncOptions.SendAuthors,
					SendVersionAndDates = syncOptions.SendVersionAndDates,
					SendSignatures = syncOptions.SendSignatures,
					SendMasterServer = syncOptions.SendMasterServer,
					SendWithStage = syncOptions.SendWithStage?.Id ?? 0,
					VerifyLockState = syncOptions.VerifyLockState,
					UseMasterServerWhiteList = syncOptions.UseMasterServerWhiteList,
					MasterServerReferences = GetMasterServerReferences(syncOptions.MasterServerReferences),
				};
			}
			else
			{
				_message = new ExportMessage();
			}

			// These four enums are converted by casting their numeric value, so each model enum
			// and its data enum must keep matching numbers. Linked-objects mode below is mapped by
			// name because its member names differ.
			_message.ExportMode = (SelroLia.DOCs.Data.ExportMode)options.ExportMode;
			_message.ObjectsMode = (SelroLia.DOCs.Data.ExportObjectsMode)options.ObjectsMode;
			_message.DialogsMode = (SelroLia.DOCs.Data.ExportDialogsMode)options.DialogsMode;
			_message.EncryptionMode = (SelroLia.DOCs.Data.ExportEncryptionMode)options.EncryptionMode;
			// For example, DependentObjectsAndStructure becomes DependenciesWithStructure. Any
			// unlisted value throws NotSupportedException carrying that value's text.
			_message.LinkedObjectsMode = options.LinkedObjectsMode switch
			{
				Model.DataExchange.ExportLinkedObjectsMode.None => SelroLia.DOCs.Data.ExportLinkedObjectsMode.None,
				Model.DataExchange.ExportLinkedObjectsMode.DependentObjects => SelroLia.DOCs.Data.ExportLinkedObjectsMode.Dependencies,
				Model.DataExchange.ExportLinkedObjectsMode.DependentObjectsAndStructure => SelroLia.DOCs.Data.ExportLinkedObjectsMode.DependenciesWithStructure,
				Model.DataExchange.ExportLinkedObjectsMode.All => SelroLia.DOCs.Data.ExportLinkedObjectsMode.All,
				_ => throw new NotSupportedException(options.LinkedObjectsMode.EnumToString())
			};
			_message.ExportStructure = options.IncludeStructure;
			_message.ExportViews = options.IncludeViews;
			_message.ExportPrototypes = options.IncludePrototypes;
			_message.ExportMacros = options.IncludeMacros;
			_message.ExportAccesses = options.IncludeAccesses;
			_message.IncludeRevisionNamingRules = options.IncludeRevisionNamingRules;
			_message.IncludeConfigurators = options.IncludeConfigurators;
			_message.IncludeProductsApplicability = options.IncludeProductsApplicability;
			_message.IncludeObjectStages = options.IncludeObjectStages;
			_message.IncludeSigningParameters = options.IncludeSigningParameters;
			_message.IncludeCoordinates = options.IncludeCoordinates;
			_message.FileName = options.FileName;

			// The null-conditional comparison is false for a null list, so ApplicationIds is set
			// only for a non-empty list. Otherwise the message keeps its default.
			if (options.ApplicationIds?.Count > 0)
			{
				_message.ApplicationIds = options.ApplicationIds;
			}

			// Only Xml and Json are accepted; any other format throws.
			_message.DataFormat = options.DataFormat switch
			{
				TextFormats.Xml => SelroLia.DOCs.Common.TextSerializers.TextFormats.Xml,
				TextFormats.Json => SelroLia.DOCs.Common.TextSerializers.TextFormats.Json,
				_ => throw new NotSupportedException(options.DataFormat.EnumToString())
			};
			_message.Indent = options.Indent;
		}

		/// <summary>
		/// Only reference ids are sent, one group each with no object list, and null entries are
		/// dropped. For example, [ref 5, null, ref 7] gives groups 5 and 7.
		/// </summary>
		public ExportProcessor(ServerConnection connection, IEnumerable<ReferenceInfo?> references, ExportOptions options)
			: this(connection, options)
		{
			// При экспорте только справочников задаем только их идентификаторы
			_message.ObjectIDs = references
				.Where(r => r is not null)
				.Select(r => new GroupObjects<int>
				{
					GroupId = r!.Id,
				})
				.ToList();
		}

		/// <summary>
		/// Objects are sent as id lists grouped by their reference.
		/// </summary>
		public ExportProcessor(ServerConnection connection, IEnumerable<ReferenceObject> objects, ExportOptions options)
			: this(connection, options)
		{
			// При экспорте объектов задаем их, группируя по идентификаторам справочников
			WriteObjects(_message, objects);
		}

		/// <summary>
		/// Sends reference-level settings and an explicit object list together.
		/// </summary>
		public ExportProcessor(ServerConnection connection, IReadOnlyList<ExportReferenceSettings> settingsList, IEnumerable<ReferenceObject> objects, ExportOptions options)
			: this(connection, options)
		{
			// При экспорте объектов записываем настройки выгрузки справочников
			// и задаем объекты (группируя по идентификаторам справочников)
			WriteReferenceSettings(_message, settingsList);
			WriteObjects(_message, objects);
		}

		/// <summary>
		/// Sends object settings, plus the additional settings when there are any.
		/// </summary>
		public ExportProcessor(ServerConnection connection, IReadOnlyList<ExportObjectsSettings> settingsList, ExportOptions options, IReadOnlyList<ExportObjectsSettings> additionalSettings)
			: this(connection, options)
		{
			// При экспорте объектов записываем настройки выгрузки объектов
			WriteObjectsSettings(_message, settingsList, additionalSettings);
		}

		public ExportProcessor(ServerConnection connection, IReadOnlyList<ExportReferenceSettings> settingsList, ExportOptions options)
			: this(connection, options)
		{
			// При экспорте объектов только записываем настройки выгрузки справочников
			WriteReferenceSettings(_message, settingsList);
		}

		/// <summary>
		/// Fills both settings arrays in a single message.
		/// </summary>
		public ExportProcessor(ServerConnection connection, IReadOnlyList<ExportReferenceSettings> referencesSettingsList, IReadOnlyList<ExportObjectsSettings> objectsSettingslist, ExportOptions options, IReadOnlyList<ExportObjectsSettings> additionalSettings)
			: this(connection, options)
		{
			// При экспорте объектов - записываем в сообщение список настроек для выгрузки справочников и настройки выгрузки объектов
			WriteReferenceSettings(_message, referencesSettingsList);
			WriteObjectsSettings(_message, objectsSettingslist, additionalSettings);
		}

		internal bool UsePackage { get; }

		internal ExportCallback? Callback { get; }

		internal ISynchronizeInvoke? SynchronizeInvoke { get; }

		protected override void ProcessInternal(GCHandle handle)
		{
			// The handle is stored as a pointer in the message before the request goes out, so it
			// must be set on each run.
			_message.ObjectHandle = GCHandle.ToIntPtr(handle);

			// The context uses TimeSpan.MaxValue, so no finite timeout value is set for the export
			// call.
			var exportContext = new ModelCallContext(TimeSpan.MaxValue, null, null);
			using (ResponseReader<ExportPartMessage> reader = Connection.Server.Export(_message, exportContext))
			{
				while (reader.MoveNext())
				{
					ProcessMessageInternal(reader.Current);
				}
			}
			// Runs only after the reader is disposed and every part has been read. An exception in
			// the loop skips it. The boolean returned for each part is not checked here.
			_fileProcessor.OnComplete();
		}

		protected override async ValueTask ProcessInternalAsync(GCHandle handle, CancellationToken token)
		{
			_message.ObjectHandle = GCHandle.ToIntPtr(handle);

			// The token goes both to the call context and to each part's processing.
			var exportContext = new ModelCallContext(TimeSpan.MaxValue, token, null, null);
			using (ResponseReader<ExportPartMessage> reader = await Connection.Server.ExportAsync(_message, exportContext).ConfigureAwait(false))
			{
				while (await reader.MoveNextAsync().ConfigureAwait(false))
				{
					await ProcessMessageInternalAsync(reader.Current, token).ConfigureAwait(false);
				}
			}
			// As in the synchronous path, completion follows the whole stream and the reader's
			// disposal.
			_fileProcessor.OnComplete();
		}

        /// <inheritdoc/>
        protected override bool ProcessMessageInternal(ExportPartMessage message)
        {
            switch (message.State)
            {
                case ExportPartState.Stream:
                    // ??= builds the processor only once. If Create returns null, the part yields
                    // false and the field stays null, so Create is tried again on the next Stream
                    // part.
                    return (_messageProcessor ??= ExportMessageProcessor.Create(this))?.Process(message) == true;

                case ExportPartState.Files:
                    return _fileProcessor.Process(message);

                // Parts in any other state are ignored and reported as handled.
                default:
                    return true;
            }
        }

        /// <inheritdoc/>
        protected override async Task<bool> ProcessMessageInternalAsync(ExportPartMessage message, CancellationToken token)
        {
            switch (message.State)
            {
                case ExportPartState.Stream:
                    // Stream parts are processed synchronously even here; only file parts are
                    // awaited.
                    return (_messageProcessor ??= ExportMessageProcessor.Create(this))?.Process(message) == true;

                case ExportPartState.Files:
                    return await _fileProcessor.ProcessAsync(message, token).ConfigureAwait(false);

                default:
                    return true;
            }
        }

        #region Get Information

        /// <summary>
        /// Returns null, not an empty array, for null or empty input. Otherwise it returns one
        /// message per option, in enumeration order.
        /// </summary>
        private static SyncMasterServerReferenceMessage[]? GetMasterServerReferences(IReadOnlyCollection<SyncMasterServerReferenceOptions>? options)
        {
            if (options.IsNullOrEmptyReadOnlyCollection())
                return null;

            // The array is sized from Count, so enumerating the collection must yield exactly
            // Count items.
            var result = new SyncMasterServerReferenceMessage[options.Count];
            var index = 0;
            foreach (SyncMasterServerReferenceOptions sync in options)
            {
                // The filter's macros are resolved against a context built from the reference's
                // description.
                var macroContext = new MacroContext(sync.Reference.Description);
                var referenceSync = new SyncMasterServerReferenceMessage
                {
                    Reference = sync.Reference.Guid,
                    Filter = sync.Filter.ToLoadSettingsFilter(macroContext),
                };
                result[index++] = referenceSync;
            }
            return result;
        }

        /// <summary>
        /// Записывает в сообщение экспорта информацию об объектах - группирует объекты по идентификаторам справочников. 
        /// </summary>
        /// <param name="message">Сообщение экспорта.</param>
        /// <param name="objects">Коллекция объектов справочника.</param>
		private static void WriteObjects(ExportMessage message, IEnumerable<ReferenceObject> objects)
        {
            // Keyed by reference id, so objects from the same reference share one group. For
            // example, objects 10 and 11 of reference 3 and object 20 of reference 4 give groups
            // 3:[10,11] and 4:[20].
            var dictionary = new Dictionary<int, GroupObjects<int>>();
            foreach (ReferenceObject obj in objects)
            {
                if (obj is null)
                    continue;

                if (!dictionary.TryGetValue(obj.Reference.Id, out GroupObjects<int>? group))
                {
                    group = new GroupObjects<int>
                    {
                        GroupId = obj.Reference.Id,
                        Objects = new List<int>(),
                    };
                    dictionary.Add(obj.Reference.Id, group);
                }
                // The id written is that of the wrapped _baseObject. The same object passed twice
                // is listed twice.
                group.Objects.Add(obj._baseObject.Id);
            }

            // Replaces any earlier ObjectIDs. Empty input yields an empty list.
            message.ObjectIDs = dictionary.Values.ToList();
        }

        /// <summary>
		/// Записывает в сообщение экспорта информацию о настройках выгрузки объектов справочников.
		/// </summary>
		/// <param name="message">Сообщение экспорта.</param>
		/// <param name="referencesSettingsList">Настройки выгрузки справочников.</param>
		private static void WriteReferenceSettings(ExportMessage message, IReadOnlyList<ExportReferenceSettings> referencesSettingsList)
		{
			// Settings are converted one per entry, keeping their order. An empty list gives an
			// empty array, not null.
			var settings = new ExportDataReferenceSettings[referencesSettingsList.Count];
			for (var i = 0; i < referencesSettingsList.Count; i++)
			{
				settings[i] = referencesSettingsList[i].ToServerSettings();
			}
			message.StructureSettings = settings;
		}

		/// <summary>
		/// Записывает в сообщение экспорта информацию о настройках выгрузки объектов справочников - список настроек для экспорта объектов справочника.
		/// </summary>
		/// <param name="message">Сообщение экспорта.</param>
		/// <param name="objectsSettingslist">Настройки выгрузки объектов справочников.</param>
		/// <param name="additionalSettings">Дополнительные настройки выгрузки объектов справочников.</param>
		private static void WriteObjectsSettings(ExportMessage message, IReadOnlyList<ExportObjectsSettings> objectsSettingslist, IReadOnlyList<ExportObjectsSettings> additionalSettings)
		{
			var settings = new ExportDataSettings[objectsSettingslist.Count];
			for (var i = 0; i < objectsSettingslist.Count; i++)
			{
				settings[i] = objectsSettingslist[i].ToServerSettings();
			}
			// The main settings are always assigned, even when empty.
			message.Settings = settings;
			// AdditionalSettings is assigned only when extra settings exist; otherwise the
			// message's current value is kept. The settings variable is reused for this second
			// array.
			if (!additionalSettings.IsNullOrEmptyReadOnlyCollection())
			{
				settings = new ExportDataSettings[additionalSettings.Count];
				for (var i = 0; i < additionalSettings.Count; i++)
				{
					settings[i] = additionalSettings[i].ToServerSettings();
				}
				message.AdditionalSettings = settings;
			}
		}

        #endregion
    }
}
