/*
 * Describes adding a signature in the data log. Init sets Action to ADD_SIGNATURE. The
 * constructors wrap either a Signature with its SignatureType, or a SignatureDescription, into the
 * inherited Signature element.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers.XML;
using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;


namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    [Serializable]
    [XmlRoot("Object")]
    public class SignatureAddXMLDescription : SignatureBaseXMLDescription
    {
        /// <summary>
        /// Gives XmlSerializer the parameterless constructor it needs, and leaves Signature null.
        /// </summary>
        public SignatureAddXMLDescription()
        {
        }

        public SignatureAddXMLDescription(Signature signature, SignatureType signatureType)
        {
            this.Signature = new SignaturePropertiesXMLDescription(signature, signatureType);
        }

        public SignatureAddXMLDescription(SignatureDescription signatureDescription)
        {
            this.Signature = new SignaturePropertiesXMLDescription(signatureDescription);
        }

        protected override void Init()
        {
            this.Action = "ADD_SIGNATURE";
		}
    }
}
