/*
 * Defines one log record type for each kind of reference change: plain, group and link creation
 * and deletion, enabling, disabling, setting access and updating. Each constructor accepts only
 * its own XML description type and passes it, with the shared structure log context, to
 * LogRecordBaseStructure. The chosen class therefore fixes which description a record carries.
 * Only the update record adds logic of its own.
 */
using System;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog;
using SelroLia.DOCs.Model.Structure;
using Guid = System.Guid;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.StructureLog
{
    #region CreateGroupReference

    /// <summary>
    /// Group creation has its own description type, so a group record cannot be built from a plain
    /// or link description.
    /// </summary>
    internal class LogRecordCreateGroupReference : LogRecordBaseStructure
    {

        public LogRecordCreateGroupReference(ReferenceCreateGroupXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }



    #endregion

    #region CreateLinkReference

    /// <summary>
    /// Link creation is kept apart from group and plain creation by its
    /// ReferenceCreateLinkXMLDescription parameter.
    /// </summary>
    internal class LogRecordCreateLinkReference : LogRecordBaseStructure
    {

        public LogRecordCreateLinkReference(ReferenceCreateLinkXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }



    #endregion

    #region CreateReference

    internal class LogRecordCreateReference : LogRecordBaseStructure
    {
        public LogRecordCreateReference(ReferenceCreateXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }

    #endregion

    #region DeleteGroupReference

    /// <summary>
    /// The delete variants mirror the create ones, each bound to its matching delete description.
    /// </summary>
    internal class LogRecordDeleteGroupReference : LogRecordBaseStructure
    {
        public LogRecordDeleteGroupReference(ReferenceDeleteGroupXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }



    #endregion

    #region DeleteLinkReference

    internal class LogRecordDeleteLinkReference : LogRecordBaseStructure
    {

        public LogRecordDeleteLinkReference(ReferenceDeleteLinkXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }



    #endregion

    #region DeleteReference

    internal class LogRecordDeleteReference : LogRecordBaseStructure
    {
        public LogRecordDeleteReference(ReferenceDeleteXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }



    #endregion

    #region DisableReference

    /// <summary>
    /// Disabling and enabling are separate record types, each passing its own description to the
    /// base.
    /// </summary>
    internal class LogRecordDisableReference : LogRecordBaseStructure
    {

        public LogRecordDisableReference(ReferenceDisableXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }



    #endregion

    #region EnableReference


    internal class LogRecordEnableReference : LogRecordBaseStructure
    {
        public LogRecordEnableReference(ReferenceEnableXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }



    #endregion

    #region SetAccessToReference


    /// <summary>
    /// Records an access change, built only from a ReferenceSetAccessXMLDescription.
    /// </summary>
    internal class LogRecordSetAccessToReference : LogRecordBaseStructure
    {

        public LogRecordSetAccessToReference(ReferenceSetAccessXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }
    }



    #endregion

    #region UpdateReference

    /// <summary>
    /// This is the only record here with extra members beyond its constructor.
    /// </summary>
    internal class LogRecordUpdateReference : LogRecordBaseStructure
    {

        public LogRecordUpdateReference(ReferenceUpdateXMLDescription description, StructureLogContext context) : base(description, context)
        {
        }

        /// <summary>
        /// True when the update's property diff has no entries; for example, a diff holding zero
        /// values gives true. The cast expects Description to hold a ReferenceUpdateXMLDescription,
        /// and any other type would throw InvalidCastException.
        /// </summary>
        public bool IsEmpty => ((ReferenceUpdateXMLDescription)Description).ReferencePropertiesDiff.Values.Count == 0;

    }

    #endregion

}
