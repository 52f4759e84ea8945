/*
 * Builds the log record for undoing a checkout of a reference object. The session user, object,
 * class, reference and state go into an ObjectCheckoutUndoXMLDescription, which Build wraps in a
 * LogRecordCheckoutUndoObject keyed by the object's Guid.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogCheckoutUndoObject
    {
        /// <summary>
        /// Takes no parameters object, unlike the check-in and checkout builders, because the undo
        /// description is filled only with the common fields.
        /// </summary>
        public static LogRecordCheckoutUndoObject Build(DataLogContext context, ReferenceObjectDescription referenceObject)
        {
            ObjectCheckoutUndoXMLDescription xmlDescription = BuildObjectCheckoutUndoDescription(context, referenceObject);
            LogRecordCheckoutUndoObject record = new LogRecordCheckoutUndoObject(referenceObject.ObjectDescription.Guid, xmlDescription, context);
            return record;
        }

        private static ObjectCheckoutUndoXMLDescription BuildObjectCheckoutUndoDescription(DataLogContext context, ReferenceObjectDescription referenceObject)
        {
            // The logged State is whatever referenceObject reports at call time. The caller
            // therefore decides whether it is the state before or after the undo.
            ObjectCheckoutUndoXMLDescription description = new ObjectCheckoutUndoXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
                State = referenceObject.ObjectState
            };
            
            return description;
        }
    }
}
