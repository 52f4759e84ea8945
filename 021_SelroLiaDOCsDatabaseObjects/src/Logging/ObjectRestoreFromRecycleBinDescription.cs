/*
 * Serializable description of restoring an object from the recycle bin, written to XML as an
 * element named Object. The constructor stamps the RESTORE_FROM_RECYCLEBIN action code.
 */
namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Восстановление объекта из корзины.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Object")]
    public class ObjectRestoreFromRecycleBinDescription : ObjectBaseDescription
    {
        /// <summary />
        public ObjectRestoreFromRecycleBinDescription()
        {
            Action = LogActionNames.RestoreFromRecycleBin;
        }

        /// <inheritdoc />
        public override string GetDump()
        {
            var baseDump = base.GetDump();
            // The dump starts with the runtime type name, followed on a new line by the base
            // class's dump.
            var selfDump = string.Format("Type: {0};", GetType().Name);

            return string.Format("{0}{1}Base dump: {2}", selfDump, System.Environment.NewLine, baseDump);
        }
    }
}
