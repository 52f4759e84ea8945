using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Link
{
    /// <summary>
    /// A logged removal of a simple-hierarchy link: the child object without its parent, and the logged description.
    /// </summary>
    internal sealed class DeleteLinkSimpleConvertResult
    {
        public DeleteLinkSimpleConvertResult(ReferenceDataObject referenceData, ObjectDeleteLinkXMLDescription xmlDescription)
        {
            ReferenceData = referenceData;
            XmlDescription = xmlDescription;
        }

        public ReferenceDataObject ReferenceData { get; }

        public ObjectDeleteLinkXMLDescription XmlDescription { get; }
    }
}
