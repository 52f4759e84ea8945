/*
 * XML payload of an undo-check-out event, with no fields beyond the base description.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [XmlRoot("Object")]
    public class ObjectCheckOutUndoXmlDescription : DataLogBaseXmlDescription
    {
        internal ObjectCheckOutUndoXmlDescription()
        {
        }

        /// <summary>
        /// The dump is the type name, a new line, and then the base dump.
        /// </summary>
        public override string GetDump()
        {
            var baseDump = base.GetDump();
            return $"Type: {GetType().Name};" +
                $"{Environment.NewLine}" +
                $"Base dump: {baseDump}";
        }
    }
}
