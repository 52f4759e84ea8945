/*
 * Represents one entry of the reference catalog: a cached summary (id, guid, name, visibility,
 * status, hierarchy flags) filled either from a catalog item record through Initialize or from a
 * ParameterGroup through Refresh. The full description (ParameterGroup) is loaded from the server
 * on first use and cached in _group; properties that read Description can therefore trigger a
 * server call. Reference objects are created through ReferenceManager, and for static references
 * one shared instance is cached in _instance. The class also maps the reference guid to license
 * functions and keeps its place in a ReferenceCatalogFolder.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.References;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Security;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using SelroLia.DOCs.Resources.Strings;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model
{
	public sealed class ReferenceInfo : GuidDomainObject, IComparable<ReferenceInfo>
	{
		#region – Fields –

		private readonly ServerConnection _connection;

		/// <summary>
		/// The number passed to the server when the description and icon are loaded.
		/// </summary>
		private Int32 /*GROUP_ID*/ _id; // уникальный числовой ID ссылки
		private int _hierarchyGroupId;
		private Guid /*GROUP_GUID*/ _guid; // глобальный уникальный ID ссылки
		private String /*CAPTION*/ _name; // имя ссылки
		private IconImageHolder _iconHolder;
		private ReferenceVisibility _visibility; // видимость ссылки на верхнем уровне
		private GroupActivityStatus _activityStatus;
		private ReferenceHierarchyType _hierarchyType; // тип иерархии
		private Boolean _supportsDesktop;
		private Boolean _supportsRecycleBin;
		/// <summary>
		/// Cached full description. Null means not loaded yet, and Description loads it on next
		/// access.
		/// </summary>
		private ParameterGroup _group;
		private ReferenceCatalogFolder _parent;
		/// <summary>
		/// The shared Reference returned for static references when no special mode is requested.
		/// It is refreshed when the description is reloaded.
		/// </summary>
		internal Reference _instance;
		/// <summary>
		/// Rebuilt whenever the summary is refreshed. Because the lambda reads _guid only when
		/// Value is first used, the result reflects the guid at that moment.
		/// </summary>
		private System.Lazy<Boolean> _isStatic;

		#endregion

		#region – Constructors –
		
		internal ReferenceInfo(ServerConnection connection, ReferenceCatalogItem source, ReferenceCatalogFolder parent)
		{
			_connection = connection;
			Initialize(source, parent);
		}

		internal ReferenceInfo(ReferenceBuilder builder)
		{
			if (builder == null)
				throw new ArgumentNullException(nameof(builder));

			_connection = builder.Connection;
			_group = builder.ParameterGroup;
			// Because _parent is set to builder.Folder here, Refresh(builder) sees no folder
			// change and does not add this object to the folder's reference list.
			_parent = builder.Folder;

			Refresh(builder);

			// Registers the new entry with the connection's catalog after all fields are filled.
			_connection.ReferenceCatalog.AddReference(this);
		}
		#endregion

		#region Initialize

		internal void Initialize(ReferenceCatalogItem source, ReferenceCatalogFolder parent)
		{
			if (source is null)
				throw new ArgumentNullException(nameof(source));

			_parent = parent ?? throw new ArgumentNullException(nameof(parent));
			_id = source.GroupId;
			_hierarchyGroupId = source.HierarchyGroupId;
			_guid = source.GroupGuid;
			_name = source.Caption;
			// The server's raw numbers are cast straight to the model enums.
			_visibility = (ReferenceVisibility)source.Visibility;
			_activityStatus = (GroupActivityStatus)source.ActivityStatus;
			_hierarchyType = (ReferenceHierarchyType)source.HierarchyType;
			_supportsDesktop = source.SupportsDesktop;
			_supportsRecycleBin = source.SupportsRecycleBin;

			// Before the cached description is dropped, it receives the new activity status, so
			// holders of that ParameterGroup see the current status.
			if (_group != null)
				_group.Source.ActivityStatus = source.ActivityStatus;

			// Dropping the description forces the next Description access to reload it from the
			// server.
			_group = null;
			_isStatic = new System.Lazy<Boolean>(() => ReferenceManager.IsStatic(_guid));
		}
		#endregion

		#region Refresh

		internal void Refresh(ReferenceBuilder builder)
		{
			if (Parent != builder.Folder)
			{
				// Moves the entry between folders: it leaves the old folder if there was one,
				// joins the new one, and only the new folder's references are re-sorted.
				_parent?.RemoveReference(this);
				_parent = builder.Folder;
				_parent.AddReference(this);
				_parent.Sort(true, false);
			}

			Refresh(builder.ParameterGroup);
		}

		private void Refresh(ParameterGroup group)
		{
			_id = group.Id;
			_guid = group.Guid;
			_name = group.Name;
			
			// Copies the group's icon only when it is already loaded; otherwise the holder is
			// reset so the icon is loaded lazily later.
			if(group.IconHolder.IsLoaded)
				_iconHolder.Icon = group.Icon;
			else
				_iconHolder.Reset();

			_visibility = group.Visibility;
			_activityStatus = group.ActivityStatus;
			_hierarchyType = group.HierarchyType;
			_supportsDesktop = group.SupportsDesktop;
			_supportsRecycleBin = group.SupportsRecycleBin;
			// Zero stands for "no hierarchy group".
			_hierarchyGroupId = group.HierarchyGroup?.Id ?? 0;
			// Keeping the group means Description will not hit the server again until
			// ClearDescription or Initialize clears it.
			_group = group;
			_isStatic = new System.Lazy<Boolean>(() => ReferenceManager.IsStatic(_guid));
		}
		#endregion

		#region – Properties –

		#region Connection

		/// <summary>
		/// Подключение к серверу.
		/// </summary>
		public ServerConnection Connection => _connection;
		#endregion

		#region Catalog

		/// <summary>
		/// Каталог справочников, состоящих из объектов.
		/// </summary>
		public ReferenceCatalog Catalog => _connection.ReferenceCatalog;
		#endregion

		#region Parent

		/// <summary>
		/// Папка справочников.
		/// </summary>
		public ReferenceCatalogFolder Parent => _parent;
		#endregion

		#region Description, DescriptionLoaded

		/// <summary>
		/// Описание справочника.
		/// </summary>
		public ParameterGroup Description
		{
			get
			{
				// This is a synchronous server call the first time, or after the cache was
				// cleared.
				if (_group == null)
					RefreshDescription();

				return _group;
			}
		}

		/// <summary>
		/// Описание справочника.
		/// </summary>
		public async ValueTask<ParameterGroup> GetDescriptionAsync(CancellationToken token = default)
		{
			// Completes synchronously when the description is already cached, which is why the
			// method returns a ValueTask.
			if (_group == null)
				await RefreshDescriptionAsync(token).ConfigureAwait(false);

			return _group;
		}

		/// <summary>
		/// Определяет загружено ли описание справочника.
		/// </summary>
		public Boolean DescriptionLoaded => _group != null;
		#endregion

		#region RefreshDescription

		/// <summary>
		/// Обновить описание справочника.
		/// </summary>
		public ParameterGroup RefreshDescription()
		{
			return RefreshDescription(true);
		}

		/// <summary>
		/// Обновить описание справочника.
		/// </summary>
		public Task<ParameterGroup> RefreshDescriptionAsync(CancellationToken token = default)
		{
			return RefreshDescriptionAsync(true, token);
		}

		internal ParameterGroup RefreshDescription(Boolean updateStaticReference)
		{
			// Always fetches from the server by _id, replacing any cached description. Refresh
			// then copies the new values into the summary fields.
			_group = ParameterGroup.GetReferenceDescription(_connection, _id);
			Refresh(_group);

			// Public callers pass true, so a shared static instance that already exists is
			// refreshed as well.
			if (updateStaticReference)
				_instance?.Refresh(true);

			// Keeps the connection's value-list cache in step with the freshly loaded description.
			_connection.ValueListStorage.RefreshCache(_group);

			return _group;
		}

		internal async Task<ParameterGroup> RefreshDescriptionAsync(Boolean updateStaticReference, CancellationToken token)
		{
			_group = await ParameterGroup.GetReferenceDescriptionAsync(_connection, _id, token).ConfigureAwait(false);
			Refresh(_group);

			if (updateStaticReference)
				_instance?.Refresh(true);

			_connection.ValueListStorage.RefreshCache(_group);

			return _group;
		}

		/// <summary>
		/// The next Description or GetDescriptionAsync call reloads the description from the
		/// server.
		/// </summary>
		internal void ClearDescription()
		{
			_group = null;
		}
		#endregion

		#region Classes

		/// <summary>
		/// Набор классов для справочника.
		/// </summary>
		public ClassTree Classes => Description.Classes;

		/// <summary>
		/// Набор классов для справочника.
		/// </summary>
		public async ValueTask<ClassTree> GetClassesAsync(CancellationToken token = default)
		{
			return await (await GetDescriptionAsync(token)
							.ConfigureAwait(false))
							.GetClassesAsync(token)
							.ConfigureAwait(false);
		}
		#endregion

		#region Create Reference

		#region CreateReferenceInternal

		/// <summary>
		/// Создать экземпляр справочника.
		/// </summary>
		/// <returns>Созданный экземпляр справочника.</returns>
		public Reference CreateReference()
		{
			return CreateReferenceInternal();
		}

		/// <summary>
		/// Создать экземпляр справочника.
		/// </summary>
		/// <returns>Созданный экземпляр справочника.</returns>
		public ValueTask<Reference> CreateReferenceAsync(CancellationToken token = default)
		{
			return CreateReferenceInternalAsync(token: token);
		}

		/// <summary>
		/// Создать экземпляр справочника.
		/// </summary>
		/// <param name="prototypeMode">Признак создания справочника в режиме прототипа.</param>
		/// <returns>Созданный экземпляр справочника.</returns>
		public Reference CreateReference(Boolean prototypeMode)
		{
			return CreateReferenceInternal(prototypeMode);
		}

		/// <summary>
		/// Создать экземпляр справочника.
		/// </summary>
		/// <param name="prototypeMode">Признак создания справочника в режиме прототипа.</param>
		/// <returns>Созданный экземпляр справочника.</returns>
		public ValueTask<Reference> CreateReferenceAsync(Boolean prototypeMode, CancellationToken token = default)
		{
			return CreateReferenceInternalAsync(prototypeMode, token: token);
		}

		internal Reference CreateReferenceInternal(Boolean prototypeMode = false, Boolean partialMode = false, Boolean createNewInstance = false)
		{
			// Only references in Normal status can be opened, whatever the mode.
			if (ActivityStatus != GroupActivityStatus.Normal)
				throw new InvalidOperationException(String.Format(Strings.Messages.OpenInnactiveReferenceError, Name));

			// Loads the description if needed. It is used both for the prototype check and to
			// build the instance.
			ParameterGroup description = Description;

			if (prototypeMode)
			{
				if (!description.SupportsPrototypes)
					throw new InvalidOperationException(String.Format(Strings.Messages.PrototypesNotSupportedByReferenceError, Name));
			}

			// For a static reference in plain mode the same instance is returned on every call.
			// For example, IsStatic true with prototypeMode true skips this and builds a new
			// instance.
			if (IsStatic && !prototypeMode && !partialMode && !createNewInstance)
				return _instance ?? (_instance = ReferenceManager.CreateReference(description));

			var reference = ReferenceManager.CreateReference(description);
			reference.LoadSettings._prototypeMode = prototypeMode;

			// In prototype mode the instance serves as its own prototype source.
			if (prototypeMode)
				reference.Prototypes = reference;

			reference.LoadSettings._partialMode = partialMode;

			return reference;
		}

		internal async ValueTask<Reference> CreateReferenceInternalAsync(Boolean prototypeMode = false, Boolean partialMode = false, Boolean createNewInstance = false, CancellationToken token = default)
		{
			if (ActivityStatus != GroupActivityStatus.Normal)
				throw new InvalidOperationException(String.Format(Strings.Messages.OpenInnactiveReferenceError, Name));

			ParameterGroup description = await GetDescriptionAsync(token).ConfigureAwait(false);

			if (prototypeMode && !description.SupportsPrototypes)
				throw new InvalidOperationException(String.Format(Strings.Messages.PrototypesNotSupportedByReferenceError, Name));

			// Same rules as the synchronous path, except that the description is obtained
			// asynchronously.
			if (IsStatic && !prototypeMode && !partialMode && !createNewInstance)
				return _instance ?? (_instance = ReferenceManager.CreateReference(description));

			var reference = ReferenceManager.CreateReference(description);
			reference.LoadSettings._prototypeMode = prototypeMode;

			if (prototypeMode)
				reference.Prototypes = reference;

			reference.LoadSettings._partialMode = partialMode;

			return reference;
		}
		#endregion

		#region IsStatic, RefreshStaticReference

		/// <summary>
		/// Определяет является ли это статическим справочником.
		/// </summary>
		public Boolean IsStatic => _isStatic.Value;

		/// <summary>
		/// Обновляет статическую ссылку, если она была загружена.
		/// </summary>
		public void RefreshStaticReference() => _instance?.Refresh(true);
		#endregion

		#endregion

		#region Id

		/// <summary>
		/// Уникальный числовой идентификатор ссылки.
		/// </summary>
		public override Int32 Id => _id;
		#endregion

		#region HierarchyGroupId

		public int HierarchyGroupId => _hierarchyGroupId;
		#endregion

		#region Guid

		/// <summary>
		/// Глобальный уникальный идентификатор ссылки. 
		/// Рекомендуется пользоваться именно таким идентификатором 
		/// при написании справочников, обрабатывающих данные ссылки.
		/// </summary>
		public override Guid Guid => _guid;
		#endregion

		#region Name

		/// <summary>
		/// Наименование ссылки.
		/// </summary>
		public String Name => _name;
		#endregion

		#region Icon, IconLoaded

		/// <summary>
		/// Иконка справочника.
		/// </summary>
		public IconImage Icon
		{
			get
			{
				// A loaded description's icon takes priority over the separately cached one.
				if (_group != null)
					return _group.Icon;

				// Loads the icon bytes from the server once. A null icon falls back to the default
				// group icon.
				if (!_iconHolder.IsLoaded)
					_iconHolder.Set(IconLoader.Load(_connection, IconType.ParameterGroup, _id));

				return _iconHolder.Icon ?? ParameterGroup.DefaultIcon;
			}
		}

		/// <summary>
		/// Иконка справочника.
		/// </summary>
		public async ValueTask<IconImage> GetIconAsync(CancellationToken token = default)
		{
			if (_group != null)
				return await _group.GetIconAsync(token).ConfigureAwait(false);

			if (!_iconHolder.IsLoaded)
			{
				// This await resumes on the captured context, unlike the other awaits in this
				// class.
				byte[] data = await IconLoader.LoadAsync(Connection, IconType.ParameterGroup, Id, token).ConfigureAwait(true);
				_iconHolder.Set(data);
			}

			return _iconHolder.Icon ?? ParameterGroup.DefaultIcon;
		}

		/// <summary>
		/// Определяет загружена ли иконка справочника.
		/// </summary>
		public Boolean IconLoaded
		{
			get
			{
				// When the description is loaded, its icon state is what counts, matching the Icon
				// getter.
				if (_group != null)
					return _group.IconHolder.IsLoaded;
				
				return _iconHolder.IsLoaded;
			}
		}
		#endregion

		#region Visibility

		/// <summary>
		/// Видимость ссылки в дереве справочников.
		/// </summary>
		public ReferenceVisibility Visibility => _visibility;
		#endregion

		#region HierarchyType

		/// <summary>
		/// Тип отображения иерархии.
		/// </summary>
		public ReferenceHierarchyType HierarchyType => _hierarchyType;
		#endregion

		#region ActivityStatus

		/// <summary>
		/// Статус активности ссылки.
		/// </summary>
		public GroupActivityStatus ActivityStatus => _activityStatus;
		#endregion

		#region SupportsDesktop

		/// <summary>
		/// Определяет использует ли ссылка рабочий стол.
		/// </summary>
		public Boolean SupportsDesktop => _supportsDesktop;
		#endregion

		#region SupportsRecycleBin

		/// <summary>
		/// A reference that supports the desktop also reports recycle-bin support; for example,
		/// desktop true with recycle bin false yields true.
		/// </summary>
		public Boolean SupportsRecycleBin => _supportsRecycleBin || _supportsDesktop;
		#endregion

		#region SupportsNomenclature
		
		[Obsolete]
		public Boolean SupportsNomenclature => Description.SupportsNomenclature;
		#endregion

		#region HasHierarchy

		public Boolean HasHierarchy => HierarchyType != ReferenceHierarchyType.None;
		#endregion

		#region SupportsObjectsInstances

		/// <summary>
		/// Определяет поддерживает ли справочник версии по методологии И.Л.И. "Концепция инструментальной технологии интегрированной логистической поддержки изделий".
		/// </summary>
		public Boolean SupportsObjectsInstances => Description.SupportsObjectsInstances;
		#endregion

		#region IsObjectsInstancesImpl

		/// <summary>
		/// Определяет работает ли справочник как справочник версий по методологии И.Л.И. "Концепция инструментальной технологии интегрированной логистической поддержки изделий".
		/// </summary>
		public Boolean IsObjectsInstancesImpl => Description.IsObjectsInstancesImpl;
		#endregion

		#region SupportsStructureTypes
		
		public Boolean SupportsStructureTypes => Description.SupportsStructureTypes;
		#endregion

		#endregion

		#region – Methods –

		public override String ToString()
		{
			return Name;
		}

		public Int32 CompareTo(ReferenceInfo other)
		{
			// Culture-sensitive comparison by name; a null other sorts before this entry.
			return String.Compare(Name, other?.Name);
		}

		#region GetLicense

		public LicenseFunction GetLicense(ClassObject classObject = null)
		{
			// With no license entry for this guid, editing reference objects is the license that
			// applies.
			var functionInfo = ReferenceLicenseFunctions.Get(Guid);

			if (functionInfo is null)
				return LicenseFunction.EditReferenceObjects;

			// A per-class license overrides the reference-level one when a class is given and its
			// guid is in the map.
			if (classObject != null && functionInfo.ReferenceTypesFunctions != null &&
				functionInfo.ReferenceTypesFunctions.TryGetValue(classObject.Guid, out LicenseFunction function))
				return function;

			return functionInfo.LicenseFunction;
		}

		public Boolean HasTypesLicense()
		{
			// True only when the reference has a license entry that defines per-type licenses.
			return ReferenceLicenseFunctions.Get(Guid)?.ReferenceTypesFunctions != null;
		}

		public LicenseFunction GetStructureEditLicense()
		{
			// System references need the system development license to edit their structure, and
			// all others need the user one.
			if (SystemReferencesLicense.IsSystemReference(Guid))
				return LicenseFunction.SystemReferenceDevelopment;

			return LicenseFunction.UserReferenceDevelopment;
		}
		#endregion
		#endregion
	}
}
