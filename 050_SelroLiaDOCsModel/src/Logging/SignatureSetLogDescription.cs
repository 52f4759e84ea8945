/*
 * Wraps a set-signature payload and exposes only the signature as it was before the change, as
 * PreviousSignature. The wrapper is built on the first read and that instance is reused
 * afterwards.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Logging
{
    public class SignatureSetLogDescription : DataLogBaseLogDescription
    {
        private readonly SignatureSetXmlDescription _signatureSetXmlDescription;
        private readonly Lazy<SignaturePropertiesLogDescription> _prevSignature;

        internal SignatureSetLogDescription(SignatureSetXmlDescription signatureSetXmlDescription, ServerConnection connection)
            : base(signatureSetXmlDescription, connection)
        {
            _signatureSetXmlDescription = signatureSetXmlDescription ?? throw new ArgumentNullException(nameof(signatureSetXmlDescription));
            _prevSignature = new Lazy<SignaturePropertiesLogDescription>(() => CreatePrevSignature());
        }

        public SignaturePropertiesLogDescription PreviousSignature => _prevSignature.Value;

        /// <summary>
        /// A null PrevSignature throws ArgumentNullException on first access, and Lazy throws the
        /// cached exception again on later reads.
        /// </summary>
        private SignaturePropertiesLogDescription CreatePrevSignature()
        {
            return new SignaturePropertiesLogDescription(_signatureSetXmlDescription.PrevSignature);
        }
    }
}
