/*
 * Log view of a workflow stage's properties. It passes the stage XML to the GuidNameElementLog
 * base and declares no members of its own.
 */
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Workflows;

namespace SelroLia.DOCs.Model.Logging
{
    public class StagePropertiesLogDescription : GuidNameElementLog
    {
        internal StagePropertiesLogDescription(StagePropertiesXmlDescription stagePropertiesXmlDescription) 
            : base (stagePropertiesXmlDescription)
        { }
    }
}
