/*
 * Holds one group of a dialog: its key, name, comment, icon bytes, the owning dialog id, the ids
 * of the pages it shows and an optional id of the parameter group it was generated for. Clone runs
 * a protected copy constructor. After an import, ReplaceImported rewrites these ids using a page
 * map and the import context, so that the group points at the newly created objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Data.Dialogs;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Data.Dialogs
{
	[DataContract]
    public class DialogGroup : ICloneable
    {
        public DialogGroup()
        {
            Key = new GuidKey();
            Name = string.Empty;
            Comment = string.Empty;
            DialogPages = new List<int>();
        }

        /// <summary>
        /// Icon is assigned by reference, so the clone and the source share one byte array.
        /// DialogPages gets a list of its own.
        /// </summary>
        protected DialogGroup( DialogGroup source )
        {
            Key = new GuidKey( source.Key );
            Name = source.Name;
            Comment = source.Comment;
            Icon = source.Icon;

            DialogId = source.DialogId;
            DialogPages = source.DialogPages == null ? null : new List<int>( source.DialogPages );
            GeneratedForGroupId = source.GeneratedForGroupId;
        }

        [DataMember( Order = 1, EmitDefaultValue = false )]
        public virtual GuidKey Key { get; set; }

        [DataMember( Order = 2, EmitDefaultValue = false ), DefaultValue( "" ), XmlAttribute]
        public virtual string Name { get; set; }

        [DataMember( Order = 3, EmitDefaultValue = false ), DefaultValue( "" ), XmlAttribute]
        public virtual string Comment { get; set; }

        [DataMember( Order = 4, EmitDefaultValue = false )]
        [DefaultValue( null )]
        public virtual byte[] Icon { get; set; }

        [DataMember( Order = 5, EmitDefaultValue = false )]
        [DefaultValue( 0 )]
        [XmlAttribute]
        public virtual int DialogId { get; set; }

        [DataMember( Order = 6, EmitDefaultValue = false )]
        [XmlArray]
        public virtual List<int> DialogPages { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        [DefaultValue(0)]
        [XmlAttribute]
        public virtual int GeneratedForGroupId { get; set; }

        /// <summary>
        /// Call this on an imported group before it is stored. DialogPages must be non-null,
        /// because its Count is read without a check.
        /// </summary>
        public void ReplaceImported(IImportContext context, Dictionary<int, int> pagesMap, int newDialogId)
        {
            // Zeroing Id makes the group count as new. Outside merge mode the Guid is cleared as
            // well, so only merge mode keeps the imported identity.
            Key.Id = 0;

            if (!context.IsMergeMode)
            {
                Key.Guid = Guid.Empty;
            }

            DialogId = newDialogId;

            // Pages missing from pagesMap are dropped and the order is kept. For example, pages
            // [5, 7, 9] with the map {5→105, 9→109} become [105, 109].
            var dialogPages = new List<int>(DialogPages.Count);

			foreach (int dialogPage in DialogPages)
			{
				if (pagesMap.TryGetValue(dialogPage, out var newDialogPage))
				{
					dialogPages.Add(newDialogPage);
				}
			}

			DialogPages = dialogPages;

			// Zero means there is no source group, so nothing is remapped. Any other id must
			// resolve to an imported parameter group, or InvalidStructureException is thrown. By
			// then Key, DialogId and DialogPages have already been changed.
			if (GeneratedForGroupId != 0)
            {
                int newObjectId = context.FindNewObject(GeneratedForGroupId, ImportedObjectType.ParameterGroup);

				if (newObjectId == 0)
				{
					throw new InvalidStructureException(string.Format(Texts.ImportedParameterGroupNotFound, GeneratedForGroupId));
				}

                GeneratedForGroupId = newObjectId;
            }
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public DialogGroup Clone()
        {
            return new DialogGroup( this );
        }
    }

	/// <summary>
	/// Serializes as a plain collection of groups; Dialog.Groups uses this type.
	/// </summary>
	[CollectionDataContract]
    public class DialogGroupCollection : List<DialogGroup>
    {
        public DialogGroupCollection()
            : base()
        {
        }

        public DialogGroupCollection( int capacity )
            : base( capacity )
        {
        }

        public DialogGroupCollection( IEnumerable<DialogGroup> collection )
            : base( collection )
        {
        }
    }
}
