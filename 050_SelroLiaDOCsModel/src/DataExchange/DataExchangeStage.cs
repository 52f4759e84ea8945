/*
 * Derives from DataExchangeNameObject and adds a comment string.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeStage : DataExchangeNameObject
    {
        internal DataExchangeStage()
        {
        }

        public string Comment { get; internal set; }
    }
}
