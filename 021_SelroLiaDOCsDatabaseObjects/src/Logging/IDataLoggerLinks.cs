using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Logs link changes in batches; an update carries the previous link and group so both states
    /// are recorded.
    /// </summary>
    internal interface IDataLoggerLinks
    {
        void LogEventCreateLinks(IEnumerable<(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject linkedObject, HierarchyLinkData link)> createdLinks);

        void LogEventUpdateLinks(IEnumerable<(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject linkedObject,
            HierarchyLinkData prevLink, HierarchyLinkData link, ParameterGroup prevGroup)> updatedLinks);

        void LogEventDeleteLinks(IEnumerable<(DataLogContext context, ReferenceDataObject parentObject, ReferenceDataObject linkedObject, HierarchyLinkData link)> deletedLinks);
    }
}
