/*
 * Records the creation of a reference object. BuildObjectCreateDescription fills an
 * ObjectCreateXMLDescription with the session user, the object, its class, reference, state and
 * stage, and its nomenclature and other linked object. It then adds only the parameters that
 * differ from their defaults, plus any linked objects. Build wraps the result in a
 * LogRecordCreateObject keyed by the object's Guid.
 */
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Stage;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    internal static class BuilderDataLogCreateData
    {
        public static LogRecordCreateObject Build(DataLogContext context, ReferenceObjectDescription referenceObject)
        {
            ObjectCreateXMLDescription xmlDescription = BuildObjectCreateDescription(context, referenceObject);
            LogRecordCreateObject record = new LogRecordCreateObject(referenceObject.ObjectDescription.Guid, xmlDescription, context);
            return record;
        }

        private static ObjectCreateXMLDescription BuildObjectCreateDescription(DataLogContext context, ReferenceObjectDescription referenceObject)
        {
            // The stage and linked-object elements are built in every case from whatever
            // referenceObject holds. They are created even when the object has no stage or linked
            // object.
            ObjectCreateXMLDescription description = new ObjectCreateXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObject),
                ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid),
                State = referenceObject.ObjectState,
                Stage = new StagePropertiesXmlDescription(referenceObject.StageDescription),
                NomenclatureLinkedObject = new ReferenceObjectElement(referenceObject.NomenclatureLinkedObject),
                LinkedObject = new ReferenceObjectElement(referenceObject.LinkedObject),
                LinkedObjectClass = new ObjectClassElement(referenceObject.LinkedObjectClass)
            };

            // A parameter whose Value equals its DefaultValue under the != comparison is left out,
            // so only values moved away from their default reach the record. ParameterValues must
            // not be null, or the loop throws.
            foreach (ParameterValue parameter in referenceObject.ParameterValues)
            {
                if (parameter.Value != parameter.DefaultValue)
                {
                    LogParameterValueXML parameterXML = new LogParameterValueXML(parameter);
                    description.Parameters.Add(parameterXML);
                }
            }

            // LinkedObjects may be null for an object without links. In that case Links is not
            // touched.
            if(referenceObject.LinkedObjects != null)
            {
                description.Links.AddRange(referenceObject.LinkedObjects);
            }
            
            return description;
        }

    }
}
