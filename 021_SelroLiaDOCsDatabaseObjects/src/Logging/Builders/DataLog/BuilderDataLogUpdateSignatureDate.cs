using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    /// <summary>
    /// Построитель записи лога данных об обновлении даты подписи в главном хранилище.
    /// </summary>
    internal static class BuilderDataLogUpdateSignatureDate
    {
        /// <summary>
        /// Построить запись.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <param name="signature">Цифровая подпись.</param>
        /// <param name="signatureType">Тип цифровой подписи.</param>
        /// <param name="prevSignature">Цифровая подпись предыдущей версии.</param>
        /// <param name="prevSignatureType">Тип цифровой подписи предыдущей версии.</param>
        /// <returns>Запись лога данных.</returns>
        public static LogRecordSignatureUpdateDate Build(DataLogContext context,
            ReferenceObjectDescription referenceObject,
            Signature signature,
            SignatureType signatureType,
            Signature prevSignature,
            SignatureType prevSignatureType)
        {
            // The new pair comes first and the previous pair second. Both pairs are passed so the
            // log can show the date before and after the change.
            SignatureUpdateDateXMLDescription description = BuildRecordCreateSignatureNewVersionDescription(context, referenceObject, signature, signatureType, prevSignature, prevSignatureType);

            // The record is keyed by the object's Guid taken from its description.
            return new LogRecordSignatureUpdateDate(referenceObject.ObjectDescription.Guid, description, context);
        }

        /// <summary>
        /// Построить описатель записи.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="referenceObject">Описатель объекта справочника.</param>
        /// <param name="signature">Цифровая подпись.</param>
        /// <param name="signatureType">Тип цифровой подписи.</param>
        /// <param name="prevSignature">Цифровая подпись предыдущей версии.</param>
        /// <param name="prevSignatureType">Тип цифровой подписи предыдущей версии.</param>
        /// <returns>Описатель записи.</returns>
        private static SignatureUpdateDateXMLDescription BuildRecordCreateSignatureNewVersionDescription(
            DataLogContext context,
            ReferenceObjectDescription referenceObject,
            Signature signature,
            SignatureType signatureType,
            Signature prevSignature,
            SignatureType prevSignatureType)
        {
            // The constructor takes the previous pair before the new one, the reverse of the
            // parameter order above.
            return new SignatureUpdateDateXMLDescription(prevSignature, prevSignatureType, signature, signatureType)
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
            };
        }
    }
}
