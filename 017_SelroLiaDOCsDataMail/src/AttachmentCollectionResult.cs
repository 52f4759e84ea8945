/*
 * Closes CollectionRequestResult over Attachment, so the collection result has a concrete, named
 * contract type.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class AttachmentCollectionResult : CollectionRequestResult<Attachment>
    {
        public AttachmentCollectionResult()
            : base()
        {
        }
    }
}
