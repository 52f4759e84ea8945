/*
 * Holds the event service's settings: defaults, loading from and saving to the registry, and
 * serialization through both DataContract and XmlSerializer. Both public load entry points open an
 * "EventService" key and pass it to one private Load. That Load resets every field to its default
 * and then overrides each value the key provides. Save writes the values back under the same fixed
 * key and removes older connection values. Authorization settings live in a "ServiceAuthorization"
 * subkey handled by ServiceAuthorizationSettings. The install, start and uninstall flags are never
 * written to the registry and exist only in serialized form.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using Microsoft.Win32;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;

namespace SelroLia.DOCs.EventServiceConfig
{
    [Serializable]
    [DataContract]
    [XmlRoot( "EventServiceConfiguration" )]
    [XmlType( "EventServiceConfiguration" )]
    public class ServerConfiguration
    {
        /// <summary>
        /// Calling Clear here means a new instance already holds usable defaults, including a
        /// non-null AuthorizationSettings.
        /// </summary>
        public ServerConfiguration()
        {
            Clear();
        }

        public void Clear()
        {
            StartMode = ServiceStartMode.Manual;
            DelayMinutes = 60;
            ServerPort = 21321;
            // Half the processor count, clamped to the range 1 to 10: 8 cores give 4, 1 core gives
            // 0 and is raised to 1, and 32 cores give 16 and are cut to 10.
            TaskThreadCount = Math.Max( Math.Min( Environment.ProcessorCount / 2, 10 ), 1 );
            UseTransactions = true;
            AuthorizationSettings = new ServiceAuthorizationSettings();
            UninstallServer = false;
        }

        [XmlIgnore]
        private string RootKey
        {
            // The key path is relative to HKEY_LOCAL_MACHINE and is built from the product's
            // registry key.
            get { return ProductConfiguration.LocalMachineRegistryKey + @"\" + "EventService"; }
        }

        public void Load()
        {
            // The key is opened read-only, and OpenSubKey returns null when it is absent; Load
            // then leaves every setting at its default.
            using ( var rk = Registry.LocalMachine.OpenSubKey( RootKey, false ) )
            {
                Load( rk );
            }
        }

        /// <summary>
        /// The caller supplies the key that stands in for the product root, so settings can be read
        /// from a key other than the fixed machine path.
        /// </summary>
        public void LoadFrom( RegistryKey localMachineRegistryKey )
        {
            using ( var rk = localMachineRegistryKey.OpenSubKey( "EventService", false ) )
            {
                Load( rk );
            }
        }

        private void Load( RegistryKey settingsKey )
        {
            // Resetting first means any value missing from the registry falls back to its default
            // rather than keeping an earlier load's value.
            Clear();

            if ( settingsKey == null )
                return;

            // A "Server" value in host:port form takes precedence, and when it is present the
            // "ServerPort" value is ignored.
            var server = ValuesHelper.GetRegistryValue<string>( settingsKey, "Server", (string)null );

            if ( server == null )
            {
                ServerPort = ValuesHelper.GetRegistryValue<int>( settingsKey, "ServerPort", ServerPort );
            }
            else
            {
                string[] hostPort = server.Split( ':' );

                // Only an exact "host:port" split sets the port, so "myhost" or "a:b:c" keeps the
                // default. int.Parse throws on a non-numeric port such as "host:abc".
                if ( hostPort.Length == 2 )
                {
                    ServerPort = int.Parse( hostPort[1] );
                }
            }

            StartMode              = ValuesHelper.GetRegistryValue<ServiceStartMode>( settingsKey, "StartMode", StartMode );
            DelayMinutes           = ValuesHelper.GetRegistryValue<int>( settingsKey, "DelayMinutes", DelayMinutes );
            TaskThreadCount        = ValuesHelper.GetRegistryValue<int>( settingsKey, "TaskThreadCount", TaskThreadCount );
            UseTransactions        = ValuesHelper.GetRegistryValue<bool>( settingsKey, "UseTransactions", UseTransactions );

            // This subkey may be missing, in which case a null key is passed on to
            // AuthorizationSettings.Load.
            using ( var rk = settingsKey.OpenSubKey( @"ServiceAuthorization", false ) )
            {
                AuthorizationSettings.Load( rk );
            }
        }

        public void Save()
        {
            using ( var rk = Registry.LocalMachine.CreateSubKey( RootKey ) )
            {
                // ServiceName is stored although Load never reads it back.
                ValuesHelper.SetRegistryValue( rk, "ServiceName", ServiceName );
                ValuesHelper.SetRegistryValue( rk, "StartMode", StartMode );
                ValuesHelper.SetRegistryValue( rk, "ServerPort", ServerPort );
                ValuesHelper.SetRegistryValue( rk, "DelayMinutes", DelayMinutes );
                ValuesHelper.SetRegistryValue( rk, "TaskThreadCount", TaskThreadCount );
                ValuesHelper.SetRegistryValue( rk, "UseTransactions", UseTransactions );

                // Removing these values makes the next Load take the "ServerPort" path; passing
                // false keeps DeleteValue from throwing when a value is already absent.
                rk.DeleteValue( "Server", false );
                rk.DeleteValue( "Login", false );
                rk.DeleteValue( "Password", false );

                using ( var ask = rk.CreateSubKey( @"ServiceAuthorization" ) )
                {
                    AuthorizationSettings.Save( ask );
                }
            }
        }

        [XmlIgnore]
        public string InstanceName
        {
            // Each read asks ProductConfiguration again, so the name is never cached here.
            get { return ProductConfiguration.GetSetupInstanceName(); }
        }

        private static string LegacyFilePath
        {
            get
            {
                // Points to a .conf file in the directory of the executing assembly.
                return System.IO.Path.Combine(
                    new System.IO.FileInfo( System.Reflection.Assembly.GetExecutingAssembly().Location ).DirectoryName,
                    "SelroLia.DOCs.EventService.conf" );
            }
        }

        [XmlIgnore]
        public string ServiceName
        {
            get
            {
                string serviceName = ProductConfiguration.GetEventServiceName();

                // With an instance name, the result has the form "BaseName (Instance)"; with a
                // null or empty one, the base name is returned unchanged.
                if ( !string.IsNullOrEmpty( InstanceName ) )
                    serviceName += " (" + InstanceName + ")";

                return serviceName;
            }
        }

        /// <summary>
        /// Тип автозапуска службы
        /// </summary>
        [DataMember( Order = 1, EmitDefaultValue = false )]
        [XmlAttribute( "startMode" )]
        public virtual ServiceStartMode StartMode { get; set; }

        /// <summary>
        /// Настройки авторизации в службе
        /// </summary>
        [DataMember( Order = 2, EmitDefaultValue = false )]
        public virtual ServiceAuthorizationSettings AuthorizationSettings { get; set; }

        /// <summary>
        /// Порт сервера
        /// </summary>
        [DataMember( Order = 3, EmitDefaultValue = false )]
        [XmlAttribute( "port" )]
        public virtual int ServerPort { get; set; }

        /// <summary>
        /// Период ожидания между запусками задачи по расписанию, если задача выполнилась с ошибкой, в минутах
        /// </summary>
        [DataMember( Order = 4, EmitDefaultValue = false )]
        [XmlAttribute( "delay" )]
        public virtual int DelayMinutes { get; set; }

        /// <summary>
        /// Количество обрабатываемых задач одновременно
        /// </summary>
        [DataMember( Order = 5, EmitDefaultValue = false )]
        [XmlAttribute( "threads" )]
        public virtual int TaskThreadCount { get; set; }

        /// <summary>
        /// Требовать использования транзакций
        /// </summary>
        [DataMember( Order = 6, EmitDefaultValue = false )]
        [XmlAttribute( "transactions" )]
        public virtual bool UseTransactions { get; set; }

        /// <summary>
        /// Установить службу
        /// </summary>
        [DataMember( Order = 7, EmitDefaultValue = false )]
        [XmlAttribute( "install" )]
        public virtual bool InstallServer { get; set; }

        /// <summary>
        /// Запустить службу
        /// </summary>
        [DataMember( Order = 8, EmitDefaultValue = false )]
        [XmlAttribute( "start" )]
        public virtual bool StartServer { get; set; }

        /// <summary>
        /// Удалить службу
        /// </summary>
        [DataMember( Order = 9, EmitDefaultValue = false )]
        [XmlAttribute( "uninstall" )]
        public virtual bool UninstallServer { get; set; }
    }
}
