/*
 * Wraps a signature date-update payload and exposes the signature both before and after the
 * change. Each side has its own Lazy, so reading one never builds the other, and a missing side
 * fails only when its own property is read.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Logging
{
    public class SignatureUpdateDateLogDescription : DataLogBaseLogDescription
    {
        private readonly SignatureUpdateDateXmlDescription _signatureUpdateDateXmlDescription;
        private readonly Lazy<SignaturePropertiesLogDescription> _prevSignature;
        private readonly Lazy<SignaturePropertiesLogDescription> _signature;

        internal SignatureUpdateDateLogDescription (SignatureUpdateDateXmlDescription signatureUpdateDateXmlDescription, ServerConnection connection)
            : base(signatureUpdateDateXmlDescription, connection)
        {
            _signatureUpdateDateXmlDescription = signatureUpdateDateXmlDescription ?? throw new ArgumentNullException(nameof(signatureUpdateDateXmlDescription));
            _prevSignature = new Lazy<SignaturePropertiesLogDescription>(() => CreatePrevSignature());
            _signature = new Lazy<SignaturePropertiesLogDescription>(() => CreateSignature());
        }

        public SignaturePropertiesLogDescription PreviousSignature => _prevSignature.Value;

        public SignaturePropertiesLogDescription Signature => _signature.Value;

        /// <summary>
        /// Wraps the PrevSignature element; a null value throws ArgumentNullException on first
        /// access, and the exception stays cached.
        /// </summary>
        private SignaturePropertiesLogDescription CreatePrevSignature()
        {
            return new SignaturePropertiesLogDescription(_signatureUpdateDateXmlDescription.PrevSignature);
        }

        /// <summary>
        /// Wraps the updated Signature element under the same null rule, independent of
        /// PreviousSignature.
        /// </summary>
        private SignaturePropertiesLogDescription CreateSignature()
        {
            return new SignaturePropertiesLogDescription(_signatureUpdateDateXmlDescription.Signature);
        }
    }
}
