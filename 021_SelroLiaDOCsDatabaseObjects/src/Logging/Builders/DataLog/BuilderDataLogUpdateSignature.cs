using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    /// <summary>
    /// Построитель записи лога данных об обновлении цифровой подписи в главном хранилище.
    /// </summary>
    internal static class BuilderDataLogUpdateSignature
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
        public static LogRecordUpdateSignature Build(DataLogContext context,
            ReferenceObjectDescription referenceObject,
            Signature signature,
            SignatureType signatureType,
            Signature prevSignature,
            SignatureType prevSignatureType)
        {
            // The new pair comes first and the previous pair second, as in Build's parameters.
            SignatureUpdateXMLDescription description = BuildRecordUpdateSignatureDescription(context, referenceObject, signature, signatureType, prevSignature, prevSignatureType);

            // The record is keyed by the object's Guid taken from its description.
            return new LogRecordUpdateSignature(referenceObject.ObjectDescription.Guid, description, context);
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
        private static SignatureUpdateXMLDescription BuildRecordUpdateSignatureDescription(
            DataLogContext context,
            ReferenceObjectDescription referenceObject,
            Signature signature,
            SignatureType signatureType,
            Signature prevSignature,
            SignatureType prevSignatureType)
        {
            // Previous before new in the constructor, the reverse of the parameter order. This
            // matches the other builders that record a before-and-after signature.
            return new SignatureUpdateXMLDescription(prevSignature, prevSignatureType, signature, signatureType)
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
            };
        }
    }
}
