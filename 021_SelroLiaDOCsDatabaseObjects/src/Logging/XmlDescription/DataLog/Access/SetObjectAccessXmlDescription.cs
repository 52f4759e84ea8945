/*
 * Data-log entry for setting access on an object, holding one AccessObjectXmlDescription per
 * access entry. Its Init override sets Action to "SET_ACCESS".
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access
{
    [Serializable]
    [XmlRoot("Object")]
    public class SetObjectAccessXmlDescription : DataLogBaseXMLDescription
    {
        /// <summary>
        /// The list is get-only and starts empty, so callers fill it with Add rather than replacing
        /// it.
        /// </summary>
        public List<AccessObjectXmlDescription> AccessObjects { get; } = new List<AccessObjectXmlDescription>();

        #region Init
        protected override void Init()
        {
            Action = "SET_ACCESS";
        }
        #endregion Init
    }
}
