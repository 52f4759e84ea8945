/*
 * Turns a check-in of a reference object into a log record. Build first asks
 * BuildObjectCheckinDescription for an XML description, then wraps it in a LogRecordCheckinObject
 * keyed by the object's Guid. The description holds the session user, the object, its class,
 * reference and state, plus the check-in comment and keep-checked-out flag. Each call reads the
 * context and arguments afresh, and nothing is kept between calls.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogCheckinObject
    {
        public static LogRecordCheckinObject Build(DataLogContext context, ReferenceObjectDescription referenceObject, DataLogCheckinParameters checkinParameters)
        {
            ObjectCheckinXMLDescription xmlDescription = BuildObjectCheckinDescription(context, referenceObject, checkinParameters);
            // The record is keyed by the Guid of the object's own ObjectDescription, not by the
            // reference Guid that goes into the description.
            LogRecordCheckinObject record = new LogRecordCheckinObject(referenceObject.ObjectDescription.Guid, xmlDescription, context);
            return record;
        }

        private static ObjectCheckinXMLDescription BuildObjectCheckinDescription(DataLogContext context, ReferenceObjectDescription referenceObject, DataLogCheckinParameters checkinParameters)
        {
            // The user comes from the context's session, so the logged user is whoever owns the
            // context, whatever referenceObject holds.
            ObjectCheckinXMLDescription description = new ObjectCheckinXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
                State = referenceObject.ObjectState,
                CheckinComment = checkinParameters.CheckinComment,
                KeepCheckedOut = checkinParameters.KeepCheckedOut
            };

            return description;
        }
    }
}
