/*
 * Static LogField definitions for searching the macro-run log. It holds the common event fields
 * plus two fields that identify the macro that ran.
 */
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public abstract class MacroRunLogFields
    {
        protected MacroRunLogFields() { }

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
        /// MacroName and MacroId share the caption Texts.Macro, so the two fields look alike in any
        /// caption-based display.
        /// </summary>
        public static readonly LogField MacroName = new LogField(
            "MacroName", Texts.Macro, ParameterType.VarChar);
        /// <summary>
        /// MacroId is typed VarChar, not Int, so filter values for it must be strings.
        /// </summary>
        public static readonly LogField MacroId = new LogField(
            "MacroId", Texts.Macro, ParameterType.VarChar);
    }
}
