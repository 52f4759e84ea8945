/*
 * XML shape of one logged parameter, with every property mapped to an attribute of the same name.
 * GetDump renders a one-line text for IInternalStateDump. It is the base for updated values and
 * links.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Model.Logging
{
    [DebuggerDisplay("Name={Name}; Value={Value}; TableName={TableName}; FieldName={FieldName}")]
    public class LogParameterValueXml : IInternalStateDump
    {
	    internal LogParameterValueXml()
	    {
		    
	    }

	    [XmlAttribute("TableName")]
	    public string TableName{ get; set; }

		[XmlAttribute("FieldName")]
	    public string FieldName{ get; set; }

	    [XmlAttribute("Id")]
	    public int Id{ get; set; }
	    
		[XmlAttribute("Guid")]
	    public Guid Guid{ get; set; }

	    [XmlAttribute("Name")]
	    public string Name{ get; set; }

		[XmlAttribute("Value")]
		public string Value{ get; set; }

		public virtual string GetDump()
	    {
		    // Id and Guid are left out of this text.
		    return $"Type: {GetType().Name}; TableName = {TableName}; FieldName = {FieldName}; Name = {Name}; Value = {Value};";
	    }
	}
}
