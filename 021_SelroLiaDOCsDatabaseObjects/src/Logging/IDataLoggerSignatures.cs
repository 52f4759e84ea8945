/*
 * Logs signature events on a reference object. Every method takes a log context, the object
 * description, and a signature with its type.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IDataLoggerSignatures
    {
        void LogAddSignature(DataLogContext context, ReferenceObjectDescription referenceObject, Signature signature, SignatureType signatureType);

        /// <summary>
        /// Takes both the previous and the new signature, each with its type.
        /// </summary>
        void LogUpdateSignature(DataLogContext context, ReferenceObjectDescription referenceObject, Signature prevSignature, SignatureType prevSignatureType,
            Signature signature, SignatureType signatureType);

        /// <summary>
        /// Deletion takes only the removed signature and its type.
        /// </summary>
        void LogDeleteSignature(DataLogContext context, ReferenceObjectDescription referenceObject, Signature signature, SignatureType signatureType);

        /// <summary>
        /// Has the same previous-and-new shape as LogUpdateSignature.
        /// </summary>
        void LogDSetSignature(DataLogContext context, ReferenceObjectDescription referenceObject, Signature prevSignature, SignatureType prevSignatureType,
            Signature signature, SignatureType signatureType);

        /// <summary>
        /// Also receives the previous and the new signature with their types.
        /// </summary>
        void LogCreateSignatureNewVersion(DataLogContext context, ReferenceObjectDescription referenceObject, Signature prevSignature, SignatureType prevSignatureType,
            Signature signature, SignatureType signatureType);

        /// <summary>
        /// Follows the same previous-and-new pattern as the other change methods.
        /// </summary>
        void LogSignatureUpdateDate(DataLogContext context, ReferenceObjectDescription referenceObject, Signature prevSignature, SignatureType prevSignatureType,
            Signature signature, SignatureType signatureType);
    }
}
