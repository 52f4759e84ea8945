/*
 * Immutable pair of a user id and a filter held as an XML string, built only inside the assembly.
 * ToString prints the user id alone and leaves the XML out.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeAccessFilter
    {
        internal DataExchangeAccessFilter(int userId, string filterXml)
        {
            UserId = userId;
            FilterXml = filterXml;
        }

		public int UserId { get; }

		public string FilterXml { get; }

        public override string ToString()
        {
            return UserId.ToString();
        }
    }
}
