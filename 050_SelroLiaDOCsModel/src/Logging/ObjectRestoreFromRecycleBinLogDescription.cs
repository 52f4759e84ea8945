/*
 * Gives a restore-from-recycle-bin XML log entry its own log description type; it adds no members
 * and passes everything to DataLogBaseLogDescription.
 */
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Logging
{
	public class ObjectRestoreFromRecycleBinLogDescription : DataLogBaseLogDescription
    {
        #region Constructors

        /// <summary>
        /// Being internal, only code in this assembly can create one; both arguments go unchanged
        /// to the base constructor.
        /// </summary>
        internal ObjectRestoreFromRecycleBinLogDescription(ObjectRestoreFromRecycleBinXmlDescription objectRestoreFromRecycleBinXmlDescription, ServerConnection connection)
            : base(objectRestoreFromRecycleBinXmlDescription, connection)
        {
        }

        #endregion
    }
}
