using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    /// <summary>
    /// Построитель записи лога данных о добавлении цифровой подписи в главное хранилище.
    /// </summary>
    internal static class BuilderDataLogAddSignature
    {
        /// <summary>
        /// Построить запись.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <param name="signature">Цифровая подпись.</param>
        /// <param name="signatureType">Тип цифровой подписи.</param>
        /// <returns>Запись лога данных.</returns>
        public static LogRecordAddSignature Build(DataLogContext context, ReferenceObjectDescription referenceObject, Signature signature, SignatureType signatureType)
        {
            // The description carries the signature and its type. The record itself only adds the
            // object's Guid and the context.
            SignatureAddXMLDescription description = BuildRecordAddSignatureDescription(context, referenceObject, signature, signatureType);

            // The record is keyed by the Guid from the object description, so the entry is tied to
            // the object rather than to the signature.
            return new LogRecordAddSignature(referenceObject.ObjectDescription.Guid, description, context);
        }

        /// <summary>
        /// Построить описатель записи.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <param name="signature">Цифровая подпись.</param>
        /// <param name="signatureType">Тип цифровой подписи.</param>
        /// <returns>Описатель записи.</returns>
        private static SignatureAddXMLDescription BuildRecordAddSignatureDescription(
            DataLogContext context,
            ReferenceObjectDescription referenceObject,
            Signature signature,
            SignatureType signatureType)
        {
            // Unlike the access builders, the class and reference here come from referenceObject
            // itself, not from the context. The acting user always comes from the session.
            return new SignatureAddXMLDescription(signature, signatureType)
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
            };
        }
    }
}
