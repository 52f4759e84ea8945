/*
 * Internal static holder for two int enums that name the XML attributes and nodes of search data,
 * each valued from 0 in the order listed.
 */
using System;

namespace SelroLia.DOCs.Model.Search
{
    internal static class SearchConsts
    {
        public enum XmlAttributes : int
        {
            LogicalOperator,
            ItemType,
            Name,
            Type,
            Reference,
            MasterGroup,
            SourceReference,
            ValuesTable
        }

        public enum XmlNodes : int
        {
            ExternalTerms,
            Variables,
            Term,
            Terms,
            Group,
            Object,
            Source,
            Quantity,
            Grouping,
            Ordering
        }
    }
}
