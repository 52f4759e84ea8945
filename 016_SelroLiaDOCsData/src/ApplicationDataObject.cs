/*
 * Holds one application record that travels both through data-contract serialization and through
 * XmlSerializer as an element named Application. In XML its scalar fields become attributes and
 * its configuration GUIDs become a Configurations array of Guid items. The public constructor
 * starts the text fields empty and the list empty, and Clone builds a second object through the
 * private copy constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	[XmlType("Application")]
    public class ApplicationDataObject : ICloneable
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
        public ApplicationDataObject()
		{
			this.Name = string.Empty;
			this.Description = string.Empty;
			this.Configurations = new List<Guid>();
		}

        /// <summary>
        /// Copies every property field by field, but Configurations is assigned by reference, so
        /// the clone and the source share one list and a GUID added to either shows in both.
        /// </summary>
        private ApplicationDataObject( ApplicationDataObject dataObject )
        {
			this.Guid = dataObject.Guid;
			this.Name = dataObject.Name;
			this.Description = dataObject.Description;
			this.EventServiceApplication = dataObject.EventServiceApplication;
			this.FileObjectId = dataObject.FileObjectId;
			this.Configurations = dataObject.Configurations;
            this.ConfigurationUseType = dataObject.ConfigurationUseType;
        }


		/// <summary>
		/// EmitDefaultValue = false here and on the other members drops Guid.Empty, null, false and
		/// zero values from the data-contract output.
		/// </summary>
		[DataMember( Order = 1, EmitDefaultValue = false )]
		[XmlAttribute( "Guid" )]
		public virtual Guid Guid { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		[XmlAttribute( "Name" )]
		public virtual string Name { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		[XmlAttribute( "Description" )]
		public virtual string Description { get; set; }

		/// <summary>
		/// Это сервер событий-приложений.
		/// </summary>
		[DataMember( Order = 4, EmitDefaultValue = false )]
		[XmlAttribute( "EventServiceApplication" )]
		public virtual bool EventServiceApplication { get; set; }

		[DataMember( Order = 5, EmitDefaultValue = false )]
		[XmlAttribute( "FileObjectId" )]
		public virtual Guid FileObjectId { get; set; }

		[DataMember( Order = 6, EmitDefaultValue = false )]
		[XmlArray( "Configurations" )]
		[XmlArrayItem( "Guid" )]
		public virtual List<Guid> Configurations { get; set; }

		[DataMember( Order = 7, EmitDefaultValue = false )]
		[XmlAttribute( "ConfigurationUseType" )]
        public virtual ConfigurationUseType ConfigurationUseType { get; set; }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public ApplicationDataObject Clone()
        {
            return new ApplicationDataObject( this );
        }
	}
}
