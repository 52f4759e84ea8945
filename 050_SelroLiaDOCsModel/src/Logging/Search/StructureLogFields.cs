/*
 * Declares the fields for searching the structure log, each one pairing a data column with a
 * display name and a ParameterType.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class StructureLogFields
    {
        protected StructureLogFields()
        {
        }

        public static readonly LogField Id = new LogField("PK", Strings.Texts.Identifier, ParameterType.BigInt);
        /// <summary>
        /// In this set, EventType is typed as NVarChar text, whereas the other log field sets type
        /// it as Int.
        /// </summary>
        public static readonly LogField EventType = new LogField("EventType", Strings.Texts.EventTypeText, ParameterType.NVarChar);
        public static readonly LogField EventTime = new LogField("EventTime", Strings.Texts.EventTime, ParameterType.DateTimeWithOffsetTypeInstance);
        public static readonly LogField UserId = new LogField("UserId", Strings.Texts.User, ParameterType.Int);
        public static readonly LogField HostId = new LogField("HostId", Strings.Texts.HostText, ParameterType.Int);
        public static readonly LogField ReferenceName = new LogField("ReferenceName", Strings.Texts.Reference, ParameterType.NVarChar);
        /// <summary>
        /// This field is typed UniqueIdentifier but is built without a reference Guid, so LogField
        /// takes its operators from the type instead of the fixed reference list.
        /// </summary>
        public static readonly LogField ReferenceGuid = new LogField("ReferenceGuid", Strings.Texts.ReferenceGuid, ParameterType.UniqueIdentifier);
    }
}
