/*
 * Turns a check-out event log record into a CheckoutObjectConvertResult. The XML description is
 * deserialized, its reference GUID is resolved to a parameter group id, and its object GUID is
 * resolved to an object id inside that group. The five logged check-out options are then packed
 * into CheckOutParameters.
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
    internal sealed class LogCheckoutObjectConverter : DataLogBaseConverter
    {
        public LogCheckoutObjectConverter(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public CheckoutObjectConvertResult Convert(EventLogRecord logRecord)
        {
            if (logRecord == null)
                throw new ArgumentNullException(nameof(logRecord));

            var description = XmlHelper.Deserialize<ObjectCheckoutXMLDescription>(logRecord.Description, _xmlSerializer);

            var parameterGroup = GetParameterGroup(description.Reference.Guid);
            // Key is cast to PrimaryKey to reach its integer Id, and an explicit cast like this
            // throws InvalidCastException if the key is of another type.
            var parameterGroupId = ((PrimaryKey)parameterGroup.Key).Id;
            var objectGuid = description.ReferenceObject.Guid;
            var objectId = GetObjectIdActualOrLast(parameterGroupId, objectGuid);

            // CreateFull takes these values by position, so their order here must match its
            // parameter order. Swapping two of the boolean flags would still compile but would set
            // the wrong options.
            var checkoutParameters = CheckOutParameters.CreateFull(
                description.MarkAsDeleted,
                description.CanSetSignaturesNotActual,
                description.CheckoutDeleted,
                description.UseLockVersion,
                description.Version);

            return new CheckoutObjectConvertResult(parameterGroupId, objectId, checkoutParameters);
        }

        private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(ObjectCheckoutXMLDescription));
    }
}
