using System.Xml.Serialization;

namespace SelroLia.PdmFramework.Nomenclature
{
	/// <summary>
	/// Представляет ассоциации между PDM и CAD объектами.
	/// </summary>
	[XmlType("PDMParameterAssociation")]
	public sealed class PDMParameterAssociation
	{
		/// <summary>
		/// Возвращает или задает PDM параметр. 
		/// </summary>
		[XmlAttribute]
		public string PDMParameter { get; set; }
		/// <summary>
		/// Compared as a plain integer in Equals and GetHashCode.
		/// </summary>
		[XmlAttribute]
		public int PDMParameterType { get; set; }

		/// <summary>
		/// Возвращает или задает CAD параметр.
		/// </summary>
		[XmlAttribute]
		public string CADParameter { get; set; }
		[XmlAttribute]
		public string CADParameterType { get; set; }

		/// <summary>
		/// Возвращает или задает LinkDirection.
		/// </summary>
		[XmlAttribute]
		public int LinkDirection { get; set; }

		/// <summary>
		/// Two associations are equal only when all five fields match.
		/// </summary>
		public override bool Equals(object obj)
		{
			PDMParameterAssociation p = obj as PDMParameterAssociation;
			return (p != null) &&
				(this.PDMParameter == p.PDMParameter) &&
				(PDMParameterType == p.PDMParameterType) &&
				(CADParameter == p.CADParameter) &&
				(CADParameterType == p.CADParameterType) &&
				(LinkDirection == p.LinkDirection);
		}

		/// <summary>
		/// Treats a null PDMParameter, CADParameter or CADParameterType as hash 0, because those
		/// strings have no initializer here.
		/// </summary>
		public override int GetHashCode()
		{
			return (PDMParameter == null ? 0 : PDMParameter.GetHashCode()) ^
				PDMParameterType.GetHashCode() ^
				(CADParameter == null ? 0 : CADParameter.GetHashCode()) ^
				(CADParameterType == null ? 0 : CADParameterType.GetHashCode()) ^
				LinkDirection.GetHashCode();
		}
	}
}
