/*
 * Wraps a signature-add payload and exposes the added signature as a
 * SignaturePropertiesLogDescription. The wrapper is built on the first read of Signature and the
 * same instance is returned on later reads, while the base class gets the same payload and
 * connection.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Logging
{
    public class SignatureAddLogDescription : DataLogBaseLogDescription
    {
        private readonly SignatureAddXmlDescription _signatureAddXmlDescription;
        private readonly Lazy<SignaturePropertiesLogDescription> _signature;

        internal SignatureAddLogDescription (SignatureAddXmlDescription signatureAddXmlDescription, ServerConnection connection)
            : base(signatureAddXmlDescription, connection)
        {
            _signatureAddXmlDescription = signatureAddXmlDescription ?? throw new ArgumentNullException(nameof(signatureAddXmlDescription));
            _signature = new Lazy<SignaturePropertiesLogDescription>(() => CreateSignature());
        }

        public SignaturePropertiesLogDescription Signature => _signature.Value;

        /// <summary>
        /// If the payload's Signature is null, the properties constructor throws
        /// ArgumentNullException on first access, and Lazy caches that exception so later reads
        /// throw it again.
        /// </summary>
        private SignaturePropertiesLogDescription CreateSignature()
        {
            return new SignaturePropertiesLogDescription(_signatureAddXmlDescription.Signature);
        }
    }
}
