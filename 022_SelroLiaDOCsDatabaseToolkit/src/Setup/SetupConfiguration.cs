/*
 * Holds everything one setup run needs as a single object graph that can be written and read with
 * DataContractSerializer, using the Order values, and with XmlSerializer, using the element and
 * attribute names. The root groups the target database, backup parameters, switches, the
 * application, event and file server configurations, a context, and lists of file reference
 * storages and Configuration items. SetupSwitches holds the on/off choice for each setup step.
 * SetupContext mixes persisted settings with runtime-only state that both serializers skip, so
 * that state must be filled in again after loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerConfig;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
	[Serializable]
	[DataContract]
	public class SetupConfiguration
	{
		[DataMember( Order = 1, EmitDefaultValue = false )]
		[XmlElement( "name" )]
		public virtual string Name { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual SetupDatabase Database { get; set; } = new SetupDatabase();

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual BackupParameters Backup { get; set; } = new BackupParameters();

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual SetupSwitches Switches { get; set; } = new SetupSwitches();

		/// <summary>
		/// The three server configurations share the type name ServerConfiguration in different
		/// imported namespaces, so each one is namespace-qualified; an unqualified name would be
		/// ambiguous and would not compile.
		/// </summary>
		[DataMember( Order = 5, EmitDefaultValue = false )]
		[XmlElement( "AppServerConfig" )]
		public virtual ServerConfig.ServerConfiguration AppServerConfig { get; set; } = new ServerConfig.ServerConfiguration();

		[DataMember( Order = 6, EmitDefaultValue = false )]
		[XmlElement( "EventServerConfig" )]
		public virtual EventServiceConfig.ServerConfiguration EventServerConfig { get; set; } = new EventServiceConfig.ServerConfiguration();

		[DataMember( Order = 7, EmitDefaultValue = false )]
		[XmlElement( "FileServerConfig" )]
		public virtual FileServerConfig.ServerConfiguration FileServerConfig { get; set; } = new FileServerConfig.ServerConfiguration();

		[DataMember( Order = 8, EmitDefaultValue = false )]
		public virtual SetupContext Context { get; set; } = new SetupContext();

		/// <summary>
		/// Unlike the members above, these two lists get no initializer. They stay null until
		/// assigned or read from a file that contains them, so code that iterates them must check
		/// for null.
		/// </summary>
		[DataMember( Order = 9, EmitDefaultValue = false )]
		public virtual List<FileReferenceStorage> FileReferenceStorages { get; set; }

		[DataMember( Order = 10, EmitDefaultValue = false )]
		public virtual List<Configuration> Configurations { get; set; }

		/// <summary>
		/// Kept out of both serializers, so it is never saved with the setup and is null after
		/// loading until code assigns it.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public virtual ConfigurationFile ConfigurationFile { get; set; }

		[Serializable]
		[DataContract]
		public class SetupSwitches
		{
			[DataMember( Order = 1, EmitDefaultValue = false )]
			[XmlAttribute( "customSetup" )]
			public virtual bool IsCustomSetup { get; set; }

			/// <summary>
			/// With EmitDefaultValue false, DataContract serialization writes this switch only when
			/// it is true. DataContract reading skips initializers, so an omitted member comes back
			/// false, which matches what was saved. XmlSerializer runs the initializer, so a
			/// missing setupDatabase attribute yields true instead.
			/// </summary>
			[DataMember( Order = 2, EmitDefaultValue = false )]
			[XmlAttribute( "setupDatabase" )]
			public virtual bool SetupDatabase { get; set; } = true;

			[DataMember( Order = 3, EmitDefaultValue = false )]
			[XmlAttribute( "setupAppServer" )]
			public virtual bool SetupApplicationServer { get; set; } = true;

			[DataMember( Order = 4, EmitDefaultValue = false )]
			[XmlAttribute( "setupEventService" )]
			public virtual bool SetupEventService { get; set; } = true;

			[DataMember( Order = 5, EmitDefaultValue = false )]
			[XmlAttribute( "setupFileServer" )]
			public virtual bool SetupFileServer { get; set; } = true;

			[DataMember( Order = 6, EmitDefaultValue = false )]
			[XmlAttribute( "setupAdminAccount" )]
			public virtual bool SetupAdminAccount { get; set; }

			[DataMember( Order = 7, EmitDefaultValue = false )]
			[XmlAttribute( "linkAdmin" )]
			public virtual bool LinkAdmin { get; set; }

			[DataMember( Order = 8, EmitDefaultValue = false )]
			[XmlAttribute( "dropDatabase" )]
			public virtual bool DropDatabase { get; set; }

			[DataMember( Order = 9, EmitDefaultValue = false )]
			[XmlAttribute( "refreshAccesses" )]
			public virtual bool RefreshAccesses { get; set; } = true;

			[DataMember( Order = 10, EmitDefaultValue = false )]
			[XmlAttribute( "startServices" )]
			public virtual bool StartServices { get; set; }

			[DataMember( Order = 11, EmitDefaultValue = false )]
			[XmlAttribute( "restoreSettings" )]
			public virtual bool RestoreSettings { get; set; }

			[DataMember( Order = 12, EmitDefaultValue = false )]
			[XmlAttribute( "skipUndoCheckOutAction" )]
			public virtual bool SkipUndoCheckOutAction { get; set; }

			/// <summary>
			/// DefaultValue(false) makes XmlSerializer leave the allowSkipBackup attribute out when
			/// it is false. The other boolean attributes here have no such marker and are always
			/// written.
			/// </summary>
			[DataMember(Order = 13, EmitDefaultValue = false)]
			[DefaultValue(false)]
			[XmlAttribute("allowSkipBackup")]
			public virtual bool AllowSkipBackup { get; set; }
		}

		[Serializable]
		[DataContract]
		public class SetupContext
		{
			[DataMember( Order = 1, EmitDefaultValue = false )]
			[XmlAttribute( "description" )]
			public virtual string Description { get; set; }

			[DataMember( Order = 2, EmitDefaultValue = false )]
			[XmlAttribute( "configurationFilePath" )]
			public virtual string ConfigurationFilePath { get; set; }

			[DataMember( Order = 3, EmitDefaultValue = false )]
			[XmlAttribute( "adminPassword" )]
			public virtual string AdminPassword { get; set; }

			/// <summary>
			/// Initialized to true like several of the switches, so the same rule applies: under
			/// DataContract reading an absent value is false, and under XmlSerializer it is true.
			/// </summary>
			[DataMember( Order = 4, EmitDefaultValue = false )]
			[XmlAttribute( "ignoreNomenclatureErrors" )]
			public virtual bool IgnoreNomenclatureErrors { get; set; } = true;

			[DataMember( Order = 5, EmitDefaultValue = false )]
			[XmlAttribute( "needToChangeMailAttachmentsStorage" )]
			public virtual bool NeedToChangeMailAttachmentsStorage { get; set; }

			[DataMember( Order = 6, EmitDefaultValue = false )]
			[XmlAttribute( "oldMailAttachmentsFolderPath" )]
			public virtual string OldMailAttachmentsFolderPath { get; set; }

			[DataMember( Order = 7, EmitDefaultValue = false )]
			[XmlAttribute( "passwordsEncrypted" )]
			public virtual bool PasswordsEncrypted { get; set; }

			/// <summary>
			/// From here on the members are runtime-only. Neither serializer touches them, so after
			/// loading they hold their type defaults (0, null, false) until the setup code sets
			/// them, and their values are not saved.
			/// </summary>
			[IgnoreDataMember]
			[XmlIgnore]
			public virtual int DatabaseVersion { get; set; }

			[IgnoreDataMember]
			[XmlIgnore]
			public virtual Version ProgramVersion { get; set; }

			[IgnoreDataMember]
			[XmlIgnore]
			public virtual bool IsDocsDatabase { get; set; }

			[IgnoreDataMember]
			[XmlIgnore]
			public virtual bool IsServerLocal { get; set; }

			[IgnoreDataMember]
			[XmlIgnore]
			public virtual bool SelectedDatabaseExists { get; set; }

			[IgnoreDataMember]
			[XmlIgnore]
			public virtual string UpdateRegistryKey { get; set; }

			[IgnoreDataMember]
			[XmlIgnore]
			public virtual bool DisableWarnings { get; set; }

			[IgnoreDataMember]
			[XmlIgnore]
			public virtual bool DisableOutput { get; set; }

			[IgnoreDataMember]
			[XmlIgnore]
			public virtual bool DisableEncryption { get; set; }

			[IgnoreDataMember]
			[XmlIgnore]
			public virtual bool EditorModeOnly { get; set; }

			[IgnoreDataMember]
			[XmlIgnore]
			public virtual string SetupConfigurationFileName { get; set; }
		}
	}
}
