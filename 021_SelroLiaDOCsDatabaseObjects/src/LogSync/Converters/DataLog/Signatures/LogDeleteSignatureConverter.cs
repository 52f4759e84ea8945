/*
 * Rebuilds the Signature removed by a delete-signature log record, including the primary key of
 * the stored signature row. The logged GUIDs are resolved to reference, object, type and user ids.
 * The signed version is chosen as actual or last according to the logged flag. GetSignaturePk then
 * finds the signature row for that reference, object and version, so the resolved group, object
 * and version must all be available before the key lookup.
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
    internal sealed class LogDeleteSignatureConverter : SignaturesLogBaseConverter
    {
        public LogDeleteSignatureConverter(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public DeleteSignatureConvertResult Convert(EventLogRecord logRecord)
        {
            if (logRecord == null)
                throw new ArgumentNullException(nameof(logRecord));

            var description = XmlHelper.Deserialize<SignatureDeleteXMLDescription>(logRecord.Description, _xmlSerializer);

            var signature = description.Signature;

            var parameterGroup = GetParameterGroup(description.Reference.Guid);
            var targetReferenceId = ((PrimaryKey)parameterGroup.Key).Id;

            var targetObjectGuid = description.ReferenceObject.Guid;
            var targetObjectId = GetObjectIdActualOrLast(targetReferenceId, targetObjectGuid);
            // This version must be known before the key lookup below, because it selects which
            // object row the signature belongs to.
            var objectVersion = GetSignedObjectVersion(parameterGroup, targetObjectGuid, signature.SignActualObjectVersion);

            // The key comes from the database row matching the reference, object and version, not
            // from the log itself.
            var signaturePk = GetSignaturePk(targetReferenceId, targetObjectId, objectVersion);
            var type = GetSignatureType(signature.TypeGuid);
            var deletedSignature = new Signature
            {
                Key = signaturePk,
                ReferenceId = ((PrimaryKey)parameterGroup.Key).Id,
                ObjectId = targetObjectId,
                TypeId = ((PrimaryKey)type.Key).Id,
                Actual = signature.Actual != 0,
                ObjectVersion = GetSignedObjectVersion(parameterGroup, targetObjectGuid, signature.SignActualObjectVersion),
                Date = signature.Date,
                State = (SignatureState)signature.State,
                Resolution = signature.Resolution,
                UserId = GetUserId(signature.UserGuid),
                UserName = signature.UserName
            };

            return new DeleteSignatureConvertResult(deletedSignature);
        }

        private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(SignatureDeleteXMLDescription));
    }
}
