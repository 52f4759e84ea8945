using SelroLia.DOCs.Data;

using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    /// <summary>
    /// Построитель записи лога данных об установке цифровой подписи в главном хранилище.
    /// </summary>
    internal static class BuilderDataLogSetSignature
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
        public static LogRecordSetSignature Build(DataLogContext context,
            ReferenceObjectDescription referenceObject,
            Signature signature,
            SignatureType signatureType,
            Signature prevSignature,
            SignatureType prevSignatureType)
        {
            // The new signature and type come first, then the previous pair, matching this
            // method's signature.
            SignatureSetXMLDescription description = BuildRecordSetSignatureDescription(context, referenceObject, signature, signatureType, prevSignature, prevSignatureType);

            // The record is keyed by the object's Guid taken from its description.
            return new LogRecordSetSignature(referenceObject.ObjectDescription.Guid, description, context);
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
        private static SignatureSetXMLDescription BuildRecordSetSignatureDescription(
            DataLogContext context,
            ReferenceObjectDescription referenceObject,
            Signature signature,
            SignatureType signatureType,
            Signature prevSignature,
            SignatureType prevSignatureType)
        {
            // The constructor takes the previous pair before the new pair, the reverse of this
            // method's parameters. Swapping them would log the old signature as the new one.
            return new SignatureSetXMLDescription(prevSignature, prevSignatureType, signature, signatureType)
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
            };
        }
    }
}
