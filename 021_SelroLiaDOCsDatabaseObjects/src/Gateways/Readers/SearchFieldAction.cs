/*
 * Callback type that receives a search field parameter context and its result.
 */
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    internal delegate void SearchFieldAction( SearchFieldParameterContext context, SearchFieldResult result );
}
