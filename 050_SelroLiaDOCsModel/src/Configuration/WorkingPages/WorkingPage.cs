#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.RPC.Client;
using System.Threading.Tasks;
using System.Threading;
using SelroLia.DOCs.Model.Configuration.WorkingPages;

namespace SelroLia.DOCs.Model.Configuration.WorkingPages
{
	/// <summary>
	/// Представляет рабочую страницу.
	/// </summary>
	/// <remarks><para>Для получения всех рабочих страниц воспользуйтесь методом <see cref="WorkingPageManager.GetPages(ServerConnection)">WorkingPageManager.GetPages</see>.</para></remarks>
	/// <seealso cref="WorkingPageManager"/>
	public class WorkingPage : GuidDomainObject 
    {
        private readonly ServerConnection _connection;
        private int _id;
		private Guid _guid;
		private string _name;
		private string _comment;
        private bool _alwaysVisible;
		private byte[] _data;
		private byte[] _iconSource;
		private IconImageHolder _iconHolder;
		private bool _isPrivate;
		private bool _isModified;
		private WorkingPageAccessType _accessType;
		private WorkingPage.StartPageUserCollection? _startPageUsers;
		private WorkingPage.ConfigurationCollection? _configurations;
        private ConfigurationUseType _configurationUseType;
		private Int32 _lastEditorId;
		private User? _lastEditor;
		private DateTime? _lastEditDate;
        private WorkingPageType _pageType;
		private string? _xmlData;

        [Obsolete("Use WorkingPage(ServerConnection connection)")]
		public WorkingPage()
			: this( ServerGateway.Connection )
		{
		}
		
		/// <summary>
        /// Создаёт новый экземпляр класса <see cref="WorkingPage"/> для текущего соединения с сервером PDM.
		/// </summary>
		/// <exception cref="ArgumentNullException">Параметр <paramref name="connection"/> равен <see langword="null"/>.</exception>
        public WorkingPage(ServerConnection connection) : this( connection, WorkingPageType.Windows )
		{
        }

        /// <summary>
        /// Создаёт новый экземпляр класса <see cref="WorkingPage"/> для текущего соединения с сервером PDM.
        /// </summary>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="connection"/> равен <see langword="null"/>.</exception>
        public WorkingPage(ServerConnection connection, WorkingPageType type)
		{
            // Only this constructor checks the connection for null; the internal one used for
            // server data stores it as given.
            _connection = connection ?? throw new ArgumentNullException( nameof( connection ) );
			_id = 0;
            // A new page gets its own Guid at once, but Id stays 0, and IsAdded stays true, until
            // Save returns a key from the server.
            _guid = Guid.NewGuid();
            _name = string.Empty;
            _comment = string.Empty;
            // Data starts as an empty array rather than null, so the Data getter never asks the
            // server about a page that isn't saved yet.
            _data = Array.Empty<byte>();
			_startPageUsers = new StartPageUserCollection( this );
			_configurations = new ConfigurationCollection( this, Array.Empty<Guid>() );
            AccessUsers = new UserCollection( this );
			_pageType = type;
		}

        internal WorkingPage(ServerConnection connection, SelroLia.DOCs.Data.Dialogs.WorkingPage source, IDictionary<int, UserReferenceObject> startPageUsers)
        { 
            _connection = connection;
            this.Initialize( source, startPageUsers );
        }

        /// <summary>
        /// Server data is applied only when nothing is pending; IsModified also checks the start
        /// page, configuration and access collections, so a change in any of them keeps the whole
        /// page as it is.
        /// </summary>
        internal void Initialize(SelroLia.DOCs.Data.Dialogs.WorkingPage source, IDictionary<int, UserReferenceObject> startPageUsers)
        {
            if (this.IsModified)
                return;

            _id = source.Key.Id;
            _guid = source.Key.Guid;
            _name = source.Name;
            _comment = source.Comment;
            _data = source.Data;
            _iconSource = source.Icon;
            // A page counts as private when the server gives it an owner; a UserId of 0 means it
            // is shared.
            _isPrivate = source.UserId != 0;
            _alwaysVisible = source.AlwaysVisible;
            _configurationUseType = (ConfigurationUseType)source.ConfigurationUseType;
            _accessType = (WorkingPageAccessType)source.AccessType;
            _lastEditorId = source.LastEditorId;
            // The cached editor is cleared so that LastEditor looks it up again for the new id.
            _lastEditor = null;
            _lastEditDate = source.LastEditDate;
            _pageType = (WorkingPageType)source.Type;

            List<UserReferenceObject> startUsers;
            bool allUsers = false;

            // The null-conditional makes a null list compare as false, so null and empty both give
            // an empty start user list.
            if (source.StartPageUsers?.Count > 0)
            {
                startUsers = new List<UserReferenceObject>(source.StartPageUsers.Count);
                foreach (int userId in source.StartPageUsers)
                {
                    // User id 0 in the start page list stands for all users. It becomes the
                    // AllUsers flag and is never looked up as a user;
                    // StartPageUserCollection.GetUserIds writes it back as 0.
                    if (userId == 0)
                    {
                        allUsers = true;
                        continue;
                    }
                    // Ids missing from the map passed in are dropped without error, so a start
                    // page user that can't be resolved vanishes from the collection.
                    if (startPageUsers.TryGetValue(userId, out UserReferenceObject user))
                        startUsers.Add(user);
                }
            }
            else
            {
                startUsers = new List<UserReferenceObject>();
            }

            List<UserReferenceObject> accessUsers = new List<UserReferenceObject>(source.AccessUsers.Count);
            foreach (int userId in source.AccessUsers)
            {
                // Access users are looked up one by one through the connection, unlike start page
                // users, which come from the prepared map.
                UserReferenceObject user = _connection.References.Users.Find( userId ) as UserReferenceObject;
                if (user != null)
                    accessUsers.Add( user );
            }

            _startPageUsers = new StartPageUserCollection( this, startUsers, allUsers );
            _configurations = new ConfigurationCollection( this, source.Configurations );
            this.AccessUsers = new UserCollection( this, accessUsers );
        }
		
		/// <summary>
		/// Возвращает соединение, к которому относится рабочая страница.
		/// </summary>
		/// <remarks><para>Свойство <see cref="Connection"/> доступно только для чтения.</para></remarks>
		public ServerConnection Connection
		{
            get { return _connection; }
		}

        /// <summary>
        /// Возвращает идентификатор рабочей страницы.
        /// </summary>
        /// <remarks><para>Свойство <see cref="Id"/> доступно только для чтения.</para></remarks>
        public override int Id
		{
            get { return _id; }
		}

        /// <summary>
        /// Возвращает глобальный уникальный идентификатор рабочей страницы.
        /// </summary>
        public override Guid Guid
		{
            get { return _guid; } 
		}

        /// <summary>
        /// Определяет, является ли рабочая страница новой (ещё не сохранённой в базе данных).
        /// </summary>
        public bool IsAdded
        {
            get { return _id == 0; }
        }

        /// <summary>
        /// Определяет, были ли изменены данные рабочей страницы.
        /// </summary>
        public bool IsModified
        {
            // True when the page's own fields or any of its three collections have changed.
            // Setting it only sets the page's own flag and leaves the collections' state alone.
            get
            {
                if (_isModified)
                    return true;

                if (_startPageUsers?.IsModified == true)
                    return true;

                if (_configurations?.IsModified == true)
                    return true;

                // The null-conditionals and this check cover calls made during construction or
                // Initialize, before the collections exist.
                if (this.AccessUsers == null)
                    return false;

                return this.AccessUsers.IsModified;
            }
            set { _isModified = value; }
        }

        /// <summary>
        /// Возвращает или устанавливает наименование рабочей страницы.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;
                
                _name = value;
                this.IsModified = true;
            }
        }

        /// <summary>
        /// Возвращает или устанавливает комментарий к рабочей странице.
        /// </summary>
        public string Comment
        {
            get { return _comment; }
            set
            {
                if (_comment == value)
                    return;
                
                _comment = value;
                this.IsModified = true;
            }
        }

        /// <summary>
        /// Возвращает тип рабочей страницы.
        /// </summary>
        /// <remarks><para>Свойство <see cref="Type"/> доступно только для чтения.</para></remarks>
        public WorkingPageType Type
        {
            get { return _pageType; }
        }

        /// <summary>
        /// Возвращает или устанавливает признак постоянной доступности.
        /// </summary>
        public bool AlwaysVisible
        {
            get => _alwaysVisible;
            set
            {
                if (_alwaysVisible == value)
                    return;
                
                _alwaysVisible = value;
                this.IsModified = true;
            }
        }

		/// <summary>
		/// Возвращает или устанавливает тип доступа к рабочей странице.
		/// </summary>
		public WorkingPageAccessType AccessType
		{
			get { return _accessType; }
			set
			{
				if (_accessType == value)
					return;
				
				_accessType = value;
                this.IsModified = true;
			}
		}

        /// <summary>
        /// Возвращает список пользователей, которые могут открыть рабочую страницу.
        /// </summary>
        public UserCollection AccessUsers { get; private set; }

		/// <summary>
		/// Возвращает или устанавливает способ использования рабочей страницы с другими конфигурациями.
		/// </summary>
		public ConfigurationUseType ConfigurationUseType
		{
			get => _configurationUseType;
			set
			{
				if (_configurationUseType == value)
					return;
				
				_configurationUseType = value;
                this.IsModified = true;
			}
		}

		/// <summary>
		/// Возвращает список конфигураций, с которыми существует возможность совместного использования рабочей страницы.
		/// </summary>
		public ConfigurationCollection Configurations
		{
			get { return _configurations; }
		}

		/// <summary>
		/// Возвращает значение, определяющее, доступна ли рабочая страница в текущей конфигурации.
		/// </summary>
		public bool CanUseInCurrentConfiguration()
		{
            return this.CanUseInConfiguration( this.Connection.CurrentConfiguration );
		}
		
		/// <summary>
		/// Возвращает значение, определяющее, доступна ли рабочая страница указанной конфигурации.
		/// </summary>
		public bool CanUseInConfiguration( BaseConfiguration configuration )
		{
			if ( configuration == null )
				return false;
			
			// Any ConfigurationUseType other than the two list modes makes the page unavailable in
			// every configuration.
			switch ( this.ConfigurationUseType )
			{
				case ConfigurationUseType.DeniedForConfigurationList:
					return !this.Configurations.Contains( configuration.Guid );
				case ConfigurationUseType.AllowedOnlyForConfigurationList:
					return this.Configurations.Contains( configuration.Guid );
			}
			
			return false;
		}

        /// <summary>
        /// Возвращает или устанавливает данные рабочей страницы.
        /// </summary>
        /// <remarks><para>Если данные получены без ошибок, но пусты, возвращает <see langword="null"/>.</para></remarks>
        public byte[]? Data
        {
	        get
	        {
		        // After the constructors and Save, _data is never null, so only a null from the
		        // server data lets this fetch run.
		        if ( _data == null )
			        _data = this.Connection.Server.GetWorkingPageData( _id ) ?? Array.Empty<byte>();

		        // Both an empty array and a null from the server come back as null, so callers
		        // can't tell "no data" from an empty payload.
		        return _data.Length == 0 ? null : _data;
	        }
	        set
	        {
		        // Setting null and setting an empty array both store an empty array.
		        if ( ByteArrayParameter.Equals( _data, value ) )
			        return;

		        _data = value ?? Array.Empty<byte>();
		        this.IsModified = true;
	        }
        }

        /// <summary>
        /// Возвращает или устанавливает иконку рабочей страницы.
        /// </summary>
        public IconImage? Icon
		{
			get
			{
				// The icon is loaded by Id, so a new page with Id 0 gets whatever IconLoader
				// returns for id 0.
				if ( !_iconHolder.IsLoaded )
					_iconHolder.Set( IconLoader.Load( this.Connection, IconType.WorkingPage, this.Id ) );

				return _iconHolder.Icon;
			}
			set
			{
				// When the icon is not loaded yet, any assignment counts as a change, even null,
				// so the value is always recorded and the page marked modified.
				if ( !_iconHolder.IsLoaded || _iconHolder.Icon != value )
				{
					_iconHolder.Icon = value;
                    // Clearing the icon sends an empty array rather than null, so the server can
                    // tell "remove icon" apart from the null left in _iconSource after Save.
                    _iconSource = value == null ? Array.Empty<byte>() : value.GetServerValue();
					this.IsModified = true;
				}
			}
		}

        /// <summary>
        /// Возвращает или устанавливает признак того, что рабочая страница видна не всем пользователям.
        /// </summary>
        public bool IsPrivate
		{
			get { return _isPrivate; }
			set
			{
				if ( _isPrivate == value )
					return;
				
				_isPrivate = value;
				this.IsModified = true;
			}
		}
		
		/// <summary>
		/// Возвращает список пользователей, для которых данная рабочая страница является рабочей страницей при старте.
		/// </summary>
		/// <remarks><para>Чтобы все пользователи при старте видели данную рабочую страницу, добавьте в список пользователей элемент <see cref="User.AllUsers"/>.</para></remarks>
		public StartPageUserCollection? StartPageUsers
		{
			get { return _startPageUsers; }
		}

		/// <summary>
		/// Возвращает информацию о пользователе, который последним изменил данную рабочую страницу.
		/// </summary>
		public User? LastEditor
		{
			get 
			{
				// An editor that can't be found has its id negated, so the lookup isn't repeated
				// and the getter returns null from then on.
				if ( _lastEditor == null && _lastEditorId > 0 )
				{
					_lastEditor = _connection.References.Users.Find( _lastEditorId ) as User;

					if ( _lastEditor == null )
						_lastEditorId = -_lastEditorId;
				}

				return _lastEditor;
			}
		}

		/// <summary>
		/// Возвращает дату последнего изменения данных о рабочей странице (сохранения рабочей страницы).
		/// </summary>
		public DateTime? LastEditDate
		{
			get { return _lastEditDate; }
		}

		/// <summary>
		/// Сохраняет изменения в рабочей странице.
		/// </summary>
		/// <returns>Значение <see langword="true"/>, если данные рабочей страницы изменились и были сохранены; значение <see langword="false"/>, если данные рабочей страницы не изменились.</returns>
		/// <exception cref="InvalidOperationException">Операция отменена, так как пользователь попытался сделать данную рабочую страницу рабочей страницей при старте для других пользователей.</exception>
		/// <exception cref="InvalidOperationException">Не удалось сохранить данные о рабочей странице на сервере.</exception>
		public bool Save()
		{
			// A new page is always sent, even with no changes, so it gets a server id.
			if ( !this.IsModified && !this.IsAdded )
				return false;
			
			SelroLia.DOCs.Data.Dialogs.WorkingPage page = new SelroLia.DOCs.Data.Dialogs.WorkingPage()
			{
				Key = new GuidKey( _id, _guid ),
				Name = _name ?? string.Empty,
				Comment = _comment ?? string.Empty,
				Data = _data,
                Icon = _iconSource,
				AlwaysVisible = _alwaysVisible,
				ConfigurationUseType = (SelroLia.DOCs.Data.ConfigurationUseType)_configurationUseType,
				AccessType = (SelroLia.DOCs.Data.Dialogs.WorkingPageAccessType)_accessType,
				AccessUsers = this.AccessUsers.GetUserIds(),
                Type = (SelroLia.DOCs.Data.Dialogs.PageType)this.Type,
			};

			if ( _isPrivate )
			{
				// A private page is owned by the current user; the id is taken from the connection
				// each time it is saved.
				page.UserId = this.Connection.ClientView.UserId;

				// A private page may be the start page only for its owner: allowed is an empty
				// list or just the current user, while another user or more than one user throws
				// before anything is sent. The AllUsers flag is not checked here; its setter
				// already refuses it for private pages.
				if ( ( _startPageUsers.Count == 1 && _startPageUsers[0].SystemFields.Id != page.UserId ) || _startPageUsers.Count > 1 )
					throw new InvalidOperationException( Messages.CanNotSetPersonalWorkingPageAsOtherUserStartPage );
			}

            // GetUserIds adds the id 0 for AllUsers, the same form Initialize reads.
            page.StartPageUsers = _startPageUsers.GetUserIds();
            page.Configurations = _configurations?.ToList();
            
			GuidKey key = this.Connection.Server.SaveWorkingPage( page );
            
            if ( key == null )
				throw new InvalidOperationException( Messages.SaveWorkingPageError );
			
			// Only the Id comes back from the key; the Guid stays the one made on the client or
			// loaded before.
			_id = key.Id;
			this.IsModified = false;
			
			// The collections are committed only after the server call works, so after a failed
			// save their changes are still pending.
			_startPageUsers.OnSave();
			_configurations?.OnSave();
			this.AccessUsers.OnSave();
            
			// Once saved, the icon source is cleared so it isn't sent again; until the icon is set
			// again, later saves send a null icon.
			_iconSource = null;
			// The edit date and editor are set from the local clock and the current user, not from
			// the server's record.
			_lastEditDate = DateTime.Now;
			_lastEditorId = this.Connection.ClientView.UserId;
			_lastEditor = null;
			
			return true;
		}

        /// <summary>
        /// Возвращает XML-данные, соответствующие данным рабочей страницы, или <see langword="null"/>, если данные рабочей страницы не являются XML-данными.
        /// </summary>
        public async ValueTask<string?> GetDataXmlAsync( CancellationToken token = default )
        {
            // An empty string counts as not loaded, so a page whose XML is empty asks the server
            // again on every call. A new page never asks and gets back the cached value.
            if ( string.IsNullOrEmpty( _xmlData ) && !this.IsAdded )
            {
                string? dataXml = await this.Connection.Server.GetWorkingPageDataXmlAsync( _id, token ).ConfigureAwait( false );
                _xmlData = dataXml;
            }

            return _xmlData;
        }

        /// <summary>
        /// Сохраняет XML-данные, соответствующие данным рабочей страницы.
        /// </summary>
        public async Task SaveDataXmlAsync( string dataXml, CancellationToken token = default )
        {
            // Nothing is sent when the text equals the current XML; reading it may cost a server
            // call first.
            if ( await this.GetDataXmlAsync( token ).ConfigureAwait( false ) == dataXml )
                return;

            // The cache is updated only when the server reports success, so after a failure the
            // old XML is still cached.
            if ( await this.Connection.Server.SetWorkingPageDataXmlAsync( _id, dataXml, token ).ConfigureAwait( false ) )
                _xmlData = dataXml;
        }
        
		/// <summary>
		/// Возвращает URL-ссылку для перехода к данной рабочей странице.
		/// </summary>
        /// <param name="serverAddress">Адрес сервера PDM. Если сервер, на котором находится документ, является рабочим, то адрес сервера может не указываться. В этом случае ссылка будет содержать либо <see cref="ClientAssemblyConnection.ServerAddress">адрес по-умолчанию</see>, либо IP-адрес текущего сервера. Если сервер, на котором находится документ не является рабочим или важно указать именно DNS-имя, необходимо указать <paramref name="serverAddress"/>.</param>
		/// <returns>Возвращает URL-ссылку для перехода к данной рабочей странице.</returns>
		public string? GetHyperlink( string? serverAddress = null )
		{
            // The link carries the numeric Id, so for a new page it points to pageId=0.
            return UrlGenerator.GetHyperlink( this.Connection, "OpenWorkingPage", $"pageId={this.Id}", serverAddress );
        }

        /// <summary>
        /// Возвращает URL-ссылку для перехода к данной рабочей странице.
        /// </summary>
        /// <param name="serverAddress">Адрес сервера PDM. Если сервер, на котором находится документ, является рабочим, то адрес сервера может не указываться. В этом случае ссылка будет содержать либо <see cref="ClientAssemblyConnection.ServerAddress">адрес по-умолчанию</see>, либо IP-адрес текущего сервера. Если сервер, на котором находится документ не является рабочим или важно указать именно DNS-имя, необходимо указать <paramref name="serverAddress"/>.</param>
        /// <returns>Возвращает URL-ссылку для перехода к данной рабочей странице.</returns>
        public ValueTask<string?> GetHyperlinkAsync( string? serverAddress = null, CancellationToken token = default )
        {
            return UrlGenerator.GetHyperlinkAsync( this.Connection, "OpenWorkingPage", $"pageId={this.Id}", serverAddress, token );
        }

		/// <summary>
		/// Удаляет данные о рабочей странице из хранилища данных. 
		/// </summary>
		/// <remarks><para>Удалить рабочую страницу могут только пользователи группы администраторов.</para></remarks>
		/// <returns><value>true</value>, если данные рабочей страницы были удалены; в противном случае – <value>false</value>.</returns>
		public bool Delete()
		{
			if ( this.IsAdded )
				return false;
			
			if ( this.Connection.Server.DeleteWorkingPage( _id ) )
			{
				// Resetting the Id makes the object count as new again, so Move and Delete return
				// false, and Save would send it as a new page with the same Guid.
				_id = 0;
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Перемещает рабочую страницу вверх на один элемент.
		/// </summary>
		/// <returns><value>true</value>, если рабочая страница была перемещена; в противном случае – <value>false</value>.</returns>
		public bool MoveUp()
		{
			return this.Move( -1 );
		}

		/// <summary>
		/// Перемещает рабочую страницу вниз на один элемент.
		/// </summary>
		/// <returns><value>true</value>, если рабочая страница была перемещена; в противном случае – <value>false</value>.</returns>
		public bool MoveDown()
		{
			return this.Move( +1 );
		}

		/// <summary>
		/// Перемещает рабочую страницу вдоль списка рабочих страниц на заданное количество элементов. 
		/// </summary>
		/// <remarks><para>Если <paramref name="range"/> = 0, этот метод не оказывает никакого влияния на объект и <value>true</value>.</para></remarks>
		/// <param name="range">Количество элементов, на которое необходимо переместить данную рабочую страницу. Для перемещения вверх укажите отрицательное число. Для перемещения вниз укажите положительное число.</param>
		/// <returns><value>true</value>, если рабочая страница была перемещена; в противном случае – <value>false</value>.</returns>
		public bool Move( int range )
		{
			// A new page has no place in the server order, so it can't be moved.
			if ( this.IsAdded )
				return false;
			
			// A zero shift returns true without calling the server.
			if ( range == 0 )
				return true;
			
			return this.Connection.Server.MoveWorkingPage( _id, range );
		}

        public override string ToString()
        {
            return Name;
        }

		#region Коллекции

		/// <summary>
		/// Configuration Guids with change tracking; Commit in OnSave makes the current state the
		/// saved one.
		/// </summary>
		public class ConfigurationCollection : StateCollection<Guid>
		{
			internal ConfigurationCollection( WorkingPage page, IEnumerable<Guid> configurations ) : base( configurations )
			{
                this.Page = page;
			}
			
			public WorkingPage Page { get; private set; }
			
			internal void OnSave()
			{
				this.Commit();
			}
		}

		public class UserCollection : StateCollection<UserReferenceObject>
		{
			internal UserCollection( WorkingPage page ) : base( new List<UserReferenceObject>() )
			{
                this.Page = page;
			}
			
			internal UserCollection( WorkingPage page, List<UserReferenceObject> users ) : base( users )
			{
                this.Page = page;
			}
			
			public WorkingPage Page { get; private set; }
			
			internal void OnSave()
			{
				this.Commit();
			}

            /// <summary>
            /// Virtual so that StartPageUserCollection can add the all users marker.
            /// </summary>
            internal virtual List<int> GetUserIds()
            {
				return this.Select( u => u.SystemFields.Id ).ToList();
            }
		}

		/// <summary>
		/// Start page users plus an AllUsers flag, which is sent to the server as user id 0.
		/// </summary>
		public class StartPageUserCollection : UserCollection
		{
			private bool _allUsers;
			private bool _allUsersChanged;

			internal StartPageUserCollection( WorkingPage page ) : this( page, new List<UserReferenceObject>(), false )
			{
			}
			
			internal StartPageUserCollection( WorkingPage page, List<UserReferenceObject> users, bool allUsers ) : base( page, users )
			{
				_allUsers = allUsers;
			}
			
			public bool AllUsers 
			{ 
				get { return _allUsers; }
				set
				{
					if ( _allUsers == value )
						return;
					
					// Only turning AllUsers on is checked against a private page; turning it off
					// is always allowed.
					if ( value )
						this.ValidateChange();
					
					_allUsers = value;
					_allUsersChanged = true;
					this.IsModified = true;
				}
			}

			protected void ValidateChange()
			{
				if ( this.Page.IsPrivate )
					throw new InvalidOperationException( Messages.CanNotSetPersonalWorkingPageAsOtherUserStartPage );
			}

			protected override bool CanAddItem( UserReferenceObject item )
			{
				User user = item as User;

				// Adding yourself is always allowed. Adding anyone else, or an item that isn't a
				// User, throws when the page is private.
				if ( user == null || user.Id != this.Page.Connection.ClientView.UserId )
					this.ValidateChange();

				return base.CanAddItem( item );
			}

			/// <summary>
			/// The flag is cleared before the base commit, so Reset after a save leaves AllUsers as
			/// it is.
			/// </summary>
			protected override void Commit()
			{
				_allUsersChanged = false;
				base.Commit();
			}

			internal override void Reset( IEnumerable<UserReferenceObject> source )
			{
				base.Reset( source );
				
				// One flip is enough because AllUsers is boolean and the setter returns early when
				// the value is unchanged. Each real change toggles the value, and the flag only
				// records that some change is pending.
				if ( _allUsersChanged )
				{
					_allUsers = !_allUsers;
					_allUsersChanged = false;
				}
			}

			internal override List<int> GetUserIds()
            {
				List<int> list = this.Select( u => u.SystemFields.Id ).ToList();
				
				if ( _allUsers )
					list.Add( 0 );
				
				return list;
            }
		}

		#endregion
	}
}
