/*
 * Repository item settings for editing a variable: an inner control name, a default flag written
 * as an XML attribute, and arrays of parameter ids and parameter names.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Configuration.ControlSettings;

namespace SelroLia.DOCs.Model.Processes.ControlSettings
{
	public class SelroliaRepositoryVariableEditXMLData : SelroliaRepositoryItemXMLData
	{
		public SelroliaRepositoryVariableEditXMLData()
		{
		}

		public string InnerControl { get; set; }

		[XmlAttribute]
		public bool IsDefault { get; set; }

		public Guid[] Parameters { get; set; }
		public string[] ParameterNames { get; set; }
	}
}
