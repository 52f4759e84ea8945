/*
 * XML attribute set describing one signature: the signer, the date, its state and workflow, the
 * resolution, the signature data and the signed parameters, with a short text dump.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Model.Logging
{
	public class SignaturePropertiesXmlDescription : IInternalStateDump
    {
	    internal SignaturePropertiesXmlDescription()
	    {
		    
	    }
	    
	    [XmlAttribute("Id")]
	    public int Id { get; set; }

	    [XmlAttribute("TypeGuid")]
	    public Guid TypeGuid { get; set; }

	    [XmlAttribute("Name")]
	    public string Name { get; set; }

	    [XmlAttribute("UserId")]
	    public int UserId { get; set; }

	    [XmlAttribute("UserGuid")]
	    public Guid UserGuid { get; set; }

	    [XmlAttribute("UserName")]
	    public string UserName { get; set; }

	    [XmlAttribute("Date")]
	    public DateTime Date { get; set; }

	    [XmlAttribute("State")]
	    public int State { get; set; }

	    [XmlAttribute("SignActualObjectVersion")]
	    public bool SignActualObjectVersion { get; set; }
	    
	    [XmlAttribute("Actual")]
	    public int Actual { get; set; }
	    
	    [XmlAttribute("WorkflowId")]
	    public int WorkflowId { get; set; }

	    [XmlAttribute("Resolution")]
	    public string Resolution { get; set; }
	    
	    /// <summary>
	    /// XmlSerializer writes a byte array attribute as base64 text.
	    /// </summary>
	    [XmlAttribute("DigitalSignature")]
	    public virtual byte[] DigitalSignature { get; set; }
	    
	    [XmlAttribute("SignedParameters")]
	    public virtual string SignedParameters { get; set; }

	    /// <summary>
	    /// The dump covers type guid, name, state, actual, workflow and resolution only; ids, user,
	    /// date, flags and signature bytes are left out.
	    /// </summary>
	    public string GetDump()
	    {
		    return $"TypeGuid: {TypeGuid}; Name: {Name}; " + 
				   $"State: {State}; Actual: {Actual} " + 
				   $"WorkflowId: {WorkflowId}; Resolution: {Resolution}";
	    }
	}
}
