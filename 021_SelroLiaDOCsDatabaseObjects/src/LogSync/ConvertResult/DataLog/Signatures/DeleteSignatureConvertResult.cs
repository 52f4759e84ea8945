using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Signatures
{
    /// <summary>
    /// A logged signature deletion as the signature of the local object to delete.
    /// </summary>
    internal sealed class DeleteSignatureConvertResult
    {
        public DeleteSignatureConvertResult(Signature signature)
        {
            Signature = signature;
        }

        public Signature Signature { get; }
    }
}
