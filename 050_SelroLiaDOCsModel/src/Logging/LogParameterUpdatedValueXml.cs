/*
 * Logged parameter value that also carries the value before the change, read from the ValueOld
 * attribute, and places it ahead of the base dump.
 */
using System.Diagnostics;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [DebuggerDisplay("Name={Name}; Value={Value}; Value old: {ValueOld} ; TableName={TableName}; FieldName={FieldName}")]
    public class LogParameterUpdatedValueXml : LogParameterValueXml
    {
	    internal LogParameterUpdatedValueXml()
	    {
		    
	    }

	    [XmlAttribute("ValueOld")]
		public string ValueOld {get; set;}
		
	    public override string GetDump()
	    {
		    var baseDump = base.GetDump();

			return $"Type: {GetType().Name};" + $"ValueOld: {ValueOld}" + System.Environment.NewLine + "Base dump: " + baseDump;

		 }

	}
}
