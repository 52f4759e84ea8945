/*
 * Records signature changes on a reference object in the data log. Each of the six methods takes
 * the same path: return at once if the context's parameter group has data logging off, build a
 * typed record with the matching builder, then write it with a new WriterDataLogRecord bound to
 * the group's data-log table. Methods that receive both a previous and a new signature hand the
 * new pair to the builder first, right after the reference object.
 */
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Logging.Builders.DataLog;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class DataLoggerSignatures : IDataLoggerSignatures
    {
        public void LogAddSignature(DataLogContext context, ReferenceObjectDescription referenceObject, Signature signature, SignatureType signatureType)
        {
            // DataLogContext's constructor already rejects a group whose LogData is false. This
            // repeats the check at call time and skips both building and writing when it fails.
            if (!context.ParameterGroup.LogData) { return; }

            LogRecordAddSignature logRecord = BuilderDataLogAddSignature.Build(context, referenceObject, signature, signatureType);

            // A writer is created for each call and bound to the table name, which the context's
            // constructor guarantees is not blank or whitespace.
            WriterDataLogRecord writer = new WriterDataLogRecord(context.ParameterGroup.LogDataTableName);
            writer.WriteLogRecord(logRecord);
        }

        public void LogUpdateSignature(DataLogContext context, ReferenceObjectDescription referenceObject, Signature prevSignature, SignatureType prevSignatureType, Signature signature, SignatureType signatureType)
        {
            if (!context.ParameterGroup.LogData) { return; }

            // The builder takes the new signature and type before the previous ones, the reverse
            // of this method's parameter order. Keep that order when editing any of the
            // two-signature methods.
            LogRecordUpdateSignature logRecord = BuilderDataLogUpdateSignature.Build(context, referenceObject, signature, signatureType, prevSignature, prevSignatureType);

            WriterDataLogRecord writer = new WriterDataLogRecord(context.ParameterGroup.LogDataTableName);
            writer.WriteLogRecord(logRecord);
        }

        public void LogDeleteSignature(DataLogContext context, ReferenceObjectDescription referenceObject, Signature signature, SignatureType signatureType)
        {
            if (!context.ParameterGroup.LogData) { return; }

            LogRecordDeleteSignature logRecord = BuilderDataLogDeleteSignature.Build(context, referenceObject, signature, signatureType);

            WriterDataLogRecord writer = new WriterDataLogRecord(context.ParameterGroup.LogDataTableName);
            writer.WriteLogRecord(logRecord);
        }

        public void LogDSetSignature(DataLogContext context, ReferenceObjectDescription referenceObject, Signature prevSignature, SignatureType prevSignatureType, Signature signature, SignatureType signatureType)
        {
            if (!context.ParameterGroup.LogData) { return; }

            // Same argument order as the update case: the reference object, then the new signature
            // pair, then the previous one.
            LogRecordSetSignature logRecord = BuilderDataLogSetSignature.Build(context, referenceObject, signature, signatureType, prevSignature, prevSignatureType);

            WriterDataLogRecord writer = new WriterDataLogRecord(context.ParameterGroup.LogDataTableName);
            writer.WriteLogRecord(logRecord);
        }

        public void LogCreateSignatureNewVersion(DataLogContext context, ReferenceObjectDescription referenceObject, Signature prevSignature, SignatureType prevSignatureType, Signature signature, SignatureType signatureType)
        {
            if (!context.ParameterGroup.LogData) { return; }

            // The new signature pair again goes first, followed by the previous one.
            LogRecordCreateSignatureNewVersion logRecord = BuilderDataLogCreateSignatureNewVersion.Build(context, referenceObject, signature, signatureType, prevSignature, prevSignatureType);

            WriterDataLogRecord writer = new WriterDataLogRecord(context.ParameterGroup.LogDataTableName);
            writer.WriteLogRecord(logRecord);
        }

        public void LogSignatureUpdateDate(DataLogContext context, ReferenceObjectDescription referenceObject, Signature prevSignature, SignatureType prevSignatureType, Signature signature, SignatureType signatureType)
        {
            if (!context.ParameterGroup.LogData) { return; }

            // The builder is named UpdateSignatureDate while the record type is
            // SignatureUpdateDate; both serve this same date-change event.
            LogRecordSignatureUpdateDate logRecord = BuilderDataLogUpdateSignatureDate.Build(context, referenceObject, signature, signatureType, prevSignature, prevSignatureType);

            WriterDataLogRecord writer = new WriterDataLogRecord(context.ParameterGroup.LogDataTableName);
            writer.WriteLogRecord(logRecord);
        }
    }
}
