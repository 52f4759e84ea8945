/*
 * Defines the settings passed to export and import of data-exchange packages, a record describing
 * an object found locked during import, display names for import modes, and the in-memory model of
 * a loaded exchange file. ExportOptions and ImportOptions are mostly plain settable bags, but
 * PlainCompression validates its value and IncludeDialogs is a view over DialogsMode.
 * DataExchangeFile owns private mutable lists and dictionaries that assembly-internal code fills
 * through the Get... accessors. Public callers see the same contents through read-only wrappers
 * built once in the constructor. File contents are served from _fileStreams, which this class
 * never creates itself.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.DataExchange
	{
	public class ExportOptions
		{
        /// <summary>
        /// Whitelist checked by the PlainCompression setter; any CompressionAlgorithm value not in
        /// these three is rejected.
        /// </summary>
        private static readonly CompressionAlgorithm[] _supportedPlainCompressions =
		    {
		        CompressionAlgorithm.Store,
		        CompressionAlgorithm.Deflate,
		        CompressionAlgorithm.Brotli
		    };

		/// <summary>
		/// The Deflate default is in the whitelist, so an untouched ExportOptions is valid even
		/// though the field bypasses the setter check.
		/// </summary>
		private CompressionAlgorithm _plainCompression = CompressionAlgorithm.Deflate;
		public ExportEncryptionMode EncryptionMode { get; set; } = ExportEncryptionMode.Decrypted;
		public ExportMode ExportMode { get; set; }
		public ExportObjectsMode ObjectsMode { get; set; } = ExportObjectsMode.SpecifiedAndChildren;
		public ExportDialogsMode DialogsMode { get; set; } = ExportDialogsMode.All;
		public ExportLinkedObjectsMode LinkedObjectsMode { get; set; } = ExportLinkedObjectsMode.DependentObjects;
		/// <summary>
		/// Most Include flags start true, so a fresh ExportOptions exports nearly everything;
		/// IncludeSigningParameters, IncludeAccesses and IncludeObjectStages are left false and
		/// must be turned on explicitly.
		/// </summary>
		public bool IncludeStructure { get; set; } = true;
		public bool IncludePrototypes { get; set; } = true;
		public bool IncludeViews { get; set; } = true;
		public bool IncludeMacros { get; set; } = true;
		public bool IncludeRevisionNamingRules { get; set; } = true;
		public bool IncludeConfigurators { get; set; } = true;
		public bool IncludeProductsApplicability { get; set; } = true;
		public bool IncludeCoordinates { get; set; } = true;
		public bool IncludeSigningParameters { get; set; }

		/// <summary>
		/// Kept for callers that still set a flag. True maps to All and false to None, so
		/// reading it back after DialogsMode was set to anything other than All yields false.
		/// </summary>
		[Obsolete("Use DialogsMode field")]
		public bool IncludeDialogs
			{
			get => DialogsMode == ExportDialogsMode.All;
			set => DialogsMode = value ? ExportDialogsMode.All : ExportDialogsMode.None;
			}

		public bool IncludeAccesses { get; set; }
		public bool IncludeObjectStages { get; set; }
		public string FileName { get; set; }
		public TextFormats DataFormat { get; set; }
		public bool UsePackage { get; set; }
		public bool BinaryFormat { get; set; }
		public bool PlainFormat { get; set; } = false;
		public CompressionAlgorithm PlainCompression
			{
			get => _plainCompression;
			set
				{
				// A rejected value throws NotSupportedException carrying the enum's text and
				// leaves _plainCompression unchanged, so the previous valid choice stays in
				// effect.
				if (!_supportedPlainCompressions.Contains(value))
					throw new NotSupportedException(value.EnumToString());

				_plainCompression = value;
				}
			}

		public bool Indent { get; set; } = true;
		public Stream DataStream { get; set; }
		public List<Int32> FileIds { get; set; }
		public List<Guid> ApplicationIds { get; set; }
		public ExportCallback Callback { get; set; }
		public ISynchronizeInvoke SynchronizeInvoke { get; set; }
		}

	/// <summary>
	/// Built only inside this assembly through the internal constructor, and immutable afterwards;
	/// both the object and its message are required.
	/// </summary>
	public sealed class ImportLockedObjectDescription
		{
		internal ImportLockedObjectDescription(ReferenceObject lockedObject, string message)
			{
			// The null checks guarantee LockedObject and Message are never null, so ToString and
			// consumers can use them without checks.
			LockedObject = lockedObject ?? throw new ArgumentNullException(nameof(lockedObject));
			Message = message ?? throw new ArgumentNullException(nameof(message));
			}

		public ReferenceObject LockedObject { get; }
		public string Message { get; }

		/// <summary>
		/// Returning just the message lets a list or log of these descriptions show readable text
		/// without further formatting.
		/// </summary>
		public override string ToString()
			{
			return Message;
			}
		}

	public static class ImportModeExtensions
		{
		/// <summary>
		/// Maps the two supported import modes to localized display strings; any other value,
		/// including an integer cast to ImportMode that names no member, throws
		/// NotSupportedException instead of returning a blank name.
		/// </summary>
		public static string GetName(this ImportMode mode)
			{
			switch (mode)
				{
				case ImportMode.NewInstance:
					return Resources.Strings.Texts.CreateImportMode;

				case ImportMode.Replace:
					return Resources.Strings.Texts.ReplaceImportMode;

				default:
					throw new NotSupportedException(mode.EnumToString());
				}
			}
		}

	/// <summary>
	/// Unlike ExportOptions, nothing here has an initializer, so every Include flag starts false
	/// and Mode starts at the enum's zero value unless the caller sets them.
	/// </summary>
	public class ImportOptions
		{
		public string FileName { get; set; }
		public Stream DataStream { get; set; }
		public Func<FileObject, Stream> SearchFile { get; set; }
		public ImportMode Mode { get; set; }
		public bool IncludeStructure { get; set; }
		public bool IncludeObjects { get; set; }
		public bool IncludeViews { get; set; }
		public bool IncludeDialogs { get; set; }
		public bool IncludeAccesses { get; set; }
		public bool IncludeApplications { get; set; }
		public bool IncludeSigningParameters { get; set; }
		public ImportCallback Callback { get; set; }
		public ImportObjectsCallback ObjectsCallback { get; set; }
		public ImportObjectsAsyncCallback ObjectsAsyncCallback { get; set; }
		public ImportLockedObjectsCallback LockedObjectsCallback { get; set; }
		public ISynchronizeInvoke SynchronizeInvoke { get; set; }
		}

	/// <summary>
	/// Model of one exchange file; its public surface is read-only and its contents are populated
	/// by internal code through the Get... accessors below.
	/// </summary>
	public sealed class DataExchangeFile
		{
		/// <summary>
		/// Maps an object Id to its file content stream; it is not initialized here and is only
		/// read by GetFileStream after that method's validation passes.
		/// </summary>
		internal Dictionary<int, Stream> _fileStreams;

		/// <summary>
		/// Parameter group id to Guid; this map has no public wrapper and is reachable from outside
		/// only one id at a time through GetParameterGroup.
		/// </summary>
		private readonly Dictionary<int, Guid> _parameterGroups = new Dictionary<int, Guid>();
		private readonly List<DataExchangeSchemeStages> _schemes = new List<DataExchangeSchemeStages>();
		private readonly List<DataExchangeStage> _stages = new List<DataExchangeStage>();
		private readonly List<DataExchangeStageAccessGroup> _stageAccesses = new List<DataExchangeStageAccessGroup>();
		private readonly List<DataExchangeReference> _references = new List<DataExchangeReference>();
		private readonly List<DataExchangeClasses> _classes = new List<DataExchangeClasses>();
		private readonly List<DataExchangeObjects> _objects = new List<DataExchangeObjects>();
		private readonly List<DataExchangeExternalLinkedObjects> _externalLinkedObjects = new List<DataExchangeExternalLinkedObjects>();
		private readonly List<DataExchangeReferenceDialogs> _referenceDialogs = new List<DataExchangeReferenceDialogs>();
		private readonly List<DataExchangeReferenceSettings> _referenceSettings = new List<DataExchangeReferenceSettings>();
		private readonly List<DataExchangeReferenceCatalogs> _referenceCatalogs = new List<DataExchangeReferenceCatalogs>();
		private readonly Dictionary<int, Guid> _accessGroups = new Dictionary<int, Guid>();
		private readonly List<DataExchangeAccessGroup> _userAccessGroups = new List<DataExchangeAccessGroup>();
		private readonly Dictionary<int, Guid> _userGroups = new Dictionary<int, Guid>();
		private readonly List<DataExchangeReferenceAccesses> _referencesAccesses = new List<DataExchangeReferenceAccesses>();
		private readonly List<DataExchangeReferenceGroupSettings> _referenceGroupSettings = new List<DataExchangeReferenceGroupSettings>();
		private readonly List<DataExchangeApplication> _applications = new List<DataExchangeApplication>();

		/// <summary>
		/// Each wrapper is created once and is a live view over its backing collection rather than
		/// a copy, so items added later through the internal accessors show up in the public
		/// properties.
		/// </summary>
		internal DataExchangeFile()
			{
			Schemes = _schemes.AsReadOnly();
			Stages = _stages.AsReadOnly();
			StageAccesses = _stageAccesses.AsReadOnly();
			References = _references.AsReadOnly();
			Classes = _classes.AsReadOnly();
			Objects = _objects.AsReadOnly();
			ExternalLinkedObjects = _externalLinkedObjects.AsReadOnly();
			ReferenceDialogs = _referenceDialogs.AsReadOnly();
			ReferenceSettings = _referenceSettings.AsReadOnly();
			ReferenceCatalogs = _referenceCatalogs.AsReadOnly();
			AccessGroups = new ReadOnlyDictionary<int, Guid>(_accessGroups);
			UserAccessGroups = _userAccessGroups.AsReadOnly();
			UserGroups = new ReadOnlyDictionary<int, Guid>(_userGroups);
			ReferencesAccesses = _referencesAccesses.AsReadOnly();
			ReferenceGroupSettings = _referenceGroupSettings.AsReadOnly();
			Applications = _applications.AsReadOnly();
			}

		/// <summary>
		/// Header values with internal setters, so only code in this assembly records them while
		/// reading a file.
		/// </summary>
		public string Product { get; internal set; }
		public Version ProductVersion { get; internal set; }
		public int SchemaVersion { get; internal set; }
		public ExportMode Mode { get; internal set; }
		public bool StructureIdentify { get; internal set; }
		public ReadOnlyCollection<DataExchangeSchemeStages> Schemes { get; }
		public ReadOnlyCollection<DataExchangeStage> Stages { get; }
		public ReadOnlyCollection<DataExchangeStageAccessGroup> StageAccesses { get; }
		public ReadOnlyCollection<DataExchangeReference> References { get; }
		public ReadOnlyCollection<DataExchangeClasses> Classes { get; }
		public ReadOnlyCollection<DataExchangeObjects> Objects { get; }
		public ReadOnlyCollection<DataExchangeExternalLinkedObjects> ExternalLinkedObjects { get; }
		public ReadOnlyCollection<DataExchangeReferenceDialogs> ReferenceDialogs { get; }
		public ReadOnlyCollection<DataExchangeReferenceSettings> ReferenceSettings { get; }
		public ReadOnlyCollection<DataExchangeReferenceCatalogs> ReferenceCatalogs { get; }
		public ReadOnlyDictionary<int, Guid> AccessGroups { get; }
		public ReadOnlyCollection<DataExchangeAccessGroup> UserAccessGroups { get; }
		public ReadOnlyDictionary<int, Guid> UserGroups { get; }
		public ReadOnlyCollection<DataExchangeReferenceAccesses> ReferencesAccesses { get; }
		public ReadOnlyCollection<DataExchangeReferenceGroupSettings> ReferenceGroupSettings { get; }
		public ReadOnlyCollection<DataExchangeApplication> Applications { get; }

		/// <summary>
		/// An unknown id yields Guid.Empty, so a caller cannot tell a missing id apart from one
		/// stored with an empty Guid.
		/// </summary>
		public Guid GetParameterGroup(int parameterGroupId)
			{
			return _parameterGroups.TryGetValue(parameterGroupId, out Guid parameterGroup) ? parameterGroup : Guid.Empty;
			}

		/// <summary>
		/// Resolves an object's content in three checks, each throwing InvalidOperationException on
		/// failure: a reference with the Files Guid must exist, the object's GroupId must belong to
		/// that reference, and a stream must be stored under the object's Id.
		/// </summary>
		public Stream GetFileStream(DataExchangeObject dataExchangeObject)
			{
			if (dataExchangeObject == null)
				throw new ArgumentNullException(nameof(dataExchangeObject));

			// If several references carry the Files Guid, only the first in list order is
			// consulted.
			DataExchangeReference fileReference = _references.FirstOrDefault(r => r.Guid == SystemParameterGroups.Files) ?? throw new InvalidOperationException(nameof(dataExchangeObject));

			// The group check is by GroupId, so an object from a different reference is refused
			// even when a stream happens to exist under its Id.
			if (!fileReference.GetParameterGroupKeys().ContainsKey(dataExchangeObject.GroupId))
				throw new InvalidOperationException(nameof(dataExchangeObject));

			// The lookup key is the object's Id, not its GroupId; the returned stream is the
			// stored instance itself, so its position is shared between callers.
			return _fileStreams.TryGetValue(dataExchangeObject.Id, out Stream fileStream) ? fileStream : throw new InvalidOperationException("fileStream");
			}

		public override string ToString()
			{
			// For Product "A", ProductVersion 1.2 and SchemaVersion 3 this gives "A 1.2 3"; a null
			// Product or ProductVersion becomes an empty string, leaving a doubled or leading
			// space.
			return $"{Product} {ProductVersion} {SchemaVersion}";
			}

		/// <summary>
		/// These accessors return the live backing collections, not copies; whatever internal code
		/// adds or removes through them is what the public read-only properties expose.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal Dictionary<int, Guid> GetParameterGroups()
			{
			return _parameterGroups;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeSchemeStages> GetSchemes()
			{
			return _schemes;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeStage> GetStages()
			{
			return _stages;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeStageAccessGroup> GetStageAccesses()
			{
			return _stageAccesses;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeReference> GetReferences()
			{
			return _references;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeClasses> GetClasses()
			{
			return _classes;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeObjects> GetObjects()
			{
			return _objects;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeExternalLinkedObjects> GetExternalLinkedObjects()
			{
			return _externalLinkedObjects;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeReferenceDialogs> GetReferenceDialogs()
			{
			return _referenceDialogs;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeReferenceSettings> GetReferenceSettings()
			{
			return _referenceSettings;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeReferenceCatalogs> GetReferenceCatalogs()
			{
			return _referenceCatalogs;
			}

		/// <summary>
		/// AccessGroups wraps this same dictionary, so keys added here become visible through it
		/// immediately.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal Dictionary<int, Guid> GetAccessGroups()
			{
			return _accessGroups;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeAccessGroup> GetUserAccessGroups()
			{
			return _userAccessGroups;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal Dictionary<int, Guid> GetUserGroups()
			{
			return _userGroups;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeReferenceAccesses> GetReferencesAccesses()
			{
			return _referencesAccesses;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeReferenceGroupSettings> GetReferenceGroupSettings()
			{
			return _referenceGroupSettings;
			}

		/// <summary>
		/// Applications is the read-only view over this list, so it reflects every change made
		/// through this accessor.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<DataExchangeApplication> GetApplications()
			{
			return _applications;
			}
		}
	}
