/*
 * Imports one reference data file through an XML import gateway and reports progress as action
 * events. A plain file is read directly, and a package is read through its Content.ddx part;
 * streams are opened per run and closed in the finally block. File references, and other
 * references with a same-named folder beside the file, get a source file provider and destination
 * providers from the shared holder. Looping imports use two actions: FirstStage keeps its updated
 * groups and SecondStage reads them, so the first must run before the second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Resources;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.ServerSetup.Configuration;
using AppendModeOverride = SelroLia.DOCs.DatabaseObjects.Import.AppendModeOverride;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class ImportReferencesAction : SetupAction, IDisposable
	{
		private readonly string _fileName;
		private readonly SpecialReference _specialReference;
		private readonly SetupLoopMode _loopMode;
		private readonly AppendModeOverride _override;
		private readonly List<ReferenceFolder> _folders;
		private readonly DestinationFileProvidersHolder _destinationFileProvidersHolder;
		/// <summary>
		/// For a package, _package and _packageStream hold the package and its file stream, while
		/// _stream is the Content.ddx part stream. For a plain file, _stream is the file stream and
		/// the other two are null.
		/// </summary>
		private Package _package;
		private Stream _stream;
		private Stream _packageStream;
		private XmlImportGateway _importGateway;
		private readonly ExternalDataContainer _externalData;
		private readonly int _oldDatabseVersion;
		/// <summary>
		/// Cached weight; 0 means not yet computed.
		/// </summary>
		private int _selfWeight;
		/// <summary>
		/// Filled only after a FirstStage run, and read by the matching SecondStage action.
		/// </summary>
		private Dictionary<Guid, ReferenceImportType> _updatedLoopGroups;
        private readonly bool _ignoreNomenclatureErrors;
        private readonly bool _overrideAccessGroups;
		private bool _isPackageStream;
		private bool _isOverrideUserData;

		public ImportReferencesAction(string fileName, SpecialReference special, SetupLoopMode loopMode, AppendModeOverride appendOverride, List<ReferenceFolder> folders, ExternalDataContainer externalData
			, int oldDatabseVersion, bool ignoreNomenclatureErrors, bool overrideAccessGroups, DestinationFileProvidersHolder destinationFileProvidersHolder, bool isOverrideUserData)
		{
			_fileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
			_specialReference = special;
			_loopMode = loopMode;
			_override = appendOverride;
			_folders = folders;
			_externalData = externalData;
			_oldDatabseVersion = oldDatabseVersion;
			_ignoreNomenclatureErrors = ignoreNomenclatureErrors;
			_overrideAccessGroups = overrideAccessGroups;
			_destinationFileProvidersHolder = destinationFileProvidersHolder;
			_isOverrideUserData = isOverrideUserData;
		}

		/// <summary>
		/// Must be set for SecondStage mode; the second stage takes the groups updated by this
		/// first-stage action.
		/// </summary>
		public ImportReferencesAction UpdateLoopFirstStageAction { get; set; }

        protected override void Run(DatabaseSession session)
		{
			ActionLogger.Info("ImportReferencesAction.Run(): Filename: {fileName}", _fileName);

			ImportMode importMode = ImportMode.Setup;
			
			var context = new ImportContext(Database,importMode, _override, _loopMode, _fileName, _isOverrideUserData)
			{
				IgnoreNomenclatureErrors = _ignoreNomenclatureErrors,
                OverrideUserDefinedAccesses = _overrideAccessGroups
			};

			try
			{
				if (_loopMode == SetupLoopMode.SecondStage)
				{
					// The first-stage action must already have run, since its groups are kept only
					// after a FirstStage run.
					context.UpdatedLoopGroups = UpdateLoopFirstStageAction._updatedLoopGroups;
				}
				
				context.ReferenceFolders = _folders;
				// External data is labelled with the bare file name, without its directory.
				context.CreateExternalReferenceData(_externalData, Path.GetFileName(_fileName));

				ParameterGroupCache.Clear();
				_importGateway = new XmlImportGateway(session.Database, DefaultSession)
				{
					OldDatabaseVersion = _oldDatabseVersion
				};
				// The handler reads _importGateway and _stream, which are set before the import
				// starts and cleared in the finally block.
				_importGateway.Process += ImportGateway_Process;

				// Opened before the Files branch because a packaged file's source provider is
				// built on _package.
				OpenStream();

				if (_specialReference == SpecialReference.Files)
				{
					_destinationFileProvidersHolder.Initialize(context, _importGateway, ActionLogger);

					// An unpacked file takes its files from the same-named folder beside it, so
					// C:\Setup\Files.xml reads from C:\Setup\Files.
					if (_package == null)
					{
						string folderName = Path.Combine(Path.GetDirectoryName(_fileName), Path.GetFileNameWithoutExtension(_fileName));
						context.SourceFileProvider = new BriefcaseFileProvider(folderName);
					}
					else
					{
						context.SourceFileProvider = new PackageFileProvider(_package);
					}

					_importGateway.IncludeObjects = context.DestinationFileProviders.Count != 0;
				}
				else if (context.SourceFileProvider == null)
				{
					string folderPath = Path.Combine(Path.GetDirectoryName(_fileName), Path.GetFileNameWithoutExtension(_fileName));

					if (Directory.Exists(folderPath))
					{
						context.SourceFileProvider = new BriefcaseFileProvider(folderPath);
						_destinationFileProvidersHolder.Initialize(context, _importGateway, ActionLogger);
					}
				}

				using (TextDataReader reader = TextDataManager.CreateReader(_stream))
				{
					TaskNoLockCall.Execute(_importGateway.ImportAsync(reader, context));
				}
			}
			catch (Exception e)
			{
				// Any failure, including one from opening the stream, is rethrown with the file
				// name in the message and the original as the inner exception.
				throw new InvalidOperationException(string.Format(Strings.Texts.ErrorInFile, _fileName), e);
			}
			finally
			{
				_importGateway = null;

				// Updated groups are kept even after a failure, for the SecondStage stage.
				if (context.LoopMode == SetupLoopMode.FirstStage)
				{
					_updatedLoopGroups = context.UpdatedLoopGroups;
				}

				CloseStream();
				ActionLogger.Trace("ImportReferencesAction.Run() DONE");
			}
		}

		private void OpenStream()
		{
			// FileShare.Read lets other readers open the same file while the import runs.
			_stream = new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			_package = null;
			_isPackageStream = _stream.IsPackageStream();

			if (_isPackageStream)
			{
				_packageStream = _stream;

				_package = Package.Open(_packageStream, FileMode.Open, FileAccess.Read);

				Uri uri = PackUriHelper.CreatePartUri(new Uri("Content.ddx", UriKind.Relative));

				// GetPart throws when the package has no Content.ddx part.
				PackagePart part = _package.GetPart(uri);
				_stream = part.GetStream();
			}
		}

		private void CloseStream()
		{
			_stream?.Close();
			_package?.Close();
			_packageStream?.Close();

			// Nulling the fields tells SelfWeight and Dispose that nothing is open.
			_stream = null;
			_package = null;
			_packageStream = null;
		}

		private void ImportGateway_Process(Dictionary<object, FailedObjectDescription> failedObjects, ReferenceGateway referenceGateway,
			ObjectNameCollection objectNames, ImportPartObjectNames objectNamesType, Dictionary<int, List<int>> importedObjects)
		{
			// Sets the culture on the thread raising the event before the resource strings below
			// are formatted.
			ProductConfiguration.SetCurrentThreadCulture();
			
			var args = new ActionEventArgs(this);

			InitializeCounters(args);

			var actionMessages = new List<string>();
			AppendObjectNamesMessages(objectNames, objectNamesType, actionMessages);
			AppendFailedObjects(failedObjects, actionMessages);

			// With no messages, Messages keeps whatever value the event args already had.
			if (actionMessages.Count != 0)
				args.Messages = actionMessages.ToArray();

			ActionLogger.Trace("ImportReferencesAction.OnRunning()");
			OnRunning(args);

			ActionLogger.Trace("ImportReferencesAction.importGateway_Process() DONE");
		}

		private static void AppendFailedObjects(Dictionary<object, FailedObjectDescription> failedObjects, List<string> messages)
		{
			if (failedObjects.IsNullOrEmpty())
				return;

			// One failure is shown inline; several go on separate lines, so failures A and B give
			// "\r\n\t\tA,\r\n\t\tB".
			string extendedLogValue = failedObjects.Count == 1 ? failedObjects.Values.First().ToString() : "\r\n\t\t" + string.Join(",\r\n\t\t", failedObjects.Values);
			string failedMessage = string.Format(Strings.Texts.ObjectsSkipped, failedObjects.Count, extendedLogValue);

			messages.Add("    " + failedMessage);
			ActionLogger.Trace(failedMessage);
		}

		private void AppendObjectNamesMessages(ObjectNameCollection objectNames, ImportPartObjectNames objectNamesType, List<string> messages)
		{
			if (objectNames == null || objectNames.IsEmpty)
				return;

			// Reserves room for one message per name before the switch.
			messages.Capacity = messages.Count + objectNames.Count;

			// Other part types add no messages.
			switch (objectNamesType)
			{
				case ImportPartObjectNames.References:
					AppendObjectNamesMessagesReferences(objectNames, messages, _loopMode, _oldDatabseVersion);
					break;
				case ImportPartObjectNames.UnresolvedLinks:
					AppendObjectNamesMessagesUnresolvedLinks(objectNames, messages);
					break;
				case ImportPartObjectNames.Accesses:
					AppendObjectNamesMessagesAccesses(objectNames, messages);
					break;
			}
		}

		private static void AppendObjectNamesMessagesReferences(ObjectNameCollection objectNames, List<string> messages, SetupLoopMode loopMode, int oldDatabseVersion)
		{
			foreach (KeyValuePair<string, ReferenceImportType> keyValue in objectNames)
			{
				ReferenceImportType importType = keyValue.Value;

				switch (importType)
				{
					case ReferenceImportType.Create:
						string installMessage = string.Format(Strings.Texts.InstallReference, keyValue.Key);

						if (loopMode != SetupLoopMode.None)
						{
							// Looping imports label each message with its stage: 1 for FirstStage,
							// 2 for SecondStage.
							installMessage = string.Format(Strings.Texts.Stage, installMessage, loopMode == SetupLoopMode.FirstStage ? 1 : 2);
						}
						messages.Add(installMessage);
						ActionLogger.Trace(installMessage);
						break;

					case ReferenceImportType.Update:
						string updateMessage = string.Format(Strings.Texts.UpdateReference, keyValue.Key);
						if (loopMode != SetupLoopMode.None)
						{
							updateMessage = string.Format(Strings.Texts.Stage, updateMessage, loopMode == SetupLoopMode.FirstStage ? 1 : 2);
						}
						messages.Add(updateMessage);
						ActionLogger.Trace(updateMessage);

						// Logs a warning when a reference is updated with no old database version
						// known, outside a SecondStage run.
						if (oldDatabseVersion == 0 && loopMode != SetupLoopMode.SecondStage)
						{
							ActionLogger.Warn("Неправильно подготовлены данные для установки - повторное обновление структуры. Нужно экспортировать в режиме без структуры");
						}
						break;
					case ReferenceImportType.AddObjects:
						// AddObjects messages carry no stage label, unlike Create and Update.
						string toReferenceMessage = string.Format(Strings.Texts.AddObjectsToReference, keyValue.Key);
						messages.Add(toReferenceMessage);
						ActionLogger.Trace(toReferenceMessage);
						break;
				}
			}
		}

		private static void AppendObjectNamesMessagesUnresolvedLinks(ObjectNameCollection objectNames, List<string> messages)
		{
			foreach (string name in objectNames.GetNames())
			{
				// The list entry is indented by four spaces; the log line is not.
				var message = "    " + string.Format(Strings.Texts.ReferenceNotFound, name);
				messages.Add(message);
				ActionLogger.Trace(string.Format(Strings.Texts.ReferenceNotFound, name));
			}
		}

		private static void AppendObjectNamesMessagesAccesses(ObjectNameCollection objectNames, List<string> messages)
		{
			foreach (KeyValuePair<string, ReferenceImportType> keyValue in objectNames)
			{
				string message = string.Format(Strings.Texts.FailedToAssignAccesses, keyValue.Key);

				// Create and other import types leave the message without a refinement.
				switch (keyValue.Value)
				{
					case ReferenceImportType.Update:
						message += " - " + Strings.Texts.NoRightsToChangeAccessRefinement;
						break;
					case ReferenceImportType.AddObjects:
						message += " - " + Strings.Texts.ObjectNotFoundRefinement;
						break;
				}

				messages.Add(message);
				ActionLogger.Trace(message);
			}
		}

		private void InitializeCounters(ActionEventArgs args)
		{
			// On Linux, or when no stream is open, the counters keep the event args' defaults.
			if (_stream == null || CurrentOperatingSystem.IsLinux())
				return;

			// For example, a 5,000,000-byte stream gives TotalCount 50.
			args.TotalCount = (int)(_stream.Length / 100000);

			// Before the object total is known, a plain file's counter follows the read position,
			// so position 4,000,000 gives 20 of 50.
			if (_importGateway.ObjectsTotal == 0 && !_isPackageStream)
			{
				args.Counter = (int)(_stream.Position / 200000);
				return;
			}

			if (_importGateway.ObjectsTotal != 0)
			{
				// Once the total is known, the counter starts at half of TotalCount and adds the
				// imported share. Length 10,000,000 with 1,000 objects and 500 imported gives 50 +
				// 10,000 * 500 / 200,000 = 75.
				args.Counter = args.TotalCount / 2 + (int)(_stream.Length / _importGateway.ObjectsTotal * _importGateway.ObjectsImportedCount / 200000);
				return;
			}

			// A package with no object total yet reports the counter as full.
			args.Counter = args.TotalCount;
		}

		public void Dispose()
		{
			((IDisposable)_package)?.Dispose();
			_packageStream?.Dispose();
			_stream?.Dispose();
		}

		public override int SelfWeight
		{
			get
			{
				// The weight is computed once and cached; on Linux it is never computed, so 0 is
				// returned.
				if (_selfWeight != 0 || CurrentOperatingSystem.IsLinux())
					return _selfWeight;

				// Outside Run the stream is opened only to read its length and is closed again;
				// during Run the open stream is used.
				bool tempOpen = _stream == null;

				try
				{
					if (tempOpen)
						OpenStream();

					// For a package this is the Content.ddx part's length; for example, 2,500,000
					// bytes give 25.
					return _selfWeight = (int)(_stream.Length / 100000);
				}
				finally
				{
					if (tempOpen)
						CloseStream();
				}
			}
		}

		public override bool Visible => false;

		public override string Name => _fileName;

		public override string ActionComment => string.Format(Strings.Texts.ImportReferencesAction, _fileName);
	}
}
