/*
 * Wraps one loaded DynamicDataTable and gives typed, per-row readers over its system columns, its
 * to-one link columns and its parameter columns. Create decides whether a table gets a mapping at
 * all and records that outcome in the table's Tags, so later code can find the mapping from the
 * table alone. Each system column lives in a private frozen column field. The static
 * _systemFieldsSets table maps a SystemFields key to a setter that casts a raw DynamicDataColumn
 * to its concrete column type, freezes it and stores it in the matching field. The Get methods
 * then read a single row from those fields, casting stored integer codes to enums where a field
 * holds one.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal sealed partial class ObjectsMapping
{
	/// <summary>
	/// Returns null for a table that has no rows or whose name starts with "~", and a new mapping
	/// otherwise. For example, a table named "~Temp" with 10 rows yields null, and a table named
	/// "Objects" with 0 rows also yields null. referenceId is passed to the constructor unchanged
	/// and defaults to 0.
	/// </summary>
	public static ObjectsMapping? Create(DynamicDataTable dataTable, int referenceId = 0)
	{
		ObjectsMapping? result = null;

		// Both conditions must hold, and RowCount is tested first. A table that passes neither
		// test and one that fails only the name test are treated the same way.
		if (dataTable.RowCount > 0 && !dataTable.Name.StartsWith("~"))
		{
			result = new ObjectsMapping(dataTable, referenceId);
		}

		// The tag is written on every call, including when result is null. A repeated Create on
		// the same table therefore overwrites any mapping stored earlier, and readers of the tag
		// must handle a null value.
		dataTable.Tags["ObjectsMapping"] = result;

		return result;
	}

	public int ReferenceId { get; }
	/// <summary>
	/// Parameter columns keyed by an int, held as untyped frozen columns. Callers must cast each
	/// one to the typed column they expect before reading values.
	/// </summary>
	public FrozenDictionary<int, FrozenDynamicDataColumn> Parameters { get; }
	/// <summary>
	/// Looked up by linkId in GetLinkedObjectId and GetLinkedObjectVersion. A link that is absent
	/// from this dictionary makes both of those methods return 0.
	/// </summary>
	public FrozenDictionary<int, ToOneLinkMapping> Links { get; }
	public CheckedRelationsMapping CheckedRelations { get; }
	/// <summary>
	/// Nullable, and the only column exposed directly as a property. GetHasChildren uses its null
	/// state to return the -1 sentinel instead of reading a row.
	/// </summary>
	public FrozenDynamicDataColumn<byte>? HasChildrenColumn { get; }

	/// <summary>
	/// Each reader passes its own copy of row by ref, because the parameter is taken by value.
	/// Whatever GetValue does with the reference never reaches the caller's variable.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetObjectId(int row)
	{
		return _objectIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetHierarchyLinkId(int row)
	{
		return _hierarchyLinkIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetVersion(int row)
	{
		return _versionColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool GetIsActualVersion(int row)
	{
		// Returns the stored flag for the row as is. The frozen column stores bool, so no
		// conversion takes place here.
		return _isActualVersionColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetClientViewId(int row)
	{
		return _clientViewIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Guid GetGuid(int row)
	{
		return _guidColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool GetIsDeleted(int row)
	{
		return _isDeletedColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ReferenceDataObject.States GetState(int row)
	{
		// The enum cast does not validate the value. A stored integer that matches no defined
		// state comes back as an undefined States value rather than throwing an exception.
		return (ReferenceDataObject.States) _stateColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetAuthorId(int row)
	{
		return _authorIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetAccessLevel(int row)
	{
		return _accessLevelColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetOwnerId(int row)
	{
		return _ownerIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetOnBehalfOf(int row)
	{
		return _onBehalfOfColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetCredentialId(int row)
	{
		return _credentialIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public DateTime GetCreationDate(int row)
	{
		return _creationDateColumn.GetValue(ref row);
	}
	
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetEditorId(int row)
	{
		return _editorIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public DateTime GetEditDate(int row)
	{
		return _editDateColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetClassId(int row)
	{
		return _classIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetMasterId(int row)
	{
		return _masterIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetParentId(int row)
	{
		return _parentIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public SystemObjectType GetSystemObject(int row)
	{
		// Like GetState, this is an unchecked cast from the stored int. An unknown code therefore
		// passes through as an undefined SystemObjectType.
		return (SystemObjectType) _systemObjectColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool GetIsFirstUse(int row)
	{
		return _firstUseColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetOrder(int row)
	{
		return _orderColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetSourceVersion(int row)
	{
		return _sourceVersionColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetPrivateFolderOwnerId(int row)
	{
		return _privateFolderOwnerIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetStageId(int row)
	{
		return _stageIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public DateTime GetStageEditDate(int row)
	{
		return _stageEditDateColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetProductStructureId(int row)
	{
		return _productStructureIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetInsertedStructureId(int row)
	{
		return _insertedStructureIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int? GetOriginalLinkId(int row)
	{
		// The column holds int?, so a row with no value returns null rather than 0. Callers can
		// tell an absent link apart from a stored zero.
		return _originalLinkIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Guid GetLogicalObjectGuid(int row)
	{
		return _logicalObjectGuidColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public string GetRevisionName(int row)
	{
		return _revisionNameColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public string GetLastRevisionName(int row)
	{
		return _lastRevisionNameColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public string GetSourceRevisionName(int row)
	{
		return _sourceRevisionNameColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool GetAutoSelectRevision(int row)
	{
		return _autoSelectRevisionColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool GetIsActualRevision(int row)
	{
		return _isActualRevisionColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool GetIsRevisionsContainer(int row)
	{
		return _isRevisionsContainerColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public DateTime? GetStartDate(int row)
	{
		// The column is typed DateTime?, so rows without a start date return null. GetEndDate
		// behaves the same way for end dates.
		return _startDateColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public DateTime? GetEndDate(int row)
	{
		return _endDateColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetDesignContextId(int row)
	{
		return _designContextIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetOriginalId(int row)
	{
		return _originalIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool GetDeletedInDesignContext(int row)
	{
		return _deletedInDesignContextColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ConflictWithOriginal GetConflictWithOriginal(int row)
	{
		// This is an unchecked enum cast from an int column. An unknown code yields an undefined
		// ConflictWithOriginal value.
		return (ConflictWithOriginal) _conflictWithOriginalColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetMasterServerId(int row)
	{
		return _masterServerIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetHasChildren(int row)
	{
		// Yields -1 when the table has no children column. Otherwise it widens the stored byte to
		// int, so results range from -1 to 255. For example, a stored byte of 1 returns 1, and a
		// missing column returns -1 whatever row is passed.
		return HasChildrenColumn?.GetValue(ref row) ?? -1;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetLinkedObjectId(int row, int linkId)
	{
		// An unknown linkId returns 0 without touching any column. As a result, a missing link and
		// a stored object id of 0 look the same to the caller.
		if (!Links.TryGetValue(linkId, out ToOneLinkMapping mapping))
		{
			return 0;
		}

		// Delegates the row read to the link's own mapping. That mapping decides which column
		// holds the linked object's id.
		return mapping.GetObjectId(row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetLinkedObjectVersion(int row, int linkId) 
	{
		// Uses the same 0 fallback as GetLinkedObjectId, so for an unknown link both the id and
		// the version read as 0.
		if (!Links.TryGetValue(linkId, out ToOneLinkMapping mapping))
		{
			return 0;
		}

		return mapping.GetVersion(row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetStructureTypeId(int row)
	{
		return _structureTypeIdColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public Guid GetInstanceGroupGuid(int row)
	{
		return _instanceGroupGuidColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public string GetInstanceSequenceNumbers(int row)
	{
		return _instanceSequenceNumbersColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool GetIsStandaloneProduct(int row)
	{
		return _isStandaloneProductColumn.GetValue(ref row);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public InstancesMappingType GetInstanceMappingType(int row)
	{
		// This is an unchecked cast from the stored int. Codes outside InstancesMappingType are
		// returned as undefined enum values.
		return (InstancesMappingType) _instanceMappingTypeColumn.GetValue(ref row);
	}

	/// <summary>
	/// One frozen column per system field. Each field is assigned only through the matching
	/// _systemFieldsSets entry, and its element type has to match the column type that entry casts
	/// to.
	/// </summary>
	private FrozenDynamicDataColumn<int> _objectIdColumn;
	private FrozenDynamicDataColumn<int> _hierarchyLinkIdColumn;
	private FrozenDynamicDataColumn<int> _versionColumn;
	private FrozenDynamicDataColumn<bool> _isActualVersionColumn;
	private FrozenDynamicDataColumn<int> _clientViewIdColumn;
	private FrozenDynamicDataColumn<Guid> _guidColumn;
	private FrozenDynamicDataColumn<bool> _isDeletedColumn;
	private FrozenDynamicDataColumn<int> _stateColumn;
	private FrozenDynamicDataColumn<int> _authorIdColumn;
	private FrozenDynamicDataColumn<int> _accessLevelColumn;
	private FrozenDynamicDataColumn<int> _ownerIdColumn;
	private FrozenDynamicDataColumn<int> _onBehalfOfColumn;
	private FrozenDynamicDataColumn<int> _credentialIdColumn;
	private FrozenDynamicDataColumn<DateTime> _creationDateColumn;
	private FrozenDynamicDataColumn<int> _editorIdColumn;
	private FrozenDynamicDataColumn<DateTime> _editDateColumn;
	private FrozenDynamicDataColumn<int> _classIdColumn;
	private FrozenDynamicDataColumn<int> _masterIdColumn;
	private FrozenDynamicDataColumn<int> _parentIdColumn;
	private FrozenDynamicDataColumn<int> _systemObjectColumn;
	private FrozenDynamicDataColumn<bool> _firstUseColumn;
	private FrozenDynamicDataColumn<int> _orderColumn;
	private FrozenDynamicDataColumn<int> _sourceVersionColumn;
	private FrozenDynamicDataColumn<int> _privateFolderOwnerIdColumn;
	private FrozenDynamicDataColumn<int> _stageIdColumn;
	private FrozenDynamicDataColumn<DateTime> _stageEditDateColumn;
	private FrozenDynamicDataColumn<int> _productStructureIdColumn;
	private FrozenDynamicDataColumn<int> _insertedStructureIdColumn;
	private FrozenDynamicDataColumn<int?> _originalLinkIdColumn;
	private FrozenDynamicDataColumn<Guid> _logicalObjectGuidColumn;
	private FrozenDynamicDataColumn<string> _revisionNameColumn;
	private FrozenDynamicDataColumn<string> _lastRevisionNameColumn;
	private FrozenDynamicDataColumn<string> _sourceRevisionNameColumn;
	private FrozenDynamicDataColumn<bool> _autoSelectRevisionColumn;
	private FrozenDynamicDataColumn<bool> _isActualRevisionColumn;
	private FrozenDynamicDataColumn<bool> _isRevisionsContainerColumn;
	private FrozenDynamicDataColumn<DateTime?> _startDateColumn;
	private FrozenDynamicDataColumn<DateTime?> _endDateColumn;
	private FrozenDynamicDataColumn<int> _designContextIdColumn;
	private FrozenDynamicDataColumn<int> _originalIdColumn;
	private FrozenDynamicDataColumn<bool> _deletedInDesignContextColumn;
	private FrozenDynamicDataColumn<int> _conflictWithOriginalColumn;
	private FrozenDynamicDataColumn<int> _masterServerIdColumn;
	private FrozenDynamicDataColumn<int> _structureTypeIdColumn;
	private FrozenDynamicDataColumn<Guid> _instanceGroupGuidColumn;
	private FrozenDynamicDataColumn<string> _instanceSequenceNumbersColumn;
	private FrozenDynamicDataColumn<bool> _isStandaloneProductColumn;
	private FrozenDynamicDataColumn<int> _instanceMappingTypeColumn;

	/// <summary>
	/// Maps each system field to a setter that casts the generic column to its concrete typed
	/// subclass, calls ToFrozen on it and assigns the result to one field. A column whose runtime
	/// type differs from the cast throws InvalidCastException. For example, a SystemFields.Version
	/// column that is not an Int32DynamicDataColumn fails at the cast. The table is built once, as
	/// a static field, and then frozen for fast read-only lookup.
	/// </summary>
	private static readonly FrozenDictionary<SystemFields, Action<ObjectsMapping, DynamicDataColumn>> _systemFieldsSets =
		new Dictionary<SystemFields, Action<ObjectsMapping, DynamicDataColumn>>
		{
			{ SystemFields.Id, (m, c) => m._objectIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.HierarchyLinkId, (m, c) => m._hierarchyLinkIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.Version, (m, c) => m._versionColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.IsActualVersion, (m, c) => m._isActualVersionColumn = ((BooleanDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_ClientViewID, (m, c) => m._clientViewIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.Guid, (m, c) => m._guidColumn = ((GuidDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.IsDeleted, (m, c) => m._isDeletedColumn = ((BooleanDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.State, (m, c) => m._stateColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.AuthorId, (m, c) => m._authorIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.AccessLevel, (m, c) => m._accessLevelColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.OwnerId, (m, c) => m._ownerIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.OnBehalfOf, (m, c) => m._onBehalfOfColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.CredentialId, (m, c) => m._credentialIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.CreationDate, (m, c) => m._creationDateColumn = ((DateTimeDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.EditorId, (m, c) => m._editorIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.EditDate, (m, c) => m._editDateColumn = ((DateTimeDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.ClassId, (m, c) => m._classIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.MasterId, (m, c) => m._masterIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.ParentId, (m, c) => m._parentIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.SystemObject, (m, c) => m._systemObjectColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.FirstUse, (m, c) => m._firstUseColumn = ((BooleanDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.Order, (m, c) => m._orderColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.SourceVersion, (m, c) => m._sourceVersionColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_PrivateFolderOwnerID, (m, c) => m._privateFolderOwnerIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_StageID, (m, c) => m._stageIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.StageEditDate, (m, c) => m._stageEditDateColumn = ((DateTimeDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.ProductStructure, (m, c) => m._productStructureIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_InsertedStructureID, (m, c) => m._insertedStructureIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_OriginalLinkId, (m, c) => m._originalLinkIdColumn = ((DynamicDataColumn<int?>) c).ToFrozen() },
			{ SystemFields.LogicalObjectGuid, (m, c) => m._logicalObjectGuidColumn = ((GuidDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.RevisionName, (m, c) => m._revisionNameColumn = ((StringDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.LastRevisionName, (m, c) => m._lastRevisionNameColumn = ((StringDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_SourceRevisionName, (m, c) => m._sourceRevisionNameColumn = ((StringDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.AutoSelectRevision, (m, c) => m._autoSelectRevisionColumn = ((BooleanDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_ActualRevision, (m, c) => m._isActualRevisionColumn = ((BooleanDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.IsRevisionsContainer, (m, c) => m._isRevisionsContainerColumn = ((BooleanDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_StartDate, (m, c) => m._startDateColumn = ((NullableDateTimeDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_EndDate, (m, c) => m._endDateColumn = ((NullableDateTimeDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.DesignContext, (m, c) => m._designContextIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.Original, (m, c) => m._originalIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.DeletedInDesignContext, (m, c) => m._deletedInDesignContextColumn = ((BooleanDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_ConflictWithOriginal, (m, c) => m._conflictWithOriginalColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.s_ServerId, (m, c) => m._masterServerIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.StructureType, (m, c) => m._structureTypeIdColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
			{ SystemFields.InstanceGroupGuid, (m, c) => m._instanceGroupGuidColumn = ((GuidDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.InstanceSequenceNumbers, (m, c) => m._instanceSequenceNumbersColumn = ((StringDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.IsStandaloneProduct, (m, c) => m._isStandaloneProductColumn = ((BooleanDynamicDataColumn) c).ToFrozen() },
			{ SystemFields.InstanceMappingType, (m, c) => m._instanceMappingTypeColumn = ((Int32DynamicDataColumn) c).ToFrozen() },
		}
		.ToFrozenDictionary();
}
