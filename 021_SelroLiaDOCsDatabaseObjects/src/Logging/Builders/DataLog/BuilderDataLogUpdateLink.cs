/*
 * Builds a log record describing a change to a hierarchy link between a parent and a child
 * reference object. Build hands off to a private helper that assembles an XML description: the
 * session user, the parent, the class, the reference group and the child, plus the changed link
 * parameters and any start or end date change. Build then wraps that description in a
 * LogRecordUpdateLink keyed by the parent's guid and the previous link's guid.
 */
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogUpdateLink
    {
        public static LogRecordUpdateLink Build(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject, HierarchyLinkData prevLink, HierarchyLinkData updatedLink, ParameterGroup hierarchyGroup)
        {
            ObjectUpdateLinkXMLDescription xmlDescription = BuildObjectUpdateLinkDescription(context, parentObject, childObject, prevLink, updatedLink, hierarchyGroup);
            LogRecordUpdateLink record = new LogRecordUpdateLink(parentObject.Key.Guid, prevLink.Guid, xmlDescription, context);
            return record;
        }

        private static ObjectUpdateLinkXMLDescription BuildObjectUpdateLinkDescription(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject childObject, HierarchyLinkData prevLink, HierarchyLinkData updatedLink, ParameterGroup hierarchyGroup)
        {
            DataLogParameterGroup dataParameterGroup = context.ParameterGroup;
            LogClassObject objectClass = context.ClassObject;

            // The group's default parameter id selects the parameter whose value labels the parent
            // and the child in the description.
            int parameterId = dataParameterGroup.DefaultParameterId;

            // Single throws unless the parent has exactly one parameter with this id.
            string parentDefaultValue = parentObject.Parameters.Single(parameter => parameter.ParameterId == parameterId).Value.ToString();

            var parametersDiff = ParametersDiff.GetParametersDiff(dataParameterGroup, prevLink.Parameters, updatedLink.Parameters);

            // A date difference is requested only when the two dates differ. Even then
            // GetSystemDatesDiff may return null, so the result is checked before it is added.
            if (prevLink.StartDate != updatedLink.StartDate)
            {

                var startDatesDiff = ParametersDiff.GetSystemDatesDiff(prevLink.StartDate,
                        updatedLink.StartDate, hierarchyGroup.TableName, SystemFields.LINK_StartDate.EnumToString(),
                        Texts.StartDateText);

                if (startDatesDiff != null)
                    parametersDiff.Add(startDatesDiff);
            }

            if (prevLink.EndDate != updatedLink.EndDate)
            {
                var endDatesDiff = ParametersDiff.GetSystemDatesDiff(prevLink.EndDate,
                        updatedLink.EndDate, hierarchyGroup.TableName, SystemFields.LINK_EndDate.EnumToString(),
                        Texts.EndDateText);

                if (endDatesDiff != null)
                    parametersDiff.Add(endDatesDiff);
            }

            // The child must also have exactly one parameter with the default id, or Single
            // throws.
            string childDefaultValue = childObject.Parameters.Single(parameter => parameter.ParameterId == parameterId).Value.ToString();

            // The child element also carries prevLink.Guid, tying it to the link as it was before
            // the update.
            ObjectUpdateLinkXMLDescription description = new ObjectUpdateLinkXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(parentDefaultValue, parentObject.Key.Guid),
                ObjectClass = new ObjectClassElement(objectClass.Name, objectClass.Guid),
                Reference = new ReferenceElement(dataParameterGroup.Name, dataParameterGroup.Guid),

                ChildObject = new ReferenceObjectElement(childDefaultValue, childObject.Key.Guid, prevLink.Guid)
            };

            // Entries keep their order: parameter differences first, then the start date, then the
            // end date.
            description.Parameters.AddRange(parametersDiff);

            return description;
        }
    }
}
