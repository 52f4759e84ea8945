/*
 * Static LogField definitions for searching the clean-log-history log, pairing each field name
 * with a caption and a parameter type for use in filter terms. It shares the event-time, user and
 * host fields with the other log field sets, and identifies the log being cleared with an Int
 * LogType.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class CleanLogHistoryFields
    {
        protected CleanLogHistoryFields() { }

        public static readonly LogField Id = new LogField(
            "PK", "ID",
            ParameterType.BigInt);
        public static readonly LogField LogType = new LogField(
            "LogType", Texts.LogType, ParameterType.Int);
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
        /// The reference is kept as an Int id, not as a name or a Guid.
        /// </summary>
        public static readonly LogField ReferenceId = new LogField(
            "ReferenceId", Texts.Reference, ParameterType.Int);
    }
}
