/*
 * Builds a data-log record for restoring an object from the recycle bin, working from the object's
 * stored data rather than a descriptor. Both the record and the description identify the object by
 * the Guid of the data's key. The description names the session user, the object, its class and
 * its reference, and carries no state.
 */
using System.Linq;

using SelroLia.DOCs.Data;


using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog
{
    /// <summary>
    /// Построитель записи лога данных о восстанавливании объекта(данных) из корзины.
    /// </summary>
    internal static class BuilderDataLogRestoreFromRecycleBin
    {
        /// <summary>
        /// Построить запись.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="objectData">Данные объекта справочника.</param>
        /// <returns>Запись лога данных.</returns>
        public static LogRecordRestoreFromRecycleBin Build(DataLogContext context, ReferenceDataObject objectData)
        {
            var description = BuildObjectRestoreDescription(context, objectData);
            // The description is built first and handed to the record along with the context.
            return new LogRecordRestoreFromRecycleBin(objectData.Key.Guid, description, context);
        }

        /// <summary>
        /// Построить описатель записи.
        /// </summary>
        /// <param name="context">Контекст лога данных.</param>
        /// <param name="objectData">Данные объекта справочника.</param>
        /// <returns>Описатель записи.</returns>
        private static ObjectRestoreFromRecycleBinXMLDescription BuildObjectRestoreDescription(DataLogContext context, ReferenceDataObject objectData)
        {
            // Reference and class come from the context, while the object's Guid comes from the
            // data's key.
            var parameterGroup = context.ParameterGroup;
            var classObject = context.ClassObject;

            int defaultParameterId = parameterGroup.DefaultParameterId;
            // The parameter value is turned into the name with ToString; Single throws unless
            // exactly one parameter has the default parameter id.
            string referenceObjectName = objectData.Parameters.Single(parameter => parameter.ParameterId == defaultParameterId).Value.ToString();
            ObjectRestoreFromRecycleBinXMLDescription objectRestoreDescription = new ObjectRestoreFromRecycleBinXMLDescription
            {
                User = new UserElement(context.Session.UserFullName, context.Session.UserGuid),
                ReferenceObject = new ReferenceObjectElement(referenceObjectName, objectData.Key.Guid),
                ObjectClass = new ObjectClassElement(classObject.Name, classObject.Guid),
                Reference = new ReferenceElement(parameterGroup.Name, parameterGroup.Guid),
            };

            return objectRestoreDescription;
        }
    }
}
