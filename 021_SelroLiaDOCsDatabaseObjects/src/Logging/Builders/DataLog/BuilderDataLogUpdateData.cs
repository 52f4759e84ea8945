/*
 * Builds the log record for an update of a reference object by comparing its previous and current
 * descriptions. Parameter and link differences come from ParametersDiff.GetDiff and
 * LinkedObjectsDiff.GetDiff. Most other fields are written twice, as Previous* from prevObject and
 * plain from currentObject, so the record shows both sides. The reference comes from the context's
 * parameter group. Build wraps the description in a LogRecordUpdateObject keyed by the current
 * object's Guid.
 */
using System.Collections.Generic;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Stage;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogUpdateData
    {
        /// <summary>
        /// updateFromImport only switches the Action text between UPDATE_OBJECT and
        /// UPDATE_OBJECT_FROM_IMPORT. Everything else is built the same way.
        /// </summary>
        public static LogRecordUpdateObject Build(DataLogContext context, ReferenceObjectDescription prevObject, ReferenceObjectDescription currentObject, bool updateFromImport)
        {
            ObjectUpdateXMLDescription xmlDescription = BuildObjectUpdateDescription(context, prevObject, currentObject, updateFromImport);
            // This record type takes the context as its first argument, whereas the other data-log
            // records shown take the Guid first.
            LogRecordUpdateObject record = new LogRecordUpdateObject(context, currentObject.ObjectDescription.Guid, xmlDescription);
            return record;
        }

        private static ObjectUpdateXMLDescription BuildObjectUpdateDescription(DataLogContext context, ReferenceObjectDescription prevObject, ReferenceObjectDescription currentObject, bool updateFromImport)
        {
            DataLogParameterGroup dataParameterGroup = context.ParameterGroup;

            // Previous values are passed first and current values second, the same order as the
            // links diff below.
            ICollection<LogParameterUpdatedValueXML> parametersDiff = ParametersDiff.GetDiff(prevObject.ParameterValues, currentObject.ParameterValues);

            List<LogLinkXML> linksDiff = LinkedObjectsDiff.GetDiff(prevObject.LinkedObjects, currentObject.LinkedObjects);

            // ReferenceObject comes from prevObject's description, while ObjectClass comes from
            // currentObject's. The object is thus named as it was before the update and the class
            // as it is after.
            ObjectUpdateXMLDescription description = new ObjectUpdateXMLDescription
            {
                Action = updateFromImport is false ? "UPDATE_OBJECT" : "UPDATE_OBJECT_FROM_IMPORT",
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(prevObject.ObjectDescription),
                ObjectClass = new ObjectClassElement(currentObject.ClassDescription),
                
                PreviousObjectClass = new ObjectClassElement(prevObject.ClassDescription),

                Reference = new ReferenceElement(dataParameterGroup.Name, dataParameterGroup.Guid),
                PreviousState = prevObject.ObjectState,
                State = currentObject.ObjectState,

                StartDate = currentObject.StartDate ?? default(System.DateTime?),
                EndDate = currentObject.EndDate ?? default(System.DateTime?),

                Stage = new StagePropertiesXmlDescription(currentObject.StageDescription),

                PreviousStartDate = prevObject.StartDate ?? default(System.DateTime?),
                PreviousEndDate = prevObject.EndDate ?? default(System.DateTime?),

                PreviousStage = new StagePropertiesXmlDescription(prevObject.StageDescription),

                NomenclatureLinkedObject = new ReferenceObjectElement(currentObject.NomenclatureLinkedObject),
                LinkedObject = new ReferenceObjectElement(currentObject.LinkedObject),
                LinkedObjectClass = new ObjectClassElement(currentObject.LinkedObjectClass),

                PreviousNomenclatureLinkedObject = new ReferenceObjectElement(prevObject.NomenclatureLinkedObject),
                PreviousLinkedObject = new ReferenceObjectElement(prevObject.LinkedObject),
                PreviousLinkedObjectClass = new ObjectClassElement(prevObject.LinkedObjectClass) 
            };
            
            // Only the computed differences are added here, so unlike the create record the full
            // parameter list is not written.
            description.Parameters.AddRange(parametersDiff);

            description.Links.AddRange(linksDiff);

            return description;
        }
    }
}
