/*
 * Holds the settings of one calculation and maps each property to an XML attribute of the same
 * name on a single element, so XmlSerializer can read and write it through IXmlSerializable.
 * ReadXml reads every attribute and then moves past the element, and WriteXml writes them back in
 * the same order. Neither method reads or writes child content.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Scheduler.Xml
{
	public class CalculationInfo : IXmlSerializable
	{
		public int CalculationType { get; set; }
		public string Path { get; set; }
		public string MacrosGuid { get; set; }
		public string MacrosMethod { get; set; }
		public string Formula { get; set; }
		public string LinkGuid { get; set; }
		public string LinkFilter { get; set; }
		public string LinkParameter { get; set; }
		public string ParameterSet { get; set; }
		public string Splitter { get; set; }
		public Guid AdditionalCalculatorId { get; set; }
		public string AdditionalCalculatorSettings { get; set; }

		public XmlSchema GetSchema()
		{
			// Returning null is the usual IXmlSerializable answer when no schema is supplied.
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			CalculationType = reader.GetIntAttribute( "CalculationType", 0 );
			// XmlReader.GetAttribute returns null when the attribute is absent, so a missing
			// attribute leaves the matching string property null.
			Path = reader.GetAttribute("Path");
			MacrosGuid = reader.GetAttribute("MacrosGuid");
			MacrosMethod = reader.GetAttribute("MacrosMethod");
			Formula = reader.GetAttribute("Formula");
			LinkGuid = reader.GetAttribute("LinkGuid");
			LinkFilter = reader.GetAttribute("LinkFilter");
			LinkParameter = reader.GetAttribute("LinkParameter");
			ParameterSet = reader.GetAttribute("ParameterSet");
			Splitter = reader.GetAttribute("Splitter");
			AdditionalCalculatorId = reader.GetGuidAttribute("AdditionalCalculatorId");
			AdditionalCalculatorSettings = reader.GetAttribute("AdditionalCalculatorSettings");
			// Skip moves the reader past this element and its children, so the caller resumes at
			// the next sibling instead of re-reading the same node.
			reader.Skip();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteAttributeString("CalculationType", CalculationType.ToString());
			// A null string property is written as an empty attribute, so after a round trip it
			// reads back as an empty string rather than null.
			writer.WriteAttributeString("Path", Path);
			writer.WriteAttributeString("MacrosGuid", MacrosGuid);
			writer.WriteAttributeString("MacrosMethod", MacrosMethod);
			writer.WriteAttributeString("Formula", Formula);
			writer.WriteAttributeString("LinkGuid", LinkGuid);
			writer.WriteAttributeString("LinkFilter", LinkFilter);
			writer.WriteAttributeString("LinkParameter", LinkParameter);
			writer.WriteAttributeString("ParameterSet", ParameterSet);
			writer.WriteAttributeString("Splitter", Splitter);
			// Guid.ToString() uses the default hyphenated "D" format.
			writer.WriteAttributeString("AdditionalCalculatorId", AdditionalCalculatorId.ToString());
			writer.WriteAttributeString("AdditionalCalculatorSettings", AdditionalCalculatorSettings);
		}
	}
}
