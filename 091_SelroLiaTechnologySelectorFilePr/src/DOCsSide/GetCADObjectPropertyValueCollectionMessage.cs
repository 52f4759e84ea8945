/*
 * Reads the values of every property listed in a CADObjectInfo. GetData opens the object's own
 * DocumentFileName with the stored context and checks the document version with
 * InteractiveCADVersionChecker. If the check passes, it reads each property's value. The object
 * and a property-to-value dictionary go back in a CADObjectPropertyValueCollectionMessage.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide.DraftFileNameSharings;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class GetCADObjectPropertyValueCollectionMessage : BaseDOCsMessage
    {
        /// <summary>
        /// Chooses how values are read: 0 gives plain values, and any other number gives values
        /// with units. It is also passed on to OpenDocument.
        /// </summary>
        private int _context;

        public GetCADObjectPropertyValueCollectionMessage(CADObjectInfo objectInfo, int context) :
            base(Guid.Empty)
        {
            // ObjectInfo is required because GetData takes both the file name and the property
            // list from it.
            if (objectInfo == null)
                throw new ArgumentNullException(nameof(objectInfo));

            this.ObjectInfo = objectInfo;
            this._context = context;
        }

        public CADObjectInfo ObjectInfo { get; private set; }

        public override byte[] GetData(object control, IFilePreviewPluginCallback callback)
        {
            SharedDocument document =
                SharedDocument.OpenDocument(this.ObjectInfo.DocumentFileName, this._context, true);
            try
            {
               var result = new Dictionary<CADObjectPropertyInfo, object>();
                // A failed version check leaves the dictionary empty, but the reply is still sent
                // together with the object info.
                if (InteractiveCADVersionChecker.Check(document.GetVersion()))
                {
                    foreach (CADObjectPropertyInfo property in this.ObjectInfo.Properties)
                    {
                        var value = this._context == 0
                            ? document.GetCADObjectPropertyValue(this.ObjectInfo, property) 
                            : document.GetCADObjectPropertyValueWithUnit(this.ObjectInfo, property);
                        // Null values are left out, so the dictionary may hold fewer entries than
                        // ObjectInfo.Properties. The same key listed twice makes Add throw.
                        if (value != null)
                            result.Add(property, value);
                    }
                }
                // The document is closed in finally whether this call returns or throws.
                return new CADObjectPropertyValueCollectionMessage(this.ObjectInfo, result).Serialize();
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
