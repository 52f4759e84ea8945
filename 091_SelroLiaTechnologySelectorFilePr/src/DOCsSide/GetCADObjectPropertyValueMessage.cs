/*
 * Reads one property value of one CAD object. GetData opens the object's DocumentFileName with the
 * stored context. If the document version passes InteractiveCADVersionChecker.Check, it reads the
 * value either plain or with its unit, depending on the context. The object, the property and the
 * value go back in a serialized CADObjectPropertyValueMessage.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide.DraftFileNameSharings;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class GetCADObjectPropertyValueMessage : BaseDOCsMessage
    {
        /// <summary>
        /// The value 0 selects GetCADObjectPropertyValue and any other value selects
        /// GetCADObjectPropertyValueWithUnit. It is also passed on to OpenDocument.
        /// </summary>
        private int _context;

        public GetCADObjectPropertyValueMessage(
            CADObjectInfo objectInfo,
            CADObjectPropertyInfo propertyInfo, int context) :
            base(Guid.Empty)
        {
            // Both infos are required because GetData dereferences ObjectInfo and sends
            // PropertyInfo back in the reply.
            if (objectInfo == null)
                throw new ArgumentNullException(nameof(objectInfo));
            if (propertyInfo == null)
                throw new ArgumentNullException(nameof(propertyInfo));

            this.ObjectInfo = objectInfo;
            this.PropertyInfo = propertyInfo;
            this._context = context;
        }

        public CADObjectInfo ObjectInfo { get; private set; }

        public CADObjectPropertyInfo PropertyInfo { get; private set; }

        public override byte[] GetData(object control, IFilePreviewPluginCallback callback)
        {
            SharedDocument document =
                SharedDocument.OpenDocument(this.ObjectInfo.DocumentFileName, this._context, true);
            try
            {
                // The value stays null when the version check fails, and the reply is still built.
                // A null value therefore means either a failed check or a null read.
                dynamic value = null;
                if (InteractiveCADVersionChecker.Check(document.GetVersion()))
                    value = this._context == 0
                            ? document.GetCADObjectPropertyValue(ObjectInfo, PropertyInfo) 
                            : document.GetCADObjectPropertyValueWithUnit(ObjectInfo, PropertyInfo);
                return new CADObjectPropertyValueMessage(ObjectInfo, PropertyInfo, value).Serialize();
            }
            catch
            {
                throw;
            }
            finally
            {
                if (document != null)
                    SharedDocument.CloseDocument(document);
            }
        }
    }
}
