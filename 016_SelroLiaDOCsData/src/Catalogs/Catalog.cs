/*
 * Defines a serializable catalog of folders and user references and prepares it for import. On
 * import it registers its key with the import context, clears the key's identifiers and hands the
 * same context down to every folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;

using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;

namespace SelroLia.DOCs.Data.Catalogs
{
	[DataContract]
	public class Catalog
	{
		public Catalog()
		{
			Name = String.Empty;
		}

		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual GuidKey Key { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual int UserId { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual string Name { get; set; }

		[XmlArray, XmlArrayItem( "Folder" )]
		public List<CatalogFolder> Folders { get; set; }

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual List<Guid> Users { get; set; }

		[DataMember( Order = 5, EmitDefaultValue = false )]
		[DefaultValue( ItemListUseType.Exclude )]
		public virtual ItemListUseType UsersUseType { get; set; }

		/// <summary>
		/// Key must already be set, because the constructor leaves it null. Registration happens
		/// first, so the context records the key before Id is zeroed and, outside merge mode,
		/// before Guid is cleared. In merge mode the Guid is kept.
		/// </summary>
		public void ReplaceImported( int oldReferenceId, IImportContext context )
		{
			context.RegisterExistingImportedObject( Key, ImportedObjectType.Catalog );
			Key.Id = 0;
			if (!context.IsMergeMode)
			{
				Key.Guid = Guid.Empty;
			}

			// Folders may be null here; the constructor never creates the list.
			if (Folders != null)
			{
				Folders.ForEach( folder => folder.ReplaceImported( oldReferenceId, context ) );
			}
		}
	}
}
