/*
 * Wraps a signature-update payload and exposes only the signature as it stood before the update,
 * as PreviousSignature, built lazily on the first read.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Logging
{
    public class SignatureUpdateLogDescription : DataLogBaseLogDescription
    {
        private readonly SignatureUpdateXmlDescription _signatureUpdateXmlDescription;
        private readonly Lazy<SignaturePropertiesLogDescription> _prevSignature;

        internal SignatureUpdateLogDescription(SignatureUpdateXmlDescription signatureUpdateXmlDescription, ServerConnection connection)
            : base(signatureUpdateXmlDescription, connection)
        {
            _signatureUpdateXmlDescription = signatureUpdateXmlDescription ?? throw new ArgumentNullException(nameof(signatureUpdateXmlDescription));
            _prevSignature = new Lazy<SignaturePropertiesLogDescription>(() => CreatePrevSignature());
        }

        public SignaturePropertiesLogDescription PreviousSignature => _prevSignature.Value;

        /// <summary>
        /// A null PrevSignature throws ArgumentNullException on first access; Lazy caches the
        /// exception, so every later read throws it again.
        /// </summary>
        private SignaturePropertiesLogDescription CreatePrevSignature()
        {
            return new SignaturePropertiesLogDescription(_signatureUpdateXmlDescription.PrevSignature);
        }
    }
}
