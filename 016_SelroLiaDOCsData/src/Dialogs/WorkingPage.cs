/*
 * Working page definition shaped for both data-contract and XML serialization. Several stored
 * values stay out of XML and stand there as derived flags or text wrappers. IsPrivate stands for
 * the owner id, IsCommonStartPage for a 0 entry in the start-page user list, and DataXml and
 * SerializableXmlData for the payload bytes and XML text. Guid-based user lists sit beside the
 * int-based ones that XML skips.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;

using DataContractAttribute = System.Runtime.Serialization.DataContractAttribute;
using DataMemberAttribute = System.Runtime.Serialization.DataMemberAttribute;

namespace SelroLia.DOCs.Data.Dialogs
{
	[DataContract]
	public class WorkingPage
	{
		public WorkingPage()
		{
			Name = String.Empty;
			Comment = String.Empty;
			AccessUsers = new List<int>();
			XmlData = string.Empty;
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
		[XmlIgnore]
		public virtual int UserId { get; set; }
		/// <summary>
		/// Only whether UserId is nonzero reaches XML; reading true back sets UserId to -1 rather
		/// than a real user id, and false sets 0.
		/// </summary>
		[DefaultValue( false )]
		[XmlAttribute]
		public bool IsPrivate
		{
			get { return (UserId != 0); }
			set { UserId = value ? -1 : 0; }
		}

		[DataMember( Order = 5, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual byte[] Data { get; set; }

		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual byte[] Icon { get; set; }

		/// <summary>
		/// Same conversion as DialogPage.DataXml: Data is decoded as text by StreamReader, and a
		/// null or empty string clears Data rather than storing an empty array.
		/// </summary>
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
					// Read after the writer is disposed, which flushes it; ToArray still works
					// once the MemoryStream is closed.
					Data = ms.ToArray();
				}
			}
		}

		[DataMember( Order = 7, EmitDefaultValue = false )]
		[DefaultValue( false )]
		[XmlAttribute]
		public virtual bool AlwaysVisible { get; set; }

		[DataMember( Order = 8, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual List<int> StartPageUsers { get; set; }
		/// <summary>
		/// It has neither DataMember nor XmlIgnore, so this Guid list travels only through XML.
		/// </summary>
		public List<Guid> StartPageUsersGuid { get; set; }

		/// <summary>
		/// A 0 entry in StartPageUsers marks the page as everyone's start page. The setter returns
		/// early when the state already matches, so 0 is never added twice. It creates the list
		/// when it is null, and otherwise adds or removes that single 0.
		/// </summary>
		[DefaultValue( false )]
		[XmlAttribute]
		public bool IsCommonStartPage
		{
			get { return StartPageUsers != null && StartPageUsers.Contains( 0 ); }
			set
			{
				if (value == IsCommonStartPage)
					return;

				if (StartPageUsers == null)
				{
					StartPageUsers = new List<int>();
				}

				if (value)
				{
					StartPageUsers.Add( 0 );
				}
				else
				{
					StartPageUsers.Remove( 0 );
				}
			}
		}

		[DataMember( Order = 9, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual List<int> AccessUsers { get; set; }
		/// <summary>
		/// Unlike AccessUsers, which XML skips, this Guid list is written by both serializers.
		/// </summary>
		[DataMember( Order = 10, EmitDefaultValue = false ), XmlElement]
		public virtual List<Guid> AccessUsersGuid { get; set; }

		[DataMember( Order = 11, EmitDefaultValue = false ), XmlElement]
		public virtual WorkingPageAccessType AccessType { get; set; }

		[DataMember( Order = 12, EmitDefaultValue = false )]
		public virtual List<Guid> Configurations { get; set; }

		[DataMember( Order = 13, EmitDefaultValue = false )]
		[DefaultValue( ConfigurationUseType.DeniedForConfigurationList )]
		[XmlAttribute]
		public virtual ConfigurationUseType ConfigurationUseType { get; set; }

		[DataMember( Order = 14, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual int LastEditorId { get; set; }
		[DataMember( Order = 15, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual DateTime? LastEditDate { get; set; }

		[DataMember( Order = 16, EmitDefaultValue = false )]
		[DefaultValue( PageType.Windows )]
		[XmlAttribute]
		public virtual PageType Type { get; set; }

		[DataMember( Order = 17, EmitDefaultValue = false )]
		[XmlIgnore]
		public virtual string XmlData { get; set; }

		[DefaultValue( null )]
		[XmlElement( "XmlData" )]
		public XmlString SerializableXmlData
		{
			get { return string.IsNullOrEmpty( XmlData ) ? null : XmlData; }
			set { XmlData = value; }
		}

		/// <summary>
		/// No DataMember, so views are carried only by XML serialization.
		/// </summary>
		[DefaultValue( null )]
		public List<Settings> Views { get; set; }
	}
}
