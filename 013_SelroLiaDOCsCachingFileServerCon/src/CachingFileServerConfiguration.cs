/*
 * Holds the settings of a caching file server service and moves them between this object and an
 * IConfiguration built from a registry key path and a config file path. The constructor, Load and
 * Clear all reset fields first, so any value not found in storage falls back to a default. Save
 * checks and creates the storage directory before it writes anything, and it rebuilds the storage
 * node on every save. CachingStorage wraps the storage path and raises an event when the path
 * changes, and CachingStorageChangedEventArgs carries that storage to handlers.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Configuration;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.CachingFileServerConfig
{
    [Serializable]
    [DataContract]
    [XmlType("CachingFileServerConfiguration")]
    [XmlRoot("CachingFileServerConfiguration")]
    public class CachingFileServerConfiguration
    {
        private const string _cachingFileServerKey  = "CachingFileServer";
        private const string _startModeKey          = "StartMode";
        private const string _portKey               = "Port";
        private const string _httpEnabledKey        = "HttpEnabled";
        private const string _serviceAuthorizationKey = "ServiceAuthorization";
        private const string _cachingStorageKey     = "CachingStorage";
        private const string _pathKey               = "Path";
        private const string _serviceNameKey        = "ServiceName";

        public CachingFileServerConfiguration()
        {
            // Clear sets CachingStorage to null, so AddDefaultStorage must follow it to leave the
            // new object with a usable path.
            Clear();
            AddDefaultStorage();
        }

        [XmlIgnore]
        public static string InstanceName
        {
            get { return ProductConfiguration.GetSetupInstanceName(); }
        }
        /// <summary>
        /// Имя сервиса сервера файлового кэширования
        /// </summary>
        [XmlIgnore]
        public static string ServiceName
        {
            get
            {
                // The instance name is appended in parentheses when it is set, e.g. a base name
                // "S" with instance "I" gives "S (I)".
                string result = ProductConfiguration.GetCachingFileServerServiceName();
                if (!String.IsNullOrEmpty(InstanceName))
                    result += " (" + InstanceName + ")";
                return result;
            }
        }
        [XmlIgnore]
        private static string RootKey
        {
            // The key path is the product's machine key joined with a backslash to the
            // CachingFileServer subkey.
            get { return ProductConfiguration.LocalMachineRegistryKey + '\\' + _cachingFileServerKey; }
        }

        private static string ConfigFilePath
        {
            get { return System.IO.Path.Combine(PathHelper.GetProductAppDataFolder(PathHelper.AppDataFolderType.Machine), "CachingFileServerService.config"); }
        }
        
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("startMode")]
        public virtual ServiceStartMode StartMode
        {
            get;
            set;
        }
        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("port")]
        public virtual int Port
        {
            get;
            set;
        }
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual ServiceAuthorizationSettings AuthorizationSettings
        {
            get;
            set;
        }
        [DataMember(Order = 4, EmitDefaultValue = false)]
        [XmlAttribute("http")]
        public virtual bool HttpEnabled
        {
            get;
            set;
        }
        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual CachingStorage CachingStorage
        {
            get;
            set;
        }
        [DataMember(Order = 6, EmitDefaultValue = false)]
        [XmlAttribute("install")]
        public virtual bool InstallServer
        {
            get;
            set;
        }
        [DataMember(Order = 7, EmitDefaultValue = false)]
        [XmlAttribute("start")]
        public virtual bool StartServer
        {
            get;
            set;
        }
        [DataMember(Order = 8, EmitDefaultValue = false)]
        [XmlAttribute("uninstall")]
        public virtual bool UninstallServer
        {
            get;
            set;
        }

        /// <summary>
        /// The path is CommonApplicationData, then ProductKey, then CachingFileServer. A new
        /// CachingStorage object replaces the old one, so handlers attached to the old storage are
        /// not carried over.
        /// </summary>
        public void AddDefaultStorage()
        {
            CachingStorage cachingStorage = new CachingStorage
            {
                Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductConfiguration.ProductKey, _cachingFileServerKey),
            };

            CachingStorage = cachingStorage;
        }
        public void Load()
        {
            // Opens the store with the flag false, while Save opens it with true, and disposes it
            // when loading ends.
            using (IConfiguration settingsKey = ConfigurationProvider.GetPlatformDependentConfiguration(RootKey, ConfigFilePath, false))
            {
                Load(settingsKey);
            }
        }

        public void LoadFrom(RegistryKey localMachineRegistryKey)
        {
            // Reads the CachingFileServer subkey under the given key's name instead of the
            // product's root key.
            using (IConfiguration settingsKey = ConfigurationProvider.FromRegistry(System.IO.Path.Combine(localMachineRegistryKey.Name, _cachingFileServerKey), false))
            {
                Load(settingsKey);
            }
        }

        private void Load(IConfiguration settingsKey)
        {
            // Reset first, so the fallbacks passed to GetValue below are the Clear defaults:
            // Manual start mode and the caching file server default port.
            Clear();

            // With no store at all, the result matches a freshly constructed object.
            if (settingsKey == null)
            {
                AddDefaultStorage();
                return;
            }

            StartMode = settingsKey.GetValue<ServiceStartMode>(_startModeKey, this.StartMode);
            Port = settingsKey.GetValue<int>(_portKey, this.Port);
            HttpEnabled = settingsKey.GetValue<bool>(_httpEnabledKey, false);

            IConfiguration authNode = settingsKey.GetNode(_serviceAuthorizationKey);
            // This loads into the fresh settings object created by Clear, not into one left from
            // an earlier load.
            AuthorizationSettings.Load(authNode);

            IConfiguration cacheNode = settingsKey.GetNode(_cachingStorageKey);
            // When the node is missing, CachingStorage stays null after Clear, and Save throws
            // until a storage is assigned.
            if (cacheNode != null)
            {
                // A missing Path value becomes an empty string, which Save also rejects.
                string path = cacheNode.GetValue<string>(_pathKey, String.Empty);
                CachingStorage = new CachingStorage(path);
            }
        }
        public void Save()
        {
            // Both a null storage and an empty or whitespace path end in the same exception.
            string path = CachingStorage?.Path;
            if (String.IsNullOrWhiteSpace(path))
                throw new InvalidOperationException(Texts.MustSpecifyFileStoragePath);

            // The directory is created before the store is opened, so a failure here leaves the
            // stored settings unchanged.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            using (IConfiguration settingsKey = ConfigurationProvider.GetPlatformDependentConfiguration(RootKey, ConfigFilePath, true))
            {
                // The service name is written for other readers of the store; Load never reads it
                // back.
                settingsKey.SetValue<string>(_serviceNameKey, ServiceName);

                settingsKey.SetValue<ServiceStartMode>(_startModeKey, StartMode);
                settingsKey.SetValue<int>(_portKey, Port);
                settingsKey.SetValue<bool>(_httpEnabledKey, HttpEnabled);

                IConfiguration authNode = settingsKey.GetOrCreateNode(_serviceAuthorizationKey);
                AuthorizationSettings.Save(authNode);

                //удаляем старый блок с настройками файлового хранилища, если он есть
                settingsKey.DeleteNode(_cachingStorageKey);

                // Because the old node was deleted, the new node holds only the Path value.
                IConfiguration cacheNode = settingsKey.CreateNode(_cachingStorageKey);
                cacheNode.SetValue<string>(_pathKey, CachingStorage.Path);
            }
        }

        /// <summary>
        /// Resets everything except InstallServer and StartServer, which keep their current values.
        /// </summary>
        public void Clear()
        {
            Port = ServerDefaultPort.CachingFileServer;
            HttpEnabled = false;
            StartMode = ServiceStartMode.Manual;
            AuthorizationSettings = new ServiceAuthorizationSettings();
            CachingStorage = null;
            UninstallServer = false;
        }
    }
    
    [Serializable]
    [DataContract]
    [XmlType("CachingStorage")]
    [XmlRoot("CachingStorage")]
    public class CachingStorage : ICloneable
    {
        /// <summary>
        /// An empty path, not null, so readers of a default-constructed storage get a string.
        /// </summary>
        public CachingStorage()
        {
            Path = String.Empty;
        }

        public CachingStorage(string path)
        {
            Path = path;
        }

        /// <summary>
        /// This copy constructor backs Clone. The copy gets the path but none of the source's event
        /// handlers.
        /// </summary>
        public CachingStorage(CachingStorage source)
        {
            Path = source.Path;
        }

        public delegate void CachingStorageChangedEventHandler(object sender, CachingStorageChangedEventArgs e);

        /// <summary>
        /// The attribute targets the backing field, so subscribers are not serialized with the
        /// storage.
        /// </summary>
        [field: NonSerialized]
        public event CachingStorageChangedEventHandler CachingStorageChanged;

        private string _path;

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("path")]
        public virtual string Path
        {
            get { return _path; }
            set
            {
                // Assigning an equal string raises no event, so handlers see only real changes.
                if (_path == value)
                    return;

                _path = value;
                // The args carry the storage itself, so handlers read the new path. The old value
                // is not kept.
                CachingStorageChanged?.Invoke(this, new CachingStorageChangedEventArgs(this));
            }
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        public CachingStorage Clone()
        {
            return new CachingStorage(this);
        }

        #endregion
    }
    /// <summary>
    /// Carries the CachingStorage whose path changed, as raised by its Path setter.
    /// </summary>
    public class CachingStorageChangedEventArgs : EventArgs
    {
        #region Constructors

        public CachingStorageChangedEventArgs(CachingStorage storage)
        {
            Storage = storage;
        }

        #endregion

        public CachingStorage Storage
        {
            get;
        }
    }
}
