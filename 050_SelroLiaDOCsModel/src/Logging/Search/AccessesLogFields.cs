/*
 * Lists the fields that searches over the accesses log can use. Each field is a static LogField
 * that pairs a name such as "PK", a display caption from Texts and a parameter type, and these
 * fields go into filter terms such as LogTerm. The class is abstract with a protected constructor,
 * so it serves only as a holder of these fields.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class AccessesLogFields
    {
        protected AccessesLogFields() { }

        /// <summary>
        /// Key field named "PK". It is typed BigInt and uses the literal caption "ID" instead of a
        /// Texts resource.
        /// </summary>
        public static readonly LogField Id = new LogField(
            "PK", "ID", ParameterType.BigInt);
        public static readonly LogField EventType = new LogField(
            "EventType", Texts.EventTypeText, ParameterType.Int);
        /// <summary>
        /// Время наступления события.
        /// </summary>
        public static readonly LogField EventTime = new LogField(
            "EventTime", Texts.EventTime, ParameterType.DateTimeWithOffsetTypeInstance);
        /// <summary>
        /// Пользователь, совершивший событие.
        /// </summary>
        public static readonly LogField UserId = new LogField(
            "UserId", Texts.User, ParameterType.Int);
        /// <summary>
        /// Адрес рабочей станции.
        /// </summary>
        public static readonly LogField HostId = new LogField(
            "HostId", Texts.HostText, ParameterType.Int);
        /// <summary>
        /// Unlike the clean-history log, which stores an Int reference id, this log identifies the
        /// reference by its name (VarChar) and its Guid.
        /// </summary>
        public static readonly LogField ReferenceName = new LogField(
            "ReferenceName", Texts.Reference, ParameterType.VarChar);
        public static readonly LogField ReferenceGuid = new LogField(
            "ReferenceGuid", Texts.ReferenceGuid, ParameterType.UniqueIdentifier);
        public static readonly LogField ObjectId = new LogField(
            "ObjectId", Texts.ObjectIdParameter, ParameterType.Int);
    }
}
