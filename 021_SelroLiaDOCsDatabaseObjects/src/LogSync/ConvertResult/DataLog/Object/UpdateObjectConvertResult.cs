using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Object
{
    /// <summary>
    /// A logged object change: the object data to save over the local object and the logged description.
    /// </summary>
    internal sealed class UpdateObjectConvertResult
    {
        public UpdateObjectConvertResult(ReferenceDataObject updateDataObject, ObjectUpdateXMLDescription xmlDescription)
        {
            UpdateDataObject = updateDataObject;
            XmlDescription = xmlDescription;
        }

        public ReferenceDataObject UpdateDataObject { get; }

        public ObjectUpdateXMLDescription XmlDescription { get; }
    }
}
