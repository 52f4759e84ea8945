/*
 * Wraps the payload of a signature new-version event and exposes both the previous signature and
 * the new one. Each side has its own Lazy, so reading one property never builds or checks the
 * other. A missing side fails only when its own property is read.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Logging
{
    public class SignatureCreateNewVersionLogDescription : DataLogBaseLogDescription
    {
        private readonly SignatureCreateNewVersionXmlDescription _signatureCreateNewVersionXmlDescription;
        private readonly Lazy<SignaturePropertiesLogDescription> _prevSignature;
        private readonly Lazy<SignaturePropertiesLogDescription> _signature;

        internal SignatureCreateNewVersionLogDescription (SignatureCreateNewVersionXmlDescription signatureCreateNewVersionXmlDescription, ServerConnection connection)
            : base(signatureCreateNewVersionXmlDescription, connection)
        {
            _signatureCreateNewVersionXmlDescription = signatureCreateNewVersionXmlDescription ?? throw new ArgumentNullException(nameof(signatureCreateNewVersionXmlDescription));
            // Two separate Lazy fields keep each side independent: a null PrevSignature breaks
            // only PreviousSignature, not Signature.
            _prevSignature = new Lazy<SignaturePropertiesLogDescription>(() => CreatePrevSignature());
            _signature = new Lazy<SignaturePropertiesLogDescription>(() => CreateSignature());
        }

        public SignaturePropertiesLogDescription PreviousSignature => _prevSignature.Value;

        public SignaturePropertiesLogDescription Signature => _signature.Value;

        /// <summary>
        /// Wraps the PrevSignature element; a null value throws ArgumentNullException on first
        /// access, and the cached exception is thrown again on every later read.
        /// </summary>
        private SignaturePropertiesLogDescription CreatePrevSignature()
        {
            return new SignaturePropertiesLogDescription(_signatureCreateNewVersionXmlDescription.PrevSignature);
        }

        /// <summary>
        /// Wraps the new Signature element under the same null rule, independent of the previous
        /// side.
        /// </summary>
        private SignaturePropertiesLogDescription CreateSignature()
        {
            return new SignaturePropertiesLogDescription(_signatureCreateNewVersionXmlDescription.Signature);
        }
   }
}
