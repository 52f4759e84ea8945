/*
 * Lets an exchanged object supply its icon as raw bytes, which callers can only read.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public interface IDataExchangeObjectWithIcon
    {
        byte[] Icon { get; }
    }
}
