/*
 * Builds two lookup tables, once, in a static constructor. Each maps a SortByStyle to a sort
 * expression: a comma-separated list of property names, each optionally followed by "desc". The
 * names come from nameof, so they are plain member names without a type prefix.
 */
using System.Collections.Generic;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public static class SortOrdersVM
    {
        /// <summary>
        /// Keyed on tree item properties, with Description as the name column; for example,
        /// SortByStyle.Writes maps to "Writes desc, Reads desc, Description".
        /// </summary>
        public static readonly Dictionary<SortByStyle, string> SortOrders;
        /// <summary>
        /// Same orders, but with TableName as the name column; for example, SortByStyle.TableName
        /// maps to "TableName, Writes desc, Reads desc".
        /// </summary>
        public static readonly Dictionary<SortByStyle, string> SortOrdersTables;

        static SortOrdersVM()
        {
            // Each ratio style sorts by its own ratio first, then by the opposite raw count, then
            // by its own count, with the name as the final tie-breaker.
            SortOrders = new Dictionary<SortByStyle, string>
            {
                { SortByStyle.TableName, $"{nameof(TableTreeViewItem.Description)}, {nameof(TableTreeViewItem.Writes)} desc, {nameof(TableTreeViewItem.Reads)} desc"},
                { SortByStyle.Writes, $"{nameof(TableTreeViewItem.Writes)} desc, {nameof(TableTreeViewItem.Reads)} desc, {nameof(TableTreeViewItem.Description)}"},
                { SortByStyle.Reads, $"{nameof(TableTreeViewItem.Reads)} desc, {nameof(TableTreeViewItem.Writes)} desc, {nameof(TableTreeViewItem.Description)}"},
                { SortByStyle.WritesReads, $"{nameof(TableTreeViewItem.WritesRatio)} desc, {nameof(TableTreeViewItem.Reads)} desc, {nameof(TableTreeViewItem.Writes)} desc, {nameof(TableTreeViewItem.Description)}"},
                { SortByStyle.ReadsWrites, $"{nameof(TableTreeViewItem.ReadsRatio)} desc, {nameof(TableTreeViewItem.Writes)} desc, {nameof(TableTreeViewItem.Reads)} desc, {nameof(TableTreeViewItem.Description)}"},
            };

            SortOrdersTables = new Dictionary<SortByStyle, string>
            {
                { SortByStyle.TableName, $"{nameof(ToolkitTableInformation.TableName)}, { nameof(TableTreeViewItem.Writes)} desc, { nameof(TableTreeViewItem.Reads)} desc"},
                { SortByStyle.Writes, $"{nameof(TableTreeViewItem.Writes)} desc, { nameof(TableTreeViewItem.Reads)} desc, { nameof(ToolkitTableInformation.TableName)}"},
                { SortByStyle.Reads, $"{nameof(TableTreeViewItem.Reads)} desc, { nameof(TableTreeViewItem.Writes)} desc, { nameof(ToolkitTableInformation.TableName)}"},
                { SortByStyle.WritesReads, $"{nameof(TableTreeViewItem.WritesRatio)} desc, { nameof(TableTreeViewItem.Reads)} desc, { nameof(TableTreeViewItem.Writes)} desc, {nameof(ToolkitTableInformation.TableName)}"},
                { SortByStyle.ReadsWrites, $"{nameof(TableTreeViewItem.ReadsRatio)} desc, { nameof(TableTreeViewItem.Writes)} desc, { nameof(TableTreeViewItem.Reads)} desc, {nameof(ToolkitTableInformation.TableName)}"},
            };
        }
    }
}
