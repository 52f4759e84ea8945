using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    /// <summary>
    /// Построитель записи лога данных о создании новой версии цифровой подписи в главном хранилище.
    /// </summary>
    internal static class BuilderDataLogCreateSignatureNewVersion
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
        public static LogRecordCreateSignatureNewVersion Build(DataLogContext context,
            ReferenceObjectDescription referenceObject,
            Signature signature,
            SignatureType signatureType,
            Signature prevSignature,
            SignatureType prevSignatureType)
        {
            // Build takes the new signature first and the previous one second.
            SignatureCreateNewVersionXMLDescription description = BuildRecordCreateSignatureNewVersionDescription(context, referenceObject, signature, signatureType, prevSignature, prevSignatureType);

            // The record is keyed by the object's Guid. One object can therefore hold several
            // signature records.
            return new LogRecordCreateSignatureNewVersion(referenceObject.ObjectDescription.Guid, description, context);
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
        private static SignatureCreateNewVersionXMLDescription BuildRecordCreateSignatureNewVersionDescription(
            DataLogContext context,
            ReferenceObjectDescription referenceObject,
            Signature signature,
            SignatureType signatureType,
            Signature prevSignature,
            SignatureType prevSignatureType)
        {
            // The description's constructor takes the previous signature and type first, then the
            // new ones, which is the reverse of this method's parameter order. Keep the arguments
            // in this order or the old and new values are swapped in the log.
            return new SignatureCreateNewVersionXMLDescription(prevSignature, prevSignatureType, signature, signatureType)
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
            };
        }
    }
}
