/*
 * Builds a new Signature from an add-signature log record. The target reference and object GUIDs,
 * the signature type GUID and the signer GUID are all resolved to database ids. The signed object
 * version is taken as the object's actual or last version, depending on the logged flag. No Key is
 * set here, whereas the set, update and delete converters look one up.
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
    internal sealed class LogAddSignatureConverter : SignaturesLogBaseConverter
    {
        public LogAddSignatureConverter(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public AddSignatureConvertResult Convert(EventLogRecord logRecord)
        {
            if (logRecord == null)
                throw new ArgumentNullException(nameof(logRecord));

            var description = XmlHelper.Deserialize<SignatureAddXMLDescription>(logRecord.Description, _xmlSerializer);

            var signature = description.Signature;

            var parameterGroup = GetParameterGroup(description.Reference.Guid);
            var targetReferenceId = ((PrimaryKey)parameterGroup.Key).Id;

            var targetObjectGuid = description.ReferenceObject.Guid;
            var targetObjectId = GetObjectIdActualOrLast(targetReferenceId, targetObjectGuid);

            var type = GetSignatureType(signature.TypeGuid);
            var newSignature = new Signature
            {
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

            return new AddSignatureConvertResult(newSignature);
        }

        private static readonly XmlSerializer _xmlSerializer = new XmlSerializer(typeof(SignatureAddXMLDescription));
    }
}
