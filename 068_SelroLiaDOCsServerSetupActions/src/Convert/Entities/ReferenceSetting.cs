/*
 * Writes a reference calendar setting as XML. It calls the base class first and then appends the
 * reference and the names of its time, header, comment and all-day parameters as attributes.
 */
using System.Xml;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Entities
{
	internal class ReferenceSetting : SettingWithCalcParametersAndFilter
	{
		public string Reference { get; set; }

		public string StartTimeParameter { get; set; }

		public string EndTimeParameter { get; set; }

		public string HeaderParameter { get; set; }

		public string CommentParameter { get; set; }

		public string AllDayParameter { get; set; }

		public override void FillElement(XmlNode newXmlElement, XmlDocument xmlDoc)
		{
			// The base call checks for nulls and writes the shared attributes, Filter and the
			// child elements before these attributes are added.
			base.FillElement(newXmlElement, xmlDoc);
			AddNewAttribute(xmlDoc, newXmlElement, "Reference", Reference);
			AddNewAttribute(xmlDoc, newXmlElement, "StartTimeParameter", StartTimeParameter);
			AddNewAttribute(xmlDoc, newXmlElement, "EndTimeParameter", EndTimeParameter);
			AddNewAttribute(xmlDoc, newXmlElement, "HeaderParameter", HeaderParameter);
			AddNewAttribute(xmlDoc, newXmlElement, "CommentParameter", CommentParameter);
			AddNewAttribute(xmlDoc, newXmlElement, "AllDayParameter", AllDayParameter);
		}
	}
}
