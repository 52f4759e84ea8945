/*
 * Represents a catalog as a read-only list of its folders, together with name, privacy and
 * user-access settings that are saved to and deleted from the server through the manager's
 * connection. Catalogs built from server data start with null folder lists. These are filled on
 * first access by Reload or ReloadAsync, which create folder objects and link each one to its
 * parent; AddFolder and RemoveFolder keep the cached lists in step only once they are loaded.
 * Property setters raise IsModified, which Save checks together with IsAdded before sending the
 * result of ToServerCatalog. Negative ids mark system catalogs: their Name and IsPrivate setters,
 * Delete, and Save (once there is something to save) throw InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;
using ItemListUseType = SelroLia.DOCs.Model.Configuration.ItemListUseType;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Catalogs
{
    /// <summary>
    /// Представляет каталог.
    /// </summary>
    public class Catalog : GuidDomainObject, IList<CatalogFolder>, IComparable<Catalog>
    {
        /// <summary>
        /// Server id: zero until the first successful Save, positive afterwards, and negative for
        /// system catalogs.
        /// </summary>
        private int _id;
        private Guid _guid;
        private string _name;
        /// <summary>
        /// When true, ToServerCatalog sends the current user's id as owner and drops the access
        /// list.
        /// </summary>
        private bool _isPrivate;

        /// <summary>
        /// Flat list of every folder in the catalog; null means not loaded yet, and the Folders and
        /// RootFolders getters then load it from the server.
        /// </summary>
        private List<CatalogFolder> _folders;
        /// <summary>
        /// Folders with no loaded parent; it is always assigned together with _folders.
        /// </summary>
        private List<CatalogFolder> _rootFolders;

        /// <summary>
        /// Exclude (the default for new catalogs) makes _users a list of barred users; any other
        /// value makes it a list of allowed users, as ChangingFolderObjectsAllowed shows.
        /// </summary>
        private ItemListUseType _usersUseType;
        /// <summary>
        /// Guids of the users in the access list, resolved to user objects only on demand by
        /// GetAccessUsers.
        /// </summary>
        private HashSet<Guid> _users;

        /// <summary>
        /// Конструктор класса <see cref="Catalog"/>
        /// </summary>
        /// <param name="manager">Менеджер каталогов</param>
        public Catalog(CatalogManager manager)
        {
            Manager = manager ?? throw new ArgumentNullException(nameof(manager));
            _guid = Guid.NewGuid();
            _name = string.Empty;
            // Empty, non-null lists mean a new catalog never asks the server for folders; _id
            // stays zero, so IsAdded is true until Save.
            _folders = new List<CatalogFolder>();
            _rootFolders = new List<CatalogFolder>();
            _usersUseType = ItemListUseType.Exclude;
            _users = new HashSet<Guid>();
        }

        /// <summary>
        /// Folder lists stay null here, so folders are fetched lazily on first access.
        /// </summary>
        internal Catalog(CatalogManager manager, SelroLia.DOCs.Data.Catalogs.Catalog source)
        {
            Manager = manager;

            _id = source.Key.Id;
            _guid = source.Key.Guid;
            _name = source.Name;
            // A positive owner user id on the server object marks the catalog as private.
            _isPrivate = source.UserId > 0;

            _usersUseType = (ItemListUseType)source.UsersUseType;
            // A null user list from the server gives an empty set.
            _users = new HashSet<Guid>(source.Users ?? new List<Guid>());
        }

        /// <summary>
        /// Folder lists stay null and _usersUseType keeps the enum's default value.
        /// </summary>
        internal Catalog(CatalogManager manager, int id, Guid guid, string name)
        {
            Manager = manager;

            _id = id;
            _guid = guid;
            _name = name;
            _users = new HashSet<Guid>();
        }

        /// <summary>
        /// Менеджер каталогов
        /// </summary>
        public CatalogManager Manager { get; }

        #region Папки

        /// <summary>
        /// Принудительно перезагружает все папки каталога с сервера
        /// </summary>
        public void Reload() => LoadFolders(out _folders, out _rootFolders);

        /// <summary>
        /// Асинхронно перезагружает все папки каталога с сервера
        /// </summary>
        /// <param name="token">Токен, с помощью которого можно отменить задачу</param>
        public async ValueTask ReloadAsync(CancellationToken token = default)
        {
            (_folders, _rootFolders) = await LoadFoldersAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the folder tree in two passes: first it creates a folder object for each known
        /// server entry, then it attaches each one to its parent or to the root list.
        /// </summary>
        internal virtual void LoadFolders(out List<CatalogFolder> allFolders, out List<CatalogFolder> rootFolders)
        {
            var serverFolders = Manager.ReferenceInfo.Connection.Server.GetCatalogFolders(Id);
            var folders = new Dictionary<int, CatalogFolder>(serverFolders.Count);

            foreach (var serverFolder in serverFolders)
            {
                CatalogFolder folder;

                // Entries of any other type are skipped, so they never appear, and their children
                // end up as roots.
                switch (serverFolder.Type)
                {
                    case CatalogFolderType.Folder:
                        folder = new UserFolder(this, serverFolder);
                        break;
                    case CatalogFolderType.Search:
                        folder = new SearchFolder(this, serverFolder);
                        break;
                    case CatalogFolderType.Group:
                        folder = new FolderGroup(this, serverFolder);
                        break;
                    default:
                        continue;
                }

                // Dictionary.Add throws ArgumentException if two entries share an id.
                folders.Add(folder.Id, folder);
            }

            rootFolders = new List<CatalogFolder>();

            foreach (var serverFolder in serverFolders)
            {
                if (!folders.TryGetValue(serverFolder.Key.Id, out var folder))
                    continue;

                // Example: A (parent 0), B (parent A's id) and C (parent 99, with no such entry)
                // give roots A and C, while B becomes A's subfolder.
                if (serverFolder.ParentId == 0 || !folders.TryGetValue(serverFolder.ParentId, out var parentFolder))
                {
                    rootFolders.Add(folder);
                }
                else
                {
                    parentFolder.AddSubfolder(folder);
                }
            }

            // The flat list holds every created folder, not only the roots, and is not sorted
            // here, unlike after AddFolder.
            allFolders = folders.Values.ToList();
        }

        /// <summary>
        /// Same two-pass build as LoadFolders, but it awaits the server call and returns both lists
        /// for the caller to assign; changes to one method need to be matched in the other.
        /// </summary>
        internal virtual async ValueTask<(List<CatalogFolder> AllFolders, List<CatalogFolder> RootFolders)> LoadFoldersAsync(
            CancellationToken token)
        {
            var serverFolders = await Manager.ReferenceInfo.Connection.Server.GetCatalogFoldersAsync(Id, token)
                .ConfigureAwait(false);
            var folders = new Dictionary<int, CatalogFolder>(serverFolders.Count);

            foreach (var serverFolder in serverFolders)
            {
                CatalogFolder folder;

                switch (serverFolder.Type)
                {
                    case CatalogFolderType.Folder:
                        folder = new UserFolder(this, serverFolder);
                        break;
                    case CatalogFolderType.Search:
                        folder = new SearchFolder(this, serverFolder);
                        break;
                    case CatalogFolderType.Group:
                        folder = new FolderGroup(this, serverFolder);
                        break;
                    default:
                        continue;
                }

                folders.Add(folder.Id, folder);
            }

            var rootFolders = new List<CatalogFolder>();

            foreach (var serverFolder in serverFolders)
            {
                if (!folders.TryGetValue(serverFolder.Key.Id, out var folder))
                    continue;

                if (serverFolder.ParentId == 0 || !folders.TryGetValue(serverFolder.ParentId, out var parentFolder))
                {
                    rootFolders.Add(folder);
                }
                else
                {
                    parentFolder.AddSubfolder(folder);
                }
            }

            var allFolders = folders.Values.ToList();
            return (allFolders, rootFolders);
        }

        /// <summary>
        /// Lazy entry point for the lookups and IList members; a null cache triggers a blocking
        /// Reload.
        /// </summary>
        private List<CatalogFolder> Folders
        {
            get
            {
                if (_folders == null)
                    Reload();

                return _folders;
            }
        }

        /// <summary>
        /// Папки каталога
        /// </summary>
        public ReadOnlyCollection<CatalogFolder> RootFolders
        {
            get
            {
                // Only _rootFolders is checked, because Reload assigns both lists together.
                if (_rootFolders == null)
                    Reload();

                // AsReadOnly wraps the live list, so later AddFolder or RemoveFolder changes show
                // through the returned collection.
                return _rootFolders.AsReadOnly();
            }
        }

        /// <summary>
        /// Асинхронно возвращает коллекцию корневых папок
        /// </summary>
        /// <param name="token">Токен, с помощью которого можно отменить задачу</param>
        /// <returns>Коллекция корневых папок</returns>
        public async ValueTask<ReadOnlyCollection<CatalogFolder>> GetRootFoldersAsync(CancellationToken token = default)
        {
            // Awaits the server only when nothing is loaded; otherwise the cached list is returned
            // without a call.
            if (_rootFolders == null)
            {
                await ReloadAsync(token).ConfigureAwait(false);
            }

            return _rootFolders.AsReadOnly();
        }

        internal void AddFolder(CatalogFolder folder)
        {
            // Without a loaded cache there is nothing to update; the folder appears once a later
            // load fetches it.
            if (_folders == null)
                return;

            _folders.Add(folder);
            // Re-sorting with CatalogFolder's default comparer keeps the flat list ordered after
            // each insertion.
            _folders.Sort();

            // A subfolder goes only into the flat list; the root list takes parentless folders.
            if (folder.Parent is null)
            {
                _rootFolders.Add(folder);
                _rootFolders.Sort();
            }
        }

        internal void RemoveFolder(CatalogFolder folder)
        {
            if (_folders == null)
                return;

            // List.Remove does nothing when the folder is not present.
            _folders.Remove(folder);

            if (folder.Parent is null)
                _rootFolders.Remove(folder);
        }

        /// <summary>  Выполняет поиск папки каталога по указанному имени </summary>
        /// <param name="name">Имя искомого объекта</param>
        public List<CatalogFolder> FindCatalogFolders(string name)
        {
            // Null, empty or whitespace names return an empty list without loading folders.
            if (string.IsNullOrWhiteSpace(name))
            {
                return new List<CatalogFolder>();
            }

            // Text that parses as a Guid is looked up by guid and gives at most one folder; any
            // other text is an exact, case-sensitive name match that may return several.
            if (!Guid.TryParse(name, out var guid))
            {
                return Folders.Where(f => f.Name == name).ToList();
            }

            var folder = FindCatalogFolder(guid);

            return folder != null ? new List<CatalogFolder> { folder } : new List<CatalogFolder>();
        }

        /// <summary>
        /// Выполняет поиск папки по указанному guid
        /// </summary>
        /// <param name="guid">Guid папки</param>
        public CatalogFolder FindCatalogFolder(Guid guid)
        {
            // Returns null when no folder has that guid; folders are loaded first if needed.
            return Folders.FirstOrDefault(f => f.Guid == guid);
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Идентификатор
        /// </summary>
        public override int Id => _id;

        /// <summary>
        /// Guid
        /// </summary>
        public override Guid Guid => _guid;

        /// <summary>
        /// Имя каталога
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                // The check runs before the comparison, so even assigning the same name to a
                // system catalog throws.
                ValidateReadOnly();

                // Assigning the current value leaves IsModified unchanged.
                if (_name == value)
                    return;

                _name = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Является ли каталог личным
        /// </summary>
        public bool IsPrivate
        {
            get => _isPrivate;
            set
            {
                // As with Name, the system check runs before the equality test.
                ValidateReadOnly();

                if (_isPrivate == value)
                    return;

                _isPrivate = value;
                IsModified = true;
            }
        }

        /// <summary>
        /// Был ли объект добавлен в БД
        /// </summary>
        public bool IsAdded => _id == 0;

        /// <summary>
        /// Был ли объект изменен
        /// </summary>
        public bool IsModified { get; private set; }

        /// <summary>
        /// Показывает, является ли каталог системным, т.е. его нельзя удалять и изменять
        /// </summary>
        public bool IsSystem => _id < 0;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateReadOnly()
        {
            // A negative id marks a system catalog.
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
            // With nothing to send, it returns false without contacting the server; an unchanged
            // system catalog also returns false here rather than throwing.
            if (!IsAdded && !IsModified)
                return false;

            ValidateReadOnly();

            var serverObject = ToServerCatalog();

            var responseKey = (GuidKey)Manager.ReferenceInfo.Connection.Server.SaveCatalog(Manager.ReferenceInfo.Id, serverObject);

            // A missing key or a non-positive id counts as a failed save.
            if (responseKey == null || responseKey.Id <= 0)
            {
                throw new InvalidOperationException();
            }

            // Only a new catalog takes the server's id and is registered with the manager; an
            // existing one keeps its id.
            if (IsAdded)
            {
                _id = responseKey.Id;
                Manager.AddCatalog(this);
            }

            IsModified = false;

            return true;
        }

        /// <summary>
        /// Удаляет данный объект из базы данных
        /// </summary>
        public bool Delete()
        {
            // A catalog that was never saved returns false.
            if (IsAdded)
                return false;

            if (IsSystem)
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.CannotDeleteSystemObject, _name));
            }

            // On success the id is reset to zero, so IsAdded becomes true again and the manager
            // drops the catalog; a false result from the server leaves the state unchanged.
            if (Manager.ReferenceInfo.Connection.Server.DeleteCatalog(_id))
            {
                _id = 0;
                Manager.RemoveCatalog(this);
                return true;
            }

            return false;
        }

        internal virtual SelroLia.DOCs.Data.Catalogs.Catalog ToServerCatalog()
        {
            var serverObj = new SelroLia.DOCs.Data.Catalogs.Catalog
            {
                Key = new GuidKey { Id = _id, Guid = _guid },
                Name = _name ?? string.Empty
            };

            // A private catalog sends no access list and takes the current connection's user as
            // owner; otherwise UserId keeps its default.
            if (_isPrivate)
            {
                serverObj.UsersUseType = default;
                serverObj.Users = null;
                serverObj.UserId = Manager.ReferenceInfo.Connection.ClientView.UserId;
            }
            else
            {
                // Casts between the configuration and data enums by underlying value.
                serverObj.UsersUseType = (Data.ItemListUseType)_usersUseType;
                serverObj.Users = _users.ToList();
            }

            return serverObj;
        }

        #endregion

        /// <summary>
        /// Создает загрузчик для данной папки
        /// Запросы загрузчика выполняются со всеми дочерними папками
        /// </summary>
        public ReferenceObjectCollection CreateLoader(IEnumerable<CatalogFolder> folders, Filter filter = null,
            MacroContext formulaContext = null)
        {
            // The loader's queries cover every subfolder of the given folders.
            if (folders == null)
            {
                throw new ArgumentNullException(nameof(folders));
            }

            var validFolders = new List<CatalogFolder>();

            // The sequence is enumerated once; null entries are skipped, and any folder from
            // another catalog fails the whole call.
            foreach (var folder in folders)
            {
                if (folder == null) continue;

                if (folder.Catalog != this)
                {
                    throw new ArgumentException(
                        string.Format(Strings.Messages.FolderDoesNotBelongToCatalog, folder, this),
                        nameof(folders));
                }

                validFolders.Add(folder);
            }

            // Empty input, or input made up only of nulls, throws.
            if (validFolders.Count == 0)
            {
                throw new ArgumentException(Strings.Messages.CatalogFoldersIsNotSpecified, nameof(folders));
            }

            // The returned collection runs its queries through a CatalogLoader built from the
            // checked folders, the filter and the macro context.
            return new ReferenceObjectCollection(
                new CatalogLoader(this, validFolders, filter, formulaContext));
        }

        /// <summary>
        /// Тип списка разрешённых или запрещённых пользователей
        /// </summary>
        public ItemListUseType AccessUsersUseType
        {
            get => _usersUseType;
            set
            {
                // Assigning the current value leaves IsModified unchanged.
                if (_usersUseType == value)
                    return;

                IsModified = true;
                _usersUseType = value;
            }
        }

        /// <summary>
        /// Список разрешенных пользователей
        /// </summary>
        public List<UserReferenceObject> GetAccessUsers()
            => Manager.Reference.Connection.References.Users.Find(_users, null).OfType<UserReferenceObject>().ToList();

        /// <summary>
        /// Задает список разрешенных пользователей
        /// </summary>
        public void SetAccessUsers(IEnumerable<UserReferenceObject> users)
        {
            // IsModified is set even when the new list matches the old one.
            IsModified = true;
            // Null users are dropped and duplicates collapse to one guid; a null sequence makes
            // Where throw ArgumentNullException.
            _users = new HashSet<Guid>(users.Where(u => u != null).Select(u => u.Guid));
        }

        /// <summary>
        /// Проверяет, разрешено ли добавление, редактирование и удаление объектов в папках данного каталога
        /// </summary>
        public bool ChangingFolderObjectsAllowed()
        {
            // Administrators and private catalogs are allowed before any user list is resolved.
            if (Manager.Reference.Connection.IsAdministrator)
                return true;

            if (IsPrivate)
                return true;

            var currentUser = Manager.Reference.Connection.ClientView.GetUser();
            // True when the GetAllInternalUsers result of any listed user object contains the
            // current user.
            var allowed = GetAccessUsers().Any(userObj => userObj.GetAllInternalUsers().Contains(currentUser));

            // With type Exclude: listed gives false, unlisted gives true. With any other type: listed
            // gives true, unlisted gives false.
            return (AccessUsersUseType != ItemListUseType.Exclude) == allowed;
        }

        /// <summary>
        /// Строковое представление каталога в виде имени
        /// </summary>
        public override string ToString() => _name;

        #region IList<CatalogFolder>

        /// <summary>
        /// Возвращает индекс указанной папки
        /// </summary>
        public int IndexOf(CatalogFolder item)
        {
            // Like the other IList members, this loads folders on first use and works on the flat
            // list, not the roots.
            return Folders.IndexOf(item);
        }

        /// <summary>
        /// Возвращает папку, хранящуюся по указанному индексу
        /// </summary>
        public CatalogFolder this[int index]
        {
            // Indexes the flat list; an out-of-range index throws ArgumentOutOfRangeException, and
            // the setter is not supported.
            get => Folders[index];
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Mutating list members throw; folders change only through AddFolder and RemoveFolder.
        /// </summary>
        void IList<CatalogFolder>.Insert(int index, CatalogFolder item) => throw new NotSupportedException();

        void IList<CatalogFolder>.RemoveAt(int index) => throw new NotSupportedException();

        /// <summary>
        /// Указывает, содержится ли указанная папка
        /// </summary>
        public bool Contains(CatalogFolder item)
        {
            return Folders.Contains(item);
        }

        /// <summary>
        /// Копирует содержимое коллекции в массив, начиная с указанного индекса
        /// </summary>
        /// <param name="array">Назначение</param>
        /// <param name="arrayIndex">Индекс, по которому должны быть записаны элементы</param>
        public void CopyTo(CatalogFolder[] array, int arrayIndex)
        {
            // List.CopyTo throws if the array is null or too small from arrayIndex on.
            Folders.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Возвращает количество папок каталога
        /// </summary>
        public int Count => Folders.Count;

        /// <summary>
        /// Коллекция доступна только для чтения
        /// </summary>
        public bool IsReadOnly => true;

        void ICollection<CatalogFolder>.Add(CatalogFolder item) => throw new NotSupportedException();

        void ICollection<CatalogFolder>.Clear() => throw new NotSupportedException();

        bool ICollection<CatalogFolder>.Remove(CatalogFolder item) => throw new NotSupportedException();

        /// <summary>
        /// Возвращает перечислитель, осуществляющий обход коллекции
        /// </summary>
        public IEnumerator<CatalogFolder> GetEnumerator()
        {
            // The enumerator walks the live list, so an AddFolder or RemoveFolder during
            // enumeration makes it throw InvalidOperationException.
            return Folders.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Non-null catalogs sort after null; negative ids take part only when this catalog's id is
        /// negative.
        /// </summary>
        public int CompareTo(Catalog other)
        {
            if (other == null)
            {
                return 1;
            }

            // Example: an Id of -2 against 5 gives a negative result, so the system catalog sorts
            // first; -2 against -2 falls through to the names.
            if (Id < 0 && Id != other.Id)
            {
                return Id.CompareTo(other.Id);
            }

            // String.Compare is culture-sensitive and puts a null name before any non-null one.
            return String.Compare(_name, other._name);
        }
    }
}
