/*
 * General wrapper for signature events whose payload derives from SignatureBaseXmlDescription. It
 * exposes that signature as a SignaturePropertiesLogDescription, built on first access and cached
 * for later reads.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Logging
{
    public class SignatureBaseLogDescription : DataLogBaseLogDescription
    {
        private readonly SignatureBaseXmlDescription _signatureBaseXmlDescription;
        private readonly Lazy<SignaturePropertiesLogDescription> _signature;

        internal SignatureBaseLogDescription(SignatureBaseXmlDescription signatureBaseXmlDescription, ServerConnection connection)
            : base(signatureBaseXmlDescription, connection)
        {
            _signatureBaseXmlDescription = signatureBaseXmlDescription ?? throw new ArgumentNullException(nameof(signatureBaseXmlDescription));
            _signature = new Lazy<SignaturePropertiesLogDescription>(() => CreateSignature());
        }

        public SignaturePropertiesLogDescription Signature => _signature.Value;

        /// <summary>
        /// A null Signature in the payload surfaces here as ArgumentNullException on first access;
        /// Lazy caches it, so later reads throw it again.
        /// </summary>
        private SignaturePropertiesLogDescription CreateSignature()
        {
            return new SignaturePropertiesLogDescription(_signatureBaseXmlDescription.Signature);
        }
    }
}
