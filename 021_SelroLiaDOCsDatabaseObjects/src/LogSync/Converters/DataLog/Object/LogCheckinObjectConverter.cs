/*
 * Turns a check-in event log record into a CheckinObjectConvertResult. The XML description is
 * deserialized, its reference GUID is resolved to a parameter group id, and its object GUID is
 * resolved to an object id within that group through the base converter's lookups. The logged
 * comment and keep-checked-out flag then become the CheckInParameters.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Object;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Object
{
    internal sealed class LogCheckinObjectConverter : DataLogBaseConverter
    {
        public LogCheckinObjectConverter(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public CheckinObjectConvertResult Convert(EventLogRecord logRecord)
        {
            if (logRecord == null)
                throw new ArgumentNullException(nameof(logRecord));

            var description = XmlHelper.Deserialize<ObjectCheckinXMLDescription>(logRecord.Description, _xmlSerializer);

            // The group is resolved first because the object lookup below is scoped by the group
            // id.
            var parameterGroup = GetParameterGroup(description.Reference.Guid);
            var parameterGroupId = ((PrimaryKey)parameterGroup.Key).Id;
            var objectGuid = description.ReferenceObject.Guid;
            var objectId = GetObjectIdActualOrLast(parameterGroupId, objectGuid);

            var checkinParameters = new CheckInParameters(description.CheckinComment, description.KeepCheckedOut);

            return new CheckinObjectConvertResult(parameterGroupId, objectId, checkinParameters);
        }

        /// <summary>
        /// Static, so every instance shares one serializer for this description type instead of
        /// building one per conversion.
        /// </summary>
        private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(ObjectCheckinXMLDescription));
    }
}
