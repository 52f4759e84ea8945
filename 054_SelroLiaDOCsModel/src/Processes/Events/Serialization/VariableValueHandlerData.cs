/*
 * Adds a string Value to VariableHandlerData and stores it as a Value attribute, written and read
 * after the base class's own data.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.Variables;

using System;
using System.Xml;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Processes.Events.Serialization
{
	[Serializable]
	public class VariableValueHandlerData : VariableHandlerData
	{
		private const string _valueString = "Value";

		public VariableValueHandlerData()
		{
		}

		internal VariableValueHandlerData(Variable variable)
			: base(variable)
		{
		}

		[XmlAttribute]
		public string Value { get; set; }

		internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteStringAttribute(_valueString, Value);
		}

		internal override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			// GetAttribute returns null when the attribute is absent, so Value becomes null for
			// such input.
			Value = reader.GetAttribute(_valueString);
		}
	}
}
