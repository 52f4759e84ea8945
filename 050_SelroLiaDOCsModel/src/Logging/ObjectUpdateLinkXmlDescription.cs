/*
 * XML payload of a link-update event; its Parameters list holds updated-value entries rather than
 * the plain values used for link creation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectUpdateLinkXmlDescription : DataLogLinkBaseXmlDescription
    {
        internal ObjectUpdateLinkXmlDescription()
        {
        }

        [XmlArray("Parameters")]
        [XmlArrayItem(ElementName = "Parameter")]
        public List<LogParameterUpdatedValueXml> Parameters { get; set; }

        /// <summary>
        /// Parameters must not be null when dumping. Unlike the create-link dump, this one does not
        /// print ChildObject, and the base dump does not print it either.
        /// </summary>
        public override string GetDump()
        {
            var baseDump = base.GetDump();
            var paramsDump = string.Join(Environment.NewLine, Parameters.Select(p => p.GetDump()));
            return $"Type: {GetType().Name}; " +
                $"Parameters: {paramsDump}{Environment.NewLine}" +
                $"Base dump: {baseDump}";
        }
    }
}
