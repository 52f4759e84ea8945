/*
 * Models one folder of a catalog as a server-backed object that keeps a tree of child folders.
 * Folders loaded from the server are linked into the tree by Catalog.LoadFolders through
 * AddSubfolder. A new folder is built under a saved catalog or saved parent, and it joins its
 * parent's children and the catalog's cached lists only when Save or SaveAsync succeeds. Edits to
 * the name, icon and property flags set IsModified, and ToServerFolder builds the record that Save
 * sends. Delete removes children first, then the folder itself, and then detaches it from its
 * parent and the catalog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Catalogs
{
    /// <summary>
    /// Предоставляет возможность доступа к папке каталогов, хранящихся на сервере.
    /// </summary>
    public abstract class CatalogFolder : GuidDomainObject, IComparable<CatalogFolder>
    {
        /// <summary>
        /// Zero until saved (IsAdded), negative for system folders (IsSystem).
        /// </summary>
        private int _id;
        private Guid _guid;
        private string _name;
        /// <summary>
        /// Server form of an icon pending save; the Icon setter fills it, ToServerFolder reads it,
        /// and each successful save clears it.
        /// </summary>
        private byte[] _iconSource;
        /// <summary>
        /// True when the server record reports an icon of the folder's own, which LoadIcon then
        /// fetches on demand.
        /// </summary>
        private bool _customIcon;
        private protected IconImageHolder _iconHolder;
        private ReferenceObjectCollection _loader;
        private CatalogFolderProperties _properties;
        /// <summary>
        /// Direct children only; deeper levels are reached through each child's own list.
        /// </summary>
        private List<CatalogFolder> _folders = new List<CatalogFolder>();

        /// <summary>
        /// Конструктор класса <see cref="CatalogFolder"/>
        /// </summary>
        /// <param name="catalog">Родительский каталог</param>
        internal CatalogFolder(Catalog catalog) : this()
        {
            if (catalog == null)
            {
                throw new ArgumentNullException(nameof(catalog));
            }

            // The catalog must already have a server Id and must not be a system catalog; Parent
            // stays null, so the new folder becomes a root folder.
            if (catalog.IsAdded)
            {
                throw new ArgumentException(nameof(catalog));
            }

            if (catalog.IsSystem)
            {
                throw new ArgumentException(string.Format(Strings.Messages.CannotCreateFolderInSystemCatalog, catalog),
                    nameof(catalog));
            }

            Catalog = catalog;
        }

        /// <summary>
        /// Конструктор класса <see cref="CatalogFolder"/>
        /// </summary>
        /// <param name="parentFolder">Родительская папка каталога</param>
        internal CatalogFolder(CatalogFolder parentFolder) : this()
        {
            if (parentFolder == null)
            {
                throw new ArgumentNullException(nameof(parentFolder));
            }

            // The parent must be saved and must not be a system folder. Parent is set here, but
            // the folder joins the parent's children only when Save succeeds.
            if (parentFolder.IsAdded)
            {
                throw new ArgumentException(
                    string.Format(Strings.Messages.AddedParentCatalogFolderError, parentFolder),
                    nameof(parentFolder));
            }

            if (parentFolder.IsSystem)
            {
                throw new ArgumentException(
                    string.Format(Strings.Messages.CannotCreateFolderInSystemFolder, parentFolder), nameof(parentFolder));
            }

            Catalog = parentFolder.Catalog;
            Parent = parentFolder;
        }

        /// <summary>
        /// Builds a folder from a server record. Only the CustomIcon flag is read, not the icon
        /// itself, and Parent is set later by AddSubfolder.
        /// </summary>
        internal CatalogFolder(Catalog catalog, SelroLia.DOCs.Data.Catalogs.CatalogFolder source)
        {
            Catalog = catalog;
            _id = source.Key.Id;
            _guid = source.Key.Guid;
            _name = source.Name;
            _iconSource = source.Icon;
            _properties = source.Properties;
            _customIcon = source.CustomIcon;
        }

        /// <summary>
        /// Puts the given icon straight into _iconHolder instead of loading it from the server.
        /// </summary>
        internal CatalogFolder(Catalog catalog, int id, Guid guid, string name, IconImage icon)
        {
            Catalog = catalog;
            _id = id;
            _guid = guid;
            _name = name;
            _iconHolder.Icon = icon;
        }

        /// <summary>
        /// Shared defaults for new folders: a fresh Guid, an empty name and no property flags.
        /// </summary>
        private CatalogFolder()
        {
            _guid = Guid.NewGuid();
            _name = string.Empty;
            _properties = CatalogFolderProperties.None;
        }

        /// <summary>
        /// Родительский каталог
        /// </summary>
        public Catalog Catalog { get; private set; }

        #region Свойства

        /// <summary>
        /// Идентификтор
        /// </summary>
        public override int Id => _id;

        /// <summary>
        /// Guid
        /// </summary>
        public override Guid Guid => _guid;

        /// <summary>
        /// Вернуть или установить имя папки
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                ValidateReadOnly();

                if (_name == value)
                    return;

                _name = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Reading may call the server through LoadIcon. Setting marks the folder modified unless
        /// the same icon is already loaded; a null icon is stored as an empty byte array, which
        /// Save treats as removing the custom icon.
        /// </summary>
        public IconImage Icon
        {
            get => LoadIcon();
            set
            {
                ValidateReadOnly();

                if (_iconHolder.IsLoaded && _iconHolder.Icon == value)
                    return;

                _iconHolder.Icon = value;
                _iconSource = value == null ? Array.Empty<byte>() : value.GetServerValue();

                IsModified = true;
            }
        }

        /// <summary>
        /// Parsed as (loaded and not null) or _customIcon, so an icon on the server counts even
        /// before it is fetched.
        /// </summary>
        public virtual bool HasIcon => _iconHolder.IsLoaded && _iconHolder.Icon != null || _customIcon;

        public bool IsIconLoaded => _iconHolder.IsLoaded && _iconHolder.Icon != null;

        protected virtual IconImage LoadIcon()
        {
            if (_customIcon && !_iconHolder.IsLoaded)
            {
                // The server fetch happens only for folders flagged with their own icon and only
                // while the holder reports not loaded; otherwise the cached icon, possibly null,
                // is returned.
                _iconHolder.Set(IconLoader.Load(Catalog.Manager.ReferenceInfo.Connection, IconType.CatalogFolder, Id));
            }

            return _iconHolder.Icon;
        }

        /// <summary>
        /// Вернуть или установить значение, показывающее, нужно ли обращаться к объектам создаваемым из этого файла каталога
        /// </summary>
        public bool ShowObjects
        {
            // Stored as a bit of _properties; the setter changes only that bit and leaves other
            // flags as they are.
            get => IsPropertySet(CatalogFolderProperties.ShowObjects);
            set
            {
                ValidateReadOnly();

                if (ShowObjects == value)
                    return;

                SetProperty(CatalogFolderProperties.ShowObjects, value);
                IsModified = true;
            }
        }

        /// <summary>
        /// Родительская папка
        /// </summary>
        public CatalogFolder Parent { get; private set; }

        /// <summary>
        /// Дочерние папки
        /// </summary>
        public ReadOnlyCollection<CatalogFolder> Subfolders => _folders.AsReadOnly();

        /// <summary>
        /// Возвращает список всех вложенных папок, включая папки любого уровня вложенности.
        /// </summary>
        public List<CatalogFolder> GetAllSubfolders()
        {
            // Collects every descendant: each level adds all its direct children before recursing
            // into each child. For A with children B and C, where B has child D, the result is [B,
            // C, D].
            var result = new List<CatalogFolder>();
            AddAllSubfolders(result);

            return result;
        }

        private void AddAllSubfolders(List<CatalogFolder> result)
        {
            result.AddRange(_folders);
            _folders.ForEach(f => f.AddAllSubfolders(result));
        }

        /// <summary>
        /// Добавляет вложенную папку к каталогу
        /// </summary>
        /// <param name="folder">Добавляемая папка</param>
        internal void AddSubfolder(CatalogFolder folder)
        {
            // Used while building the tree from server data; it links without sorting and without
            // checking for an existing parent.
            _folders.Add(folder);
            folder.Parent = this;
        }

        /// <summary>
        /// Был ли объект добавлен в БД
        /// </summary>
        public bool IsAdded => _id == 0;

        /// <summary>
        /// Был ли объект измен
        /// </summary>
        public bool IsModified { get; protected set; }

        /// <summary>
        /// Показывает, является ли папка системной.
        /// </summary>
        public bool IsSystem => _id < 0;

        /// <summary>
        /// Throws for a negative Id; derived folder types can call it before their own edits.
        /// </summary>
        protected void ValidateReadOnly()
        {
            if (IsSystem)
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.CannotEditSystemObject, _name));
            }
        }

        #endregion

        #region Save / Delete

        /// <summary>
        /// Сохраняет объект в базу данных
        /// </summary>
        public bool Save()
        {
            // A new folder is always sent; a saved one only when modified.
            if (!IsAdded && !IsModified)
                return false;

            ValidateReadOnly();

            var serverObject = ToServerFolder();

            // The server answers with the folder's key; a missing key or a non-positive Id counts
            // as a failed save.
            var responseKey =
                (GuidKey)Catalog.Manager.ReferenceInfo.Connection.Server.SaveCatalogFolder(Catalog.Id, serverObject);

            if (responseKey == null || responseKey.Id <= 0)
            {
                throw new InvalidOperationException();
            }

            // An empty icon source, as left by assigning a null Icon, means the folder no longer
            // has its own icon.
            if (_iconSource.IsNullOrEmpty())
                _customIcon = false;

            // Only a new folder takes the server Id. It then joins its parent's children,
            // re-sorted by name, and the catalog's cached lists; a root folder has no parent and
            // goes only to the catalog.
            if (IsAdded)
            {
                _id = responseKey.Id;

                if (Parent != null)
                {
                    Parent._folders.Add(this);
                    Parent._folders.Sort();
                }

                Catalog.AddFolder(this);
            }

            IsModified = false;
            // Pending icon bytes are dropped after sending, so a later save rebuilds them from
            // Icon whenever HasIcon is true.
            _iconSource = null;

            return true;
        }

        /// <summary>
        /// Сохраняет объект в базу данных
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            // Same steps as Save, with the server call awaited.
            if (!IsAdded && !IsModified)
                return false;

            ValidateReadOnly();

            var serverObject = ToServerFolder();

            var responseKey = (GuidKey)await Catalog.Manager.ReferenceInfo.Connection.Server
                .SaveCatalogFolderAsync(
                    Catalog.Id, serverObject).ConfigureAwait(false);

            if (responseKey == null || responseKey.Id <= 0)
            {
                throw new InvalidOperationException();
            }

            if (_iconSource.IsNullOrEmpty())
                _customIcon = false;

            if (IsAdded)
            {
                _id = responseKey.Id;

                if (Parent != null)
                {
                    Parent._folders.Add(this);
                    Parent._folders.Sort();
                }

                Catalog.AddFolder(this);
            }

            IsModified = false;
            _iconSource = null;

            return true;
        }

        /// <summary>
        /// Удаляет данный объект из базы данных
        /// </summary>
        public bool Delete()
        {
            if (IsAdded)
                return false;

            if (IsSystem)
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.CannotDeleteSystemObject, _name));
            }

            // Children are deleted first, iterating over a copy because each child's Delete
            // removes it from _folders during the loop.
            if (Subfolders.Count > 0)
            {
                foreach (var folder in _folders.ToArray())
                {
                    folder.Delete();
                }
            }

            // On success the Id goes back to 0, so IsAdded is true again, and the folder leaves
            // its parent's children and the catalog's cached lists.
            if (Catalog.Manager.ReferenceInfo.Connection.Server.DeleteCatalogFolder(_id))
            {
                _id = 0;
                Parent?._folders.Remove(this);
                Catalog.RemoveFolder(this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Асинхронно удаляет данный объект из базы данных.
        /// </summary>
        public async Task<bool> DeleteAsync()
        {
            if (IsAdded)
                return false;

            if (IsSystem)
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.CannotDeleteSystemObject, _name));
            }

            // Children are deleted one after another, each awaited before the next starts.
            if (Subfolders.Count > 0)
            {
                foreach (var folder in _folders.ToArray())
                {
                    await folder.DeleteAsync().ConfigureAwait(false);
                }
            }

            if (!await Catalog.Manager.ReferenceInfo.Connection.Server.DeleteCatalogFolderAsync(_id)
                .ConfigureAwait(false)) return false;

            _id = 0;
            Parent?._folders.Remove(this);
            Catalog.RemoveFolder(this);
            return true;
        }

        #endregion

        #region Дочерние папки

        /// <summary>  Выполняет поиск папки по указанному имени </summary>
        /// <param name="name">Имя искомого объекта</param>
        public List<CatalogFolder> FindSubFolders(string name)
        {
            // Searches direct children only, unlike Catalog.FindCatalogFolders; Guid text is
            // looked up by Guid, any other text by exact name.
            if (string.IsNullOrWhiteSpace(name))
            {
                return new List<CatalogFolder>();
            }

            if (!Guid.TryParse(name, out var guid))
            {
                return _folders.Where(f => f.Name == name).ToList();
            }

            var folder = FindSubFolder(guid);

            return folder != null ? new List<CatalogFolder> { folder } : new List<CatalogFolder>();
        }

        /// <summary>
        /// Выполняет поиск вложенной папки по указанному guid
        /// </summary>
        /// <param name="guid">Guid папки</param>
        public CatalogFolder FindSubFolder(Guid guid)
        {
            return _folders.FirstOrDefault(f => f.Guid == guid);
        }

        #endregion

        /// <summary>
        /// ParentId is 0 for a root folder. The icon is sent only when HasIcon is true, preferring
        /// pending bytes from the setter and otherwise reading Icon, which can fetch it from the
        /// server first.
        /// </summary>
        internal virtual SelroLia.DOCs.Data.Catalogs.CatalogFolder ToServerFolder()
        {
            return new SelroLia.DOCs.Data.Catalogs.CatalogFolder
                   {
                       Key = new GuidKey { Id = _id, Guid = _guid },
                       ParentId = Parent?.Id ?? 0,
                       Name = _name ?? string.Empty,
                       Icon = HasIcon ? _iconSource ?? Icon?.GetServerValue() : null,
                       Properties = _properties
                   };
        }

        /// <summary>
        /// Загрузчик объектов для данной папки
        /// </summary>
        public ReferenceObjectCollection Objects
        {
            get
            {
                // Created once and then kept; an unsaved folder gets null because it has no server
                // Id to query.
                if (_loader == null && !IsAdded)
                    _loader = new ReferenceObjectCollection(
                        new CatalogFolderLoader(Catalog.Manager.Reference.CreateRootReferenceObject(), this));

                return _loader;
            }
        }

        #region Кастинги

        /// <summary>
        /// Как <see cref="UserFolder"/>
        /// </summary>
        public virtual UserFolder AsUserFolder => null;

        /// <summary>
        /// Как <see cref="SearchFolder"/>
        /// </summary>
        public virtual SearchFolder AsSearchFolder => null;
        
        /// <summary>
        /// Как <see cref="FolderGroup"/>
        /// </summary>
        public virtual FolderGroup AsFolderGroup => null;

        #endregion

        /// <summary>
        /// Строковое представление папки в виде имени
        /// </summary>
        public override string ToString() => _name;

        /// <summary>
        /// Проверяет, установлено ли определенное свойство
        /// </summary>
        /// <param name="property">Свойство</param>
        /// <returns>Да/Нет</returns>
        protected bool IsPropertySet(CatalogFolderProperties property) => (_properties & property) == property;

        /// <summary>
        /// Устанавливает или снимает определенное свойство
        /// </summary>
        /// <param name="property">Свойство</param>
        /// <param name="value">Да/Нет</param>
        protected void SetProperty(CatalogFolderProperties property, bool value)
        {
            // Setting ORs the bits in and clearing ANDs with their complement, so a combined value
            // sets or clears all its bits at once; IsPropertySet returns true only when every bit
            // of the given value is set.
            if (value)
            {
                _properties |= property;
            }
            else
            {
                _properties &= ~property;
            }
        }

        /// <summary>
        /// Each derived folder type must supply its own search filter.
        /// </summary>
        internal abstract Filter CreateSearchFilter();

        /// <summary>
        /// Orders by name with the culture-sensitive String.Compare; a null other compares as a
        /// null name, which sorts before any non-null name.
        /// </summary>
        public int CompareTo(CatalogFolder other)
        {
            return String.Compare(_name, other?._name);
        }
    }
}
