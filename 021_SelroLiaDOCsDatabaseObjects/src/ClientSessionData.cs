using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.DatabaseObjects.Logging.Readers;
using SelroLia.DOCs.Server.DatabaseObjects;

namespace SelroLia.DOCs.DatabaseObjects
{
    /// <summary>
    /// Данные клиентской сессии: пользователь, компьютер и клиентское представление, от имени
    /// которых шлюзы работают с базой, права пользователя и параметры сессии.
    /// </summary>
    public class ClientSessionData : IDisposable
    {
        private LogUser _userInfo;
        private Guid _userGuid;
        private string _userFullName;

        /// <summary>
        /// Opens the session of the given user. The user's rights are read through the database
        /// gateway; without a gateway the session counts as an administrator's.
        /// </summary>
        public ClientSessionData(int userId, int hostId, int clientViewId, DatabaseGateway database)
        {
            Id = Guid.NewGuid();
            SessionGuid = Id;
            _userId = userId;
            HostId = hostId;
            ClientViewId = clientViewId;
            _access = new UserAccessInfo();
            _access.Initialize(userId, database);
            IsSystem = userId == UsersGateway.EvreTroId;
        }

        /// <summary>
        /// A session of another user on the same connection: host, client view, configuration,
        /// transactions mode and opened certificates are taken from the given session.
        /// </summary>
        public ClientSessionData(ClientSessionData session, int userId, Guid userGuid)
            : this(userId, session?.HostId ?? 0, session?.ClientViewId ?? 0, null)
        {
            _userGuid = userGuid;
            if (session != null)
            {
                ConfigurationId = session.ConfigurationId;
                UseTransactions = session.UseTransactions;
                OperationTimeout = session.OperationTimeout;
                IpAddress = session.IpAddress;
                MacAddress = session.MacAddress;
                Certificates = session.Certificates;
            }
            IsSystem = userId == UsersGateway.EvreTroId;
        }

        /// <summary>
        /// Сессия системного пользователя с правами администратора.
        /// </summary>
        public static ClientSessionData CreateAdministratorSession(DatabaseGateway database = null)
        {
            // Rights are not read from the database: the system session is an administrator's.
            return CreateLightweightAdministratorSession();
        }

        /// <summary>
        /// Сессия системного пользователя с правами администратора, без обращения к базе данных.
        /// </summary>
        public static ClientSessionData CreateLightweightAdministratorSession()
        {
            return new ClientSessionData(UsersGateway.EvreTroId, 0, 0, null)
            {
                _userGuid = SystemObjects.EvreTro,
                _userFullName = UsersGateway.EvreTroName,
                IsSystem = true
            };
        }

        /// <summary>
        /// Идентификатор сессии на сервере.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Guid сессии, под которым она пишется в журнал сессий.
        /// </summary>
        public Guid SessionGuid { get; set; }

        private readonly int _userId;

        /// <summary>
        /// The session's user; a system session made before the Users reference gave the system
        /// user's id (a new database's setup) is that user's once it is known.
        /// </summary>
        public int UserId => _userId == 0 && IsSystem ? UsersGateway.EvreTroId : _userId;

        public int HostId { get; }

        public int ClientViewId { get; }

        /// <summary>
        /// Права и группы пользователя сессии.
        /// </summary>
        public UserAccessInfo Access
        {
            get
            {
                // A system session made before the system user was known keeps the administrator's
                // rights it was made with (also when a save re-reads them from the database before
                // that user is known), for that user once the Users reference gives its id.
                if (IsSystem && _userId == 0 && (_access.UserId != UserId || !_access.IsAdministrator))
                    _access.Initialize(UserId, null);
                return _access;
            }
        }

        private readonly UserAccessInfo _access;

        /// <summary>
        /// Признак системной сессии (от имени системного пользователя).
        /// </summary>
        public bool IsSystem { get; private set; }

        /// <summary>
        /// Guid пользователя; read from the Users reference on first use when not given.
        /// </summary>
        public Guid UserGuid
        {
            get
            {
                if (_userGuid == Guid.Empty)
                    _userGuid = UserInfo?.UserGuid ?? Guid.Empty;
                return _userGuid;
            }
        }

        /// <summary>
        /// Полное имя пользователя; read from the Users reference on first use when not given.
        /// </summary>
        public string UserFullName
        {
            get
            {
                if (_userFullName == null)
                    _userFullName = UserInfo?.UserFullName;
                return _userFullName;
            }
        }

        private LogUser UserInfo => _userInfo ?? (_userInfo = UsersReader.GetUserInfo(UserId));

        /// <summary>
        /// Идентификатор клиентской конфигурации сессии.
        /// </summary>
        public int ConfigurationId { get; set; }

        /// <summary>
        /// Мандатный уровень доступа пользователя.
        /// </summary>
        public int AccessLevel { get; set; }

        public string IpAddress { get; set; }

        public string MacAddress { get; set; }

        public bool UseTransactions { get; set; }

        /// <summary>
        /// Время выполнения операции, заданное клиентом; zero leaves the gateways' own timeouts.
        /// </summary>
        public TimeSpan OperationTimeout { get; set; }

        /// <summary>
        /// Сертификаты, открытые в этой сессии.
        /// </summary>
        public CertificateSessionItemsCollection Certificates { get; set; }

        /// <summary>The certificate opened in this session under the Guid, or null.</summary>
        public CertificateSessionItem GetCertificate(Guid certificateGuid)
        {
            lock (_certificatesLock)
                return Certificates?.GetCertificate(certificateGuid);
        }

        /// <summary>Closes the certificate in this session; an unknown Guid changes nothing.</summary>
        public void RemoveCertificate(Guid certificateGuid)
        {
            lock (_certificatesLock)
                Certificates?.Remove(certificateGuid);
        }

        /// <summary>Opens the given certificates in this session, replacing ones with the same Guid.</summary>
        public void ApplyCertificates(CertificateSessionItemsCollection certificates)
        {
            if (certificates == null)
                return;

            lock (_certificatesLock)
            {
                if (Certificates == null)
                    Certificates = new CertificateSessionItemsCollection();
                foreach (var item in certificates)
                    Certificates[item.Key] = item.Value;
            }
        }

        private readonly object _certificatesLock = new object();

        /// <summary>
        /// Registers a connection's application service with this session (a resumed session can
        /// be served by several connections). Returns the id that RemoveApplicationServerCallback
        /// takes when that connection closes.
        /// </summary>
        public string SetApplicationServerCallback(SelroLia.DOCs.RPC.Services.ServiceServer server, SelroLia.DOCs.RPC.Server.ServerCallContext context)
        {
            string id = Guid.NewGuid().ToString("N");
            lock (_callbacks)
                _callbacks[id] = server;
            return id;
        }

        public void RemoveApplicationServerCallback(string internalSessionId)
        {
            lock (_callbacks)
                _callbacks.Remove(internalSessionId);
        }

        /// <summary>The application services of the connections serving this session now.</summary>
        public List<SelroLia.DOCs.RPC.Services.ServiceServer> GetAssociatedCallbacks()
        {
            lock (_callbacks)
                return new List<SelroLia.DOCs.RPC.Services.ServiceServer>(_callbacks.Values);
        }

        private readonly Dictionary<string, SelroLia.DOCs.RPC.Services.ServiceServer> _callbacks = new Dictionary<string, SelroLia.DOCs.RPC.Services.ServiceServer>();

        /// <summary>
        /// Лицензии, занятые сессией.
        /// </summary>
        public List<IProductUsage> Products { get; set; }

        public bool OpenSuccessfully { get; set; }

        public bool NormalShutdown { get; set; }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
            Certificates = null;
        }
    }
}
