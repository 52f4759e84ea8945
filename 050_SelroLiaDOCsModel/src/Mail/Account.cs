using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Представляет учетную запись почтового сервера.
	/// </summary>
	public abstract class Account
	{
        /// <summary>
        /// список папок для учетной записи
        /// </summary>
		internal MailFolderCollection _folders;

        /// <summary>
        /// Список правил обработки писем. Может содержать удаленные правила.
        /// </summary>
        private List<MailRule> _rules;

		private User _owner;
		
		/// <summary>
		/// Идентификатор учетной записи.
		/// </summary>
		public abstract Guid Guid { get; }

		/// <summary>
		/// Идентификатор учетной записи.
		/// </summary>
		internal abstract int Id { get; }

		/// <summary>
		/// Имя учетной записи.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Возвращает имя учетной записи из источника данных.
		/// </summary>
		/// <returns>
		/// Имя учетной записи из источника данных.
		/// </returns>
		public abstract ValueTask<string> GetNameAsync( CancellationToken token = default( CancellationToken ) );

		/// <summary>
		/// Получить тип папки для стандартных из почтового сервера.
		/// </summary>
		/// <param name="folder">
		/// Папка.
		/// </param>
		/// <returns>
		/// Тип папки.
		/// </returns>
		internal abstract MailFolderType GetFolderType( MailFolder folder );

		/// <summary>
		/// Определить является ли папка системной (не доступен пользователю для создания, удаления, переименования, переноса папок).
		/// </summary>
		/// <param name="folder">Папка.</param>
		/// <returns>True - если папка системная (Inbox, Junk, Outbox, Sent Items, Deleted Items).</returns>
		public abstract bool IsSystemFolder( MailItemFolder folder );

		/// <summary>
        /// отправка сообщения по SMTP
        /// </summary>
        /// <param name="message">
        /// Отправляемое сообщение.
        /// </param>
        public abstract void SendMessage( MailMessage message );

        /// <summary>
        /// Установить состояние сообщений - "Не прочитано".
        /// </summary>
        /// <param name="messages">
        /// Сообщения.
        /// </param>
        /// <returns>
        /// True, если для всех сообщений можно установить аттрибут IsRead, который будет сохранен после закрытия клиента.
        /// </returns>
        public abstract bool SetMessagesUnread( IEnumerable<MailMessage> messages );

        /// <summary>
        /// Установить состояния сообщений - "Прочитано".
        /// </summary>
        /// <param name="messages">
        /// Сообщения.
        /// </param>
        /// <returns>
        /// True, если для всех сообщений можно установить аттрибут IsRead, который будет сохранен после закрытия клиента.
        /// </returns>
        public abstract bool SetMessagesRead( IEnumerable<MailMessage> messages );

        /// <summary>
        /// Установить всем сообщениям в папке статус <see cref="MailMessage.IsRead"/> - "Прочитано"
        /// </summary>
        /// <returns>
        /// True, если для всех сообщений в папке можно установить аттрибут IsRead, который будет сохранен после закрытия клиента.
        /// </returns>
        public abstract bool SetFolderRead( MailItemFolder mailItemFolder);

        /// <summary>
        /// Установить всем сообщениям в папке статус <see cref="MailMessage.IsRead"/> - "Не прочитано"
        /// </summary>
        /// <returns>
        /// True, если для всех сообщений в папке можно установить аттрибут IsRead, который будет сохранен после закрытия клиента.
        /// </returns>
        public abstract bool SetFolderUnread( MailItemFolder mailItemFolder);

        /// <summary>
        /// можно ли для учетной записи сохранять сообщения
        /// </summary>
        /// <remarks>
        /// Для тех read only учетных записей которые обновляются террасом 
        /// this.Connection.ClientView.UserId != учетной записи.OwnerId,
        /// сообщения для него являются как бы прочитанными (IsRead = true) иначе получается бессмысленный обмен
        /// этими сообщениямумежду клиентами
        /// </remarks>
        public abstract bool CanSaveMessagesOnServer { get; }

        /// <summary>
        /// Загрузить список папок. Независимо от состояния <see cref="IsLoggedIn"/>.
        /// </summary>
        /// <returns>
        /// Список папок.
        /// </returns>
        internal abstract List<Data.Mail.MailFolder> LoadFolders();
		
		/// <summary>
		/// Возвращает список папок из источника данных.
		/// </summary>
		/// <returns>
		/// Список папок из источника данных.
		/// </returns>
		internal abstract ValueTask<List<Data.Mail.MailFolder>> LoadFoldersAsync( CancellationToken token = default( CancellationToken ) );

		/// <summary>
        /// Загрузить список правил. Независимо от состояния <see cref="IsLoggedIn"/>.
        /// </summary>
        /// <returns>
        /// Список правил.
        /// </returns>
        internal abstract List<Data.Mail.MailRule> LoadRules();

        /// <summary>
        /// Создать адрес отправителя.
        /// </summary>
        /// <returns>
        /// Адрес отправителя.
        /// </returns>
        internal abstract MailAddress CreateFromAddress();

        /// <summary>
        /// Проверить является ли адрес адресом учетной записи.
        /// </summary>
        /// <param name="address">
        /// Адрес.
        /// </param>
        /// <returns>
        /// True, если адрес является адресом учетной записи.
        /// </returns>
        internal abstract bool IsAccountAddress( MailAddress address );

		/// <summary>
		/// Поиск сообщения в почтовых папках по его глобальному идентификатору.
		/// </summary>
		/// <param name="globalId">Глобальный идентификатор сообщения.</param>
		/// <returns>Сообщение.</returns>
		public abstract MailMessage FindMessage( Int32 globalId, Int32 folderId );

		/// <summary>
		/// Поиск сообщения во всех почтовых папках по его глобальному идентификатору.
		/// </summary>
		public MailMessage FindMessage( Int32 globalId )
		{
			return FindMessage( globalId, 0 );
		}

        /// <summary>
        /// Загрузить вложение.
        /// </summary>
        /// <param name="attachment">Вложение.</param>
        /// <returns>Данные вложения.</returns>
        internal abstract System.IO.Stream DownloadFile( FileAttachment attachment );

        /// <summary>
        /// Загрузить содержимое письма.
        /// </summary>
        /// <param name="bodyType">Тип содержимого.</param>
        /// <param name="htmlImages">встраиваемые внутрь HTML картинки</param>
        /// <returns>Содержимое сообщения.</returns>
        internal abstract string DownloadBody( MailItem item, out MailBodyType bodyType, out HtmlImageAttachment[] htmlImages );

		/// <summary>
		/// Подготовить сообщение для пересылке по почте. Добавить вложения.
		/// </summary>
		internal abstract Attachment OnForwardAttachment( Attachment attachment );

        /// <summary>
        /// Used for accounts that belong to another user. Access is given explicitly here, while
        /// the public constructor grants full access.
        /// </summary>
        internal Account( ServerConnection connection, Int32 ownerId, MailMessagesAccess access ) : this( connection )
        {
            this.OwnerId = ownerId;
            this.MessagesAccess = access;
        }

        /// <summary>
        /// Объект для синхронизации доступа к данным.
        /// </summary>
        internal readonly object _syncRoot = new object();

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelroLia.DOCs.Model.Mail.Account"/>.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        public Account( ServerConnection connection )
        {
            // Every folder, owner and rule operation goes through the connection, so null is
            // rejected at once.
            this.Connection = connection ?? throw new ArgumentNullException( "connection" );

            // By default the account counts as fresh, owned by the current user with full access
            // to messages.
            this.MessagesAccess = MailMessagesAccess.All;

            // предположим что учетная запись свежесозданнная, т.е. свой владелец
            this.OwnerId = connection.ClientView.UserId;
        }

        /// <summary>
        /// Залогинена ли учетная запись на сервере.
        /// </summary>
        public virtual bool IsLoggedIn
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// учетная запись - личная (своя) пользователя
        /// </summary>
        /// <remarks>
        /// Учетные записи могут быть одиночные, когда доступ только у владельца, и общие доступны многим пользователям для чтения
        /// в том числе и свои личные тоже
        /// </remarks>
        public bool IsClientViewAccount
        {
            get
            {
                // True only when the stored owner id equals the current user id. After the id has
                // been negated as unknown, this is never true.
                return this.OwnerId == this.Connection.ClientView.UserId;
            }
        }

        /// <summary>
        /// Владелец учетной записи.
        /// </summary>
        public Int32 OwnerId { get; internal set; }

        /// <summary>
        /// Владелец учетной записи.
        /// </summary>
        public User Owner
        {
            get
            {
                // если владелец не загружен, или устарел то перезагружаем
                if ( this._owner == null || this._owner.IsNotActual )
                {
                    // проверка для оптимизации не поход в базу, когда подразделение не задано 
                    if ( this.OwnerId > 0 )
                    {
                        // A missing user negates OwnerId. The > 0 check then stops any further
                        // lookups, so an unknown owner is queried only once until the id is reset.
                        this._owner = this.Connection.References.Users.Find( this.OwnerId ) as User;
                        if ( this._owner == null )
                        {
                            // требуем из базы информацию о подразделении только, если его сохраненный идентификатор имеет правильный знак
                            this.OwnerId = -this.OwnerId;
                        }
                    }
                }

                // сохранение на будущее
                return this._owner;
            }
        }

        /// <summary>
		/// Соединение с сервером.
		/// </summary>
		public ServerConnection Connection { get; }

        /// <summary>
        /// Получить список папок.
        /// </summary>
        public MailFolderCollection Folders
        {
            // When folders are unavailable, each call gets a new empty collection. That collection
            // is not cached and does not reach the server.
            get
            {
                // Для того чтобы закрыть доступ видят ли папки пользователя вообще
                if ( !this.IsFoldersAvailable() )
                {
                    // пустая коллекция не трогает сервер
                    return new MailFolderCollection( this.Connection, Enumerable.Empty<MailFolder>() );
                }

                // The lock makes concurrent first reads load the folders only once.
                lock ( this._syncRoot )
                {
                    // Загружаем список папок, если нужно
                    if ( _folders == null )
                    {
                        this.ReloadFolders();
                    }

                    // Возвращаем список папок
                    return _folders;
                }
            }
        }

        /// <summary>
        /// Папка входящих ( "Inbox" ) для этой учётной записи.
        /// </summary>
        public virtual MailFolder Inbox
        {
            get
            {
                return this.Folders.Find( MailFolderType.Inbox );
            }
        }

        /// <summary>
        /// Папка отправленных сообщений ( "Sent Items" ) для этой учётной записи.
        /// </summary>
        public virtual MailFolder SentItems
        {
            get
            {
                return this.Folders.Find( MailFolderType.SentItems );
            }
        }

        /// <summary>
        /// Папка черновиков ( "Draft" ) для этой учётной записи.
        /// </summary>
        public virtual MailFolder Drafts
        {
            get
            {
                return this.Folders.Find( MailFolderType.Drafts );
            }
        }

        /// <summary>
        /// Папка удаленных сообщений ( "Deleted" ) для этой учётной записи.
        /// </summary>
        public virtual MailFolder DeletedItems
        {
            get
            {
                return this.Folders.Find( MailFolderType.DeletedItems );
            }
        }

        /// <summary>
        /// Произошла добавление папки с рутовому каталогу учетной записи
        /// </summary>
        public event MailFolderAddedHandler MailFolderAdded;

        /// <summary>
        /// Получить список правил.
        /// </summary>
        public IEnumerable<MailRule> Rules
        {
            get
            {
                lock ( _syncRoot )
                {
                    // Загружаем список правил, если нужно
                    if ( _rules == null )
                    {
                        // The list holds deleted rules as well; the getter filters them out. The
                        // filter runs lazily, outside the lock.
                        ReloadRules();
                    }

                    // Возвращаем список правил
                    return _rules.Where( o => !o.IsDeleted );
                }
            }
        }

        /// <summary>
        /// Доступ к сообщениям учетной записи.
        /// </summary>
        public MailMessagesAccess MessagesAccess { get; private set; }

        /// <summary>
		/// Получить владельца учетной записи.
		/// </summary>
		public async Task< User > GetOwnerAsync( CancellationToken token = default( CancellationToken ) )
		{ 
			// если владелец не загружен, или устарел то перезагружаем
			if ( _owner == null || _owner.IsNotActual )
			{
                // проверка для оптимизации не поход в базу, когда подразделение не задано 
                if ( this.OwnerId > 0 )
                {
                    // Same rule as in Owner: an owner that is not found makes the id negative, so
                    // later calls skip the lookup.
                    var user = await this.Connection.References.Users.FindAsync( this.OwnerId, token ).ConfigureAwait( false );
                    this._owner = user as User;
                    if ( this._owner == null )
                    {
                        // требуем из базы информацию о подразделении только если его сохраненный идентификатор имеет правильный знак
                        this.OwnerId = -this.OwnerId;
                    }
                }
			}

			// сохранение на будущее
			return _owner;
		}

        /// <summary>
        /// Получить список папок.
        /// </summary>
        public async ValueTask< MailFolderCollection > GetFoldersAsync( CancellationToken token = default( CancellationToken ) )
        {
            // Для того чтобы закрыть доступ видят ли папки пользователя вообще
            if ( !this.IsFoldersAvailable() )
            {
                // пустая коллекция не трогает сервер
                return new MailFolderCollection( this.Connection, Enumerable.Empty<MailFolder>() );
            }

            // Загружаем список папок, если нужно
            if ( _folders == null )
            {
                // The load happens without taking _syncRoot, unlike the synchronous Folders
                // getter.
                await this.ReloadFoldersAsync( token ).ConfigureAwait( false );
            }

            // Возвращаем список папок
            return _folders;
        }

        /// <summary>
        /// кешируем указание, что папки учетной записи доступны
        /// поскольку надо проверка пользователя
        /// </summary>
        protected virtual bool IsFoldersAvailable()
        {
            // Derived accounts override this to hide folders from users who may not see them.
            return true;
        }

        /// <summary>
        /// Перезагрузить список папок.
        /// </summary>
        public void ReloadFolders()
        {
            lock ( _syncRoot )
            {
                // создаем коллекцию для хранения папок
                var folders = new DomainObjectCollection<MailFolder>.CreationHelper();

                // Existing MailFolder instances are reused and refreshed by id, so references held
                // elsewhere stay valid across reloads.
                var foldersData = this.LoadFolders();
                using ( var itor = foldersData.GetEnumerator() )
                {
                    while ( itor.MoveNext() )
                    {
                        var folderData = itor.Current;
                        
                        // интересуемся только сообщениями, а не прочими типами папок
                        if ( folderData.Type != MailItemType.Message )
                        {
                            continue;
                        }

                        // Если папка была загружена, то обновляем ее данные, иначе создаем новую
                        MailFolder folder = null;
                        if ( _folders != null )
                        {
                            folder = _folders.Find( folderData.Key.Id );
                        }

                        if ( folder == null )
                        {
                            // если папка отсутствует создаде
                            folder = new MailFolder( this, folderData );
                        }
                        else
                        {
                            // обновляем информацию о папке
                            folder.Refresh( folderData );
                        }

                        // Folders missing from the new data are not carried over, so they leave
                        // the collection.
                        folders.Add( folder );
                    }
                }

                // создаем коллекцию однако не загружаем все подпапки
                // на случай большого их количества (папки сообщений синхронизируются с IMAP)
                this._folders = new MailFolderCollection( this.Connection, folders );

                // This runs after _folders is replaced, so overrides see the new collection.
                OnReloadFolders( foldersData );
            }
        }

        /// <summary>
        /// Перезагрузить список папок.
        /// </summary>
        public async ValueTask ReloadFoldersAsync( CancellationToken token = default( CancellationToken ) )
        {
            var folders = new DomainObjectCollection<MailFolder>.CreationHelper();

            // This does the same as ReloadFolders without the lock, so it can run alongside
            // synchronous access.
            var foldersData = await this.LoadFoldersAsync( token ).ConfigureAwait( false );
            foreach ( var folderData in foldersData )
            {
                // интересуемся только сообщениями, а не прочими типами папок
                if ( folderData.Type != MailItemType.Message )
                {
                    continue;
                }

                // Если папка была загружена, то обновляем ее данные, иначе создаем новую
                MailFolder folder = null;
                if ( _folders != null )
                {
                    folder = _folders.Find( folderData.Key.Id );
                }

                if ( folder == null )
                    folder = new MailFolder( this, folderData );
                else
                    folder.Refresh( folderData );

                folders.Add( folder );
            }

            // создаем коллекцию однако не загружаем все подпапки
            // на случай большого их количества (папки сообщений синхронизируются с IMAP)
            this._folders = new MailFolderCollection( this.Connection, folders );

            OnReloadFolders( foldersData );
        }


        /// <summary>
        /// переопределенный роутинг после загрузки данных о папках
        /// </summary>
        internal virtual void OnReloadFolders( List<Data.Mail.MailFolder> serverData )
        {            
        }

        /// <summary>
        /// Перезагрузить список правил.
        /// </summary>
        public void ReloadRules()
        {
            // With forbidden access the list is empty and the server is never asked. This happens
            // before the lock.
            if ( MessagesAccess == MailMessagesAccess.Forbidden )
            {
                _rules = new List<MailRule>();
                return;
            }

            lock ( _syncRoot )
            {
                var rules = this.LoadRules();

                // The existing list is cleared rather than replaced, so enumerations already
                // handed out by Rules follow the new content.
                if ( _rules == null )
                    _rules = new List<MailRule>();
                else
                    _rules.Clear();

                // Обходим все правила
                foreach ( var ruleData in rules )
                {
                    var rule = _rules.FirstOrDefault( r => r.Id == ruleData.Key.Id );
                    if ( rule == null )
                        _rules.Add( new MailRule( this, ruleData ) );
                    else
                        rule.Refresh( ruleData );                    
                }

                // Сортируем правила в порядке их применения
                _rules.Sort( CompareRuleOrder );
            }
        }

        /// <summary>
        /// Сравнить два правила почты.
        /// </summary>
        /// <param name="rule1">Первое правило.</param>
        /// <param name="rule2">Второе правило.</param>
        private static int CompareRuleOrder( MailRule rule1, MailRule rule2 )
        {
            // Ascending order: a lower PriorityIndex is applied first.
            return rule1.PriorityIndex.CompareTo( rule2.PriorityIndex );
        }

        /// <summary>
        /// Установить состояние сообщения - "Не прочитано".
        /// </summary>
        /// <param name="message">
        /// Сообщение.
        /// </param>
        /// <returns>
        /// True, если аттрибут IsRead - который будет сохранен после закрытия клиента.
        /// </returns>
        public bool SetMessageUnread( MailMessage message )
        {
            return this.SetMessagesUnread( new[] { message } );
        }

        /// <summary>
        /// Установить состояние сообщения - "Прочитано".
        /// </summary>
        /// <param name="message">
        /// Сообщение.
        /// </param>
        /// <returns>
        /// True, если аттрибут IsRead - который будет сохранен после закрытия клиента.
        /// </returns>
        public bool SetMessageRead( MailMessage message )
        {
            return this.SetMessagesRead( new[] { message } );
        }

        /// <summary>
        /// Entries are always in the order inbox, sent, drafts, deleted. An entry is null when that
        /// folder type is not found.
        /// </summary>
        public virtual List<MailFolder> GetRootFolders()
        {
            return new List<MailFolder>(4)
            {
                Inbox,
                SentItems,
                Drafts,
                DeletedItems,
            };
        }

        public virtual async ValueTask< List<MailFolder> > GetRootFoldersAsync( CancellationToken token = default( CancellationToken ) )
        {
            // The calls run one after another in the same order as GetRootFolders. After the first
            // call loads the folders, the others reuse the cache.
            var rootFolders = new List<MailFolder>( 4 )
            {
                await this.GetInboxAsync( token ).ConfigureAwait( false ),
                await this.GetSentAsync( token ).ConfigureAwait( false ),
                await this.GetDraftsAsync( token ).ConfigureAwait( false ),
                await this.GetDeletedAsync( token ).ConfigureAwait( false )
            };

            return rootFolders;
        }

        /// <summary>
        /// Папка входящих ( "Inbox" ) для этой учётной записи.
        /// </summary>
        public virtual async ValueTask<MailFolder> GetInboxAsync( CancellationToken token = default( CancellationToken ) )
        {
            var folders = await this.GetFoldersAsync( token ).ConfigureAwait( false );

            return folders.Find( MailFolderType.Inbox );
        }

        /// <summary>
        /// Папка отправленных сообщений ( "Sent Items" ) для этой учётной записи.
        /// </summary>
        public virtual async ValueTask<MailFolder> GetSentAsync( CancellationToken token = default( CancellationToken ) )
        {
            var folders = await this.GetFoldersAsync( token ).ConfigureAwait( false );

            return folders.Find( MailFolderType.SentItems );
        }

        /// <summary>
        /// Папка удаленных сообщений ( "Deleted" ) для этой учётной записи.
        /// </summary>
        public virtual async ValueTask<MailFolder> GetDeletedAsync( CancellationToken token = default( CancellationToken ) )
        {
            var folders = await this.GetFoldersAsync( token ).ConfigureAwait( false );

            return folders.Find( MailFolderType.DeletedItems );
        }

        /// <summary>
        /// Папка черновиков ( "Draft" ) для этой учётной записи.
        /// </summary>
        public virtual async ValueTask<MailFolder> GetDraftsAsync( CancellationToken token = default( CancellationToken ) )
        {
            var folders = await this.GetFoldersAsync( token ).ConfigureAwait( false );

            return folders.Find( MailFolderType.Drafts );
        }

        internal virtual bool AddFolder(MailItemFolder mailFolder)
        {
            MailFolder folder = mailFolder as MailFolder;
            if (folder == null)
                return false;

            lock (_syncRoot)
            {
                // This expects the folders to be loaded already. The event fires inside the lock,
                // so handlers run while _syncRoot is held.
                this._folders.Add( folder );
                this.MailFolderAdded?.Invoke( folder );
                return true;
            }
        }

        internal virtual bool RemoveFolder(MailItemFolder mailFolder)
        {
            // Folders that are not MailFolder are never tracked, so removing them reports false.
            MailFolder folder = mailFolder as MailFolder;
            if (folder == null)
                return false;

            lock (_syncRoot)
            {
                return this._folders.Remove( folder );
            }
        }

        /// <summary>
        /// Добавить правило обработки сообщений.
        /// </summary>
        /// <param name="rule">Добавляемое правило.</param>
        public void AddRule( MailRule rule )
        {
            // All rule changes need full message access; anything less throws.
            if ( this.MessagesAccess != MailMessagesAccess.All )
            {
                throw new InvalidOperationException( Messages.NoRightsForOperation );
            }

            lock ( _syncRoot )
            {
                // Adding the same rule twice does nothing.
                if ( _rules == null )
                    _rules = new List<MailRule>();
                else if ( _rules.Contains( rule ) )
                    return;

                // A new rule goes last: with priorities 1, 2 and 5 it gets 6, and in an empty list
                // it gets 1. The list is not re-sorted, which is fine because the new rule has the
                // highest index.
                rule.PriorityIndex = _rules.Count == 0 ? 1 : _rules.Max( r => r.PriorityIndex ) + 1;
                _rules.Add( rule );
            }
        }

        /// <summary>
        /// Удалить правило обработки сообщений.
        /// </summary>
        /// <param name="rule">Удаляемое правило.</param>
        public void RemoveRule( MailRule rule )
        {
            if ( this.MessagesAccess != MailMessagesAccess.All )
            {
                throw new InvalidOperationException( Messages.NoRightsForOperation );
            }

            lock ( _syncRoot )
            {
                if ( _rules == null || !_rules.Contains( rule ) )
                    return;

                // В случае записи, которая еще не сохранялась, просто удаляем ее из списка
                if ( rule.Id == 0 )
                {
                    _rules.Remove( rule );
                }
                else
                {
                    rule.IsDeleted = true;
                }
            }
        }

        /// <summary>
        /// Переместить правило обработки выше.
        /// </summary>
        /// <param name="rule">Перемещаемое правило.</param>
        public void MoveRuleUp( MailRule rule )
        {
            if ( this.MessagesAccess != MailMessagesAccess.All )
            {
                throw new InvalidOperationException( Messages.NoRightsForOperation );
            }

            if ( _rules == null )
                return;

            // Neighbours are found by list position, which matches priority order because the list
            // is kept sorted. Deleted rules still take part in the swap.
            int index = _rules.IndexOf( rule );
            if ( index <= 0 )
                return;

            // The two priorities are swapped and the list is sorted again, so positions follow the
            // new priorities.
            int priorityIndex = rule.PriorityIndex;
            rule.PriorityIndex = _rules[index - 1].PriorityIndex;
            _rules[index - 1].PriorityIndex = priorityIndex;

            _rules.Sort( CompareRuleOrder );
        }

        /// <summary>
        /// Переместить правило обработки ниже.
        /// </summary>
        /// <param name="rule">Перемещаемое правило.</param>
        public void MoveRuleDown( MailRule rule )
        {
            if ( this.MessagesAccess != MailMessagesAccess.All )
            {
                throw new InvalidOperationException( Messages.NoRightsForOperation );
            }

            if ( _rules == null )
                return;

            int index = _rules.IndexOf( rule );
            // A rule already last stays where it is.
            if ( index >= _rules.Count - 1 )
                return;

            int priorityIndex = rule.PriorityIndex;
            rule.PriorityIndex = _rules[index + 1].PriorityIndex;
            _rules[index + 1].PriorityIndex = priorityIndex;

            _rules.Sort( CompareRuleOrder );
        }

        ///<summary>
        ///Сохранить правила в базу данных.
        /// </summary>
		public void SaveRules()
		{
			if ( this.MessagesAccess != MailMessagesAccess.All )
			{
				throw new InvalidOperationException( Messages.NoRightsForOperation );
			}

			// Nothing is sent when there are no rules or every rule is saved, unchanged and not
			// deleted.
			if ( _rules.IsNullOrEmpty() || _rules.All( r => !r.IsModified && r.Id > 0 && !r.IsDeleted ) )
				return;

			// Проверяем корректность приоритетов выполнения
			int index = 1;
			// Live rules are renumbered 1, 2, 3… in list order. For example, 2, 5 and 9 become 1,
			// 2, 3, which closes gaps left by deletions.
			foreach ( MailRule rule in _rules )
			{
				if ( !rule.IsDeleted )
					rule.PriorityIndex = index++;
			}

			// Создаем коллекцию для отправки данных на сервер
			var rulesData = new List<Data.Mail.MailRule>( _rules.Where( r => !r.IsDeleted && ( r.IsModified || r.Id == 0 ) ).Select( o => o.ToServer() ) );

			// Сообщаем серверу, что с данными требуется сделать, например: Изменить или Удалить
			foreach ( MailRule rule in _rules.Where( r => r.IsDeleted && r.Id > 0 ) )
			{
				var data = rule.ToServer();
				data.Deleted = true;
				rulesData.Add( data );
			}

			// The reload afterwards fetches server-assigned ids for new rules and drops the
			// deleted ones.
			RequestProcessor.Handle( Connection.MailServer.SaveRules( rulesData ) );

			// Перезагружаем список правил, чтобы получить новые идентификаторы
			ReloadRules();
		}

		
		/// <summary>
		/// Сохранить папку в БД.
		/// </summary>
		/// <param name="folder">Сохраняемая папка.</param>
		/// <returns>True - если папка сохранена, false - если нет прав для сохранения.</returns>
		public virtual bool SaveFolder(MailItemFolder folder)
        {
            if ( folder == null )
                throw new ArgumentNullException( "folder" );
            // Only folders of this account are accepted.
            if ( folder.Account != this )
                throw new ArgumentException( "folder is not account's folder" );
			
			return folder.Save(true);
        }

		/// <summary>
		/// Переместить почтовую папку в другую.
		/// </summary>
		/// <param name="newParentFolder"></param>
		/// <returns></returns>
		public virtual bool MoveMailFolderTo(MailFolder folder, MailFolder newParentFolder)
		{
			if ( this.MessagesAccess != MailMessagesAccess.All )
			{
				throw new InvalidOperationException( Messages.NoRightsForOperation );
			}

			if ( folder == null )
				throw new ArgumentNullException( "folder" );
			if ( folder.Account != this )
				throw new ArgumentException( "folder is not account's folder" );
			
			return folder.MoveTo(newParentFolder);
		}


        /// <summary>
        /// Удалить папку с сообщениями из БД.
        /// В случае удаления папки, удаляем все сообщения, представленные в ней.
        /// </summary>
        /// <param name="folder">Удаляемая папка.</param>
        /// <returns>
        /// True если папка удалена, false если нет прав на удаление папки.
        /// </returns>
		public virtual bool DeleteFolder(MailItemFolder folder, bool useAccountSettings = false)
		{
			// The useAccountSettings argument is not used here.
			return folder.Delete( true, true );
        }

		/// <summary>
		/// Переместить почтовые письма в другую папку в этой же учетной записи.
		/// </summary>
		/// <param name="toFolder"></param>
		/// <param name="messages"></param>
		/// <returns></returns>
		public virtual bool MoveMessagesTo( MailFolder toFolder, IEnumerable<MailMessage> messages)
		{
			if ( toFolder == null )
				throw new ArgumentNullException( "toFolder" );

			// Если нет прав на сохранение, то ничего не происходит
			if ( MessagesAccess != MailMessagesAccess.All )
			{
				throw new InvalidOperationException( Messages.NoRightsForOperation );
			}

			// A move adds the messages to the target folder; taking them out of the source is left
			// to the folder.
			return toFolder.AddMessages( messages);
		}

        /// <summary>
        /// Удалить сообщения.
        /// </summary>
        /// <param name="messages">Удаляемые сообщения.</param>
        /// <returns>
        /// True если сообщения удалены, false - если нет прав.
        /// </returns>
		public virtual bool DeleteMessages( IEnumerable<MailMessage> messages, bool useAccountSettings = false)
		{ 
			// Если нет прав на сохранение, то ничего не происходит
			if ( MessagesAccess != MailMessagesAccess.All )
			{
				throw new InvalidOperationException( Messages.NoRightsForOperation );
			}
			// With account settings, messages outside Deleted Items are moved there, and messages
			// already in it are deleted for good.
			if ( useAccountSettings )
			{
				var messagesToDeletedFolder = messages.Where( m => m.Folder.Type == MailFolderType.DeletedItems ).ToArray();
				var messagesToMoveToDeletedFolder = messages.Where( m => m.Folder.Type != MailFolderType.DeletedItems ).ToArray();
				// An empty group counts as a success and is never sent, so a mixed selection
				// returns true only when both parts succeed.
				bool completedMoving = messagesToMoveToDeletedFolder.Length == 0 || this.MoveMessagesTo( this.DeletedItems, messagesToMoveToDeletedFolder );
                // The recursive call passes false, so it deletes directly and cannot recurse
                // again.
                bool completedDeleting = messagesToDeletedFolder.Length == 0 || this.DeleteMessages( messagesToDeletedFolder, false );
				return completedMoving && completedDeleting;
			}
			else
			{
				// Without account settings the messages are deleted at once, whatever folder they
				// are in.
				return MailMessage.Delete( messages );
			}
        }

        /// <summary>
		/// Возвращает строковое представление <see cref="Account"/>.
		/// </summary>
		/// <returns> <see cref="Name"/>.</returns>
		public override string ToString()
		{
			return Name;
		}
	}
}
