using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Signatures
{
    /// <summary>
    /// A logged signature addition as a signature of the local object.
    /// </summary>
    internal sealed class AddSignatureConvertResult
    {
        public AddSignatureConvertResult(Signature signature)
        {
            Signature = signature;
        }

        public Signature Signature { get; }
    }
}
