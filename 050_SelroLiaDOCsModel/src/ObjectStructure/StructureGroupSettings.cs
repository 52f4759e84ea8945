/*
 * Holds the settings of one structure group: display and command flags, ordering and path options,
 * and a set of columns keyed by column Guid, which is also what enumeration yields. Eight boolean
 * flags pair a stored field with a lock read from Type, and the lock wins over whatever was set
 * whenever it is non-null. Changing UserPath or UniversalPathOutputGroupGuid asks the owning
 * StructureGroup for a new ParameterGroup. Changes to UserFolderName and CustomIconGuid raise
 * events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public class StructureGroupSettings : IEnumerable<BaseColumnData>
    {
        /// <summary>
        /// This is the source of the recomputed ParameterGroup, and only the UserPath and
        /// UniversalPathOutputGroupGuid setters use it.
        /// </summary>
        private readonly StructureGroup _structureGroup;
        private bool _showFolder;
        private bool _showCreateCommand;
        private bool _showDeleteCommand;
        private bool _showAddCommand;
        private bool _showRemoveCommand;
        private bool _showEmptyFolder;
        private bool _hidden;
        private Dictionary<Guid, BaseColumnData> _columns;
        private Guid _customIconGuid;
        private string _userFolderName;
        private string _userPath;
        private bool _disableConfigurationFilter;
        private Guid _universalPathOutputGroupGuid;

        public StructureGroupSettings(StructureConfigurationData owner, Structure.ParameterGroup parameterGroup, StructureGroupType type, StructureGroup structureGroup)
        {
            _structureGroup = structureGroup;

            Type = type;
            Owner = owner;
            ParameterGroup = parameterGroup;
            // Starts empty, and columns are added through the indexer.
            _columns = new Dictionary<Guid, BaseColumnData>();
        }

        public StructureGroupType Type { get; set; }

        public StructureConfigurationData Owner { get; private set; }

        public ParameterGroup ParameterGroup { get; internal set; }

        public HierarchyDirections HierarchyDirection { get; set; }

        public bool DisableConfigurationFilter
        {
            // Example: if Type's DisableConfigurationFilterLock is true, setting false stores
            // false but the getter still returns true. If Type is null or the lock is null, the
            // stored value is returned. The same rule applies to the lock-backed flags below.
            get => Type?.DisableConfigurationFilterLock ?? _disableConfigurationFilter;
            set => _disableConfigurationFilter = value;
        }

        public bool Hidden
        {
            get => Type?.CanHidedLock ?? _hidden;
            set => _hidden = value;
        }

        public bool ShowFolder
        {
            get => Type?.ShowFolderLock ?? _showFolder;
            set => _showFolder = value;
        }

        public bool ShowEmptyFolder
        {
            get => Type?.ShowEmptyFolderLock ?? _showEmptyFolder;
            set => _showEmptyFolder = value;
        }

        public bool ShowCreateCommand
        {
            get => Type?.ShowCreateCommandLock ?? _showCreateCommand;
            set => _showCreateCommand = value;
        }

        public bool ShowDeleteCommand
        {
            get => Type?.ShowDeleteCommandLock ?? _showDeleteCommand;
            set => _showDeleteCommand = value;
        }

        public bool ShowAddCommand
        {
            get => Type?.ShowAddCommandLock ?? _showAddCommand;
            set => _showAddCommand = value;
        }

        public bool ShowRemoveCommand
        {
            get => Type?.ShowRemoveCommandLock ?? _showRemoveCommand;
            set => _showRemoveCommand = value;
        }

        public bool ShowReferenceCommands { get; set; }


        public bool? ShowDialogOnCreating { get; set; }

        public bool SupportsOrder { get; set; }

        public bool ShowReferenceFolders { get; set; }

        public int? DefaultGroupIndex { get; set; }

        public int? GroupIndex { get; set; }

        public bool GlobalOrdering { get; set; }

        public string ObjectOrderPath { get; set; }

        public string GroupFolderIconPath { get; set; }

        public string VisibleToVarName { get; set; }

        public ListSortDirection? ObjectOrderDirection { get; set; }

        public Guid UniversalPathOutputGroupGuid
        {
            get => _universalPathOutputGroupGuid;
            set
            {
                // Assigning the current value returns early, so ParameterGroup is not recomputed.
                if (value == _universalPathOutputGroupGuid)
                    return;

                // The field is updated before the call, so the new value is already in place when
                // GetParameterGroupForSettings runs.
                _universalPathOutputGroupGuid = value;
                ParameterGroup = _structureGroup.GetParameterGroupForSettings();
            }
        }

        public string RecursiveGroup { get; set; }

        public string UserPath
        {
            get => _userPath;
            set
            {
                // Equal strings, including null replaced by null, leave ParameterGroup untouched.
                if (_userPath == value) return;
                _userPath = value;
                ParameterGroup = _structureGroup.GetParameterGroupForSettings();
            }
        }

        public string GroupingPath { get; set; }

        public string SystemFolderId { get; set; }

        public string LinkGroupingKeyPath { get; set; }

        public string UserFolderName
        {
            get { return _userFolderName; }
            set
            {
                // The event fires only on an actual change, so setting the same name again raises
                // nothing.
                if (_userFolderName != value)
                {
                    _userFolderName = value;
                    NotifyUserFolderNameChanged();
                }
            }
        }

        public Guid CustomIconGuid
        {
            get { return _customIconGuid; }
            set
            {
                if (_customIconGuid != value)
                {
                    _customIconGuid = value;
                    NotifyCustomIconGuidChanged();
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary. Entries added through it do not get their Owner set, unlike
        /// entries added through the indexer.
        /// </summary>
        public Dictionary<Guid, BaseColumnData> Columns => _columns;

        public BaseColumnData this[Guid columnId]
        {
            // An unknown id yields null instead of throwing.
            get { return _columns.TryGetValue(columnId, out BaseColumnData value) ? value : null; }
            set
            {
                // Null is rejected before anything is stored. An existing entry under the same id
                // is replaced, and the new column's Owner becomes these settings.
                _columns[columnId] = value ?? throw new ArgumentNullException(nameof(value));
                value.Owner = this;
            }
        }

        public void RemoveColumn(Guid id)
        {
            // Removing an id that is not present does nothing.
            _columns.Remove(id);
        }

        public event EventHandler<EventArgs> UserFolderNameChanged;

        private void NotifyUserFolderNameChanged()
        {
            // With no subscribers, the null-conditional call does nothing.
            UserFolderNameChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler<EventArgs> CustomIconGuidChanged;

        private void NotifyCustomIconGuidChanged()
        {
            // Raised only when the assigned Guid differs from the current one.
            CustomIconGuidChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Реализация интерфейса IEnumerable<BaseColumnData>

        public IEnumerator<BaseColumnData> GetEnumerator()
        {
            // Yields the column values in dictionary order. Changing Columns during enumeration
            // makes the enumerator throw.
            return _columns.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
