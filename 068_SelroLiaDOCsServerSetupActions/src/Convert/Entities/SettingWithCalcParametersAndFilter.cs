/*
 * Adds a filter and five calculated-parameter settings to SettingBase. After the base attributes,
 * Filter is always written as an attribute, and each non-empty calculated parameter becomes a
 * child element whose text is that value.
 */
using System;
using System.Xml;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Entities
{
	internal class SettingWithCalcParametersAndFilter : SettingBase
	{
		public string Filter { get; set; }

		public string CalculatedStartTimeParameter { get; set; }

		public string CalculatedEndTimeParameter { get; set; }

		public string CalculatedHeaderParameter { get; set; }

		public string CalculatedCommentParameter { get; set; }

		public string CalculatedAllDayParameter { get; set; }

		public override void FillElement(XmlNode newXmlElement, XmlDocument xmlDoc)
		{
			// Both arguments are checked here, before the base class touches them.
			if (newXmlElement == null)
			{
				throw new ArgumentNullException(nameof(newXmlElement));
			}

			if (xmlDoc == null)
			{
				throw new ArgumentNullException(nameof(xmlDoc));
			}

			base.FillElement(newXmlElement, xmlDoc);

			// Written even when Filter is empty, unlike the child elements below.
			AddNewAttribute(xmlDoc, newXmlElement, "Filter", Filter);
			AddNewXmlElement("StartTimeSettings", CalculatedStartTimeParameter, newXmlElement, xmlDoc);
			AddNewXmlElement("EndTimeSettings", CalculatedEndTimeParameter, newXmlElement, xmlDoc);
			AddNewXmlElement("HeaderSettings", CalculatedHeaderParameter, newXmlElement, xmlDoc);
			AddNewXmlElement("CommentSettings", CalculatedCommentParameter, newXmlElement, xmlDoc);
			AddNewXmlElement("AllDaySettings", CalculatedAllDayParameter, newXmlElement, xmlDoc);
		}

		private void AddNewXmlElement(string name, string value, XmlNode parent, XmlDocument xmlDoc)
		{
			// Null or empty values add no element, so the element only has children for the
			// settings that are present.
			if (String.IsNullOrEmpty(value))
			{
				return;
			}

			XmlElement element = xmlDoc.CreateElement(name);
			element.InnerText = value;
			parent.AppendChild(element);
		}
	}
}
