using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    /// <summary>
    /// Построитель записи лога данных об удалении цифровой подписи в главном хранилище.
    /// </summary>
    internal static class BuilderDataLogDeleteSignature
    {
        /// <summary>
        /// Построить запись.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <param name="signature">Цифровая подпись.</param>
        /// <param name="signatureType">Тип цифровой подписи.</param>
        /// <returns>Запись лога данных.</returns>
        public static LogRecordDeleteSignature Build(DataLogContext context, ReferenceObjectDescription referenceObject, Signature signature, SignatureType signatureType)
        {
            // Only the removed signature and its type are logged. No previous-version pair is
            // passed for a delete.
            SignatureDeleteXMLDescription description = BuildRecordDeleteSignatureDescription(context, referenceObject, signature, signatureType);

            // The record is keyed by the object's Guid, the same as the other signature records.
            return new LogRecordDeleteSignature(referenceObject.ObjectDescription.Guid, description, context);
        }

        /// <summary>
        /// Построить описатель записи.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <param name="signature">Цифровая подпись.</param>
        /// <param name="signatureType">Тип цифровой подписи.</param>
        /// <returns>Описатель записи.</returns>
        private static SignatureDeleteXMLDescription BuildRecordDeleteSignatureDescription(
            DataLogContext context,
            ReferenceObjectDescription referenceObject,
            Signature signature,
            SignatureType signatureType)
        {
            // The class and reference names are taken from referenceObject, so no context lookup
            // is needed and no Single can throw here.
            return new SignatureDeleteXMLDescription(signature, signatureType)
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
            };
        }
    }
}
