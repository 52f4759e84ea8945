/*
 * XML payload of a link-creation event. It lists the link's parameter values inside a Parameters
 * element, on top of the child object and the base fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectCreateLinkXmlDescription : DataLogLinkBaseXmlDescription
    {
        internal ObjectCreateLinkXmlDescription()
        {
        }

        /// <summary>
        /// Each list item is written as a Parameter element nested inside Parameters.
        /// </summary>
        [XmlArray("Parameters")]
        [XmlArrayItem(ElementName = "Parameter")]
        public List<LogParameterValueXml> Parameters { get; set; }

        /// <summary>
        /// Parameters must not be null here, because Select is called on it directly; each
        /// parameter's dump goes on its own line.
        /// </summary>
        public override string GetDump()
        {
            var baseDump = base.GetDump();
            var paramsDump = string.Join(Environment.NewLine, Parameters.Select(p => p.GetDump()));
            return $"Type: {GetType().Name};" +
                $"ChildObject: {ChildObject};" +
                $"Parameters: {paramsDump}{Environment.NewLine}" +
                $"Base dump: {baseDump}";
        }
    }
}
