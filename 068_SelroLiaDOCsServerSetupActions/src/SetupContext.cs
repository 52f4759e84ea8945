/*
 * Holds the setup context: runtime-only state that neither the data-contract nor the XML
 * serializer writes, plus a few options persisted as attributes.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	[Serializable]
	[DataContract]
	public class SetupContext
	{
		/// <summary>
		/// Properties from here through SetupConfigurationFileName carry IgnoreDataMember and
		/// XmlIgnore, so neither serializer writes them and they must be set at runtime after
		/// loading. FillContext in SetupConfigurationFactory sets DatabaseVersion and
		/// SelectedDatabaseExists.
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
		public virtual bool DisableWarnings { get; set; }

		[IgnoreDataMember]
		[XmlIgnore]
		public virtual bool DisableOutput { get; set; }

		[IgnoreDataMember]
		[XmlIgnore]
		public virtual bool DisableEncryption { get; set; }

		[IgnoreDataMember]
		[XmlIgnore]
		public virtual bool DisableSaveSettings { get; set; }

		[IgnoreDataMember]
		[XmlIgnore]
		public virtual bool EditorModeOnly { get; set; }

		/// <summary>
		/// This is a per-instance, unserialized flag, separate from the static
		/// DatabaseSetup.ResetSequences.
		/// </summary>
		[IgnoreDataMember]
		[XmlIgnore]
		public virtual bool ResetSequences { get; set; }

		[IgnoreDataMember]
		[XmlIgnore]
		public virtual bool UseRegistrySettings { get; set; }

		[IgnoreDataMember]
		[XmlIgnore]
		public virtual string RegistryKey { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public virtual string SetupConfigurationFileName { get; set; }

        /// <summary>
        /// The persisted properties use EmitDefaultValue = false, so null strings and false flags
        /// are left out of data-contract output.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Order = 1)]
		[XmlAttribute("description")]
		public virtual string Description { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 2)]
		[XmlAttribute("configurationFilePath")]
		public virtual string ConfigurationFilePath { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 3)]
		[XmlAttribute("adminPassword")]
		public virtual string AdminPassword { get; set; }

		/// <summary>
		/// Флаг обозначает, что при установке, мы должны проигнорировать конфликты в номенклатуре
		/// настроек, связанные с разграничением доступа.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 4)]
		[XmlAttribute("ignoreNomenclatureErrors")]
		public virtual bool IgnoreNomenclatureErrors { get; set; } = true;

		[DataMember(EmitDefaultValue = false, Order = 5)]
		[XmlAttribute("needToChangeMailAttachmentsStorage")]
		public virtual bool NeedToChangeMailAttachmentsStorage { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 6)]
		[XmlAttribute("oldMailAttachmentsFolderPath")]
		public virtual string OldMailAttachmentsFolderPath { get; set; }

		[DataMember(EmitDefaultValue = false, Order = 7)]
		[XmlAttribute("passwordsEncrypted")]
		public virtual bool PasswordsEncrypted { get; set; }

		/// <summary>
		/// Флаг, указывающий на то, что интеграционное тестирование включено/выключено.
		/// </summary>
		[DataMember(EmitDefaultValue = false, Order = 9)]
		[XmlAttribute("integrationTests")]
		public virtual bool IntegrationTests { get; set; }
	}
}
