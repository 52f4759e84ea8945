using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Old rule of a nomenclature class: which reference parameter fills which nomenclature
	/// parameter. Kept so stored classes can still be read.
	/// </summary>
	[DataContract]
	public class NomenclatureRule
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[System.ComponentModel.DefaultValue(0)]
		[XmlAttribute]
		public virtual int NomenclatureParameterId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[System.ComponentModel.DefaultValue(0)]
		[XmlAttribute]
		public virtual int ReferenceParameterId { get; set; }
	}
}
