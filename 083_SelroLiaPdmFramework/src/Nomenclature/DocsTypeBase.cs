/*
 * Describes a document type by an enum kind and a GUID, written to XML as a DocsType element with
 * TypeGuid as an attribute; comparison and equality look at the kind only.
 */
using System;
using System.Xml.Serialization;
using SelroLia.PdmFramework.Nomenclature;

namespace SelroLia.PdmFramework.Nomenclature
{
	[XmlType("DocsType")]
	public class DocsTypeBase : IPDMType
	{
		
		public DocsTypeBase()
		{ }


		protected DocsTypeBase(NomenclatureObjectData.TypeEnum type, Guid typeGuid)
		{
			Type = type;
			TypeGuid = typeGuid;
		}
		

		public virtual NomenclatureObjectData.TypeEnum Type
		{
			get;
		}
		
		/// <summary>
		/// Orders by Type alone, so TypeGuid has no effect; other must not be null.
		/// </summary>
		public virtual int CompareTo(IPDMType other)
		{
			return Type.CompareTo(other.Type);
		}

		/// <summary>
		/// Two instances with the same Type but different TypeGuid count as equal; null gives
		/// false.
		/// </summary>
		public virtual bool Equals(IPDMType other)
		{
			return other != null && Type == other.Type;
		}

		[XmlAttribute]
		public virtual Guid TypeGuid { get; set; }

		/// <summary>
		/// Always builds a plain DocsTypeBase, even when called on a subclass, carrying over Type
		/// and TypeGuid.
		/// </summary>
		public DocsTypeBase GetNewInstance()
		{
			return new DocsTypeBase(Type, TypeGuid);
		}
	}
}
