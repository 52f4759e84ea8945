/*
 * Compares an object's signatures before and after a change and produces one add-signature
 * data-log record for each new signature. Signatures are matched by Id, and only additions produce
 * records. The result keeps the order of the current list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;
using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.Common;

namespace SelroLia.DOCs.DatabaseObjects.Logging.DiffBuilders
{
    internal static class SignaturesDiff
    {
        #region Методы

        public static List<LogRecordBaseData> GetSignaturesDiff(DataLogContext context, ReferenceObjectDescription prevObject, ReferenceObjectDescription currentObject)
        {
            // A null previous object counts as having no signatures, so every current signature is
            // logged as added; for example, three signatures on a new object give three records.
            List<SignatureDescription> prevSignatures = prevObject?.Signatures ?? new List<SignatureDescription>(0);
            // currentObject must not be null, because it is dereferenced here.
            List<SignatureDescription> currentSignatures = currentObject.Signatures;

            var differenceRecords = new List<LogRecordBaseData>();
            differenceRecords.AddRange(GetAddedSignatures(context, currentObject, prevSignatures, currentSignatures));

            return differenceRecords;
        }

        private static List<LogRecordBaseData> GetAddedSignatures(DataLogContext context, ReferenceObjectDescription referenceObject, ICollection<SignatureDescription> prevSignatures, ICollection<SignatureDescription> currentSignatures)
        {
            var additionalRecords = new List<LogRecordBaseData>();

            foreach (var currentSignature in currentSignatures)
            {
                // A signature whose Id already existed is skipped, whatever else about it changed.
                var prevSignature = prevSignatures.FirstOrDefault(p => p.Id == currentSignature.Id);
                if (prevSignature != null)
                {
                    continue;
                }

                // Object, class and reference elements all come from the current object's
                // description.
                var changeDescription = new SignatureAddXMLDescription(currentSignature)
                {
                    ReferenceObject = new ReferenceObjectElement(referenceObject),
                    ObjectClass = new ObjectClassElement(referenceObject.ClassDescription),
                    Reference = new ReferenceElement(referenceObject.ReferenceName, referenceObject.ReferenceGuid)
                };

                var addRecord = new LogRecordAddSignature(referenceObject.ObjectDescription.Guid, changeDescription, context);
                additionalRecords.Add(addRecord);
            }

            return additionalRecords;
        }

        #endregion Методы
    }
}
