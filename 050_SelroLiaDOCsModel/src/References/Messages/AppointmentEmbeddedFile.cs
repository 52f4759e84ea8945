/*
 * Wraps one embedded-file record, exposing its name, binary content and flag as typed parameters
 * looked up by fixed GUID keys in ParameterValues. Equality compares an incoming name and byte
 * array with this record. Names match case-insensitively unless the name check is skipped.
 * Contents match when their Adler-32 checksums agree, so no byte-by-byte comparison is made.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Messages
{
    public class AppointmentEmbeddedFile : SpecialReferenceObject<EmbeddedFilesReference>
    {
        internal AppointmentEmbeddedFile(EmbeddedFilesReference reference) : base(reference)
        {
        }

        public StringParameter FileName => (StringParameter)ParameterValues[Fields.FileName];
        public ByteArrayParameter FileData => (ByteArrayParameter)ParameterValues[Fields.FileData];
        public BooleanParameter IsEmbeddedImage => (BooleanParameter)ParameterValues[Fields.IsEmbeddedMessage];

        public bool Equals(string fileName, byte[] binaryData)
        {
            return Equals(fileName, binaryData, false);
        }

        /// <summary>
        /// Returns false straight away for null data or a name mismatch, and a stored file with no
        /// bytes never matches. Content is judged only by the Adler-32 checksum of both arrays, so
        /// two different arrays with equal checksums count as equal.
        /// </summary>
        public bool Equals(string fileName, byte[] binaryData, bool ignoreFileName)
        {
            if (binaryData == null) return false;
            if (ignoreFileName || FileName.Value.ToLower() == fileName.ToLower())
            {
                var thisData = FileData.GetByteArray();
                if (thisData == null) return false;

                var checkSumThisData = new Adler32();
                checkSumThisData.Update(thisData, 0, thisData.Length);

                var checkSumOtherData = new Adler32();
                checkSumOtherData.Update(binaryData, 0, binaryData.Length);

                return checkSumThisData.Value == checkSumOtherData.Value;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            var myobj = obj as AppointmentEmbeddedFile;
            if (myobj == null) return false;
            return Equals(myobj.FileName, myobj.FileData.GetByteArray());
        }

        public override int GetHashCode()
        {
            return FileName.Value.GetHashCode();
        }

        /// <summary>
        /// GUID keys under which the three parameters are stored in ParameterValues; the getters
        /// above cast each stored parameter to the expected parameter type.
        /// </summary>
        internal static class Fields
        {
            public static readonly Guid FileName = new Guid("918011D7-FF9E-4E0B-99A3-B72463E28B76");
            public static readonly Guid FileData = new Guid("44BF878B-FE2E-490C-A601-10AB8F0150F8");
            public static readonly Guid IsEmbeddedMessage = new Guid("7d61e8c8-42a8-405c-9296-bda88d067603");
        }
    }
}
