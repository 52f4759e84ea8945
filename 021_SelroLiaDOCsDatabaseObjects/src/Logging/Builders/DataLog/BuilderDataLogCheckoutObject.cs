/*
 * Produces the log record for checking out a reference object. Build gets an XML description from
 * BuildObjectCheckoutDescription and wraps it in a LogRecordCheckoutObject keyed by the object's
 * Guid. The description has the same user, object, class, reference and state fields as the other
 * data-log builders. It adds the checkout options passed in DatalogCheckOutParameters.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogCheckoutObject
    {
        public static LogRecordCheckoutObject Build(DataLogContext context, ReferenceObjectDescription referenceObject, DatalogCheckOutParameters checkoutParameters)
        {
            ObjectCheckoutXMLDescription xmlDescription = BuildObjectCheckoutDescription(context, referenceObject, checkoutParameters);
            // Uses the same key as the check-in and checkout-undo builders, the Guid of the
            // object's ObjectDescription, so their records point to the same object.
            LogRecordCheckoutObject record = new LogRecordCheckoutObject(referenceObject.ObjectDescription.Guid, xmlDescription, context);
            return record;
        }

        private static ObjectCheckoutXMLDescription BuildObjectCheckoutDescription(DataLogContext context, ReferenceObjectDescription referenceObject, DatalogCheckOutParameters checkoutParameters)
        {            
            // The five checkout options (deletion mark, signature handling, checkout of deleted
            // objects, lock-version use and version) are copied unchanged from checkoutParameters.
            // No check of how they combine is made here.
            ObjectCheckoutXMLDescription description = new ObjectCheckoutXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
                State = referenceObject.ObjectState,
                MarkAsDeleted = checkoutParameters.MarkAsDeleted,
                CanSetSignaturesNotActual = checkoutParameters.CanSetSignaturesNotActual,
                CheckoutDeleted = checkoutParameters.CheckoutDeleted,
                UseLockVersion = checkoutParameters.UseLockVersion,
                Version = checkoutParameters.Version
            };
            
            return description;
        }
    }
}
