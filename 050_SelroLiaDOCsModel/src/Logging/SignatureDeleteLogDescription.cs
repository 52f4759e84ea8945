/*
 * Wraps a signature-delete payload and exposes the removed signature as a
 * SignaturePropertiesLogDescription. The signature is built lazily on the first read of Signature
 * and the same instance is reused after that.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Logging
{
    public class SignatureDeleteLogDescription : DataLogBaseLogDescription
    {
        private readonly SignatureDeleteXmlDescription _signatureDeleteXmlDescription;
        private readonly Lazy<SignaturePropertiesLogDescription> _signature;

        internal SignatureDeleteLogDescription (SignatureDeleteXmlDescription signatureDeleteXmlDescription, ServerConnection connection)
            : base(signatureDeleteXmlDescription, connection)
        {
            _signatureDeleteXmlDescription = signatureDeleteXmlDescription ?? throw new ArgumentNullException(nameof(signatureDeleteXmlDescription));
            _signature = new Lazy<SignaturePropertiesLogDescription>(() => CreateSignature());
        }

        public SignaturePropertiesLogDescription Signature => _signature.Value;

        /// <summary>
        /// A null Signature in the payload throws ArgumentNullException on first access; because
        /// Lazy caches the exception, every later read throws it again.
        /// </summary>
        private SignaturePropertiesLogDescription CreateSignature()
        {
            return new SignaturePropertiesLogDescription(_signatureDeleteXmlDescription.Signature);
        }
    }
}
