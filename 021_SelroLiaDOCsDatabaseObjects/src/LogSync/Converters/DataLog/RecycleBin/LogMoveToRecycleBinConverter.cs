/*
 * Converts a move-to-recycle-bin log record into a MoveToRecycleBinConvertResult. It deserializes
 * the description, resolves the reference GUID to a parameter group id, and then resolves the
 * object GUID to an object id within that group. It returns both ids along with the full
 * description.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.RecycleBin;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.RecycleBin
{
    internal sealed class LogMoveToRecycleBinConverter : DataLogBaseConverter
    {
        public LogMoveToRecycleBinConverter(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public MoveToRecycleBinConvertResult Convert(EventLogRecord logRecord)
        {
            if (logRecord == null)
                throw new ArgumentNullException(nameof(logRecord));

            var description = XmlHelper.Deserialize<ObjectMoveToRecycleBinXMLDescription>(logRecord.Description, _xmlSerializer);

            var parameterGroup = GetParameterGroup(description.Reference.Guid);
            // The explicit cast to PrimaryKey throws InvalidCastException if the group's key is of
            // another type, and the group id feeds the object lookup that follows.
            var parameterGroupId = ((SelroLia.DOCs.Data.PrimaryKey)parameterGroup.Key).Id;
            var objectGuid = description.ReferenceObject.Guid;
            var objectId = GetObjectIdActualOrLast(parameterGroupId, objectGuid);

            return new MoveToRecycleBinConvertResult(parameterGroupId, objectId, description);
        }

        private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(ObjectMoveToRecycleBinXMLDescription));
    }
}
