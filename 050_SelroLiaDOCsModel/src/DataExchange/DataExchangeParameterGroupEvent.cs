/*
 * Derives from DataExchangeNameObject and adds a group id and a button data string for a parameter
 * group's user event.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeParameterGroupEvent : DataExchangeNameObject
    {
        internal DataExchangeParameterGroupEvent()
        {
        }

        public int GroupId { get; internal set; }

        public string ButtonData { get; internal set; }
    }
}
