/*
 * Turns an event-log record about a signature update into a pair of signature entities: the state
 * before the change and the state after it. Convert deserializes the record's XML description and
 * finds the parameter group and target object id through base-class lookups. It then maps the
 * previous and new signature payloads to type ids, object versions and user ids. Both resulting
 * signatures share one primary key.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Signatures;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Signatures
{
    internal sealed class LogUpdateSignatureConverter : SignaturesLogBaseConverter
    {
        public LogUpdateSignatureConverter(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        /// <summary>
        /// Throws ArgumentNullException for a null record; the description must hold both
        /// PrevSignature and Signature, because both are read directly.
        /// </summary>
        public UpdateSignatureConvertResult Convert(EventLogRecord logRecord)
        {
            if (logRecord == null)
                throw new ArgumentNullException(nameof(logRecord));

            var description = XmlHelper.Deserialize<SignatureUpdateXMLDescription>(logRecord.Description, _xmlSerializer);

            var oldSignature = description.PrevSignature;
            var newSignature = description.Signature;

            var parameterGroup = GetParameterGroup(description.Reference.Guid);
            var targetReferenceId = ((PrimaryKey)parameterGroup.Key).Id;

            var targetObjectGuid = description.ReferenceObject.Guid;
            var targetObjectId = GetObjectIdActualOrLast(targetReferenceId, targetObjectGuid);

            var oldType = GetSignatureType(oldSignature.TypeGuid);
            var oldObjectVersion = GetSignedObjectVersion(parameterGroup, targetObjectGuid, oldSignature.SignActualObjectVersion);
            var newType = GetSignatureType(newSignature.TypeGuid);
            var newObjectVersion = GetSignedObjectVersion(parameterGroup, targetObjectGuid, newSignature.SignActualObjectVersion);

            // The key is looked up with the old object version, so both results point at the
            // stored signature as it stood before the update rather than at one tied to the new
            // version.
            var signaturePk = GetSignaturePk(((PrimaryKey)parameterGroup.Key).Id, targetObjectId, oldObjectVersion);

            return new UpdateSignatureConvertResult(
                new Signature
                {
                    Key = signaturePk,
                    ReferenceId = ((PrimaryKey)parameterGroup.Key).Id,
                    ObjectId = targetObjectId,
                    TypeId = ((PrimaryKey)oldType.Key).Id,
                    Actual = oldSignature.Actual != 0,
                    ObjectVersion = oldObjectVersion,
                    Date = oldSignature.Date,
                    State = (SignatureState)oldSignature.State,
                    Resolution = oldSignature.Resolution,
                    UserId = GetUserId(oldSignature.UserGuid),
                    UserName = oldSignature.UserName
                },
                new Signature
                {
                    Key = signaturePk,
                    ReferenceId = ((PrimaryKey)parameterGroup.Key).Id,
                    ObjectId = targetObjectId,
                    TypeId = ((PrimaryKey)newType.Key).Id,
                    Actual = newSignature.Actual != 0,
                    ObjectVersion = newObjectVersion,
                    Date = newSignature.Date,
                    State = (SignatureState)newSignature.State,
                    Resolution = newSignature.Resolution,
                    UserId = GetUserId(newSignature.UserGuid),
                    UserName = newSignature.UserName
                });
        }

        /// <summary>
        /// Built once for the class and reused by every Convert call to deserialize descriptions.
        /// </summary>
        private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(SignatureUpdateXMLDescription));
    }
}
