/*
 * Loads, caches, saves and removes one settings record of type TSettingsData through a
 * ServerConnection, and manages the named views stored for those settings. Data is loaded lazily
 * on first read or write unless ExplicitLoading is set. Load and LoadAsync first look in the
 * connection's settings cache when SaveSettingsOnClose is on, and otherwise query the server and
 * deserialize its XML into _settings. The record id (_id) and the applied view (_currentView) are
 * kept beside the data and sent back to the server by ToServerSettings. Views are fetched once,
 * sorted and kept in _views until ReloadViews clears them, and Lock/Unlock suppress loading,
 * saving and removal while held.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.Internal.Configuration;
using SelroLia.DOCs.RPC.Api;
using SelroLia.DOCs.Resources.Strings;
using NotNull = JetBrains.Annotations.NotNullAttribute;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration
{
	/// <summary>
	/// Subclasses supply Connection and Interface. TSettingsData needs a parameterless constructor
	/// because Clear builds a fresh instance as the empty state.
	/// </summary>
	public abstract class SettingsContainer<TSettingsData> : ISettingsContainer
		where TSettingsData: class, new()
	{
		#region Fields

		private Guid _id = Guid.Empty;
		private Guid _currentView = Guid.Empty;
		private TSettingsData _settings;
		private int _lockCounter;
		private readonly object _syncRoot = new object();
		private List<SettingsView<TSettingsData>> _views;

		private static string _currentApplicationName = String.Empty;

		#endregion

		#region Constructor

		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		protected SettingsContainer()
		{
			// Starts from a fresh TSettingsData so Data never returns null, even before a load or
			// after a failed one.
			Clear();
		}

		static SettingsContainer()
		{
			// Registers TSettingsData with XmlSerializerManager once per closed generic type,
			// before any instance serializes or deserializes.
			RegisterSettingsType();
		}

		#endregion

		#region Свойства

		[CanBeNull]
		public virtual String Application => null;
		public abstract ServerConnection Connection { get; }
		[CanBeNull]
		public virtual String Context => null;
		[@NotNull]
		public abstract String Interface { get; }
		public virtual Int32 ParameterGroupId => 0;

		protected virtual Int32 UserId => Connection.ClientView.UserId;
		public virtual Int32 ObjectId => 0;
		public virtual Guid FolderGuid => Guid.Empty;

		public virtual Boolean SupportsViews => true;
		public virtual SettingsSharingType SharingType => SettingsSharingType.Mixed;
		public Boolean IsCommon => String.IsNullOrEmpty(Context) && ObjectId == 0;
		public Boolean IsLoaded { get; private set; }
		public Boolean IsNew { get; private set; }
		public Boolean Exists
		{
			get
			{
				// Checked in order: an owned record id always counts. Otherwise, when saving on
				// close, the cache decides. Otherwise an applied view is enough.
				if (_id != Guid.Empty)
					return true;

				if (Connection.SaveSettingsOnClose)
					return Connection.SettingsCache.SettingsExist(this);

				return _currentView != Guid.Empty;
			}
		}

		public virtual bool ExplicitLoading => false;

		Object ISettingsContainer.Data
		{
			get => Data;
			set => Data = (TSettingsData) value;
		}

		public virtual TSettingsData Data
		{
			get
			{
				// With ExplicitLoading set, the caller must call Load first, or this returns the
				// default instance from Clear.
				if (!IsLoaded && !ExplicitLoading)
					Load();
				return _settings;
			}
			set
			{
				// Loads first so _id and _currentView are known. Setting IsLoaded below then stops
				// a later Load from overwriting the assigned value.
				if (!IsLoaded && !ExplicitLoading)
					Load();

				// Null is never stored; it resets to a fresh default instance instead.
				if (value == null)
					Clear();
				else
					_settings = value;
				IsLoaded = true;
			}
		}

		async ValueTask<Object> ISettingsContainer.GetDataAsync(CancellationToken token) => await GetDataAsync(token).ConfigureAwait(false);

		public virtual async ValueTask<TSettingsData> GetDataAsync(CancellationToken token = default)
		{
			if (!IsLoaded && !ExplicitLoading)
				await LoadAsync(token).ConfigureAwait(false);
			return _settings;
		}

		ValueTask ISettingsContainer.SetDataAsync(Object data, CancellationToken token) => SetDataAsync((TSettingsData) data, token);

		public virtual async ValueTask SetDataAsync(TSettingsData data, CancellationToken token = default)
		{
			if (!IsLoaded && !ExplicitLoading)
				await LoadAsync(token).ConfigureAwait(false);

			if (data == null)
				Clear();
			else
				_settings = data;
			IsLoaded = true;
		}

		public static String CurrentApplicationName
		{
			get
			{
				// Computed on first read and reused afterwards; an empty string counts as not yet
				// computed.
				if (String.IsNullOrEmpty(_currentApplicationName))
				{
					_currentApplicationName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
				}

				return _currentApplicationName;
			}
		}
		public Boolean IsLocked => _lockCounter > 0;

		#endregion

		#region Методы

		public void Lock()
		{
			_lockCounter++;
		}

		public void Unlock()
		{
			// Unlocking a container that is not locked does nothing, so the counter never goes
			// below zero.
			if (IsLocked)
				_lockCounter--;
		}

		public virtual Boolean Load()
		{
			// Interface identifies the settings on the server, so loading cannot go ahead without
			// it.
			if (Interface == null)
				throw new InvalidOperationException(Strings.Messages.SettingsInterfaceIsNullError);
			// Returns true without any I/O both when the data is already loaded and when the
			// container is locked, even though nothing was loaded in the second case.
			if (IsLoaded || IsLocked)
				return true;

			// The cache is consulted only when the connection saves settings on close; otherwise
			// every load goes to the server.
			var cacheItem = Connection.SaveSettingsOnClose ? Connection.SettingsCache.GetSettingsData(this) : null;

			// Если данные еще не загружались или совершен откат на удаленные данные
			if (cacheItem == null)
			{
				// Builds the query from the identity properties and the current _id/_currentView,
				// without serialized data.
				var settings = ToServerSettings(withData: false);
				try
				{
					settings = Connection.Server.GetSettings(settings, true);
				}
				catch (ConnectionLostException)
				{
					// IsLoaded stays false here, so the next Data access tries again.
					return false;
				}

				// Set before the null check, so a record the server does not have is not requested
				// again on every Data access.
				IsLoaded = true;

				if (settings == null)
				{
					// Nothing was found, so Data keeps the default instance created by Clear.
					IsNew = true;
					return false;
				}

				// When the server answers with a view, its id becomes the current view and _id
				// stays empty, so IsNew comes out true below.
				if (settings.IsView)
				{
					_currentView = settings.Id;
				}
				else
				{
					_currentView = settings.ViewId;
					// The returned record is adopted as this container's own only when context and
					// object id match and, unless settings are shared by all users, it belongs to
					// the current user. Context null and "" match through Compare.
					if (Compare(Context, settings.Context) && ObjectId == settings.ObjectId)
					{
						if (SharingType == SettingsSharingType.AllUsersOnly || settings.UserId == UserId)
							_id = settings.Id;
					}
				}

				// Deserialize swallows errors by default, so a bad payload leaves the previous
				// data in place.
				Deserialize(settings.Data);
				IsNew = _id == Guid.Empty;

				// Writes the loaded data through to the cache so the next Load on this connection
				// is served from it. Settings shared by all users only are never cached.
				if (SharingType != SettingsSharingType.AllUsersOnly && Connection.SaveSettingsOnClose)
					Connection.SettingsCache.SetSettingsData(this, new UserSettingsCacheItem(_id, _currentView, settings.Data));
			}
			else
			{
				IsLoaded = true;
				// A cache hit is always treated as not new, whatever _id holds.
				IsNew = false;

				_currentView = cacheItem.ViewId;
				_id = cacheItem.Id;

				Deserialize(cacheItem.Data);
			}

			// Can be false even though loading succeeded, for example when nothing matched and no
			// view applies.
			return Exists;
		}

		public virtual async ValueTask<Boolean> LoadAsync(CancellationToken token = default)
		{
			// Same steps as Load, with an awaited server call. Keep the two in step when changing
			// either.
			if (Interface == null)
				throw new InvalidOperationException(Strings.Messages.SettingsInterfaceIsNullError);
			if (IsLoaded || IsLocked)
				return true;

			var cacheItem = Connection.SaveSettingsOnClose ? Connection.SettingsCache.GetSettingsData(this) : null;

			// Если данные еще не загружались или совершен откат на удаленные данные
			if (cacheItem == null)
			{
				var settings = ToServerSettings(withData: false);
				try
				{
					settings = await Connection.Server.GetSettingsAsync(settings, true, token).ConfigureAwait(false);
				}
				catch (ConnectionLostException)
				{
					return false;
				}

				IsLoaded = true;

				if (settings == null)
				{
					IsNew = true;
					return false;
				}

				if (settings.IsView)
				{
					_currentView = settings.Id;
				}
				else
				{
					_currentView = settings.ViewId;
					if (Compare(Context, settings.Context) && ObjectId == settings.ObjectId)
					{
						if (SharingType == SettingsSharingType.AllUsersOnly || settings.UserId == UserId)
							_id = settings.Id;
					}
				}

				Deserialize(settings.Data);
				IsNew = _id == Guid.Empty;

				if (SharingType != SettingsSharingType.AllUsersOnly && Connection.SaveSettingsOnClose)
					Connection.SettingsCache.SetSettingsData(this, new UserSettingsCacheItem(_id, _currentView, settings.Data));
			}
			else
			{
				IsLoaded = true;
				IsNew = false;

				_currentView = cacheItem.ViewId;
				_id = cacheItem.Id;

				Deserialize(cacheItem.Data);
			}

			return Exists;
		}

		public void Clear() => _settings = new TSettingsData();

		public void ReloadViews() => _views = null;

		public void Reset()
		{
			// Returns to the unloaded state. IsNew and the cached view list are left as they are.
			IsLoaded = false;
			_id = Guid.Empty;
			_currentView = Guid.Empty;
			Clear();
		}

		public Boolean Reload(Boolean reloadViews = true)
		{
			// Reset runs first because otherwise Load would return early on IsLoaded. A locked
			// container still returns true without loading.
			Reset();
			if (reloadViews)
				ReloadViews();
			return Load();
		}

		public ValueTask<Boolean> ReloadAsync(Boolean reloadViews = true, CancellationToken token = default)
		{
			Reset();
			if (reloadViews)
				ReloadViews();
			return LoadAsync(token);
		}

		public virtual void Save()
		{
			// Skipped without notice when locked or disconnected.
			if (IsLocked || !Connection.IsConnected)
				return;

			try
			{
				// Per-user settings are only marked modified in the cache when saving on close,
				// and _id is unchanged. Otherwise the server saves them directly and returns the
				// id that is kept.
				if (SharingType != SettingsSharingType.AllUsersOnly && Connection.SaveSettingsOnClose)
				{
					// Serialize can throw InvalidOperationException. Only ConnectionLostException
					// is caught here, so that error reaches the caller.
					Connection.SettingsCache.SetSettingsData(this, new UserSettingsCacheItem(_id, _currentView, Serialize(), isModified: true));
				}
				else
				{
					_id = Connection.Server.SaveSettings(ToServerSettings(withData: true), true);
				}
			}
			catch (ConnectionLostException)
			{
			}
		}

		public virtual async ValueTask SaveAsync(CancellationToken token = default)
		{
			if (IsLocked || !Connection.IsConnected)
				return;

			try
			{
				// Same choice between cache and server as in Save.
				if (SharingType != SettingsSharingType.AllUsersOnly && Connection.SaveSettingsOnClose)
				{
					Connection.SettingsCache.SetSettingsData(this, new UserSettingsCacheItem(_id, _currentView, Serialize(), isModified: true));
				}
				else
				{
					_id = await Connection.Server.SaveSettingsAsync(ToServerSettings(withData: true), true, token).ConfigureAwait(false);
				}
			}
			catch (ConnectionLostException)
			{
			}
		}

		public virtual Boolean Remove()
		{
			// Returns false without doing anything when locked, disconnected, or when there is
			// nothing to remove.
			if (IsLocked || !Connection.IsConnected || !Exists)
				return false;
			try
			{
				// The cache entry is cleared before the server call, so it is gone even if the
				// server deletion below returns false.
				if (Connection.SaveSettingsOnClose)
					Connection.SettingsCache.SetSettingsData(this, null);

				// The server is asked to delete only when this container owns a record. A
				// container that exists only through a view or the cache is just reset.
				if (_id != Guid.Empty && !Connection.Server.DeleteSettings(_id))
					return false;

				// Leaves the container unloaded, so the next Data access queries the server again.
				Reset();
				return true;
			}
			catch (ConnectionLostException)
			{
			}

			return false;
		}

		public SettingsView<TSettingsData> CreateView(String name, SettingsViewType type, Boolean inSettingsContext, Boolean copySettings, ConfigurationUseType configurationUseType = ConfigurationUseType.DeniedForConfigurationList, List<Guid> configurations = null, SettingsViewAccessType accessType = SettingsViewAccessType.DeniedForUsers, List<Guid> users = null, Boolean showOpenAsCommand = false, String comment = null)
		{
			// A null Views means SupportsViews is false.
			if (Views == null)
				throw new InvalidOperationException(String.Format(Strings.Messages.SettingsDoesNotSupportViewsError, this));
			var view = new SettingsView<TSettingsData>(this);
			// Passing the view switches ToServerSettings to the view's id, name and default
			// configurations instead of _id and _currentView.
			var data = ToServerSettings(view, inSettingsContext, copySettings);
			data.Name = name;
			data.Comment = comment;
			Connection.SettingsManager.SetViewType(type, data, inSettingsContext, SharingType);
			data.ConfigurationUseType = (SelroLia.DOCs.Data.ConfigurationUseType)configurationUseType;
			data.Configurations = configurations;
			data.ShowOpenAsCommand = showOpenAsCommand;

			// A default view carries no access list: AccessType 0 and Users null.
			if (type == SettingsViewType.Default)
			{
				data.AccessType = 0;
				data.Users = null;
			}
			else
			{
				data.AccessType = (SelroLia.DOCs.Data.SettingsViewAccessType)accessType;
				data.Users = users;
			}

			// The server assigns the new view's id, which is stored before Initialize reads the
			// data.
			data.Id = Connection.Server.SaveSettings(data, true);

			// The previous default is captured before Initialize. If the new view becomes the
			// default, the old one is demoted to Shared, so the list keeps at most one default.
			var defaultView = DefaultView;
			view.Initialize(data);

			if (defaultView != null && view.Type == SettingsViewType.Default && view != defaultView)
				defaultView.SetType(SettingsViewType.Shared);

			// _views is filled at this point because the Views check above ran the fetch. Sorting
			// keeps the order that Views exposes.
			_views.Add(view);
			_views.Sort();
			return view;
		}

		public void UpdateView(SettingsView<TSettingsData> view, String name, SettingsViewType type, Boolean inSettingsContext, Boolean copySettings, ConfigurationUseType configurationUseType = ConfigurationUseType.DeniedForConfigurationList, List<Guid> configurations = null, SettingsViewAccessType accessType = SettingsViewAccessType.DeniedForUsers, List<Guid> users = null, Boolean showOpenAsCommand = false, String comment = null)
		{
			// Same field mapping as CreateView, but for a view already in the list, so nothing is
			// added.
			ValidateView(view);

			var data = ToServerSettings(view, inSettingsContext, copySettings);
			data.Name = name;
			data.Comment = comment;
			Connection.SettingsManager.SetViewType(type, data, inSettingsContext, SharingType);
			data.ConfigurationUseType = (SelroLia.DOCs.Data.ConfigurationUseType)configurationUseType;
			data.Configurations = configurations;
			data.ShowOpenAsCommand = showOpenAsCommand;

			if (type == SettingsViewType.Default)
			{
				data.AccessType = 0;
				data.Users = null;
			}
			else
			{
				data.AccessType = (SelroLia.DOCs.Data.SettingsViewAccessType)accessType;
				data.Users = users;
			}

			Connection.Server.SaveSettings(data, copySettings);

			var defaultView = DefaultView;
			view.Initialize(data);

			if (defaultView != null && view.Type == SettingsViewType.Default && view != defaultView)
				defaultView.SetType(SettingsViewType.Shared);

			// Name or type may have changed, so the list is sorted again.
			_views.Sort();
		}

		public Boolean DeleteView(SettingsView<TSettingsData> view)
		{
			ValidateView(view);

			// The view leaves the local list only when the server confirms the deletion.
			if (Connection.Server.DeleteSettings(view.Id))
			{
				_views.Remove(view);
				return true;
			}

			return false;
		}

		public virtual void ApplyView(SettingsView<TSettingsData> view)
		{
			// The overridable entry point. ApplyViewOnLoading calls ApplyViewCore directly, so
			// overrides of this method are bypassed there.
			ApplyViewCore(view);
		}

		private void ApplyViewCore(SettingsView<TSettingsData> view)
		{
			ValidateView(view);

			var data = ToServerSettings(withData: false);

			data.ViewId = view.Id;
			// The server returns the settings data merged with the view. It replaces _settings
			// below, while _id is kept.
			data.Data = Connection.Server.ApplyView(data, view.Id);

			_currentView = view.Id;
			Deserialize(data.Data);

			// Unlike Load, this caches only when the container owns a record.
			if (SharingType != SettingsSharingType.AllUsersOnly && _id != Guid.Empty && Connection.SaveSettingsOnClose)
				Connection.SettingsCache.SetSettingsData(this, new UserSettingsCacheItem(_id, _currentView, data.Data));
		}

		private void ValidateView(SettingsView<TSettingsData> view)
		{
			if (Views == null)
				throw new InvalidOperationException(String.Format(Strings.Messages.SettingsDoesNotSupportViewsError, this));
			if (view == null)
				throw new ArgumentNullException(nameof(view));
			// Accepts only views present in this container's cached list.
			if (!Views.Contains(view))
				throw new ArgumentException(String.Format(Strings.Messages.SettingsDoesNotContainViewError, view, this), nameof(view));
		}

		public virtual Boolean ApplyView(Guid viewId)
		{
			// Returns false instead of throwing when views are unsupported or the id is not in the
			// list.
			if (Views == null)
				return false;

			var view = Views.FirstOrDefault(v => v.Id == viewId);
			if (view == null)
				return false;

			ApplyView(view);
			return true;
		}

		public ReadOnlyCollection<SettingsView<TSettingsData>> Views
		{
			get
			{
                // Callers must handle null when views are unsupported.
                if (!SupportsViews)
                    return null;

				// Double-checked locking: a fast path without the lock, then a second check inside
				// it, so concurrent first readers fetch from the server only once.
				if (_views != null)
					return _views.AsReadOnly();

				lock (_syncRoot)
				{
					if (_views != null)
						return _views.AsReadOnly();

					// Settings shared by all users only are queried with user id 0.
					var userId = SharingType == SettingsSharingType.AllUsersOnly ? 0 : UserId;
					var views = Connection.Server.GetViews(ParameterGroupId, Interface, Application, Context, ObjectId, FolderGuid, userId);
					var list = new List<SettingsView<TSettingsData>>(views.Count);
					foreach (var settingsData in views)
					{
						var settings = new SettingsView<TSettingsData>(this);
						settings.Initialize(settingsData);
						list.Add(settings);
					}

					list.Sort();
					// Assigned only after sorting, so a reader on the fast path never sees a list
					// that is half built.
					_views = list;
				}

				return _views?.AsReadOnly();
			}
		}

		public SettingsView<TSettingsData> CurrentView => _currentView == Guid.Empty || Views == null ? null : _views.FirstOrDefault(view => view.Id == _currentView);

		public SettingsView<TSettingsData> DefaultView => Views == null ? null : _views.FirstOrDefault(view => view.IsDefault);

		ISettingsView ISettingsContainer.CurrentView => CurrentView;
		ISettingsView ISettingsContainer.DefaultView => DefaultView;
		ReadOnlyCollection<ISettingsView> ISettingsContainer.Views => (ReadOnlyCollection<ISettingsView>) Views.Cast<ISettingsView>().ToList().AsReadOnly();

		void ISettingsContainer.ApplyView(ISettingsView view) => ApplyView((SettingsView<TSettingsData>) view);

		void ISettingsContainer.ApplyViewOnLoading(ISettingsView view) => ApplyViewCore((SettingsView<TSettingsData>) view);

		ISettingsView ISettingsContainer.CreateView(String name, SettingsViewType type, Boolean inSettingsContext, Boolean copySettings) => CreateView(name, type, inSettingsContext, copySettings);

		ISettingsView ISettingsContainer.CreateView(String name, SettingsViewType type, Boolean inSettingsContext, Boolean copySettings, ConfigurationUseType configurationUseType, List<Guid> configurations, SettingsViewAccessType accessType, List<Guid> users, Boolean showOpenAsCommand, String comment)
			=> CreateView(name, type, inSettingsContext, copySettings, configurationUseType, configurations, accessType, users, showOpenAsCommand, comment);

		Boolean ISettingsContainer.DeleteView(ISettingsView view) => DeleteView((SettingsView<TSettingsData>) view);

		void ISettingsContainer.UpdateView(ISettingsView view, String name, SettingsViewType type, Boolean inSettingsContext, Boolean copySettings)
			=> UpdateView((SettingsView<TSettingsData>) view, name, type, inSettingsContext, copySettings);

		void ISettingsContainer.UpdateView(ISettingsView view, String name, SettingsViewType type, Boolean inSettingsContext, Boolean copySettings, ConfigurationUseType configurationUseType, List<Guid> configurations, SettingsViewAccessType accessType, List<Guid> users, Boolean showOpenAsCommand, String comment)
			=> UpdateView((SettingsView<TSettingsData>) view, name, type, inSettingsContext, copySettings, configurationUseType, configurations, accessType, users, showOpenAsCommand, comment);

		public static ICollection<Tuple<Guid, String>> GetSharedViews(ServerConnection connection, Int32 parameterGroupId, String @interface, String application, String contextName = null)
		{
			// Queries with object id 0, an empty folder and user id 0, independent of any
			// container instance.
			var views = connection.Server.GetViews(parameterGroupId, @interface, application, contextName, 0, Guid.Empty, 0);
			return GetSharedViewsCore(views);
		}

		public static ICollection<Tuple<Guid, String>> GetShowOpenAsCommandViews(ServerConnection connection, Int32 parameterGroupId, String @interface, String application, String contextName = null, CancellationToken token = default)
		{
			// Queries with the current user's id and keeps only views flagged ShowOpenAsCommand
			// that the current configuration may use.
			var views =
				connection.Server
					.GetViews(parameterGroupId, @interface, application, contextName, 0, Guid.Empty, userId: connection.ClientView.UserId, context: token)
					.Where(x => x.ShowOpenAsCommand && CanUseInConfiguration(x, connection.CurrentConfiguration))
					.ToList();

			return GetSharedViewsCore(views);
		}

		public static async ValueTask<ICollection<Tuple<Guid, String>>> GetSharedViewsAsync(ServerConnection connection, Int32 parameterGroupId, String @interface, String application, String contextName = null, CancellationToken token = default)
		{
			var views = await connection.Server.GetViewsAsync(parameterGroupId, @interface, application, contextName, 0, Guid.Empty, 0, token).ConfigureAwait(false);

			return GetSharedViewsCore(views);
		}

		public static async ValueTask<ICollection<Tuple<Guid, String>>> GetShowOpenAsCommandViewsAsync(ServerConnection connection, Int32 parameterGroupId, String @interface, String application, String contextName = null, CancellationToken token = default)
		{
			var views =
				(await connection.Server.GetViewsAsync(parameterGroupId, @interface, application, contextName, 0, Guid.Empty, userId: connection.ClientView.UserId, context: token).ConfigureAwait(false))
					.Where(x => x.ShowOpenAsCommand && CanUseInConfiguration(x, connection.CurrentConfiguration))
					.ToList();

			return GetSharedViewsCore(views);
		}

		private static Boolean CanUseInConfiguration(Data.Settings viewData, BaseConfiguration configuration)
		{
			// Without a current configuration, no view qualifies.
			if (configuration == null)
				return false;

			// A missing list counts as empty. An "allowed only" view with no list is then
			// rejected, and a "denied for" view with no list is accepted.
			List<Guid> configurations = viewData.Configurations ?? new List<Guid>();

			switch ((ConfigurationUseType)viewData.ConfigurationUseType)
			{
				case ConfigurationUseType.AllowedOnlyForConfigurationList:
					return configurations.Contains(configuration.Guid);
				case ConfigurationUseType.DeniedForConfigurationList:
					return !configurations.Contains(configuration.Guid);
			}

			// Any other use type is rejected.
			return false;
		}

		private static Tuple<Guid, String>[] GetSharedViewsCore(List<Data.Settings> data)
		{
			var tupleList = new List<Tuple<Guid, String>>(data.Count);
			foreach (var settingsData in data)
			{
				tupleList.Add(new Tuple<Guid, String>(settingsData.Id, settingsData.Name));
			}

			// Returns (id, name) pairs sorted by name; OrderBy keeps the server order for equal
			// names.
			return tupleList.OrderBy(x => x.Item2).ToArray();
		}

		#endregion

		#region Implementation

		internal static Boolean Compare(String str1, String str2)
		{
			// Null and empty compare equal: Compare(null, "") is true, while Compare("a", "A") is
			// false.
			return (str1 ?? String.Empty) == (str2 ?? String.Empty);
		}

		private Data.Settings ToServerSettings(Boolean withData)
		{
			// No view, and context included: the form used for loading and saving the container's
			// own record.
			return ToServerSettings(null, true, withData);
		}

		[SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity")]
		private Data.Settings ToServerSettings(SettingsView<TSettingsData> view, Boolean withContext, Boolean withData)
		{
			// Reading Data here can trigger Load when not yet loaded. The data is serialized only
			// when withData is set.
			var data = withData && Data != null ? Serialize() : null;
			(Guid id, String name, IReadOnlyCollection<Guid> configurationsFromView)? saveSettings = (view != null) 
				? (view.Id, view.Name, view.DefaultConfigurations) 
				: null;

			(Guid id, Guid currentView)? updateSettings = (view == null) 
				? (_id, _currentView) 
				: null;

			// Exactly one of saveSettings and updateSettings is non-null, telling the settings
			// manager whether it is building a view record or the container's own record.
			return Connection.SettingsManager.ToServerSettings(
				SharingType,
				saveSettings,
				updateSettings,
				ParameterGroupId,
				Interface,
				Application,
				FolderGuid,
				ObjectId,
				Context,
				withContext,
				data);
		}

		public static void RegisterSettingsType()
		{
			// Called by the static constructor. Calling it again registers the same type once
			// more.
			XmlSerializerManager.RegisterType(typeof(TSettingsData));
		}

		private String Serialize()
		{
			try
			{
				// Wraps serialization failures in one error that reports the save failing. This
				// version's serializer writes in one pass (no execute2Pass option).
				return XmlSerializerManager.Serialize(Data, Connection);
			}
			catch (Exception e)
			{
				throw new InvalidOperationException(Strings.Messages.SaveSettingsError, e);
			}
		}

		protected virtual void Deserialize(String data, Boolean throwOnException = false)
		{
			try
			{
				// On failure the previous _settings is kept, unless throwOnException rethrows. The
				// finally block replaces only a null result with a default instance.
				_settings = XmlSerializerManager.Deserialize<TSettingsData>(data, Connection);
			}
			catch
			{
				if (throwOnException)
					throw;
			}
			finally
			{
				if (_settings == null)
					Clear();
			}
		}

		public override String ToString()
		{
			// Error messages about views format the container itself, so they show its Interface.
			return Interface;
		}

		#endregion
	}
}
