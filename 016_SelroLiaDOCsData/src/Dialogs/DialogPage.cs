/*
 * Describes a dialog page that is serialized both as a data contract and as XML, along with a list
 * type for pages and a container that pairs dialogs with pages. Several XML-facing properties wrap
 * members marked XmlIgnore: the raw Data bytes appear as a text element, and empty filter or XML
 * strings are emitted as null so their elements are left out. On import, ReplaceImported remaps
 * class and group ids through the import context and rewrites id tokens inside the page data and
 * filter text. Clone produces an independent copy through the protected copy constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Common.Extensions;

using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Data.Dialogs
{
	[DataContract]
	public class DialogPage : ICloneable
	{
		public DialogPage()
		{
			Key = new GuidKey();
			Name = String.Empty;
			Comment = String.Empty;
			Assembly = String.Empty;
			ClassName = String.Empty;
			UsedInPanel = true;
			UsedInDialog = true;
			Users = new List<Guid>();
			Configurations = new List<Guid>();
			FilterData = String.Empty;
			DialogType = DialogType.Windows;
			UsedInClient = DialogPageClient.Default;
			XmlData = String.Empty;
			NativeData = String.Empty;
		}

		/// <summary>
		/// Copies every field from source. Users and Configurations become new lists, so editing a
		/// clone's lists leaves the original untouched, while the Icon and Data arrays are shared
		/// by reference. Throws if source.Users or source.Configurations is null, because ToList
		/// needs a sequence.
		/// </summary>
		protected DialogPage( DialogPage source )
		{
			Key = new GuidKey( source.Key );
			Name = source.Name;
			Comment = source.Comment;
			GroupId = source.GroupId;
			ClassId = source.ClassId;
			Type = source.Type;
			Icon = source.Icon;
			Data = source.Data;
			Assembly = source.Assembly;
			ClassName = source.ClassName;
			UsedInPanel = source.UsedInPanel;
			UsedInDialog = source.UsedInDialog;
			Hidden = source.Hidden;

			UsedInClient = source.UsedInClient;
			GeneratedForGroupId = source.GeneratedForGroupId;
			DialogType = source.DialogType;
			AccessType = source.AccessType;
			FilterData = source.FilterData;
			Users = source.Users.ToList();
            Configurations = source.Configurations.ToList();
            ConfigurationUseType = source.ConfigurationUseType;

			XmlData = source.XmlData;
			NativeData = source.NativeData;
			HasNativeData = source.HasNativeData;
		}

		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual GuidKey Key { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual string Name { get; set; }

		[DataMember( Order = 3, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual string Comment { get; set; }

		[DataMember( Order = 4, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual int GroupId { get; set; }

		[DataMember( Order = 5, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual int ClassId { get; set; }

		[DataMember( Order = 6, EmitDefaultValue = false )]
		[XmlAttribute]
		public virtual DialogPageType Type { get; set; }

		[DataMember( Order = 7, EmitDefaultValue = false )]
		[DefaultValue( null )]
		public virtual byte[] Icon { get; set; }

		[DataMember( Order = 8, EmitDefaultValue = false )]
		[DefaultValue( null )]
		[XmlIgnore]
		public virtual byte[] Data { get; set; }

		[DataMember( Order = 9, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual string Assembly { get; set; }

		[DataMember( Order = 10, EmitDefaultValue = false )]
		[DefaultValue( "" )]
		[XmlAttribute]
		public virtual string ClassName { get; set; }

		[DataMember( Order = 11, EmitDefaultValue = false )]
		[DefaultValue( true )]
		[XmlAttribute]
		public virtual bool UsedInPanel { get; set; }

		[DataMember( Order = 12, EmitDefaultValue = false )]
		[DefaultValue( true )]
		[XmlAttribute]
		public virtual bool UsedInDialog { get; set; }

		[DataMember( Order = 13, EmitDefaultValue = false )]
		[DefaultValue( false )]
		[XmlAttribute]
		public virtual bool Hidden { get; set; }

		[DataMember( Order = 14, EmitDefaultValue = false )]
		[DefaultValue( DialogPageClient.Default )]
		[XmlAttribute]
		public virtual DialogPageClient UsedInClient { get; set; }

		[DataMember( Order = 15, EmitDefaultValue = false )]
		[DefaultValue( 0 )]
		[XmlAttribute]
		public virtual int GeneratedForGroupId { get; set; }

		[DataMember( Order = 16, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual DialogType DialogType { get; set; }

		/// <summary>
		/// XML-only view of DialogType. Setting it to true switches the page to Web. Setting it to
		/// false leaves DialogType unchanged, so a page deserialized without the attribute keeps
		/// the Windows value set by the constructor.
		/// </summary>
		[DefaultValue( false )]
		[XmlAttribute]
		public bool IsWeb
		{
			get { return DialogType == DialogType.Web; }
			set
			{
				if (value)
				{
					DialogType = DialogType.Web;
				}
			}
		}

		[DataMember( Order = 17, EmitDefaultValue = false )]
		public virtual List<Guid> Users { get; set; }

		[DataMember( Order = 18, EmitDefaultValue = false )]
		[DefaultValue( DialogPageAccessType.DeniedForPageUsers )]
		[XmlAttribute]
		public virtual DialogPageAccessType AccessType { get; set; }

		[DataMember( Order = 19, EmitDefaultValue = false )]
		public virtual List<Guid> Configurations { get; set; }

		[DataMember( Order = 20, EmitDefaultValue = false )]
		[DefaultValue( ConfigurationUseType.DeniedForConfigurationList )]
		[XmlAttribute]
		public virtual ConfigurationUseType ConfigurationUseType { get; set; }

        [DataMember(Order = 21, EmitDefaultValue = false)]
        [XmlIgnore]
		public virtual string FilterData { get; set; }

		/// <summary>
		/// Returns null for an empty filter so the XmlSerializer writes no Filter element. The
		/// value read back is stored in FilterData, which is itself excluded from XML.
		/// </summary>
		[XmlElement( "Filter" )]
		public XmlString SerializableFilterData
		{
			get { return string.IsNullOrEmpty( FilterData ) ? null : FilterData; }
			set { FilterData = value; }
		}

		/// <summary>
		/// Exposes the Data bytes as text for XML. The getter decodes the bytes with a
		/// StreamReader, and the setter writes through a StreamWriter whose default encoding is
		/// UTF-8. A null or empty string clears Data instead of storing a zero-length array.
		/// </summary>
		[DefaultValue( null )]
		[XmlElement( "Data" )]
		public XmlString DataXml
		{
			get
			{
				if (Data == null)
					return null;

				using (MemoryStream ms = new MemoryStream( Data ))
				{
					using (StreamReader sr = new StreamReader( ms ))
					{
						return sr.ReadToEnd();
					}
				}
			}
			set
			{
				var stringValue = (string)value;
				if (string.IsNullOrEmpty( stringValue ))
				{
					Data = null;
					return;
				}

				using (MemoryStream ms = new MemoryStream( stringValue.Length ))
				{
					using (StreamWriter sw = new StreamWriter( ms ))
					{
						sw.Write( (string)value );
					}
					// ToArray is called after the writer is disposed, which first flushes its
					// buffered text into the stream. ToArray still works on the MemoryStream after
					// it has been closed.
					Data = ms.ToArray();
				}
			}
		}

		[DataMember( Order = 22, EmitDefaultValue = false )]
        [XmlIgnore]
		public virtual string XmlData { get; set; }

		[DataMember( Order = 23, EmitDefaultValue = false )]
        [XmlIgnore]
		public virtual string NativeData { get; set; }

		[DataMember( Order = 24, EmitDefaultValue = false )]
		[DefaultValue( false )]
		[XmlAttribute]
		public virtual bool HasNativeData { get; set; }

		/// <summary>
		/// Follows the same null-for-empty rule as SerializableFilterData, so an empty XmlData
		/// produces no XmlData element.
		/// </summary>
		[DefaultValue( null )]
		[XmlElement( "XmlData" )]
		public XmlString SerializableXmlData
		{
			get { return string.IsNullOrEmpty( XmlData ) ? null : XmlData; }
			set { XmlData = value; }
		}

		/// <summary>
		/// Zeroes Key.Id and, outside merge mode, clears Key.Guid, then maps each nonzero reference
		/// to its new id. A lookup result of 0 means not found and aborts the import with
		/// InvalidStructureException. A reference that is already 0 is left alone.
		/// </summary>
		public void ReplaceImported( IImportContext context )
		{
			Key.Id = 0;
			if (!context.IsMergeMode)
			{
				Key.Guid = Guid.Empty;
			}

			// The class lookup passes the old GroupId, so it must run before GroupId itself is
			// remapped below.
			if (ClassId != 0)
			{
				var classId = context.FindNewObject( ClassId, GroupId, ImportedObjectType.Class );
				if (classId == 0)
					throw new InvalidStructureException( string.Format( Strings.Texts.ImportedClassNotFound, ClassId ) );
				ClassId = classId;
			}
			if (GroupId != 0)
			{
				var groupId = context.FindNewObject( GroupId, ImportedObjectType.ParameterGroup );
				if (groupId == 0)
					throw new InvalidStructureException(string.Format(Strings.Texts.ImportedParameterGroupNotFound, GroupId));
				GroupId = groupId;
			}
			if (GeneratedForGroupId != 0)
			{
                var generatedForGroupId = context.FindNewObject(GeneratedForGroupId, ImportedObjectType.ParameterGroup);
                if (generatedForGroupId == 0)
					throw new InvalidStructureException(string.Format(Strings.Texts.ImportedParameterGroupNotFound, GeneratedForGroupId));
				GeneratedForGroupId = generatedForGroupId;
			}

			// Data is edited as text through DataXml, so reading it and writing it back re-encodes
			// the bytes.
			var data = (string)DataXml;
			if (data != null)
			{
				// The pattern matches tokens made of double braces around an optional prefix and
				// digits, for example {{$12}} or {{#d-5}}. Each match is handed to
				// ImportedIdEvaluator.ReplaceId, and its result replaces the token.
				DataXml = Regex.Replace( data, @"(\{\{)+([\$#]?d?-?)+(\d)+(}})", new ImportedIdEvaluator( context ).ReplaceId );
			}

			if (!string.IsNullOrEmpty(FilterData))
			{
				// Filter text gets the same token rewriting, and empty filters are skipped.
				FilterData = Regex.Replace(FilterData, @"(\{\{)+([\$#]?d?-?)+(\d)+(}})", new ImportedIdEvaluator(context).ReplaceId);
			}
		}

		#region ICloneable Members

		/// <summary>
		/// Explicit interface implementation that returns the strongly typed Clone as object.
		/// </summary>
		object ICloneable.Clone()
		{
			return Clone();
		}

		public DialogPage Clone()
		{
			return new DialogPage( this );
		}

		#endregion ICloneable Members
	}

    /// <summary>
    /// Named list type so data contracts serialize a page list as a collection. The capacity
    /// overload only presizes the underlying list.
    /// </summary>
    [System.Runtime.Serialization.CollectionDataContractAttribute]
    public class DialogPageCollection : System.Collections.Generic.List<DialogPage>
    {
        public DialogPageCollection()
        {
        }

        public DialogPageCollection(int capacity) : base(capacity)
        {
        }
    }

	[DataContract, XmlType( "DialogData" )]
	public class ParameterGroupDialogData
	{
		public ParameterGroupDialogData()
		{
			Dialogs = new DialogCollection();
			Pages = new DialogPageCollection();
		}

		[DataMember( Order = 1, EmitDefaultValue = false ), XmlArray]
		public virtual DialogCollection Dialogs { get; set; }

		[DataMember( Order = 2, EmitDefaultValue = false ), XmlArray]
		public virtual DialogPageCollection Pages { get; set; }

		/// <summary>
		/// True only when both Dialogs and Pages satisfy IsNullOrEmpty, so a container whose lists
		/// were set to null also counts as empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return Dialogs.IsNullOrEmpty() &&
					Pages.IsNullOrEmpty();
			}
		}
	}
}
