/*
 * Derives from DataExchangeNameObject and adds a description string for a signature type.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeSignatureType : DataExchangeNameObject
    {
        internal DataExchangeSignatureType()
        {
        }

        public string Description { get; internal set; }
    }
}
