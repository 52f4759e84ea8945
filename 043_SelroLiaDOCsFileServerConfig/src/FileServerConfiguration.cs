using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Configuration;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.FullTextSearch;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileServerConfig.Properties;

namespace SelroLia.DOCs.FileServerConfig
{
    /// <summary>
    /// Settings of the file server service, kept in the registry (HKLM ...\FileServer) on Windows
    /// and in FileServerService.config elsewhere. The layout is that of ServerConfiguration, plus
    /// full-text indexing of uploaded files.
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlRoot("FileServerConfiguration")]
    [XmlType("FileServerConfiguration")]
    public class FileServerConfiguration
    {
        private const string _fileServerKey = "FileServer";
        private const string _storagesKey = "Storages";

        /// <summary>
        /// A new configuration holds the defaults and the default general storage.
        /// </summary>
        public FileServerConfiguration()
        {
            Storages = new List<Storage>();
            Clear();
            AddDefaultStorage();
        }

        [XmlIgnore]
        public static string InstanceName
        {
            get { return ProductConfiguration.GetSetupInstanceName(); }
        }

        [XmlIgnore]
        public static string ServiceName
        {
            get
            {
                string serviceName = ProductConfiguration.GetFileServerServiceName();
                if (!string.IsNullOrEmpty(InstanceName))
                    serviceName += " (" + InstanceName + ")";

                return serviceName;
            }
        }

        [XmlIgnore]
        private static string RootKey
        {
            get { return ProductConfiguration.LocalMachineRegistryKey + @"\" + _fileServerKey; }
        }

        private static string ConfigFilePath
        {
            get { return Path.Combine(PathHelper.GetProductAppDataFolder(PathHelper.AppDataFolderType.Machine), "FileServerService.config"); }
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("startMode")]
        public virtual ServiceStartMode StartMode { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("port")]
        public virtual int Port { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual ServiceAuthorizationSettings AuthorizationSettings { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        [XmlAttribute("http")]
        public virtual bool HttpEnabled { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual List<Storage> Storages { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        [XmlAttribute("install")]
        public virtual bool InstallServer { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        [XmlAttribute("start")]
        public virtual bool StartServer { get; set; }

        [DataMember(Order = 8, EmitDefaultValue = false)]
        [XmlAttribute("uninstall")]
        public virtual bool UninstallServer { get; set; }

        [DataMember(Order = 9, EmitDefaultValue = false)]
        [XmlAttribute("fullTextSearchIndexingEnabled")]
        public virtual bool FullTextSearchIndexingEnabled { get; set; }

        [DataMember(Order = 10, EmitDefaultValue = false)]
        public virtual FullTextSearchConnectionSettings FullTextSearchConnectionSettings { get; set; }

        /// <summary>
        /// Resets the stored settings to defaults and empties Storages; InstallServer and
        /// StartServer keep their values.
        /// </summary>
        public void Clear()
        {
            Port = 21322;
            HttpEnabled = false;
            StartMode = ServiceStartMode.Automatic;
            AuthorizationSettings = new ServiceAuthorizationSettings();
            Storages.Clear();
            UninstallServer = false;
            FullTextSearchIndexingEnabled = false;
            FullTextSearchConnectionSettings = new FullTextSearchConnectionSettings();
        }

        /// <summary>
        /// Adds the general storage "Default" under the common application data folder.
        /// </summary>
        public void AddDefaultStorage()
        {
            string name = Resources.DefautStorageName;
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ProductConfiguration.ProductKey, _fileServerKey, name);
            Storages.Add(new Storage(name, path, true));
        }

        public void Load()
        {
            using (IConfiguration settingsKey = ConfigurationProvider.GetPlatformDependentConfiguration(RootKey, ConfigFilePath, false))
                Load(settingsKey);
        }

        public void LoadFrom(RegistryKey localMachineRegistryKey)
        {
            using (IConfiguration settingsKey = ConfigurationProvider.FromRegistry(Path.Combine(localMachineRegistryKey.Name, _fileServerKey), false))
                Load(settingsKey);
        }

        /// <summary>
        /// Values missing from the store keep their defaults; with no storage stored, the default
        /// storage is added.
        /// </summary>
        private void Load(IConfiguration settingsKey)
        {
            Clear();

            if (settingsKey != null)
            {
                StartMode = settingsKey.GetValue("StartMode", StartMode);
                Port = settingsKey.GetValue("Port", Port);
                HttpEnabled = settingsKey.GetValue("HttpEnabled", HttpEnabled);
                FullTextSearchIndexingEnabled = settingsKey.GetValue("FullTextSearchIndexingEnabled", FullTextSearchIndexingEnabled);

                using (IConfiguration authorizationKey = settingsKey.GetNode("ServiceAuthorization"))
                    AuthorizationSettings.Load(authorizationKey);

                using (IConfiguration fullTextSearchKey = settingsKey.GetNode("FullTextSearchConnectionSettings"))
                    FullTextSearchConnectionSettings.Load(fullTextSearchKey);

                using (IConfiguration storagesKey = settingsKey.GetNode(_storagesKey))
                {
                    if (storagesKey != null)
                    {
                        // The node name is the storage name, as in ServerConfiguration.
                        foreach (IConfiguration storageKey in storagesKey.GetNodes())
                        {
                            using (storageKey)
                                Storages.Add(new Storage(storageKey.Name, storageKey.GetValue("Path", string.Empty), storageKey.GetValue("General", false))
                                    { FullTextSearchIndexingEnabled = storageKey.GetValue("FullTextSearchIndexingEnabled", false) });
                        }
                    }
                }
            }

            if (Storages.Count == 0)
                AddDefaultStorage();
        }

        /// <summary>
        /// Every storage path must be given; missing folders are created before anything is
        /// written.
        /// </summary>
        public void Save()
        {
            foreach (Storage storage in Storages)
            {
                if (string.IsNullOrWhiteSpace(storage.Path))
                    throw new ArgumentException(Resources.MustSpecifyFileStoragePath);

                if (!Directory.Exists(storage.Path))
                    Directory.CreateDirectory(storage.Path);
            }

            using (IConfiguration settingsKey = ConfigurationProvider.GetPlatformDependentConfiguration(RootKey, ConfigFilePath, true))
            {
                settingsKey.SetValue("ServiceName", ServiceName);
                settingsKey.SetValue("StartMode", StartMode);
                settingsKey.SetValue("Port", Port);
                settingsKey.SetValue("HttpEnabled", HttpEnabled);
                settingsKey.SetValue("FullTextSearchIndexingEnabled", FullTextSearchIndexingEnabled);

                using (IConfiguration authorizationKey = settingsKey.GetOrCreateNode("ServiceAuthorization"))
                    AuthorizationSettings.Save(authorizationKey);

                using (IConfiguration fullTextSearchKey = settingsKey.GetOrCreateNode("FullTextSearchConnectionSettings"))
                    FullTextSearchConnectionSettings.Save(fullTextSearchKey);

                // Written anew, so the node holds exactly the current storages.
                settingsKey.DeleteNode(_storagesKey);
                using (IConfiguration storagesKey = settingsKey.CreateNode(_storagesKey))
                {
                    foreach (Storage storage in Storages)
                    {
                        using (IConfiguration storageKey = storagesKey.CreateNode(storage.Name))
                        {
                            storageKey.SetValue("Path", storage.Path);
                            storageKey.SetValue("General", storage.General);
                            storageKey.SetValue("FullTextSearchIndexingEnabled", storage.FullTextSearchIndexingEnabled);
                        }
                    }
                }
            }
        }
    }
}
