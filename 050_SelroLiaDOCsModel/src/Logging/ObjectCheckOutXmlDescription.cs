/*
 * XML payload of a check-out event. It records the deletion mark, the signature-actuality
 * permission, the deleted-checkout and lock-version flags, and an integer version number, each as
 * its own XML element.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectCheckOutXmlDescription : DataLogBaseXmlDescription
    {
        internal ObjectCheckOutXmlDescription()
        {
        }

        [XmlElement("MarkAsDeleted")]
        public bool MarkAsDeleted { get; set; }

        [XmlElement("CanSetSignaturesNotActual")]
        public bool CanSetSignaturesNotActual { get; set; }
		
		[XmlElement("CheckoutDeleted")]
        public bool CheckoutDeleted { get; set; }

        [XmlElement("UseLockVersion")]
        public bool UseLockVersion { get; set; }

        [XmlElement("Version")]
        public int Version { get; set; }

        /// <summary>
        /// Writes its own fields first, with the booleans shown as True or False, then a new line
        /// and the base dump.
        /// </summary>
        public override string GetDump()
        {
            var baseDump = base.GetDump();
            return $"Type: {GetType().Name};" +
                $"MarkAsDeleted: '{MarkAsDeleted}'; CanSetSignaturesNotActual: {CanSetSignaturesNotActual}" +
				$"CheckoutDeleted: '{CheckoutDeleted}'; UseLockVersion: {UseLockVersion}; Version: {Version}{Environment.NewLine}" +
                $"Base dump: {baseDump}";
        }
    }
}
