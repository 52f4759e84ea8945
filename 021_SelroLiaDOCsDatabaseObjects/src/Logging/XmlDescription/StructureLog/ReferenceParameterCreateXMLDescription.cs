/*
 * Builds a structure log record for adding a parameter to a reference, tagged CREATE_PARAMETER. It
 * holds the reference GUID and name plus a ParameterPropertiesXML snapshot of the new parameter.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.StructureLog
{
	[Serializable]
	[XmlRoot("Reference")]
	public class ReferenceParameterCreateXMLDescription : StructureLogBaseXMLDescription
	{
		/// <summary>
		/// Chains to the parameterless constructor first, so Action is set before the reference and
		/// parameter fields are filled.
		/// </summary>
		internal ReferenceParameterCreateXMLDescription(StructureLogReference logReference, StructureLogParameter logParameter) 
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


		public ReferenceParameterCreateXMLDescription()
		{
			Action = "CREATE_PARAMETER";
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
