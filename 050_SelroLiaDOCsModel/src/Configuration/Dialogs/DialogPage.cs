/*
 * Wraps a dialog page record so it can be edited in a begin, edit, end cycle. Two records are
 * held: _source is the committed state, and _editableSource is a working copy that exists only
 * between BeginChanges and EndChanges or CancelChanges. Getters read the working copy when it
 * exists. Every setter needs it and sets IsModified only when the value really changes. Page data,
 * XML data, native data and the icon are fetched from ParameterGroup.Connection.Server on first
 * use and cached. EndChanges sends the copy to SaveDialogPage, commits the nested user and
 * configuration lists, and makes the copy the committed record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Search;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
	public class DialogPage : StateGuidDomainObject
	{
		private SelroLia.DOCs.Data.Dialogs.DialogPage _source;
		/// <summary>
		/// Non-null exactly while editing, which is what Changing tests; a new page starts with
		/// this and _source pointing at the same instance.
		/// </summary>
		private SelroLia.DOCs.Data.Dialogs.DialogPage _editableSource;

		/// <summary>
		/// Tracks whether the icon has been loaded; Refresh and CancelChanges reset it so the next
		/// read loads the icon again.
		/// </summary>
		private IconImageHolder _iconHolder;

		/// <summary>
		/// Cache for the group resolved from GeneratedForGroupId; it is filled on first read of
		/// GeneratedForGroup.
		/// </summary>
		private ParameterGroup _generatedForGroup;

		/// <summary>
		/// Both lists are built lazily from Source and set back to null by Refresh outside editing,
		/// so the next read rebuilds them from the new record.
		/// </summary>
		private UserCollection _users;
		private ConfigurationCollection _configurations;

		/// <summary>
		/// Built from the FilterData XML of the committed record; SetFilter writes its XML back
		/// into the working copy.
		/// </summary>
		private FilterField _filter;

        /// <summary>
        /// Creates a page that is not yet saved: the one record serves as both committed and
        /// working copy, so the page is already in editing state and IsAdded is true. A null
        /// classObject leaves Class null and ClassId unset.
        /// </summary>
        internal DialogPage(ParameterGroup owner, ClassObject classObject, DialogType type)
		{
			_source = _editableSource = new SelroLia.DOCs.Data.Dialogs.DialogPage();
			_source.Key.Guid = Guid.NewGuid();
			_source.GroupId = owner.Id;
			_source.DialogType = (SelroLia.DOCs.Data.Dialogs.DialogType)type;

			ParameterGroup = owner;
			IsAdded = true;

			if (null != classObject)
			{
				Class = classObject;
				_source.ClassId = classObject.Id;
			}
		}

		/// <summary>
		/// ParameterGroup must be assigned before Refresh, because Refresh reads
		/// ParameterGroup.Connection to build the filter.
		/// </summary>
		internal DialogPage(ParameterGroup owner, ClassObject classObject, SelroLia.DOCs.Data.Dialogs.DialogPage source)
		{
			ParameterGroup = owner;
			Class = classObject;

			Refresh(source);
		}

		/// <summary>
		/// While editing, only the committed record is replaced; the working copy, the icon, the
		/// cached lists and the filter are kept, so pending edits are not lost.
		/// </summary>
		internal void Refresh(SelroLia.DOCs.Data.Dialogs.DialogPage source)
		{
			_source = source;

			if (!Changing)
			{
				_iconHolder.Reset();

				_users = null;
				_configurations = null;

				_filter = new FilterField(ParameterGroup.Connection, _source.FilterData);
			}
		}

		internal SelroLia.DOCs.Data.Dialogs.DialogPage Source
		{
			get { return _editableSource ?? _source; }
		}

		public bool HasNativeData
		{
			get { return Source.HasNativeData; }
		}

		public override int Id
		{
			get { return Source.Key.Id; }
		}

		public override Guid Guid
		{
			get { return Source.Key.Guid; }
		}

		public ParameterGroup ParameterGroup { get; }

		public ClassObject Class { get; }

		public string Name
		{
			get { return Source.Name; }
			set
			{
				ValidateChanging();

				// Null is stored as an empty string, so setting null on an empty name does not
				// mark the page modified; Comment, Assembly and ClassName follow the same rule.
				value = value ?? string.Empty;

				if (Name != value)
				{
					_editableSource.Name = value;
					IsModified = true;
				}
			}
		}

		public string Comment
		{
			get { return Source.Comment; }
			set
			{
				ValidateChanging();

				value = value ?? string.Empty;

				if (Comment != value)
				{
					_editableSource.Comment = value;
					IsModified = true;
				}
			}
		}

		public DialogPageType Type
		{
			get { return (DialogPageType)Source.Type; }
			set
			{
				ValidateChanging();

				if (Type != value)
				{
					_editableSource.Type = (SelroLia.DOCs.Data.Dialogs.DialogPageType)value;
					IsModified = true;
				}
			}
		}

		public DialogType DialogType
		{
			get { return (DialogType)Source.DialogType; }
		}

		public IconImage Icon
		{
			get
			{
				// Loaded from the server by Id on the first read; a page that has no icon is still
				// marked loaded once Set has run.
				if (!_iconHolder.IsLoaded)
				{
					_iconHolder.Set(IconLoader.Load(ParameterGroup.Connection, IconType.DialogPage, Id));
				}

				return _iconHolder.Icon;
			}
			set
			{
				ValidateChanging();

				// While the icon is not loaded, any assignment counts as a change, even one equal
				// to the server value. A null icon stores a null server value.
				if (!_iconHolder.IsLoaded || _iconHolder.Icon != value)
				{
					_iconHolder.Icon = value;
					_editableSource.Icon = value?.GetServerValue();

					IsModified = true;
				}
			}
		}

		public byte[] Data
		{
			get
			{
				// Fetched once for saved pages and cached on whichever record Source returns;
				// during editing that is the working copy. An empty array is reported as null.
				if (null == Source.Data && !IsAdded)
				{
					Source.Data = ParameterGroup.Connection.Server.GetDialogPageData(Id);
				}

				return Source.Data.IsNullOrEmpty() ? null : Source.Data;
			}
			set
			{
				ValidateChanging();

				// The getter may first fetch from the server. Arrays are compared by reference, so
				// a new array with the same bytes still marks the page modified.
				if (Data != value)
				{
					_editableSource.Data = value;
					IsModified = true;
				}
			}
		}

		public string Assembly
		{
			get { return Source.Assembly; }
			set
			{
				ValidateChanging();

				value = value ?? string.Empty;

				if (Assembly != value)
				{
					_editableSource.Assembly = value;
					IsModified = true;
				}
			}
		}

		public string ClassName
		{
			get { return Source.ClassName; }
			set
			{
				ValidateChanging();

				value = value ?? string.Empty;

				if (ClassName != value)
				{
					_editableSource.ClassName = value;
					IsModified = true;
				}
			}
		}

		public bool UsedInPanel
		{
			get { return Source.UsedInPanel; }
			set
			{
				ValidateChanging();

				if (UsedInPanel != value)
				{
					_editableSource.UsedInPanel = value;
					IsModified = true;
				}
			}
		}

		public bool UsedInDialog
		{
			get { return Source.UsedInDialog; }
			set
			{
				ValidateChanging();

				if (UsedInDialog != value)
				{
					_editableSource.UsedInDialog = value;
					IsModified = true;
				}
			}
		}

		public bool Hidden
		{
			get { return Source.Hidden; }
			set
			{
				ValidateChanging();

				if (Hidden != value)
				{
					_editableSource.Hidden = value;
					IsModified = true;
				}
			}
		}

		public DialogPageClient UsedInClient
		{
			get { return (DialogPageClient)Source.UsedInClient; }
			set
			{
				ValidateChanging();

				if (UsedInClient != value)
				{
					_editableSource.UsedInClient = (SelroLia.DOCs.Data.Dialogs.DialogPageClient)value;
					IsModified = true;
				}
			}
		}

		public ParameterGroup GeneratedForGroup
		{
			get
			{
				// Resolved against the owner's one-to-many relations. If no group matches, the id
				// on Source is set to 0 so the lookup is not tried again.
				if (null == _generatedForGroup && Source.GeneratedForGroupId > 0)
				{
					_generatedForGroup = ParameterGroup.GetOneToManyRelations().Find(Source.GeneratedForGroupId);

					if (null == _generatedForGroup)
					{
						Source.GeneratedForGroupId = 0;
					}
				}

				return _generatedForGroup;
			}
			set
			{
				ValidateChanging();

				if (GeneratedForGroup != value)
				{
					if (null == value)
					{
						_generatedForGroup = null;
						_editableSource.GeneratedForGroupId = 0;
					}
					else
					{
						// Only a group whose MasterGroup is this page's group is accepted; null
						// clears the link and stores id 0.
						if (value.MasterGroup != ParameterGroup)
						{
							throw new ArgumentException(string.Format(Messages.ItemDoesNotContainItemError,
								value.Type, value, ParameterGroup.Type, ParameterGroup), nameof(value));
						}

						_generatedForGroup = value;
						_editableSource.GeneratedForGroupId = value.Id;
					}

					IsModified = true;
				}
			}
		}

		public DialogPageAccessType AccessType
		{
			get { return (DialogPageAccessType)Source.AccessType; }
			set
			{
				ValidateChanging();

				if (AccessType != value)
				{
					_editableSource.AccessType = (SelroLia.DOCs.Data.Dialogs.DialogPageAccessType)value;
					IsModified = true;
				}
			}
		}

		public ConfigurationUseType ConfigurationUseType
		{
			get { return (ConfigurationUseType)Source.ConfigurationUseType; }
			set
			{
				ValidateChanging();

				if (ConfigurationUseType != value)
				{
					_editableSource.ConfigurationUseType = (SelroLia.DOCs.Data.ConfigurationUseType)value;
					IsModified = true;
				}
			}
		}

		public UserCollection Users
		{
			// Each stored guid is looked up in the connection's user references; guids whose
			// lookup gives null are dropped by OfType, so the list can be shorter than
			// Source.Users.
			get { return _users ?? (_users = new UserCollection(this, Source.Users.Select(guid => (UserReferenceObject)ParameterGroup.Connection.References.Users.Find(guid)).OfType<UserReferenceObject>().ToList()) ); }
		}

		public ConfigurationCollection Configurations
		{
			get { return _configurations ?? (_configurations = new ConfigurationCollection(this, Source.Configurations)); }
		}

		public bool CanUseInCurrentConfiguration()
		{
			return CanUseInConfiguration(ParameterGroup.Connection.CurrentConfiguration);
		}

		/// <summary>
		/// A null configuration is never usable. For example, with the list {A}: under
		/// DeniedForConfigurationList, A gives false and B gives true; under
		/// AllowedOnlyForConfigurationList, A gives true and B gives false. Any other use type
		/// gives false.
		/// </summary>
		public bool CanUseInConfiguration(BaseConfiguration configuration)
		{
			return configuration == null
				? false
				: ConfigurationUseType switch
				{
					ConfigurationUseType.DeniedForConfigurationList => !Configurations.Contains(configuration.Guid),
					ConfigurationUseType.AllowedOnlyForConfigurationList => Configurations.Contains(configuration.Guid),
					_ => false
				};
		}

		public Filter GetFilter()
		{
			// Returns a copy, so changes made by the caller do not reach the stored filter until
			// they are passed to SetFilter.
			return _filter.GetFilterCopy();
		}

		public void SetFilter(Filter filter)
		{
			ValidateChanging();

			// A null filter is allowed and clears the filter. A non-null filter must belong to
			// this group or to its master group.
			if (null != filter && filter.MasterGroup != ParameterGroup && filter.MasterGroup != ParameterGroup.MasterGroup)
			{
				throw new ArgumentException(string.Format(Messages.UnexpectedFilterMasterGroupError, ParameterGroup), nameof(filter));
			}

			// FilterField.SetFilter returns true only on an actual change, and only then is the
			// serialized XML copied to the working copy.
			if (_filter.SetFilter(filter, ObjectSerializationMode.Id))
			{
				_editableSource.FilterData = _filter.FilterXml;
				IsModified = true;
			}
		}

		public override bool IsModified
		{
			get
			{
				// Lists that were never loaded are null and cannot add changes; loaded lists with
				// edits make the page modified even when the base flag is clear.
				if (!base.IsModified)
				{
					if (null != _users && _users.IsModified)
					{
						return true;
					}

					if (null != _configurations && _configurations.IsModified)
					{
						return true;
					}
				}

                return base.IsModified;
			}
			internal set
			{
				base.IsModified = value;
			}
		}

        public bool ValidateLicense(bool throwOnError = true)
		{
			// Needs the structure edit license of the owner's reference group; when it is missing,
			// the method throws or returns false, depending on throwOnError.
			if (!ParameterGroup.Connection.HasLicense(ParameterGroup.ReferenceGroup.ReferenceInfo.GetStructureEditLicense()))
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(string.Format(Messages.ReferenceStructureEditLicenseError, ParameterGroup.ReferenceGroup));
				}

				return false;
			}

			return true;
		}

		public void BeginChanges()
		{
			if (IsDeleted)
			{
				throw new InvalidOperationException(Messages.BeginChangesForDeletedDialogPageError);
			}

			ValidateLicense();

			// A second call while already editing keeps the current working copy and its edits.
			// Reading Icon here may load it from the server, so the copy carries the icon's server
			// value into the save.
			if (null == _editableSource)
			{
				_editableSource = _source.Clone();

				if (Icon != null)
				{
					_editableSource.Icon = Icon.GetServerValue();
				}
			}
		}

		public void CancelChanges()
		{
			ValidateChanging();

			// Discards the working copy and rebuilds the filter from the committed XML; both lists
			// roll back if they were loaded.
			_editableSource = null;
			_iconHolder.Reset();
			_filter = new FilterField(ParameterGroup.Connection, _source.FilterData);

			_users?.Rollback();
			_configurations?.Rollback();

			// A page that was never saved has nothing to return to, so it is removed from the
			// group's dialogs without a server call.
			if (IsAdded)
			{
				Delete();
			}
		}

        public void EndChanges()
        {
            ValidateChanging();

            if (IsAdded || IsModified)
            {
                // Lists go into the working copy only when loaded and modified; otherwise the copy
                // keeps the guids it cloned.
                if (null != _users && _users.IsModified)
                {
                    _editableSource.Users = _users.Select(user => user.Guid).ToList();
                }

                if (null != _configurations && _configurations.IsModified)
                {
                    _editableSource.Configurations = _configurations.ToList();
                }

                // The record is always saved with empty native data and HasNativeData false.
                _editableSource.NativeData = string.Empty;
                _editableSource.HasNativeData = false;

                var key = ParameterGroup.Connection.Server.SaveDialogPage(_editableSource, ParameterGroup.Id);
                // Only a new page takes the key returned by the server, which gives it its server
                // Id and Guid.
                if (IsAdded)
                {
                    _editableSource.Key = key;
                }

                // The lists commit only after SaveDialogPage returns; if the save throws, they
                // stay modified and the working copy stays in place.
                if (null != _users && _users.IsModified)
                {
                    _users.OnSave();
                }

                if (null != _configurations && _configurations.IsModified)
                {
                    _configurations.OnSave();
                }
            }

            // The copy becomes the committed record even when nothing was saved; ResetState is
            // called last.
            _source = _editableSource;
            _editableSource = null;

            ResetState();
        }

        /// <summary>
        /// Follows the same steps as EndChanges with an awaited save, but leaves NativeData and
        /// HasNativeData as they are in the working copy.
        /// </summary>
        public async ValueTask EndChangesAsync(CancellationToken token = default)
        {
            ValidateChanging();

			if (IsAdded || IsModified)
			{
				if (null != _users && _users.IsModified)
				{
					_editableSource.Users = _users.Select(user => user.Guid).ToList();
				}

				if (null != _configurations && _configurations.IsModified)
				{
					_editableSource.Configurations = _configurations.ToList();
				}

                var key = await ParameterGroup.Connection.Server.SaveDialogPageAsync(_editableSource, ParameterGroup.Id, token).ConfigureAwait(false);
				if (IsAdded)
				{
					_editableSource.Key = key;
				}

				if (null != _users && _users.IsModified)
				{
					_users.OnSave();
				}

				if (null != _configurations && _configurations.IsModified)
				{
					_configurations.OnSave();
				}
			}

			_source = _editableSource;
			_editableSource = null;

			ResetState();
		}

		public void Delete()
		{
			ValidateLicense();

			// Only a saved, not yet deleted page is deleted on the server, and the server's result
			// decides IsDeleted; in every other case the page is just marked deleted.
			if (!IsAdded && !IsDeleted)
			{
				IsDeleted = ParameterGroup.Connection.Server.DeleteDialogPage(Id);
			}
			else
			{
				IsDeleted = true;
			}

			// If the server reports failure, the page stays in ParameterGroup.Dialogs.
			if (IsDeleted)
			{
				ParameterGroup.Dialogs.RemovePage(this);
			}
		}

		public async ValueTask DeleteAsync(CancellationToken token = default)
		{
			ValidateLicense();

			if (!IsAdded && !IsDeleted)
			{
				IsDeleted = await ParameterGroup.Connection.Server.DeleteDialogPageAsync(Id, token).ConfigureAwait(false);
			}
			else
			{
				IsDeleted = true;
			}

			if (IsDeleted)
			{
				ParameterGroup.Dialogs.RemovePage(this);
			}
		}

		public bool Changing
		{
			get { return null != _editableSource; }
		}

		private void ValidateChanging()
		{
			if (!Changing)
			{
				throw new InvalidOperationException(Messages.BeginChangesNotCalledInDialogPageError);
			}
		}

		public async ValueTask<byte[]> GetDataAsync(CancellationToken token = default)
		{
			// Uses the same caching and empty-to-null rule as the Data getter.
			if (null == Source.Data && !IsAdded)
			{
				Source.Data = await ParameterGroup.Connection.Server.GetDialogPageDataAsync(Id, token).ConfigureAwait(false);
			}

			return Source.Data.IsNullOrEmpty() ? null : Source.Data;
		}

		public async ValueTask<string> GetDataXmlAsync(CancellationToken token = default)
		{
			// An empty string counts as not loaded, so an empty server result is fetched again on
			// the next call.
			if (string.IsNullOrEmpty(Source.XmlData) && !IsAdded)
			{
				Source.XmlData = await ParameterGroup.Connection.Server.GetDialogPageDataXmlAsync(Id, token).ConfigureAwait(false);
			}

			return Source.XmlData;
		}

		public async Task SetDataXmlAsync(string dataXml, CancellationToken token = default)
		{
			ValidateChanging();
			// May fetch the current XML first; an equal value leaves the page unmodified.
			if (await GetDataXmlAsync(token).ConfigureAwait(false) == dataXml)
			{
				return;
			}

			_editableSource.XmlData = dataXml;
			IsModified = true;
		}

		public async Task SetNativeDataAsync(string nativeData)
		{
			// Writes straight to the server by Id with no editing session; Source is updated only
			// when the server reports success. A null or empty value sets HasNativeData to false.
			if (await ParameterGroup.Connection.Server.SetDialogPageNativeDataAsync(Id, nativeData).ConfigureAwait(false))
			{
				Source.NativeData = nativeData;
				Source.HasNativeData = !string.IsNullOrEmpty(nativeData);
			}
		}

		public async ValueTask<string> GetNativeDataAsync()
		{
			// Returns null without a server call when the page has no native data; otherwise it
			// fetches once and caches the value.
			if (!HasNativeData)
			{
				return null;
			}

			if (string.IsNullOrEmpty(Source.NativeData))
			{
				Source.NativeData = await ParameterGroup.Connection.Server.GetDialogPageNativeDataAsync(Id).ConfigureAwait(false);
			}

			return Source.NativeData;
		}

		public async ValueTask<IconImage> GetIconAsync(CancellationToken token = default)
		{
			if (!_iconHolder.IsLoaded)
			{
				var value = await IconLoader.LoadAsync(ParameterGroup.Connection, IconType.DialogPage, Id, token).ConfigureAwait(false);

				_iconHolder.Set(value);
			}

			return _iconHolder.Icon;
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Holds configuration guids; adding or removing throws unless the owning page is in
		/// editing state, and OnSave commits after a successful save.
		/// </summary>
		public class ConfigurationCollection : StateCollection<Guid>
		{
			internal ConfigurationCollection(DialogPage page, IEnumerable<Guid> configurations) : base(configurations)
			{
				Page = page;
			}

			public DialogPage Page
			{
				get;
				private set;
			}

			protected override bool CanAddItem(Guid item)
			{
				Page.ValidateChanging();

				return base.CanAddItem(item);
			}

			protected override bool CanRemoveItem(Guid item)
			{
				Page.ValidateChanging();

				return base.CanRemoveItem(item);
			}

			internal void OnSave()
			{
				Commit();
			}
		}

		/// <summary>
		/// Holds resolved user references under the same rule: changes need an active edit on the
		/// page, and OnSave commits them after the page is saved.
		/// </summary>
		public class UserCollection : StateCollection<UserReferenceObject>
		{
			internal UserCollection(DialogPage page, IEnumerable<UserReferenceObject> users) : base(users)
			{
				Page = page;
			}

			public DialogPage Page
			{
				get;
				private set;
			}

			protected override bool CanAddItem(UserReferenceObject item)
			{
				Page.ValidateChanging();

				return base.CanAddItem(item);
			}

			protected override bool CanRemoveItem(UserReferenceObject item)
			{
				Page.ValidateChanging();

				return base.CanRemoveItem(item);
			}

			internal void OnSave()
			{
				Commit();
			}
		}
	}
}
