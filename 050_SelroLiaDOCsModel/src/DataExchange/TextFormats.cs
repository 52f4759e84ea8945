/*
 * Chooses XML or JSON as the text format, with Xml at 0.
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public enum TextFormats
    {
        Xml,
        Json
    }
}
