/*
 * XML payload of a link-deletion event, carrying only the child object and the base fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectDeleteLinkXmlDescription : DataLogLinkBaseXmlDescription
    {
        internal ObjectDeleteLinkXmlDescription()
        {
        }

        /// <summary>
        /// ChildObject is printed through its ToString, followed by a new line and the base dump.
        /// </summary>
        public override string GetDump()
        {
            var baseDump = base.GetDump();
            return $"Type: {GetType().Name};" +
                $"ChildObject: {ChildObject};{Environment.NewLine}" +
                $"Base dump: {baseDump}";
        }
    }
}
