/*
 * Serializable description of moving an object to the recycle bin, written to XML as an element
 * named Object. Its constructor stamps the MOVE_TO_RECYCLEBIN action code.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Добавление объекта в корзину.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Object")]
    public class ObjectMoveToRecycleBinDescription : ObjectBaseDescription
    {
        /// <summary />
        public ObjectMoveToRecycleBinDescription()
        {
            Action = LogActionNames.MoveToRecycleBin;
        }

        /// <inheritdoc />
        public override string GetDump()
        {
            var baseDump = base.GetDump();
            // The dump puts the runtime type name first, then a newline, then the base class's
            // dump.
            var selfDump = string.Format("Type: {0};", GetType().Name);

            return string.Format("{0}{1}Base dump: {2}", selfDump, System.Environment.NewLine, baseDump);
        }
    }
}
