/*
 * XML link element that extends a logged parameter value with its list of linked objects. It adds
 * their dumps to the text dump and hashes by Id.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [DebuggerDisplay("Name={Name}; ID={Id}; TableName={TableName}; Linked objects count: {LinkedObjects.Count}")]
    [XmlRoot("Link")]
    public class LogLinkXml : LogParameterValueXml
    {
	    internal LogLinkXml()
	    {
		    
	    }

	    [XmlArray("LinkedObjects")]
		[XmlArrayItem("LinkedObject", typeof(LogLinkedObjectXml))]
		public List<LogLinkedObjectXml> LinkedObjects { get; set; }

		/// <summary>
		/// Not serialised; reads LinkedObjects.Count, so LinkedObjects must be set before this is
		/// read.
		/// </summary>
		[XmlIgnore]
		public bool EmptyLink => LinkedObjects.Count == 0;
		
	    public override string GetDump()
	    {
		    var baseDump = base.GetDump();
			// Each linked object's dump goes on its own line; an empty list gives an empty string.
			var dumpStr =  string.Join(System.Environment.NewLine, LinkedObjects.Select(p => p.GetDump()));

			return $"Type: {GetType().Name};" + $"linked Objects: {dumpStr}" + System.Environment.NewLine + "Base dump: " + baseDump;

		 }
	    
	    /// <summary>
	    /// The hash is the Id alone, and Equals stays as inherited from LogParameterValueXml, which
	    /// does not override it.
	    /// </summary>
	    public override int GetHashCode()
	    {
		    return Id;
	    }
    }
}
