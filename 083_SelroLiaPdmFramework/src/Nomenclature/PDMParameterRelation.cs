using System;
using System.Xml.Serialization;

namespace SelroLia.PdmFramework.Nomenclature
{
	/// <summary>
	/// Представляет параметр детали и элемент PDM, 
	/// используемые при вычислениии значении параметров для веб-сервисов и буфера обмена.
	/// </summary>    
	[XmlType("PDMParameterRelation")]
	public sealed class PDMParameterRelation
	{
		[XmlAttribute]
		public string PDMParameter { get; set; } = string.Empty;
		[XmlAttribute]
		public int PDMParameterType { get; set; }

		[XmlAttribute]
		public string PDMLink { get; set; } = string.Empty;

		[XmlAttribute]
		public string PDMParameterPath { get; set; } = string.Empty;

		[XmlAttribute]
		public string CADParameter { get; set; } = string.Empty;
		[XmlAttribute]
		public string CADParameterType { get; set; } = string.Empty;

		[XmlAttribute]
		public PDMParameterRelationType RelationType { get; set; }


		/// <summary>
		/// For DocsObjectTypeDescription only CADParameter and RelationType are compared. Otherwise
		/// a non-empty PDMParameterPath on this side replaces the PDMParameter, PDMParameterType
		/// and PDMLink comparison. Because of that, a.Equals(b) can differ from b.Equals(a).
		/// </summary>
		public override bool Equals(object obj)
		{
			PDMParameterRelation p = obj as PDMParameterRelation;
			if ( p == null )
			{
				return false;
			}
			Boolean result = (this.CADParameter == p.CADParameter);

			if ( this.RelationType == PDMParameterRelationType.DocsObjectTypeDescription )
			{
				result &= (this.RelationType == p.RelationType);
				return result;
			}

			result &= (this.CADParameterType == p.CADParameterType);
			if ( !string.IsNullOrEmpty(this.PDMParameterPath) )
			{
				result &= (this.PDMParameterPath == p.PDMParameterPath);
			}
			else
			{
				result &= (this.PDMParameter == p.PDMParameter) &&
							(this.PDMParameterType == p.PDMParameterType) &&
							(this.PDMLink == p.PDMLink);
			}
			return result;
		}

		/// <summary>
		/// Hashes only CADParameter, the one field that Equals always compares, so two relations
		/// that Equals treats as equal have the same hash. A null CADParameter hashes to zero.
		/// </summary>
		public override int GetHashCode()
		{
			return CADParameter?.GetHashCode() ?? 0;
		}

	}
}
