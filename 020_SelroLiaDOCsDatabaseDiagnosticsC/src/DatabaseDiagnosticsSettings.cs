/*
 * Represents one entry in a session's procedure list. The diagnostics type is stored as the XML
 * attribute "type", and a comment carrying that type's localized description is written next to
 * it.
 */
namespace SelroLia.DOCs.DatabaseDiagnosticsCommon
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

	using ServerResources.Attributes;

	using System;
	using System.Runtime.Serialization;
	using System.Xml;
	using System.Xml.Serialization;

	[Serializable]
	[DataContract]
	public class DatabaseDiagnosticsSettings
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute("type")]
		public virtual DatabaseDiagnosticsTypes Type
		{
			get; 
			set;
		}

		/// <summary>
		/// The getter rebuilds the comment from Type on every read. The empty setter discards any
		/// comment that is read back in.
		/// </summary>
		[XmlAnyElement("DiagnosticsTypeComment")]
		public XmlComment DiagnosticsTypeComment
		{
			get
			{
				return new XmlDocument().CreateComment(Type.GetLocalizedDescription());
			}

			set { }
		}
	}
}
