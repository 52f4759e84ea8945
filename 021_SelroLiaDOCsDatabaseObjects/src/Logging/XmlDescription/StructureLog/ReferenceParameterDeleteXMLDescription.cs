/*
 * Builds a structure log record for removing a parameter from a reference, tagged
 * DELETE_PARAMETER. It holds the reference GUID and name plus a ParameterPropertiesXML snapshot of
 * the removed parameter.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.StructureLog
{
	[Serializable]
	[XmlRoot("Reference")]
	public class ReferenceParameterDeleteXMLDescription : StructureLogBaseXMLDescription
	{
		/// <summary>
		/// Chains to the parameterless constructor first, so Action is set before the reference and
		/// parameter fields are filled.
		/// </summary>
		internal ReferenceParameterDeleteXMLDescription(StructureLogReference logReference, StructureLogParameter logParameter) 
			: this()
		{
			ReferenceGuid = logReference.Guid;
			ReferenceCaption = logReference.Name;

			ParameterProperties = new ParameterPropertiesXML(logParameter);
		}

		[XmlElement("ParameterProperties")]
		public ParameterPropertiesXML ParameterProperties
		{
			get;
			set;
		} = new ParameterPropertiesXML();

		public ReferenceParameterDeleteXMLDescription()
		{
			Action = "DELETE_PARAMETER";
		}

		public override string GetDump()
		{
			// Adds the runtime type name in front of the inherited dump; the parameter snapshot is
			// not included.
			string dump = base.GetDump();
			return "Type: " + GetType().Name + ";" + Environment.NewLine + "Base dump: " + dump;
		}
	}
}
