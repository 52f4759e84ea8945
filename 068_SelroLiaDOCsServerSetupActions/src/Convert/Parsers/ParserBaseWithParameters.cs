/*
 * Adds a filter and five calculated-column settings to the common fields from ParserBase. For each
 * column it finds the first element whose name contains the column name and parses that element's
 * text as a nested XML document. It then writes the root attributes back out as a single
 * CalculationInfo element string. A subclass must create an instance derived from
 * SettingWithCalcParametersAndFilter, and can change the filter attribute through GetFilter.
 */
using System;
using System.IO;
using System.Xml;

using SelroLia.DOCs.ServerSetup.Actions.Convert.Entities;

namespace SelroLia.DOCs.ServerSetup.Actions.Convert.Parsers
{
	internal abstract class ParserBaseWithParameters : ParserBase
	{
		/// <summary>
		/// Parses the specified string to parametrs.
		/// </summary>
		/// <param name="str">The string.</param>
		/// <returns>Settings.</returns>
		public override SettingBase Parse(string str)
		{
			// This is a second, separate parse of the same string, and the column lookups below
			// use this copy rather than InnerXmlDocument.
			var xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(str);
			if (!(base.Parse(str) is SettingWithCalcParametersAndFilter setting))
				throw new ArgumentException(nameof(str));

			// GetFilter is virtual, so an override such as the one in ReferenceSettingParser runs
			// here.
			setting.Filter = GetFilter();
			setting.CalculatedAllDayParameter = GetSerializedCalculatedParameter("AllDayColumn", xmlDoc);
			setting.CalculatedHeaderParameter = GetSerializedCalculatedParameter("HeaderColumn", xmlDoc);
			setting.CalculatedStartTimeParameter = GetSerializedCalculatedParameter("StartTimeColumn", xmlDoc);
			setting.CalculatedEndTimeParameter = GetSerializedCalculatedParameter("EndTimeColumn", xmlDoc);
			setting.CalculatedCommentParameter = GetSerializedCalculatedParameter("CommentColumn", xmlDoc);

			return setting;
		}

		/// <summary>
		/// Gets the filter.
		/// </summary>
		/// <returns>Filter.</returns>
		protected virtual string GetFilter()
		{
			return GetCleanAttributeValue("Filter");
		}

		private string GetSerializedCalculatedParameter(string columnName, XmlDocument xmlDoc)
		{
			using (var stringWriter = new StringWriter())
			{
				using (var xmlWriter = new XmlTextWriter(stringWriter))
				{
					CalculationSettingInfo(xmlWriter, xmlDoc, columnName);
				}

				// If the column element is absent nothing is written, so the result is an empty
				// string.
				return stringWriter.ToString();
			}
		}

		private void CalculationSettingInfo(XmlWriter xmlWriter, XmlDocument xmlDoc, string str)
		{
			XmlNode node = FindNode(xmlDoc, str);

			if (node == null)
				return;

			// The element's text must be well-formed XML; otherwise LoadXml throws and the whole
			// Parse fails.
			CalculationInfo calculationInfo = GetCalculatedParameter(node.InnerText);

			// The source names PathStr, LinkFilterStr, LinkParameterStr and SplitStr are written
			// as Path, LinkFilter, LinkParameter and Splitter, and the two AdditionalCalculator
			// attributes are always empty. For example, the text <C PathStr="a.b" Formula="x"/>
			// gives Path="a.b" and Formula="x".
			xmlWriter.WriteStartElement("CalculationInfo");

			xmlWriter.WriteAttributeString("CalculationType", calculationInfo.CalculationType);
			xmlWriter.WriteAttributeString("Path", calculationInfo.PathStr);
			xmlWriter.WriteAttributeString("MacrosGuid", calculationInfo.MacrosGuid);
			xmlWriter.WriteAttributeString("MacrosMethod", calculationInfo.MacrosMethod);
			xmlWriter.WriteAttributeString("Formula", calculationInfo.Formula);
			xmlWriter.WriteAttributeString("LinkGuid", calculationInfo.LinkGuid);
			xmlWriter.WriteAttributeString("LinkFilter", calculationInfo.LinkFilterStr);
			xmlWriter.WriteAttributeString("LinkParameter", calculationInfo.LinkParameterStr);
			xmlWriter.WriteAttributeString("ParameterSet", calculationInfo.ParameterSet);
			xmlWriter.WriteAttributeString("Splitter", calculationInfo.SplitStr);
			xmlWriter.WriteAttributeString("AdditionalCalculatorId", string.Empty);
			xmlWriter.WriteAttributeString("AdditionalCalculatorSettings", string.Empty);

			xmlWriter.WriteEndElement();
		}
		private CalculationInfo GetCalculatedParameter(string calculationSettingsText)
		{
			if (calculationSettingsText == null)
				throw new ArgumentNullException(nameof(calculationSettingsText));

			var xmlDoc = new XmlDocument();

			xmlDoc.LoadXml(calculationSettingsText);

			// Each value comes from the root element of the nested document. A missing attribute
			// gives null, and "True"/"False" are lowercased.
			return new CalculationInfo
			{
				CalculationType = GetCleanAttributeValue(xmlDoc, "CalculationType"),
				PathStr = GetCleanAttributeValue(xmlDoc, "PathStr"),
				MacrosGuid = GetCleanAttributeValue(xmlDoc, "MacrosGuid"),
				MacrosMethod = GetCleanAttributeValue(xmlDoc, "MacrosMethod"),
				Formula = GetCleanAttributeValue(xmlDoc, "Formula"),
				LinkGuid = GetCleanAttributeValue(xmlDoc, "LinkGuid"),
				LinkFilterStr = GetCleanAttributeValue(xmlDoc, "LinkFilterStr"),
				LinkParameterStr = GetCleanAttributeValue(xmlDoc, "LinkParameterStr"),
				ParameterSet = GetCleanAttributeValue(xmlDoc, "ParameterSet"),
				SplitStr = GetCleanAttributeValue(xmlDoc, "SplitStr"),
			};
		}
	}
}
