/*
 * Internal filter that tests field names against arguments and can add filter terms.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    internal interface IReaderFieldFilter
    {
        bool IsSuitable(string fieldName, ReaderFieldFilterArgs args);
        bool AddFilterTerms(ReaderFieldFilterArgs args);
    }
}
