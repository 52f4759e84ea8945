/*
 * Tracks the state of one import run: it records how each object's old id and guid in the incoming
 * data map to the id and guid it gets in the target database. It also batches the objects that
 * were written, and keeps the file providers, event handlers and other side tables that later
 * import steps read back. Registration goes in two steps: RegisterExistingImportedObject reserves
 * a placeholder keyed by old id and source, then RegisterImportedObject or
 * RegisterCompleteImportedObject fills in the new id. The Find methods then translate references
 * through the same dictionaries. Most answers depend on Mode, and merge, append and clone checks
 * throw unless ModeSwitched was set first or the mode is Clone or ConvertFromPreviousVersion.
 */
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Export;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	public sealed class ImportContext : IImportContext
	{
		/// <summary>
		/// One dictionary per ImportedObjectType, indexed by the enum cast to int, so every type
		/// used must have a value below eight. Each maps an (old id, source) pair to the target
		/// key; the key's Id stays 0 until the object is completed.
		/// </summary>
		private Dictionary<ObjectKey, GuidKey>[] _oldIdToKey;
		/// <summary>
		/// Shared by every ImportIdentify created while it is current; OptimizeIdentify replaces it
		/// once it holds _maxRowsPerInsert rows.
		/// </summary>
		private ImportIdentifyTable _identifyTable;
		private List<ReferenceFolder> _folders;
		/// <summary>
		/// Lazily computed source of the users reference, cached by FindNewUser; a cached 0 means
		/// users cannot be mapped.
		/// </summary>
		private Nullable<int> _userReferenceId;
		private Dictionary<Guid, ParameterGroupHierarchyType> _importingReferenceHierarchyTypes;
		private FileProvider _sourceFileProvider;
		private Dictionary<int, int> _indexes;
		private Dictionary<int, int> _fileServers;
		private Dictionary<int, List<ParameterGroupEventHandler>> _handlers;
		/// <summary>
		/// Taken from the database features; it caps both the identify table and each batch list
		/// built by AddNewObject.
		/// </summary>
		private int _maxRowsPerInsert;

		/// <summary>
		/// The literal 0 converts to an AppendModeOverride with no flags, so this chains through
		/// the AppendModeOverride constructor with SetupLoopMode.None.
		/// </summary>
		public ImportContext(Database.DatabaseGateway database, ImportMode mode, string ddxFileName, bool isOverrideUserData = false) : this(database, mode, 0, ddxFileName, isOverrideUserData)
		{
		}

		public ImportContext(Database.DatabaseGateway database, ImportMode mode, bool isOverrideUserData = false) : this(database, mode, 0, string.Empty, isOverrideUserData)
		{
		}

		/// <summary>
		/// Supplying settings switches the context into by-settings mode, because IsBySettingsMode
		/// only checks Settings for null.
		/// </summary>
		public ImportContext(Database.DatabaseGateway database, ImportMode mode, ImportDataReferenceSettings[] settings, string ddxFileName, bool isOverrideUserData = false) : this(database, mode, 0, ddxFileName, isOverrideUserData)
		{
			Settings = settings;
		}

		public ImportContext(Database.DatabaseGateway database, ImportMode mode, AppendModeOverride appendModeOverride, string ddxFileName, bool isOverrideUserData = false) : this(database, mode, appendModeOverride, SetupLoopMode.None, ddxFileName, isOverrideUserData)
		{
		}
		
		/// <summary>
		/// Keyed by the incoming guid; in clone mode the freshly generated guid is added too,
		/// pointing at the same ImportIdentify.
		/// </summary>
		private Dictionary<Guid, ImportIdentify> _guidToIds = new Dictionary<Guid, ImportIdentify>();
		/// <summary>
		/// Written objects per reference id, split into lists of at most _maxRowsPerInsert keys;
		/// this one holds objects with no existing database id.
		/// </summary>
		private Dictionary<int, List<List<GuidKey>>> _newObjects = new Dictionary<int, List<List<GuidKey>>>();
		private Dictionary<int, List<List<GuidKey>>> _existingObjects = new Dictionary<int, List<List<GuidKey>>>();
		private readonly HashSet<int> _changedReferences = new HashSet<int>();
		private readonly List<int> _masterGroups = new List<int>();
		private readonly Dictionary<Guid, ParameterGroup> _existingGroups = new Dictionary<Guid, ParameterGroup>();
		private readonly Dictionary<Guid, ClassObject> _existingClasses = new Dictionary<Guid, ClassObject>();
		private readonly Dictionary<ObjectKey, ObjectLinks> _links = new Dictionary<ObjectKey, ObjectLinks>();
		private readonly List<int> _groupsWithDefaultAccesses = new List<int>();
		private readonly Dictionary<Guid, int> _groupDefaultParameterMap = new Dictionary<Guid, int>();
		/// <summary>
		/// Nested certificate sessions; the top item is the current one.
		/// </summary>
		private readonly Stack<ICertificateSessionItems> _certificateSessionItems = new Stack<ICertificateSessionItems>();
		private readonly Dictionary<Guid, int> _groupCatalogs = new Dictionary<Guid, int>();
		private readonly Dictionary<int, List<int>> _objectsWithLinks = new Dictionary<int, List<int>>();
		public Dictionary<int, List<ReferenceDataObject>> ImportedObjects { get; } = new Dictionary<int, List<ReferenceDataObject>>();
		public Dictionary<int, List<HierarchyLinkData>> ImportedHierarchyLinks { get; } = new Dictionary<int, List<HierarchyLinkData>>();
		public List<ObjectsInstancesData> ImportedInstancesData { get; } = new List<ObjectsInstancesData>();
		public Dictionary<Guid, HashSet<Guid>> SkipStructureTypesCheckHierarchyLinksDataMap { get; } = new Dictionary<Guid, HashSet<Guid>>();

		public Dictionary<Guid, List<ObjectWithMissingConfigurationData>> ObjectsWithMissingConfigurationData { get; } =
			new Dictionary<Guid, List<ObjectWithMissingConfigurationData>>();
		public Dictionary<Guid, Guid> ConfigurationGuidReferencesToCheck { get; } =
			new Dictionary<Guid, Guid>();

		public Dictionary<int, FileProvider> DestinationFileProviders { get; set; } = new Dictionary<int, FileProvider>();

		public HashSet<int> GroupsToRefresh { get; } = new HashSet<int>();

		public bool IsOverrideUserData { get; private set; }

		internal bool OverrideUserDefinedAccesses { get; set; } = true;

		public ImportContext(Database.DatabaseGateway database, ImportMode mode, AppendModeOverride appendModeOverride,
			SetupLoopMode loopMode, string ddxFileName, bool isOverrideUserData = false)
		{
			Mode = mode;
			LoopMode = loopMode;
			AppendOverride = appendModeOverride;
			_maxRowsPerInsert = database.Features.MaxRowsPerInsert;
			_identifyTable = new ImportIdentifyTable(_maxRowsPerInsert);
			// Eight slots, one per ImportedObjectType value, so FindNewObject and the Register
			// methods can index without checks.
			_oldIdToKey = new Dictionary<ObjectKey, GuidKey>[8];
			IsOverrideUserData = isOverrideUserData;
			// A missing file name means the data came from a stream, so a resource text is stored
			// for display instead.
			FileName = string.IsNullOrEmpty(ddxFileName) ? Strings.Texts.ImportFromStream : ddxFileName;

			for (int i = 0; i < 8; i++)
			{
				_oldIdToKey[i] = new Dictionary<ObjectKey, GuidKey>();
			}

		}

		/// <summary>
		/// Clone mode is one of the modes the IsMergeMode, IsAppendMode and IsCloneMode guards
		/// accept without ModeSwitched, so copies work without a mode switch.
		/// </summary>
		public ImportContext(Database.DatabaseGateway database, CopyObjectsParameters parameters) : this(database, ImportMode.Clone, false)
		{
			CopyParameters = parameters;
		}

		public ICertificateSessionItems CertificateSessionItems
		{
			// Returns the innermost pushed session, or null when none is pushed.
			get
			{
				if (_certificateSessionItems.Count > 0)
					return _certificateSessionItems.Peek();

				return null;
			}
		}

		public string FileName { get; private set; }

		/// <summary>
		/// Null items are ignored, so a matching PopCertificateSessionItems call may pop a session
		/// pushed by an outer caller.
		/// </summary>
		public void PushCertificateSessionItems(ICertificateSessionItems items)
		{
			if (items == null)
				return;

			_certificateSessionItems.Push(items);
		}

		public ICertificateSessionItems PopCertificateSessionItems()
		{
			if (_certificateSessionItems.Count > 0)
				return _certificateSessionItems.Pop();
			
			return null;
		}

        public int SchemaVersion { get; set; }
		
		internal ImportMode Mode { get; set; }
		
		internal int ModeSwitched { get; set; }
		
        public AppendModeOverride AppendOverride { get; set; }

        public bool UpdateNomenclatureHierarchyLinksOperation { get; set; }
		public bool IsMergeMode
		{
			get
			{
				// Guards against asking the question before the caller has set ModeSwitched; Clone
				// and ConvertFromPreviousVersion are exempt.
				if ((ModeSwitched == 0) && (Mode != ImportMode.Clone) && (Mode != ImportMode.ConvertFromPreviousVersion))
					throw new InvalidOperationException("ContextModeSwitch not used");

				switch (Mode)
				{
					case ImportMode.Merge:
					case ImportMode.AddOnlyNew:
					case ImportMode.Setup:
					case ImportMode.ConvertFromPreviousVersion:
					case ImportMode.Replace:
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// For Merge and Setup an object type appends unless its flag is set in AppendOverride; for
		/// example, if AppendOverride contains objectType's bit, then (AppendOverride &amp;
		/// objectType) is non-zero and the result is false. Conversion checks objectType against
		/// the userAppend bit instead, and every other mode returns false.
		/// </summary>
		public bool IsAppendMode(AppendModeOverride objectType)
		{
			if ((ModeSwitched == 0) && (Mode != ImportMode.Clone) && (Mode != ImportMode.ConvertFromPreviousVersion))
				throw new InvalidOperationException("ContextModeSwitch not used");

			switch (Mode)
			{
				case ImportMode.Merge:
				case ImportMode.Setup:
					return (AppendOverride & objectType) == 0;

				case ImportMode.ConvertFromPreviousVersion:
					const int userAppend = 512;

					return (userAppend & (int)objectType) != 0;
			}

			return false;
		}

		public bool IsCloneMode
		{
			get
			{
				if ((ModeSwitched == 0) && (Mode != ImportMode.Clone) && (Mode != ImportMode.ConvertFromPreviousVersion))
					throw new InvalidOperationException("ContextModeSwitch not used");

				// NewInstance and Clone both create new identities, which makes
				// RegisterExistingImportedObject issue fresh guids.
				return (Mode == ImportMode.NewInstance) || (Mode == ImportMode.Clone);
			}
		}

		public bool IsSetupMode
		{
			get { return Mode == ImportMode.Setup; }
		}

		public bool IsConvertMode
		{
			get { return Mode == ImportMode.ConvertFromPreviousVersion; }
		}

		public bool IsDuplicateMode
		{
			get { return Mode == ImportMode.Clone & CopyParameters != null && CopyParameters.IsCreateDuplicate; }
		}
		public bool IsIncrementalMode { get; set; }

		public bool IsBySettingsMode
		{
			get { return Settings != null; }
		}

		public SetupLoopMode LoopMode { get; private set; }
		public CopyObjectsParameters CopyParameters { get; private set; }

		internal int? FolderID { get; set; }

		/// <summary>
		/// Control return export group version and dates
		/// </summary>
		public bool SendVersionAndDates { get; set; }
		
		public bool SendStages { get; set; }

		#region GroupCatalogs

		/// <summary>
		/// Returns 0 when the group has no registered folder.
		/// </summary>
		internal int FindGroupFolder(Guid groupId)
		{
			int result;
			
			return _groupCatalogs.TryGetValue(groupId, out result) ? result : 0;
		}

		internal void RegisterGroupFolder(Guid groupId, int folder)
		{
			// Dictionary.Add throws if the same group is registered twice.
			_groupCatalogs.Add(groupId, folder);
		}

		#endregion

		public List<ReferenceFolder> ReferenceFolders
		{
			// Created on first read, so callers never see null unless they assign it.
			get { return _folders ?? (_folders = new List<ReferenceFolder>()); }
			set { _folders = value; }
		}

		#region Replace

		public ImportDataReferenceSettings[] Settings { get; set; }

		#endregion

		#region Loop

		internal ExternalReferenceDataContext ExternalData { get; private set; }
		
		public Dictionary<Guid, ReferenceImportType> UpdatedLoopGroups { get; set; }

		#endregion

		#region Stages
		public List<StageAccessGroup> StageAccessGroups { get; set; }
		#endregion
		
		/// <summary>
		/// Setup, conversion and user-data override all refresh the stored actual version.
		/// </summary>
		public bool UpdateActualVersion
		{
			get
			{
				return IsSetupMode || IsConvertMode || IsOverrideUserData;
			}
		}

		public bool DesignContextReferenceImported { get; set; }
		public bool StructureTypesReferenceImported { get; set; }

		internal Dictionary<Guid, ClassObject> ExistingClasses
		{
			get { return _existingClasses; }
		}

		#region Methods

		#region FindNewObject

		public int FindNewObject(int oldId, ImportedObjectType type)
		{
			return FindNewObject(oldId, 0, type);
		}

		/// <summary>
		/// A negative oldId is treated as an already-resolved new id and negated, e.g. -15 returns
		/// 15. Class lookups ignore the source outside conversion, matching how CheckSource stored
		/// them. An unmapped id returns itself in Clone mode, because cloned data keeps references
		/// to the originals, and 0 otherwise.
		/// </summary>
		public int FindNewObject(int oldId, int source, ImportedObjectType type)
		{
			if (oldId < 0)
				return -oldId;

			if (type == ImportedObjectType.Class && !IsConvertMode)
				source = 0;

			var key = new ObjectKey(oldId, source);
			GuidKey result;

			if (_oldIdToKey[(int)type].TryGetValue(key, out result))
				return result.Id;

			if (Mode == ImportMode.Clone)
				return oldId;

			return 0;
		}

		public int FindNewObject(Guid guid)
		{
			ImportIdentify identify;

			return _guidToIds.TryGetValue(guid, out identify) ? identify.NewId : 0;
		}

		/// <summary>
		/// The identify's Source is an old parameter-group id, so it is translated to the group's
		/// new id for the caller.
		/// </summary>
		public int FindNewObject(Guid guid, out int sourceId)
		{
			ImportIdentify identify;

			if (_guidToIds.TryGetValue(guid, out identify))
			{
				sourceId = FindNewObject(identify.Source, ImportedObjectType.ParameterGroup);

				return identify.NewId;
			}

			sourceId = 0;

			return 0;
		}

		public GuidKey FindNewObjectKey(int oldId, int source, ImportedObjectType type)
		{
			var key = new ObjectKey(oldId, source);
			GuidKey result;

			return _oldIdToKey[(int)type].TryGetValue(key, out result) ? result : null;
		}

		public int FindOldObject(Guid guid)
		{
			ImportIdentify identify;

			return _guidToIds.TryGetValue(guid, out identify) ? identify.OldId : 0;
		}

		public int FindOldObject(Guid guid, out int oldVersion)
		{
			ImportIdentify identify;

			if (_guidToIds.TryGetValue(guid, out identify))
			{
				oldVersion = identify.OldVersion;

				return identify.OldId;
			}

			oldVersion = 0;

			return 0;
		}

		/// <summary>
		/// Scans every registered identify for one with this new id whose source is the source
		/// group's old id; cost grows with the number of registered objects.
		/// </summary>
		public int FindOldObject(int newId, Guid source)
		{
			ImportIdentify sourceIdentity;

			if (!_guidToIds.TryGetValue(source, out sourceIdentity))
				return 0;

			var identify = _guidToIds.FirstOrDefault(v => v.Value.NewId == newId && v.Value.Source == sourceIdentity.OldId);

			return identify.Value == null ? 0 : identify.Value.OldId;
		}

		/// <summary>
		/// In conversion sources are stored negated, so the source group's new id is negated, e.g.
		/// new id 40 becomes source -40; otherwise the source group's old id is used. A zero or
		/// negative oldId returns its negation, so 0 maps to 0.
		/// </summary>
		public int FindNewObject(int oldId, Guid source)
		{
			if (oldId <= 0)
				return -oldId;

			int oldSource = IsConvertMode ? -FindNewObject(source) : FindOldObject(source);

			if (oldSource == 0)
				return 0;

			return FindNewObject(oldId, oldSource, ImportedObjectType.Object);
		}

		#endregion

		public int FindNewUser(int oldId)
		{
			if (oldId <= 0)
				return -oldId;

			if (_userReferenceId == null)
			{
				// Same source convention as FindNewObject(int, Guid), computed once and reused for
				// every user.
				int id = IsConvertMode ? -FindNewObject(SystemParameterGroups.Users) : FindOldObject(SystemParameterGroups.Users);

				_userReferenceId = id;
			}
			if (_userReferenceId.Value == 0)
				return 0;

			return FindNewObject(oldId, _userReferenceId.Value, ImportedObjectType.Object);
		}


		/// <summary>
		/// Only clone mode sets NewGuid; any other guid, registered or not, is returned unchanged.
		/// </summary>
		public Guid FindNewGuid(Guid guid)
		{
			ImportIdentify identify;

			if (_guidToIds.TryGetValue(guid, out identify))
				return identify.NewGuid != Guid.Empty ? identify.NewGuid : guid;

			return guid;
		}

		/// <summary>
		/// Does nothing unless the object already exists in the database; the object is then
		/// reserved under its old key and immediately bound to the existing id.
		/// </summary>
		public void RegisterNewImportedObject(ReferenceDataObject importedObject, int existingObjectId)
		{
			if (existingObjectId <= 0)
				return;

			RegisterExistingImportedObject(importedObject.Key, importedObject.GroupId, importedObject.Version, ImportedObjectType.Object);
			RegisterNewImportedObject(new GuidKey(existingObjectId, importedObject.Key.Guid), importedObject.GroupId, ImportedObjectType.Object);
		}

		public void RegisterExistingObject(int importingObjectId, int importingObjectGroupId, GuidKey existingObject)
		{
			// Overwrites any earlier mapping for the same importing id and group.
			_oldIdToKey[(int)ImportedObjectType.Object][new ObjectKey(importingObjectId, importingObjectGroupId)] = existingObject;
		}

		public GuidKey RegisterExistingImportedObject(GuidKey key, ImportedObjectType type)
		{
			return RegisterExistingImportedObject(key, 0, 0, type);
		}

		public GuidKey RegisterExistingImportedObject(GuidKey key, int source, ImportedObjectType type)
		{
			return RegisterExistingImportedObject(key, source, 0, type);
		}

		/// <summary>
		/// Reserves the old id with a placeholder key whose Id is 0, then records or reuses the
		/// guid's ImportIdentify. In merge mode a second registration of the same id and source
		/// returns early if the guid matches and throws if it differs; outside merge mode the
		/// dictionary Add throws on any repeat.
		/// </summary>
		public GuidKey RegisterExistingImportedObject(GuidKey oldKey, int source, int version, ImportedObjectType type)
		{
			source = CheckSource(source, type);
			ImportIdentify identity;

			if (oldKey.Id != 0)
			{
				var key = new ObjectKey(oldKey.Id, source);
				GuidKey existingKey;

				if (IsMergeMode && _oldIdToKey[(int)type].TryGetValue(key, out existingKey))
				{
					if (existingKey.Guid == oldKey.Guid)
						return oldKey;

					throw new InvalidOperationException(string.Format("{0} registration failed", type));
				}

				_oldIdToKey[(int)type].Add(key, new GuidKey(0, oldKey.Guid));
			}

			if (!_guidToIds.TryGetValue(oldKey.Guid, out identity))
			{
				identity = new ImportIdentify(_identifyTable, 0, oldKey.Id, source, version);
				_guidToIds.Add(oldKey.Guid, identity);
			}

			if (IsCloneMode)
			{
				// In clone mode the passed key itself is rewritten to a new guid with no id, so
				// the caller goes on with the clone's identity; the new guid maps to the same
				// identify so FindNewGuid can translate the original.
				oldKey.Id = 0;
				oldKey.Guid = Guid.NewGuid();
				identity.NewGuid = oldKey.Guid;

				_guidToIds.Add(oldKey.Guid, identity);

			}

			return oldKey;
		}

		public void RegisterCompleteImportedObject(GuidKey oldKey, int newId, ImportedObjectType type)
		{
			RegisterCompleteImportedObject(oldKey, 0, newId, type);
		}

		public void RegisterCompleteImportedObject(GuidKey oldKey, int source, int newId, ImportedObjectType type)
		{
			RegisterCompleteImportedObject(oldKey, source, newId, 0, type);
		}

		/// <summary>
		/// Binds old id and source straight to the new id in one step. Repeating an identical
		/// binding is ignored, and a different binding throws. The guid must not be registered yet,
		/// since _guidToIds.Add throws on a duplicate.
		/// </summary>
		public void RegisterCompleteImportedObject(GuidKey oldKey, int source, int newId, int oldVersion, ImportedObjectType type)
		{
			source = CheckSource(source, type);
			ImportIdentify identity;

			if (oldKey.Id != 0)
			{
				Dictionary<ObjectKey, GuidKey> identify = _oldIdToKey[(int)type];
				var key = new ObjectKey(oldKey.Id, source);
				var value = new GuidKey(newId, oldKey.Guid);
				GuidKey existingValue;

				if (identify.TryGetValue(key, out existingValue))
				{
					if (existingValue.Equals(value))
						return;

					throw new InvalidOperationException("Identify Imported Object Error");
				}

				identify.Add(key, value);
			}

			identity = new ImportIdentify(_identifyTable, newId, oldKey.Id, source, oldVersion);
			_guidToIds.Add(oldKey.Guid, identity);

			if (type == ImportedObjectType.Object)
			{
				// Objects are batched by the new id of their reference: in conversion the negated
				// source already is that id, otherwise the old group id is translated.
				int referenceId = IsConvertMode ? -source : FindNewObject(source, ImportedObjectType.ParameterGroup);

				AddNewObject(referenceId, new GuidKey(newId, oldKey.Guid), _existingObjects);
			}
		}

		/// <summary>
		/// Appends the key to the last batch for the reference, opening a new batch when the last
		/// is full; with _maxRowsPerInsert 1000, the 1001st key starts a second list.
		/// </summary>
		private void AddNewObject(int referenceId, GuidKey objectKey, Dictionary<int, List<List<GuidKey>>> map)
		{
			List<List<GuidKey>> referenceObjects;

			if (!map.TryGetValue(referenceId, out referenceObjects))
				map.Add(referenceId, referenceObjects = new List<List<GuidKey>>());

			if (referenceObjects.Count == 0)
			{
				referenceObjects.Add(new List<GuidKey>(_maxRowsPerInsert) { objectKey });

				return;
			}

			var sourceIds = referenceObjects[referenceObjects.Count - 1];

			if (sourceIds.Count == _maxRowsPerInsert)
			{
				referenceObjects.Add(new List<GuidKey>(_maxRowsPerInsert) { objectKey });

				return;
			}

			sourceIds.Add(objectKey);
		}

		/// <summary>
		/// Normalises or validates the source for the id maps: classes keep a non-zero source only
		/// in conversion, and objects need a negative source in conversion and any non-zero source
		/// otherwise. Other types pass through unchanged.
		/// </summary>
		private int CheckSource(int source, ImportedObjectType type)
		{
			switch (type)
			{
				case ImportedObjectType.Class:

					if (IsConvertMode)
					{
						if (source == 0)
							throw new ArgumentException("source cannot be zero", "source");
					}
					else
						source = 0;

					break;

				case ImportedObjectType.Object:

					if (IsConvertMode)
					{
						if (source >= 0)
							throw new ArgumentException("source must be < 0", "source");
					}
					else if (source == 0)
						throw new ArgumentException("source cannot be zero", "source");

					break;
			}

			return source;
		}

		public void RegisterNewImportedObject(GuidKey newKey, ImportedObjectType type)
		{
			RegisterImportedObject(newKey, 0, type, true);
		}

		public void RegisterNewImportedObject(GuidKey newKey, int newSource, ImportedObjectType type)
		{
			RegisterImportedObject(newKey, newSource, type, true);
		}

		public void RegisterSkippedImportedObject(GuidKey newKey, ImportedObjectType type)
		{
			RegisterImportedObject(newKey, 0, type, false);
		}

		public void RegisterSkippedImportedObject(GuidKey newKey, int newSource, ImportedObjectType type)
		{
			RegisterImportedObject(newKey, newSource, type, false);
		}

		/// <summary>
		/// In conversion every object counts as updated; otherwise an unknown guid counts as not
		/// updated.
		/// </summary>
		internal bool IsObjectUpdated(Guid key)
		{
			if (IsConvertMode)
				return true;

			ImportIdentify identity;

			return _guidToIds.TryGetValue(key, out identity) && identity.Updated;
		}

		internal bool IsParameterGroupUpdated(Guid key)
		{
			// In the second loop stage a group saved during the first stage counts as updated;
			// otherwise the guid must be registered, or the dictionary indexer throws
			// KeyNotFoundException.
			if (LoopMode == SetupLoopMode.SecondStage && UpdatedLoopGroups != null && UpdatedLoopGroups.ContainsKey(key))
				return true;
			
			return _guidToIds[key].Updated;
		}

		/// <summary>
		/// Binds the reservation found by the new key's guid to the new key. This replaces the
		/// placeholder from RegisterExistingImportedObject. A zero new id only updates that
		/// mapping; a non-zero one also records updated state and database id, and batches objects
		/// as new or existing depending on existingDatabaseId.
		/// </summary>
		public void RegisterImportedObject(GuidKey newKey, int newSource, ImportedObjectType type, bool updated, int existingDatabaseId = 0)
		{
			if (newKey == null)
				throw new ArgumentNullException("newKey");

			ImportIdentify identity;

			_guidToIds.TryGetValue(newKey.Guid, out identity);

			if (identity != null)
			{
				var oldKey = new ObjectKey(identity.OldId, identity.Source);
				_oldIdToKey[(int)type][oldKey] = newKey;
			}

			if (newKey.Id != 0)
			{
				if (identity == null)
					identity = new ImportIdentify(_identifyTable);

				identity.NewId = newKey.Id;
				identity.Updated = updated;
				identity.DatabaseId = existingDatabaseId;
				_guidToIds[newKey.Guid] = identity;

				if (type == ImportedObjectType.Object)
					AddNewObject(newSource, newKey, ((existingDatabaseId == 0) ? _newObjects : _existingObjects));
			}
		}

		public void RegisterChangedReference(int id)
		{
			_changedReferences.Add(id);
		}

		public bool IsReferenceChanged(int id)
		{
			return _changedReferences.Contains(id);
		}

		void IImportContext.SetReplaceImportedStage(Guid guid, int stage)
		{
			ImportIdentify identity = _guidToIds[guid];

			if (identity.Stage != stage - 1)
				string.Format("Wrong stage guid: {0}", guid);

			identity.Stage = stage;
		}

		internal IEnumerable<int> MasterGroups
		{
			get { return _masterGroups; }
		}

		internal void RegisterMasterGroup(int groupId)
		{
			_masterGroups.Add(groupId);
		}

		internal Dictionary<Guid, ParameterGroup> ExistingGroups
		{
			get { return _existingGroups; }
		}

		internal void RegisterExistingGroup(Guid groupId, ParameterGroup group)
		{
			_existingGroups.Add(groupId, group);
		}

		internal void RegisterExistingClass(ClassObject classObject)
		{
			_existingClasses.Add(classObject.Key.Guid, classObject);
		}

		/// <summary>
		/// Records only hierarchy-table groups; later calls add to or overwrite earlier entries by
		/// guid.
		/// </summary>
		internal void RegisterImportingReferenceHierarchyTypes(IEnumerable<ParameterGroup> references)
		{
			if (references.IsNullOrEmpty())
				return;

			if (_importingReferenceHierarchyTypes == null)
				_importingReferenceHierarchyTypes = new Dictionary<Guid, ParameterGroupHierarchyType>(references.Count());

			foreach (var reference in references)
			{
				if (reference.GroupType == ParameterGroupType.HierarchyTable)
					_importingReferenceHierarchyTypes[reference.Key.Guid] = reference.HierarchyType;
			}
		}

		/// <summary>
		/// Null means either nothing was registered or the group is not a hierarchy table in the
		/// incoming data.
		/// </summary>
		internal ParameterGroupHierarchyType? GetImportingReferenceHierarchyType(Guid parameterGroupGuid)
		{
			ParameterGroupHierarchyType importingReferenceHierarchyType;

			return _importingReferenceHierarchyTypes?.TryGetValue(parameterGroupGuid, out importingReferenceHierarchyType) == true
				? importingReferenceHierarchyType
				: (ParameterGroupHierarchyType?)null;
		}

		/// <summary>
		/// Clears only master groups, existing groups and existing classes; id maps and other
		/// tables are kept.
		/// </summary>
		internal void ClearRegisteredEntities()
		{
			_masterGroups.Clear();
			_existingGroups.Clear();
			_existingClasses.Clear();
		}

		internal Dictionary<int, List<int>> ObjectsWithLinks
		{
			get { return _objectsWithLinks; }
		}

		/// <summary>
		/// Groups object ids by source so links can be processed per source; a zero in either id
		/// throws.
		/// </summary>
		internal void RegisterObjectWithLinks(int objectId, int sourceId)
		{
			if (objectId == 0)
				throw new ArgumentException("objectId");
			if (sourceId == 0)
				throw new ArgumentException("sourceId");

			List<int> ids;

			if (_objectsWithLinks.TryGetValue(sourceId, out ids))
				ids.Add(objectId);
			else
			{
				ids = new List<int>(1) { objectId };

				_objectsWithLinks.Add(sourceId, ids);
			}
		}

		internal void RegisterObjectLinks(int objectId, int sourceId, List<GroupObjects<int>> links, List<GroupObjects<AnyReferenceLink>> anyReferenceLinks, int linkedObjectId, int linkedObjectClassId)
		{
			if (objectId == 0)
				throw new ArgumentException("objectId");
			if (sourceId == 0)
				throw new ArgumentException("sourceId");

			var key = new ObjectKey(objectId, sourceId);
			var value = new ObjectLinks
			{
				Links = links,
				AnyReferenceLinks = anyReferenceLinks,
				LinkedObjectId = linkedObjectId,
				LinkedObjectClassId = linkedObjectClassId 
			};

			// A later registration for the same object and source replaces the earlier links.
			_links[key] = value;
		}

		internal ObjectLinks GetObjectLinks(int objectId, int sourceId)
		{
			var key = new ObjectKey(objectId, sourceId);
			ObjectLinks value;

			return _links.TryGetValue(key, out value) ? value : null;
		}

		public ILegacyObjectLinks LegacyLinks { get; set; }

		/// <summary>
		/// The first server registered for a file wins; later ones are ignored.
		/// </summary>
		public void RegisterFileServer(int fileId, int serverId)
		{
			if (_fileServers == null)
				_fileServers = new Dictionary<int, int>();

			if (!_fileServers.ContainsKey(fileId))
				_fileServers.Add(fileId, serverId);
		}

		internal int FindFileServer(int fileId)
		{
			if (_fileServers != null)
			{
				int result;

				return _fileServers.TryGetValue(fileId, out result) ? result : 0;
			}

			return 0;
		}

		internal void ClearFileServers()
		{
			_fileServers = null;
		}

		/// <summary>
		/// Merges existing-object batches after new-object batches per reference and hands them
		/// over. The dictionary is copied while the batch lists are shared, and ClearNewObjects
		/// swaps in fresh dictionaries rather than clearing, so the returned lists stay intact
		/// while later registrations start empty.
		/// </summary>
		internal Dictionary<int, List<List<GuidKey>>> DetachNewObjectsOrderedBySource()
		{
			var result = new Dictionary<int, List<List<GuidKey>>>(_newObjects);

			foreach (var keyValuePair in _existingObjects)
			{
				List<List<GuidKey>> lists;

				if (result.TryGetValue(keyValuePair.Key, out lists))
					lists.AddRange(keyValuePair.Value);
				else
					result.Add(keyValuePair.Key, keyValuePair.Value);
			}

			ClearNewObjects();

			return result;
		}
		
		internal Dictionary<int, List<List<GuidKey>>> GetNewObjectsOrderedBySource(bool existInDb)
		{
			return existInDb ? _existingObjects : _newObjects;
		}

		internal void ClearNewObjects()
		{
			_newObjects = new Dictionary<int, List<List<GuidKey>>>();
			_existingObjects = new Dictionary<int, List<List<GuidKey>>>();
		}

		/// <summary>
		/// Once the current table reaches the insert limit it is optimised and a fresh table takes
		/// later identities.
		/// </summary>
		public void OptimizeIdentify()
		{
			if (_identifyTable.Rows >= _maxRowsPerInsert)
			{
				_identifyTable.Optimize();
				_identifyTable = new ImportIdentifyTable(_maxRowsPerInsert);
			}
		}

		/// <summary>
		/// The external context holds the current maps by reference, so it sees the registrations
		/// made so far; SwapKeys later exchanges them.
		/// </summary>
		public void CreateExternalReferenceData(ExternalDataContainer container, string fileName)
		{
			if (container == null)
				return;

			ExternalData = new ExternalReferenceDataContext
			{ 
				AppendOverride = AppendOverride,
				OldGroupToKey = _oldIdToKey[(int)ImportedObjectType.ParameterGroup],
				OldParameterToKey = _oldIdToKey[(int)ImportedObjectType.Parameter],
				OldClassToKey = _oldIdToKey[(int)ImportedObjectType.Class],
				GuidToIds = _guidToIds,
				ImportFileName = fileName
			};

			container.ReferenceData.Add(ExternalData);
		}

		/// <summary>
		/// Exchanges the context's active maps and append override with those held by data, so a
		/// second call restores the first set. The catalog map is also exchanged, and the context
		/// gets an empty one if data has none.
		/// </summary>
		internal void SwapKeys(ExternalReferenceDataContext data)
		{
			var temp = _oldIdToKey[(int)ImportedObjectType.Catalog];

			(data.AppendOverride, AppendOverride) = (AppendOverride, data.AppendOverride);
			(data.OldGroupToKey, _oldIdToKey[(int)ImportedObjectType.ParameterGroup]) = (_oldIdToKey[(int)ImportedObjectType.ParameterGroup], data.OldGroupToKey);
			(data.OldParameterToKey, _oldIdToKey[(int)ImportedObjectType.Parameter]) = (_oldIdToKey[(int)ImportedObjectType.Parameter], data.OldParameterToKey);
			(data.OldClassToKey, _oldIdToKey[(int)ImportedObjectType.Class]) = (_oldIdToKey[(int)ImportedObjectType.Class], data.OldClassToKey);
			_oldIdToKey[(int)ImportedObjectType.Catalog] = data.OldCatalogToKey ?? new Dictionary<ObjectKey, GuidKey>();
			data.OldCatalogToKey = temp;

			(data.GuidToIds, _guidToIds) = (_guidToIds, data.GuidToIds);
		}

		internal ReferenceImportType GetLoopGroupImportType(Guid key)
		{
			if (UpdatedLoopGroups == null)
				return ReferenceImportType.Update;

			ReferenceImportType importType;

			return UpdatedLoopGroups.TryGetValue(key, out importType) ? importType : ReferenceImportType.Update;
		}

		/// <summary>
		/// Only the first loop stage records saved groups; Add throws if a group is saved twice in
		/// that stage.
		/// </summary>
		internal void OnGroupSaved(ParameterGroup group, ReferenceImportType importType)
		{
			if (LoopMode != SetupLoopMode.FirstStage)
				return;
			
			(UpdatedLoopGroups ?? (UpdatedLoopGroups = new Dictionary<Guid, ReferenceImportType>())).Add(group.Key.Guid, importType);
		}

		#endregion

		#region CopyFile

		public FileProvider SourceFileProvider
		{
			get { return _sourceFileProvider; }
			set { _sourceFileProvider = value; }
		}

		/// <summary>
		/// The out values come from the source provider; it must be set first.
		/// </summary>
		internal void TryGetFilePrameters(GuidKey sourceFileKey, int sourceVersion, string relativePath, out long? length, out DateTime? modifyTime)
		{
			if (SourceFileProvider == null)
				throw new InvalidOperationException("SourceFileProvider not set");

			SourceFileProvider.TryGetFilePrameters(sourceFileKey, sourceVersion, relativePath, out length, out modifyTime);
		}

		internal void CopyFile(GuidKey sourceFileKey, int sourceVersion, GuidKey destinationFileKey, int destinationVersion, int storage, string relativePath)
		{
			if (SourceFileProvider == null)
				throw new InvalidOperationException("SourceFileProvider not set");

			if (DestinationFileProviders.Count == 0)
				throw new InvalidOperationException("DestinationFileProviders not set");

			// A missing storage id throws with every argument and provider listed, so the failing
			// mapping can be traced from the message.
			if (!DestinationFileProviders.TryGetValue(storage, out var destinationFileProvider))
			{
				var error = new StringBuilder();
				error.AppendLine($"Storage {storage} not found:");
				error.AppendLine($"{nameof(sourceFileKey)}: {sourceFileKey}");
				error.AppendLine($"{nameof(sourceVersion)}: {sourceVersion}");
				error.AppendLine($"{nameof(destinationFileKey)}: {destinationFileKey}");
				error.AppendLine($"{nameof(destinationVersion)}: {destinationVersion}");
				error.AppendLine($"{nameof(storage)}: {storage}");
				error.AppendLine($"{nameof(relativePath)}: {relativePath}");
				error.AppendLine("SourceFileProvider:");
				error.Append(SourceFileProvider.ToString()); error.Append(" - "); error.AppendLine(SourceFileProvider.PathName);
				error.AppendLine("DestinationFileProviders:");

				foreach (var provider in DestinationFileProviders)
				{
					error.Append(provider.Key); error.Append(" - "); error.Append(provider.Value.ToString()); error.Append(" - "); error.AppendLine(provider.Value.PathName);
				}

				throw new InvalidOperationException(error.ToString());
			}

			SourceFileProvider.CopyFile(sourceFileKey, sourceVersion, destinationFileKey, destinationVersion, relativePath, destinationFileProvider);
		}

		#endregion

		#region Handlers

		/// <summary>
		/// Empty lists are not stored, and registering a group twice throws from Dictionary.Add.
		/// </summary>
		public void RegisterEventHandlers(int groupId, List<ParameterGroupEventHandler> handlers)
		{
			if (handlers.IsNullOrEmpty())
				return;

			(_handlers ?? (_handlers = new Dictionary<int, List<ParameterGroupEventHandler>>())).Add(groupId, handlers);
		}

		/// <summary>
		/// By default the handlers are removed when read, so a second call returns null.
		/// </summary>
		public List<ParameterGroupEventHandler> GetEventHandlers(int groupId, bool unregister = true)
		{
			if (_handlers == null)
				return null;

			if (_handlers.TryGetValue(groupId, out var handlers))
			{
				if (unregister)
					_handlers.Remove(groupId);

				return handlers;
			}

			return null;
		}

		#endregion

		#region Version operations

		public void RegisterExistingDefaultParameterId(Guid groupId, int parameterId)
		{
			_groupDefaultParameterMap[groupId] = parameterId;
		}

		public int GetExistingDefaultParameterId(Guid groupId)
		{
			return _groupDefaultParameterMap.TryGetValue(groupId, out var parameterId) ? parameterId : 0;
		}

		internal List<ReferencePrivateFolderPrototype> ReferencePrivateFolderPrototypes { get; private set; }

		void IImportContext.RegisterReferencePrivateFolderPrototype(Guid referenceGuid, int prototypeId)
		{
			(ReferencePrivateFolderPrototypes ?? (ReferencePrivateFolderPrototypes = new List<ReferencePrivateFolderPrototype>())).Add(
				new ReferencePrivateFolderPrototype { ReferenceGuid = referenceGuid, NewPrototypeId = prototypeId });
		}

		#endregion

		internal void AddIndex(int oldId, int newId)
		{
			if (_indexes == null)
				_indexes = new Dictionary<int, int>();

			// A repeated old id keeps the last new id.
			_indexes[oldId] = newId;
		}

		/// <summary>
		/// Unknown ids and an empty table both give 0.
		/// </summary>
		int IImportContext.GetNewIndexId(int oldId)
		{
			int result;

			return (_indexes != null && _indexes.TryGetValue(oldId, out result)) ? result : 0;
		}

		#region FileExtensions

		public int FileExtensionParameterId { get; set; }

		#endregion FileExtensions

		public bool IgnoreNomenclatureErrors { get; set; }

		internal IEnumerable<int> GroupsWithDefaultAccesses
		{
			get { return _groupsWithDefaultAccesses; }
		}

		internal void AddGroupWithDefaultAccess(int groupId)
		{
			_groupsWithDefaultAccesses.Add(groupId);
		}

		internal void ClearGroupsWithDefaultAccess()
		{
			_groupsWithDefaultAccesses.Clear();
		}

		public class ObjectWithMissingConfigurationData
		{
			public Guid Guid { get; set; }
			public int DesignContextId { get; set; }
			public int OriginalLinkId { get; set; }
			
			public int ConflictWithSubstitutedLink { get; set; }
			
			public bool DeletedInDesignContext { get; set; }
			public int StructureTypeId { get; set; }
			
			public MissingConfigurationDataType DataType { get; set; }
		}

		/// <summary>
		/// Flags can be combined, e.g. DesignContext | StructureTypes gives 3.
		/// </summary>
		[Flags]
		public enum MissingConfigurationDataType
        {
            None = 0,
            DesignContext = 1,
            StructureTypes = 2
        }
	}
}
