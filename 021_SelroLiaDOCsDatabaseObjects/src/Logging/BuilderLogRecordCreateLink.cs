/*
 * Builds the log record for creating a link between a parent and a child reference object. The
 * private builder describes both objects by the class name from the context, the text of each
 * object's parameter with the group's default id, and each object's Guid. The public method wraps
 * that description with the context's session, keyed by the parent's Guid.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    using System.Linq;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Logging;

    internal static class BuilderLogRecordCreateLink
    {
        public static LogRecordCreateLink BuildLogRecordCreateLink(LogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject)
        {
            var desc = BuildObjectCreateLinkDescription(context.ParameterGroup, context.ClassObject, parentObject, childObject);

            return new LogRecordCreateLink(context.Session, parentObject.Key.Guid, desc);
        }

        private static ObjectCreateLinkDescription BuildObjectCreateLinkDescription(LogParameterGroup parameterGroup, LogClassObject classObject, ReferenceDataObject parentObject, ReferenceDataObject childObject)
        {
            var id = parameterGroup.DefaultParameterId;
            // Single throws if the parent has no parameter with that id, or has more than one.
            var name = parentObject.Parameters.Single(parameter => parameter.ParameterId == id).ToString();

            var childName = childObject.Parameters.Single(parameter => parameter.ParameterId == id).ToString();

            var desc = new ObjectCreateLinkDescription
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
