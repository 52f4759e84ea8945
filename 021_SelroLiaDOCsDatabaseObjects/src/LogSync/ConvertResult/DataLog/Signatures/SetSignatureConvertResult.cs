using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Signatures
{
    /// <summary>
    /// A logged signing as a signature of the local object.
    /// </summary>
    internal sealed class SetSignatureConvertResult
    {
        public SetSignatureConvertResult(Signature signature)
        {
            Signature = signature;
        }

        public Signature Signature { get; }
    }
}
