using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Link
{
    /// <summary>
    /// A logged simple-hierarchy link: the child object with its new parent, and the logged description.
    /// </summary>
    internal sealed class CreateLinkSimpleConvertResult
    {
        public CreateLinkSimpleConvertResult(ReferenceDataObject referenceData, ObjectCreateLinkXMLDescription xmlDescription)
        {
            ReferenceData = referenceData;
            XmlDescription = xmlDescription;
        }

        public ReferenceDataObject ReferenceData { get; }

        public ObjectCreateLinkXMLDescription XmlDescription { get; }
    }
}
