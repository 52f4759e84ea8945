/*
 * Builds a structure log record for changing a reference parameter, tagged UPDATE_PARAMETER. It
 * holds the reference GUID and name with snapshots of the parameter before and after the change.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.StructureLog
{
	[Serializable]
	[XmlRoot("Reference")]
	public class ReferenceParameterUpdateXMLDescription : StructureLogBaseXMLDescription
	{
		/// <summary>
		/// Runs the parameterless constructor first to set Action, then replaces both default empty
		/// snapshots with ones built from the previous and current parameter.
		/// </summary>
		internal ReferenceParameterUpdateXMLDescription(StructureLogReference logReference, StructureLogParameter prevLogParameter, StructureLogParameter logParameter) 
			: this()
		{
			ReferenceGuid = logReference.Guid;
			ReferenceCaption = logReference.Name;

			PreviousParameterProperties = new ParameterPropertiesXML(prevLogParameter);
			ParameterProperties = new ParameterPropertiesXML(logParameter);
		}

		[XmlElement("PreviousParameterProperties")]
		public ParameterPropertiesXML PreviousParameterProperties
		{
			get;
			set;
		} = new ParameterPropertiesXML();

		[XmlElement("ParameterProperties")]
		public ParameterPropertiesXML ParameterProperties
		{
			get;
			set;
		} = new ParameterPropertiesXML();

		public ReferenceParameterUpdateXMLDescription()
		{
			Action = "UPDATE_PARAMETER";
		}

		public override string GetDump()
		{
			// Neither parameter snapshot appears in the dump, only the type name and the inherited
			// dump.
			string dump = base.GetDump();
			return "Type: " + GetType().Name + ";" + Environment.NewLine + "Base dump: " + dump;
		}
	}
}
