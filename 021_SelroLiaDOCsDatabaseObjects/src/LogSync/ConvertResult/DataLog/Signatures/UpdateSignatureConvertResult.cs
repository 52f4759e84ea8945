using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Signatures
{
    /// <summary>
    /// A logged signature change: the signature as it was and as it is now, on the same local object.
    /// </summary>
    internal sealed class UpdateSignatureConvertResult
    {
        public UpdateSignatureConvertResult(Signature previousSignature, Signature currentSignature)
        {
            PreviousSignature = previousSignature;
            CurrentSignature = currentSignature;
        }

        public Signature PreviousSignature { get; }

        public Signature CurrentSignature { get; }
    }
}
