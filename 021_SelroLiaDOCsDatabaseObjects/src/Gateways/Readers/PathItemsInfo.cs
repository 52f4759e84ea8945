/*
 * Holds the results ExtractPathItemsInfo builds for a path: the normalized ids and their groups,
 * the recursive-filter and link positions, the filter location, and the trimmed last-reference
 * path.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers {
    internal class PathItemsInfo {
        public List<int> PreparedPathItems { get; set; }
        public List<int> AfterLinkPreparedPathItems { get; set; }
        public ParameterGroupCollection PreparedParameterGroups { get; set; }
        public RecursiveFilterLocation RecursiveFilterLocation { get; set; }
        /// <summary>
        /// An index of -1 means no recursive filter or no link was found.
        /// </summary>
        public int RecursiveFilterPathIndex { get; set; } = -1;
        public int LinkPathIndex { get; set; } = -1;
        public List<int> LastReferencePathItems { get; set; }
        public ParameterGroupCollection LastReferenceParameterGroups { get; set; }
    }
}
