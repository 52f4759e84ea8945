using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Link
{
    /// <summary>
    /// A logged removal of a complex-hierarchy link: the link marked deleted, and the logged description.
    /// </summary>
    internal sealed class DeleteLinkComplexConvertResult
    {
        public DeleteLinkComplexConvertResult(HierarchyLinkData linkInfo, ObjectDeleteLinkXMLDescription xmlDescription)
        {
            LinkInfo = linkInfo;
            XmlDescription = xmlDescription;
        }

        public HierarchyLinkData LinkInfo { get; }

        public ObjectDeleteLinkXMLDescription XmlDescription { get; }
    }
}
