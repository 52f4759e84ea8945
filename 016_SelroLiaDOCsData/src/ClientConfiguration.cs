/*
 * Describes a client configuration for data-contract transfer: its identity, window appearance,
 * which references and users it covers, and which licenses it grants. The constructor marks the
 * object as a ClientConfiguration and sets both list modes to Exclude, and IsVisibleControlPanel
 * starts true. These defaults apply to objects made in code, since DataContractSerializer does not
 * run constructors or initializers when it reads. For XmlSerializer the menu text is exposed only
 * through an XmlString wrapper property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ClientConfiguration
	{
        public ClientConfiguration()
        {
            Type = ConfigurationType.ClientConfiguration;
            ReferencesUseType = ItemListUseType.Exclude;
            UsersUseType = ItemListUseType.Exclude;
        }

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid Guid { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual ConfigurationType Type { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual string Name { get; set; }

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual string Comment { get; set; }

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual string RegistryName { get; set; }

		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual string CommandLineArguments { get; set; }

		[DataMember( Order = 7, EmitDefaultValue = false )]
		public virtual string MainWindowTitle { get; set; }

		[DataMember( Order = 8, EmitDefaultValue = false )]
		public virtual byte[] MainWindowIcon { get; set; }

		[DataMember( Order = 9, EmitDefaultValue = false )]
		public virtual string SkinName { get; set; }

		[DataMember( Order = 10, EmitDefaultValue = false )]
		public virtual string LoginWindowTitle { get; set; }

		[DataMember( Order = 11, EmitDefaultValue = false )]
		public virtual byte[] LoginWindowImage { get; set; }

		[DataMember( Order = 12, EmitDefaultValue = false )]
		public virtual List<Guid> References { get; set; }

		[DataMember( Order = 13, EmitDefaultValue = false )]
        [DefaultValue( ItemListUseType.Exclude )]
		public virtual ItemListUseType ReferencesUseType { get; set; }

		[DataMember( Order = 14, EmitDefaultValue = false )]
		public virtual List<Guid> Users { get; set; }

		[DataMember( Order = 15, EmitDefaultValue = false )]
        [DefaultValue( ItemListUseType.Exclude )]
		public virtual ItemListUseType UsersUseType { get; set; }

		[DataMember( Order = 16, EmitDefaultValue = false )]
		public virtual SystemObjectType SystemType { get; set; }

		/// <summary>
		/// The raw text is hidden from XmlSerializer and written instead through
		/// SerializableMenuStructure below.
		/// </summary>
		[DataMember(Order = 17, EmitDefaultValue = false)]
		[System.Xml.Serialization.XmlIgnore]
		public virtual string MenuStructure { get; set; }

		[System.Xml.Serialization.XmlElement("MenuStructure")]
		public XmlString SerializableMenuStructure
		{
			// Null and empty text both reach the XmlString cast as a null string, so an empty menu
			// is not kept distinct from a missing one.
			get { return (XmlString)(string.IsNullOrEmpty(this.MenuStructure) ? null : this.MenuStructure); }
			set { this.MenuStructure = (string)value; }
		}

		[DataMember(Order = 18, EmitDefaultValue = false)]
		public virtual List<LicenseId> Licenses { get; set; }

		[DataMember(Order = 19, EmitDefaultValue = false)]
		public virtual List<LicenseUsers> LicensesUsers { get; set; }

		[DataMember(Order = 20, EmitDefaultValue = false)]
		public virtual bool IsVisibleControlPanel { get; set; } = true;

		/// <summary>
		/// Глобальный идентификатор приложения для которого создана конфигурация
		/// </summary>
		[DataMember(Order = 21, EmitDefaultValue = false)]
		public virtual Guid ConfiguratorGuid { get; set; }
	   
		public override string ToString()
		{
			return Name;
		}
	}
}
