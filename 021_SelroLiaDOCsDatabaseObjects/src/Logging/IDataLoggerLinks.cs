/*
 * Logs creating, updating and deleting links in batches. Each item holds a log context, the
 * reference object, the linked object and the link data.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal interface IDataLoggerLinks
    {
        void LogEventCreateLinks(IEnumerable<(DataLogContext Context, ReferenceDataObject ReferenceObject, ReferenceDataObject LinkedObject, HierarchyLinkData LinkData)> createdLinks);

        /// <summary>
        /// Update items also carry the previous link data and the previous parameter group
        /// alongside the new link data.
        /// </summary>
        void LogEventUpdateLinks(IEnumerable<(DataLogContext Context, ReferenceDataObject ReferenceObject, ReferenceDataObject LinkedObject,
            HierarchyLinkData PrevLinkData, HierarchyLinkData LinkData, ParameterGroup PrevParams)> updatedLinks);

        void LogEventDeleteLinks(IEnumerable<(DataLogContext Context, ReferenceDataObject ReferenceObject, ReferenceDataObject LinkedObject, HierarchyLinkData LinkData)> deletedLinks);
    }
}
