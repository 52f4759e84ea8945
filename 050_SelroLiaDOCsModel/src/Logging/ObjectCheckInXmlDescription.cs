/*
 * XML payload of a check-in event, adding the check-in comment and the KeepCheckedOut flag to the
 * base fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectCheckInXmlDescription : DataLogBaseXmlDescription
    {
        internal ObjectCheckInXmlDescription()
        {
        }

        [XmlElement("CheckinComment")]
        public string CheckinComment { get; set; }

        [XmlElement("KeepCheckedOut")]
        public bool KeepCheckedOut { get; set; }

        /// <summary>
        /// Prints the quoted comment and the flag, then a new line and the base dump, which repeats
        /// the type name.
        /// </summary>
        public override string GetDump()
        {
            var baseDump = base.GetDump();
            return $"Type: {GetType().Name};" + 
                $"CheckinComment: '{CheckinComment}'; KeepCheckedOut: {KeepCheckedOut}{Environment.NewLine}" + 
                $"Base dump: {baseDump}";
        }
    }
}
