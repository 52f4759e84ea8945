/*
 * Builds a Signature from a set-signature log record and attaches the primary key of the existing
 * signature row, so the result refers to a stored signature. The GUIDs for the reference, object,
 * signature type and user are resolved to ids. The signed version is picked as actual or last
 * according to the logged flag. That version, together with the reference and object ids, then
 * locates the signature's key.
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
    internal sealed class LogSetSignatureConverter : SignaturesLogBaseConverter
    {
        public LogSetSignatureConverter(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public SetSignatureConvertResult Convert(EventLogRecord logRecord)
        {
            if (logRecord == null)
                throw new ArgumentNullException(nameof(logRecord));

            var description = XmlHelper.Deserialize<SignatureSetXMLDescription>(logRecord.Description, _xmlSerializer);

            var signature = description.Signature;

            var parameterGroup = GetParameterGroup(description.Reference.Guid);
            var targetReferenceId = ((PrimaryKey)parameterGroup.Key).Id;

            var targetObjectGuid = description.ReferenceObject.Guid;
            var targetObjectId = GetObjectIdActualOrLast(targetReferenceId, targetObjectGuid);

            var type = GetSignatureType(signature.TypeGuid);
            // The version is computed once and used both for the key lookup and as ObjectVersion,
            // so the key and the signature describe the same version.
            var objectVersion = GetSignedObjectVersion(parameterGroup, targetObjectGuid, signature.SignActualObjectVersion);
            var signaturePk = GetSignaturePk(targetReferenceId, targetObjectId, objectVersion);
            var newSignature = new Signature
            {
                Key = signaturePk,
                ReferenceId = targetReferenceId,
                ObjectId = targetObjectId,
                TypeId = ((PrimaryKey)type.Key).Id,
                Actual = signature.Actual != 0,
                ObjectVersion = objectVersion,
                Date = signature.Date,
                State = (SignatureState)signature.State,
                Resolution = signature.Resolution,
                UserId = GetUserId(signature.UserGuid),
                UserName = signature.UserName
            };

            return new SetSignatureConvertResult(newSignature);
        }

        private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(SignatureSetXMLDescription));
    }
}
