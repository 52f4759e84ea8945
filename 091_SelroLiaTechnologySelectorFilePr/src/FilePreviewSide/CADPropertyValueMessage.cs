/*
 * Two serializable messages report CAD property values: one carries a dictionary of values for a
 * single object, the other the value of one property. Both require a non-null object description,
 * use an empty session id and do nothing in Notify.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class CADObjectPropertyValueCollectionMessage : BaseFilePreviewMessage
    {
        /// <summary>
        /// The constructor is internal, so only this assembly can build the message; it throws
        /// ArgumentNullException before any property is set.
        /// </summary>
        internal CADObjectPropertyValueCollectionMessage(CADObjectInfo objectInfo, Dictionary<CADObjectPropertyInfo, object> propertyValueCollection)
            : base(Guid.Empty)
        {
            // Only the object is checked; a null dictionary is accepted and stored.
            if (objectInfo == null)
            {
                throw new ArgumentNullException("objectInfo");
            }

            ObjectInfo = objectInfo;
            PropertyValueCollection = propertyValueCollection;
        }

        public CADObjectInfo ObjectInfo { get; private set; }
        public Dictionary<CADObjectPropertyInfo, object> PropertyValueCollection { get; private set; }

        protected internal override void Notify()
        {
        }
    }

    [Serializable]
    public class CADObjectPropertyValueMessage : BaseFilePreviewMessage
    {
        internal CADObjectPropertyValueMessage(CADObjectInfo objectInfo, CADObjectPropertyInfo propertyInfo, object value)
            : base(Guid.Empty)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException("objectInfo");
            }

            // The property descriptor is required, but the value is stored unchecked and may be
            // null.
            if (propertyInfo == null)
            {
                throw new ArgumentNullException("propertyInfo");
            }

            ObjectInfo = objectInfo;
            PropertyInfo = propertyInfo;
            Value = value;
        }

        public CADObjectInfo ObjectInfo { get; private set; }
        public CADObjectPropertyInfo PropertyInfo { get; private set; }
        public object Value { get; private set; }

        protected internal override void Notify()
        {
        }
    }
}
