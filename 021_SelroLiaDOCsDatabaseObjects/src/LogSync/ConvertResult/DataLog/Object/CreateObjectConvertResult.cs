using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Object
{
    /// <summary>
    /// A logged object creation: the object to create and the logged description (author and data).
    /// </summary>
    internal sealed class CreateObjectConvertResult
    {
        public CreateObjectConvertResult(ReferenceDataObject createDataObject, ObjectCreateXMLDescription xmlDescription)
        {
            CreateDataObject = createDataObject;
            XmlDescription = xmlDescription;
        }

        public ReferenceDataObject CreateDataObject { get; }

        public ObjectCreateXMLDescription XmlDescription { get; }
    }
}
