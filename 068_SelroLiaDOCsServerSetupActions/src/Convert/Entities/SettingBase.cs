/*
 * Holds the common calendar setting fields as strings and writes them as attributes onto a given
 * XML element. Subclasses override FillElement, call this version first and then append their own
 * attributes through AddNewAttribute.
 */
using System;
using System.Xml;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Entities
{
	internal class SettingBase
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public string AllDay { get; set; }

		public string Editable { get; set; }

		public string Color { get; set; }

		public string Status { get; set; }

		public string Duration { get; set; }

		public virtual void FillElement(XmlNode newXmlElement, XmlDocument xmlDoc)
		{
			AddNewAttribute(xmlDoc, newXmlElement, "Name", Name);
			AddNewAttribute(xmlDoc, newXmlElement, "Id", Id);

			// A null or empty value becomes "false"; any other value is lowercased, so "True"
			// becomes "true".
			AddNewAttribute(xmlDoc, newXmlElement, "Editable", String.IsNullOrEmpty(Editable) ? "false" : Editable.ToLower());
			// "0" is written as "1"; every other value, including null, is passed through
			// unchanged.
			AddNewAttribute(xmlDoc, newXmlElement, "AllDay", AllDay == "0" ? "1" : AllDay);
			AddNewAttribute(xmlDoc, newXmlElement, "Color", String.IsNullOrEmpty(Color) ? "0" : Color);
			// "-1" is written as "0"; other values are kept as they are.
			AddNewAttribute(xmlDoc, newXmlElement, "Status", Status == "-1" ? "0" : Status);
			AddNewAttribute(xmlDoc, newXmlElement, "Duration", Duration);
		}

		protected XmlAttribute CreateAttributeWithValue(XmlDocument xmlDoc, string name, string value)
		{
			XmlAttribute attr = xmlDoc.CreateAttribute(name);
			attr.Value = value;
			return attr;
		}

		protected void AddNewAttribute(XmlDocument xmlDoc, XmlNode newXmlElement, string attributeName, string value)
		{
			XmlAttribute attr = CreateAttributeWithValue(xmlDoc, attributeName, value);
			// XmlAttributeCollection.Append replaces an existing attribute of the same name, so
			// the last value written wins.
			newXmlElement.Attributes.Append(attr);
		}
	}
}
