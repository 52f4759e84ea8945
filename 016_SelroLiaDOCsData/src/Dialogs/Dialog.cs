/*
 * Holds a dialog's persisted settings and defines a list type for dialogs. Most properties are
 * written both by the data-contract serializer, in the fixed Order shown, and by the XML
 * serializer, where scalars become attributes. Clone runs a protected copy constructor that builds
 * a new key from the source key, copies the scalar values and creates new lists for Groups and
 * LinkDialogs. The DialogGroup objects inside the copied Groups list are the same instances as in
 * the source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data.Dialogs
{
	[DataContract]
    public class Dialog : ICloneable
    {
        /// <summary>
        /// Starts as a Windows dialog with an empty group list and property-panel editing turned
        /// on. LinkDialogs is left null, so readers must allow for that.
        /// </summary>
        public Dialog()
        {
            Key = new GuidKey();
            Name = string.Empty;
            Comment = string.Empty;
            Groups = new DialogGroupCollection();

            Type = DialogType.Windows;
            EditObjectListInPropertyPanel = true;
        }

        /// <summary>
        /// A null list stays null. A non-null Groups becomes a new collection holding the source's
        /// DialogGroup references, so editing a group through the clone also changes the source.
        /// </summary>
        protected Dialog( Dialog source )
        {
            Key = new GuidKey( source.Key );
            Name = source.Name;
            Comment = source.Comment;

            GroupId = source.GroupId;
            ClassId = source.ClassId;

            Type = source.Type;
            Dockable = source.Dockable;
            EditObjectListInPropertyPanel = source.EditObjectListInPropertyPanel;

            Groups = source.Groups == null ? null : new DialogGroupCollection( source.Groups );
            LinkDialogs = source.LinkDialogs == null ? null : new List<Guid>( source.LinkDialogs );
            HideToolbarInSeparateWindow = source.HideToolbarInSeparateWindow;
        }

        /// <summary>
        /// Because EmitDefaultValue is false, a member holding its type's default (null, 0 or
        /// false) is left out of data-contract output.
        /// </summary>
        [DataMember( Order = 1, EmitDefaultValue = false )]
        public virtual GuidKey Key { get; set; }

        [DataMember( Order = 2, EmitDefaultValue = false ), DefaultValue( "" ), XmlAttribute]
        public virtual string Name { get; set; }

        [DataMember( Order = 3, EmitDefaultValue = false ), DefaultValue( "" ), XmlAttribute]
        public virtual string Comment { get; set; }

        [DataMember( Order = 4, EmitDefaultValue = false ), DefaultValue( 0 ), XmlAttribute]
        public virtual int GroupId { get; set; }

        [DataMember( Order = 5, EmitDefaultValue = false ), DefaultValue( 0 ), XmlAttribute]
        public virtual int ClassId { get; set; }

        [DataMember( Order = 6, EmitDefaultValue = false )]
        [XmlIgnore]
        public virtual DialogType Type { get; set; }

        [DataMember( Order = 7, EmitDefaultValue = false ), DefaultValue( false ), XmlAttribute]
        public virtual bool Dockable { get; set; }

        [DataMember( Order = 8, EmitDefaultValue = false ), DefaultValue( true ), XmlAttribute]
        public virtual bool EditObjectListInPropertyPanel { get; set; }

        [DataMember( Order = 9, EmitDefaultValue = false ), XmlArray]
        public virtual DialogGroupCollection Groups { get; set; }

        [DataMember( Order = 10, EmitDefaultValue = false )]
        [XmlArray]
        public virtual List<Guid> LinkDialogs { get; set; }

        [DataMember(Order = 11, EmitDefaultValue = false), DefaultValue(false), XmlAttribute]
        public virtual bool HideToolbarInSeparateWindow { get; set; }

        /// <summary>
        /// This flag is the XML form of Type, which itself is excluded from XML. A document with
        /// IsWeb true sets Type to Web. Assigning false leaves Type unchanged, so the Windows value
        /// set by the constructor stays. DefaultValue(false) lets the XML serializer omit the
        /// attribute for non-Web dialogs.
        /// </summary>
        [DefaultValue( false ), XmlAttribute]
        public bool IsWeb
        {
            get { return Type == DialogType.Web; }
            set
            {
                if ( value )
                    Type = DialogType.Web;
            }
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public Dialog Clone()
        {
            return new Dialog( this );
        }
    }

	/// <summary>
	/// Serializes as a plain collection of dialogs; each of the three constructors only forwards to
	/// List&lt;Dialog&gt;.
	/// </summary>
	[CollectionDataContract]
    public class DialogCollection : List<Dialog>
    {
        public DialogCollection()
            : base()
        {
        }

        public DialogCollection( int capacity )
            : base( capacity )
        {
        }

        public DialogCollection( IEnumerable<Dialog> collection )
            : base( collection )
        {
        }
    }
}
