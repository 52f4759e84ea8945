/*
 * Builds the log record for removing a link between a parent and a child reference object. The
 * private builder fills an ObjectDeleteLinkDescription with the class name and with the default-id
 * parameter text and Guid of both objects. The record is keyed by the parent's Guid and holds the
 * context's session.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    using System.Linq;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Logging;

    internal static class BuilderLogRecordDeleteLink
    {
        public static LogRecordDeleteLink BuildLogRecordDeleteLink(LogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject)
        {
            var desc = BuildObjectCreateLinkDescription(context.ParameterGroup, context.ClassObject, parentObject, childObject);

            return new LogRecordDeleteLink(context.Session, parentObject.Key.Guid, desc);
        }

        private static ObjectDeleteLinkDescription BuildObjectCreateLinkDescription(LogParameterGroup parameterGroup, LogClassObject classObject, ReferenceDataObject parentObject, ReferenceDataObject childObject)
        {
            var id = parameterGroup.DefaultParameterId;
            var name = parentObject.Parameters.Single(parameter => parameter.ParameterId == id).ToString();

            // The child is read with the same id from the context's group. Both objects must each
            // have exactly one such parameter, or Single throws.
            var childName = childObject.Parameters.Single(parameter => parameter.ParameterId == id).ToString();

            var desc = new ObjectDeleteLinkDescription
            {
                Type = classObject.Name,
                Name = name,
                Guid = parentObject.Key.Guid,
                ChildName = childName,
                ChildGuid = childObject.Key.Guid
            };

            return desc;
        }
    }
}
