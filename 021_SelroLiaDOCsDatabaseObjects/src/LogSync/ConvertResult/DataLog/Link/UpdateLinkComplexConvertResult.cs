using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Link
{
    /// <summary>
    /// A logged change of a complex-hierarchy link resolved to local ids: the reference whose tree holds the
    /// link and the link with its new parameters.
    /// </summary>
    internal sealed class UpdateLinkComplexConvertResult
    {
        public UpdateLinkComplexConvertResult(int masterGroupId, HierarchyLinkData link)
        {
            MasterGroupId = masterGroupId;
            Links = new List<HierarchyLinkData> { link };
        }

        public int MasterGroupId { get; }

        public List<HierarchyLinkData> Links { get; }
    }
}
