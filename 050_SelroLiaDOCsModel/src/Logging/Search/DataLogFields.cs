/*
 * Static LogField definitions for searching the data log. Each field gives a name, a caption from
 * Texts and a parameter type. Besides the usual event fields, it identifies the affected object by
 * name and Guid.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class DataLogFields
    {
        protected DataLogFields() { }

        /// <summary>
        /// Unlike the accesses and clean-history logs, the BigInt "PK" key here takes its caption
        /// from Texts.Identifier.
        /// </summary>
        public static readonly LogField Id = new LogField(
            "PK", Texts.Identifier, ParameterType.BigInt);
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
        /// Object name is typed NVarChar, while the text fields of the other log field sets in this
        /// namespace use VarChar.
        /// </summary>
        public static readonly LogField ObjectName = new LogField(
            "ObjectName", Texts.ObjectName, ParameterType.NVarChar);
        public static readonly LogField ObjectGuid = new LogField(
            "ObjectGuid", Texts.ObjectGuid, ParameterType.UniqueIdentifier);
    }
}
