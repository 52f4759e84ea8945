using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelroLia.PdmFramework.Nomenclature
{
	/// <summary>
	/// Представляет параметр PDM и заданное ему значение.
	/// </summary>
	[XmlType("PDMParameterValue")]
	public sealed class PDMParameterValue
	{
		/// <summary>
		/// Never null: the setter falls back to the default comparer.
		/// </summary>
		private IEqualityComparer<object> _valueComparer = EqualityComparer<object>.Default;

		/// <summary>
		/// Возвращает или задает правила вычисления значения параметра.
		/// </summary>
		[XmlElement]
		public PDMParameterRelation Relation { get; set; }
		/// <summary>
		/// Возвращает или задает значение параметра.
		/// </summary>
		[XmlElement]
		public object Value { get; set; }

		[XmlAttribute]
		public Boolean UserChanged { get; set; }

		/// <summary>
		/// Not serialized, so a loaded value always uses the default comparer.
		/// </summary>
		[XmlIgnore]
		public IEqualityComparer<object> ValueComparer
		{
			get { return _valueComparer; }
			set { _valueComparer = value ?? EqualityComparer<object>.Default; }
		}
	}
}
