/*
 * Carries a document's integer Id and Version as plain settable properties, with no validation.
 */
using System;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Searching
{
    internal class DocumentInfo
    {
        public int Id
        {
            get;
            set;
        }

        public int Version
        {
            get;
            set;
        }
    }
}
