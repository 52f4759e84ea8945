/*
 * Null-tolerant helpers on a parameter group. They report whether it has full-text-enabled
 * parameters, return those parameters, and say whether its type supports indexing.
 */
using System.Linq;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.FullTextSearch.Extensions
{
    internal static class ParameterGroupExtension
    {
        internal static bool HasIndexingParameters(this ParameterGroup parameterGroup)
        {
            // A null group or a null parameter list gives false rather than throwing.
            return parameterGroup?.Parameters?.Any(t => t.IsFullTextSearchEnabled) == true;
        }

        internal static ParameterInfo[] GetIndexingParameters(this ParameterGroup parameterGroup)
        {
            // A null group or list returns an empty array, never null.
            return parameterGroup?.Parameters?.Where(t => t.IsFullTextSearchEnabled).ToArray() ?? new ParameterInfo[0];
        }

        internal static bool SupportsIndexing(this ParameterGroup parameterGroup)
        {
            if (parameterGroup == null)
            {
                return false;
            }

            // Only reference and one-to-one table groups qualify. Every other group type returns
            // false.
            return parameterGroup.GroupType == ParameterGroupType.Reference ||
                parameterGroup.GroupType == ParameterGroupType.TableOneToOne;
        }
    }
}
