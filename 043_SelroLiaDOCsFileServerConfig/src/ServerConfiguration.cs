/*
 * Holds the file server's settings: port, service start mode, HTTP flag, authorization settings,
 * file storages and install/start/uninstall flags. It persists them under a FileServer subkey of
 * the product's local machine registry key. The constructor and Clear reset everything to
 * defaults, and every path through Load that finishes normally leaves at least one storage in the
 * list. Save first creates each storage folder on disk, then writes the values and rebuilds the
 * Storages subkey from scratch. The nested Storage type raises StorageChanged only when a property
 * value actually changes.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.FileServerConfig.Properties;

namespace SelroLia.DOCs.FileServerConfig
{
	#region ServerConfiguration

	/// <summary>
	/// Конфигурация файлового сервера
	/// </summary>
	[Serializable]
    [System.Runtime.Serialization.DataContract]
	[XmlRoot("FileServerConfiguration")]
	[XmlType("FileServerConfiguration")]
	public class ServerConfiguration
	{
        #region Конструкторы

        /// <summary>
        /// Создает новую конфигурацию
        /// </summary>
        public ServerConfiguration()
        {
            // The list must exist before Clear runs, because Clear calls Storages.Clear() and
            // would throw NullReferenceException on a null list.
            Storages = new List<Storage>();
            Clear();
            // A fresh configuration therefore holds exactly one storage, the default one.
            AddDefaultStorage();
        }
		
		#endregion

        #region Методы

        /// <summary>
        /// Сбросить все настройки к значениям по умолчанию (очистить конфигурацию)
        /// </summary>
        public void Clear()
        {
            // Clear keeps the same Storages instance and only empties it. It does not touch
            // InstallServer or StartServer, so those keep their current values.
            Port = 21322;
            HttpEnabled = false;
            StartMode = ServiceStartMode.Automatic;
            AuthorizationSettings = new ServiceAuthorizationSettings();
            Storages.Clear();
            UninstallServer = false;
        }

        /// <summary>
        /// Добавить хранилище настроек по умолчанию
        /// </summary>
        public void AddDefaultStorage()
        {
			// The path is built from Name, so Name must be assigned first. The result is
			// CommonApplicationData, then ProductKey, then "FileServer", then the storage name.
			// The storage is appended without a duplicate check, so two calls give two storages
			// with the same name.
			Storage defaultStorage = new Storage();
			defaultStorage.Name = Resources.DefautStorageName;
            defaultStorage.Path = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				ProductConfiguration.ProductKey,
				"FileServer",
				defaultStorage.Name
			);
			defaultStorage.General = true;
			Storages.Add(defaultStorage);
        }
        #endregion

        #region Сериализация

        /// <summary>
        /// Ключ реестра, в котором находится конфигурация сервера
        /// </summary>
        [XmlIgnore]
        private string RootKey
        {
            get
            {
                // The path is relative to HKEY_LOCAL_MACHINE and is used by both Load and Save.
                // LoadFrom instead opens "FileServer" under the key the caller supplies.
                return ProductConfiguration.LocalMachineRegistryKey + @"\FileServer";
            }
        }

        /// <summary>
        /// Загружает конфигурацию из ветки реестра для локальной машины
        /// </summary>
        public void Load()
        {
            // The key is opened read-only. OpenSubKey returns null when the key is missing, and
            // Load(RegistryKey) turns that into the default configuration.
            using (RegistryKey settingsKey = Registry.LocalMachine.OpenSubKey(RootKey, false))
            {
                Load(settingsKey);
            }
        }

		/// <summary>
		/// Загружает конфигурацию из указанной веткой реестра.
		/// </summary>
		public void LoadFrom(RegistryKey localMachineRegistryKey)
		{
			// The caller's key must not be null, since OpenSubKey is called on it directly. A null
			// result here is handled the same way as in Load().
			using (RegistryKey settingsKey = localMachineRegistryKey.OpenSubKey("FileServer", false))
			{
				Load(settingsKey);
			}
		}

        private void Load(RegistryKey settingsKey)
        {
            // Clear runs first so that each read below can pass the value Clear just set as its
            // fallback. It also empties Storages before they are rebuilt.
            Clear();

            if (settingsKey == null)
            {
                AddDefaultStorage();
                return;
            }

            StartMode = settingsKey.GetRegistryValue("StartMode", StartMode);
            Port = settingsKey.GetRegistryValue("Port", Port);
            // The fallback here is the literal false, which matches what Clear assigns.
            HttpEnabled = settingsKey.GetRegistryValue("HttpEnabled", false);

            // Настройки авторизации
            using (RegistryKey authorizationKey = settingsKey.OpenSubKey("ServiceAuthorization", false))
            {
                // authorizationKey is null when the ServiceAuthorization subkey is absent, and it
                // is passed on as is.
                AuthorizationSettings.Load(authorizationKey);
            }

            // Хранилища файлов
            using (RegistryKey storagesKey = settingsKey.OpenSubKey("Storages", false))
            {
                if (storagesKey == null)
                {
                    // Returning here skips the count check at the end of the method. Clear has
                    // already emptied Storages, so the default storage is added before returning.
                    AddDefaultStorage();
                    return;
                }

                Storages.Clear();

                // Each subkey name becomes a storage name, in the order GetSubKeyNames returns
                // them. Path falls back to an empty string and General to false.
                foreach (string storageName in storagesKey.GetSubKeyNames())
                {
                    using (RegistryKey currentStorageKey = storagesKey.OpenSubKey(storageName, false))
                    {
                        Storage storage = new Storage();
                        storage.Name = storageName;
                        storage.Path = currentStorageKey.GetRegistryValue<string>("Path", String.Empty);
                        storage.General = currentStorageKey.GetRegistryValue("General", false);
                        Storages.Add(storage);
                    }
                }
            }

            // This covers a Storages key that exists but has no child keys. The configuration then
            // gets the default storage instead of an empty list.
            if (Storages.Count == 0)
            {
                AddDefaultStorage();
			}
        }

        /// <summary>
        /// Сохраняет конфирурацию в ветку реестра локальной машины
        /// </summary>
        public void Save()
        {
            // All paths are checked before any registry write, so an empty or whitespace path
            // throws ArgumentException and the registry stays untouched. Folders for storages
            // earlier in the list may already have been created by then.
            foreach (Storage storage in Storages)
            {
                string path = storage.Path;
                if (String.IsNullOrWhiteSpace(path))
                {
                    throw new ArgumentException(Resources.MustSpecifyFileStoragePath);
                }

                if (!Directory.Exists(path))
                {
                    // CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(path);
                }
            }

            // CreateSubKey opens the key for writing if it exists and creates it otherwise. Either
            // way this needs write access to HKEY_LOCAL_MACHINE.
            using (RegistryKey settingsKey = Registry.LocalMachine.CreateSubKey(RootKey))
            {
                // ServiceName is written here but is not read back by Load.
                settingsKey.SetRegistryValue("ServiceName", ServiceName);
                settingsKey.SetRegistryValue("StartMode", StartMode);
                settingsKey.SetRegistryValue("Port", Port);
                settingsKey.SetRegistryValue("HttpEnabled", HttpEnabled);

                // Настройки авторизации
                using (RegistryKey authorizationKey = settingsKey.CreateSubKey("ServiceAuthorization"))
                {
                    AuthorizationSettings.Save(authorizationKey);
                }

                // Хранилища файлов
                RegistryKey parentStorageKey = settingsKey.CreateSubKey("Storages");
                // Opening or creating the Storages key and then deleting its whole tree removes
                // storages that are no longer in the list. The handle is closed before the delete.
                if (parentStorageKey != null)
                {
                    parentStorageKey.Close();
                    settingsKey.DeleteSubKeyTree("Storages");
                }

                // The key is recreated empty, with one child per storage named after Storage.Name.
                // Two storages with the same name share one subkey, and the values written last
                // win.
                using (RegistryKey parentKey = settingsKey.CreateSubKey("Storages"))
                {                
                    foreach (Storage storage in Storages)
                    {
                        using (RegistryKey currentStorageKey = parentKey.CreateSubKey(storage.Name))
                        {
                            currentStorageKey.SetRegistryValue("Path", storage.Path);
                            currentStorageKey.SetRegistryValue("General", storage.General);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Путь к конфигурационному файлу сервера.
        /// </summary>
        private static string LegacyFilePath
        {
            get
            {
                // The config file is expected in the same folder as the executing assembly.
                FileInfo thisFileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(thisFileInfo.DirectoryName, "SelroLia.DOCs.FileServer.conf");
            }
        }

        /// <summary>
        /// Computed from ProductConfiguration on every read. XmlIgnore and the missing DataMember
        /// keep it out of both serializers.
        /// </summary>
        [XmlIgnore]
        public string ServiceName
        {
            get
            {
                // With instance name "X" the result is the base service name followed by " (X)".
                // With a null or empty instance name it is the base name alone.
                string serviceName = ProductConfiguration.GetFileServerServiceName();

                if (!String.IsNullOrEmpty(InstanceName))
                {
                    serviceName += @" (" + InstanceName + @")";
                }

                return serviceName;
            }
        }

        [XmlIgnore]
        public string InstanceName
        {
            // Not cached; each read asks ProductConfiguration again.
            get { return ProductConfiguration.GetSetupInstanceName(); }
        }

        /// <summary>
        /// Режим запуска службы
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("startMode")]
        public virtual ServiceStartMode StartMode { get; set; }

        /// <summary>
        /// Порт для подключений клиентов
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("port")]
        public virtual int Port { get; set; }

        /// <summary>
        /// Настройки фильтрации подключений
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual ServiceAuthorizationSettings AuthorizationSettings { get; set; }

        /// <summary>
        /// Разрешить подключения по HTTP
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 4, EmitDefaultValue = false)]
        [XmlAttribute("http")]
        public virtual bool HttpEnabled { get; set; }

        /// <summary>
        /// Пути к хранилищам файлов
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual List<Storage> Storages { get; set; }

        /// <summary>
        /// Установить сервер
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 6, EmitDefaultValue = false)]
        [XmlAttribute("install")]
        public virtual bool InstallServer { get; set; }

        /// <summary>
        /// Запустить сервер
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 7, EmitDefaultValue = false)]
        [XmlAttribute("start")]
        public virtual bool StartServer { get; set; }

        /// <summary>
        /// Удалить сервер
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 8, EmitDefaultValue = false)]
        [XmlAttribute("uninstall")]
        public virtual bool UninstallServer { get; set; }

        #region StorageChanged

        /// <summary>
        /// Тип изменения хранилища
        /// </summary>
        [Serializable]
        [System.Runtime.Serialization.DataContract]
        public enum StorageChangeType
        {
            /// <summary>
            /// Изменилось наименование
            /// </summary>
            [System.Runtime.Serialization.EnumMember]
            Name,
            /// <summary>
            /// Изменился путь
            /// </summary>
            [System.Runtime.Serialization.EnumMember]
            Path,
            /// <summary>
            /// Изменился признак хранилища
            /// </summary>
            [System.Runtime.Serialization.EnumMember]
            General
        }

        /// <summary>
        /// Параметры события изменения хранилища
        /// </summary>
        public class StorageChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Хранилище
            /// </summary>
            public Storage Storage { get; private set; }

            /// <summary>
            /// Тип изменения
            /// </summary>
            public StorageChangeType Type { get; private set; }

            /// <summary>
            /// Конструктор
            /// </summary>
            public StorageChangedEventArgs(Storage storage, StorageChangeType type)
            {
                // The setters are private, so both values are fixed once the arguments are built.
                Storage = storage;
                Type = type;
            }
        }

        /// <summary>
        /// Делегат обработчика события изменения хранилища
        /// </summary>
        public delegate void StorageChangedEventHandler(object sender, StorageChangedEventArgs e);

        #endregion

        #region Storage

        /// <summary>
        /// Хранилище файлов
        /// </summary>
        [Serializable]
        [System.Runtime.Serialization.DataContract]
        public class Storage : ICloneable
        {
            #region Конструкторы

            /// <summary>
            /// Создает хранилище файлов
            /// </summary>
            public Storage()
            {
                // These assignments go through the property setters. No handler can be attached
                // yet, so no event is raised even though the values change from null.
                Name = String.Empty;
                Path = String.Empty;
            }

            /// <summary>
            /// Создает хранилище файлов
            /// </summary>
            public Storage(string name, string path, bool general)
            {
                // Also assigned through the setters, so they have the same change checks.
                Name = name;
                Path = path;
                General = general;
            }

            /// <summary>
            /// Создает хранилище файлов
            /// </summary>
            public Storage(Storage source)
            {
                // Only the three values are copied; StorageChanged subscribers of source are not.
                // source must not be null.
                Name = source.Name;
                Path = source.Path;
                General = source.General;
            }

            #endregion

            #region Свойства

            private string _name;
            /// <summary>
            /// Наименование хранилища файлов
            /// </summary>
            [System.Runtime.Serialization.DataMember(Order = 1, EmitDefaultValue = false)]
            [XmlAttribute("name")]
            public virtual string Name
            {
                get { return _name; }
                set
                {
                    // The comparison happens before the assignment, so the event fires only on a
                    // real change. The string comparison is ordinal. For example, setting "A" over
                    // "A" raises nothing, while setting "B" over "A" raises one event with Type
                    // Name. Handlers run after the field is stored, so they see the new value
                    // through e.Storage.
                    bool triggerEvent = _name != value;

                    _name = value;
                    if (triggerEvent && StorageChanged != null)
                    {
                        StorageChanged(this, new StorageChangedEventArgs(this, StorageChangeType.Name));
                    }
                }
            }

            string _path;
            /// <summary>
            /// Путь к хранилищу файлов
            /// </summary>
            [System.Runtime.Serialization.DataMember(Order = 2, EmitDefaultValue = false)]
            [XmlAttribute("path")]
            public virtual string Path
            {
                get { return _path; }
                set
                {
                    // The same change check as Name. The event reports Type Path.
                    bool triggerEvent = _path != value;

                    _path = value;
                    if (triggerEvent && StorageChanged != null)
                    {
                        StorageChanged(this, new StorageChangedEventArgs(this, StorageChangeType.Path));
                    }
                }
            }

            bool _general;
            /// <summary>
            /// Признак общего хранилища
            /// </summary>
            [System.Runtime.Serialization.DataMember(Order = 3, EmitDefaultValue = false)]
            [XmlAttribute("general")]
            public virtual bool General
            {
                get { return _general; }
                set
                {
                    // Setting true over true raises nothing. A change from false to true raises
                    // one event with Type General.
                    bool triggerEvent = _general != value;

                    _general = value;
                    if (triggerEvent && StorageChanged != null)
                    {
                        StorageChanged(this, new StorageChangedEventArgs(this, StorageChangeType.General));
                    }
                }
            }

            #endregion

            /// <summary>
            /// Происходит при изменении хранилища
            /// </summary>
            public event StorageChangedEventHandler StorageChanged;

            #region Методы

            /// <summary>
            /// The explicit interface member delegates to the typed Clone, so both return the same
            /// kind of copy.
            /// </summary>
            object ICloneable.Clone()
            {
                return Clone();
            }

            /// <summary>
            /// Создать копию хранилища файлов
            /// </summary>
            public Storage Clone()
            {
                // Goes through the copy constructor, so the clone starts with no StorageChanged
                // subscribers.
                return new Storage(this);
            }

            #endregion
        }

        #endregion
    }

	#endregion
}
