/*
 * Describes a deleted object for the log: it sets Action to DELETE, adds no data of its own, and
 * its dump is just its type above the base fields.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    [Serializable]
    [XmlRoot("Object")]
    public class ObjectDeleteDescription : ObjectBaseDescription
    {
        public ObjectDeleteDescription()
        {
            Action = "DELETE";
        }

        public override string GetDump()
        {
            var fromBaseDump = base.GetDump();
            var fromSelf = $"Type: {GetType().Name};";

            return $"{fromSelf}{Environment.NewLine}Base dump: {fromBaseDump}";
        }
    }
}
