/*
 * Builds the log record for changing a link's parameters under a parent reference object. The
 * description holds the class name and the parent's default-id parameter text and Guid. It also
 * holds the parameter differences between the previous and the updated link. The record is keyed
 * by the parent's Guid and carries the context's session.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    using System.Linq;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Logging;

    internal static class BuilderLogRecordUpdateLink
    {
        public static LogRecordUpdateLink BuildLogRecordupdateLink(LogContext context, ParameterGroup hierarchyGroup, ReferenceDataObject parentObject, LinkInfo prevLink, LinkInfo updatedLink)
        {
            var desc = BuildObjectUpdateLinkDescription(context.ParameterGroup, context.ClassObject, parentObject, prevLink, updatedLink);

            return new LogRecordUpdateLink(context.Session, parentObject.Key.Guid, desc);
        }

        private static ObjectUpdateLinkDescription BuildObjectUpdateLinkDescription(LogParameterGroup parameterGroup, LogClassObject classObject, ReferenceDataObject parentObject, LinkInfo prevLink, LinkInfo updatedLink)
        {
            var id = parameterGroup.DefaultParameterId;
            var name = parentObject.Parameters.Single(parameter => parameter.ParameterId == id).ToString();

            // The differences are taken over the two links' parameter lists using the context's
            // parameter group, and every returned entry is appended to the description.
            var paramerersDiff = ParametersDiff.GetParametersDiff(parameterGroup, prevLink.Parameters, updatedLink.Parameters);
            var desc = new ObjectUpdateLinkDescription(classObject.Name, name, parentObject.Key.Guid);
            desc.Parameters.AddRange(paramerersDiff);

            return desc;
        }
    }
}
